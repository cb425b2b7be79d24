/*
 * Serializes pump commands as text requests and parses their replies. A DeviceValueCmd maps device
 * addresses onto BO variables by position: it builds "READ:" and "WRITE:" requests, then fills the
 * variables from a "name=value|name=value" response. ModeCmd converts between the device's mode
 * text and the BO's enumeration id. PumpComm supplies the XML converter and the connect validator,
 * and records why a connect request was refused. PumpValidator queues one identity read and
 * reports success only when that reply names the DTM's device and the transaction block completes
 * successfully.
 */
using System.Collections.Generic;
using CWBaseDefinitions;
using CWGenericBase;
using SELBERO.DTM.BusinessObject;
using SELBERO.DTM.Cmds;
using SELBERO.DTM.Communication;

namespace Example
{
    /// <summary>A transaction of a pump command: "READ:a,b" answered "a=1|b=2", "WRITE:a=1|b=2" answered "OK".</summary>
    public class CmdTransaction : BaseTransactionInfo
    {
        /// <summary>
        /// The hashkey carries the command's key, so a response can be routed back to the command
        /// that built the request.
        /// </summary>
        public CmdTransaction(string hashkey, TRANSACTION_TYPE type, string request) : base(type, request)
        {
            Hashkey = hashkey;
        }

        public string Hashkey { get; private set; }
    }

    /// <summary>Reads and writes BO variables from and to device values of the same order.</summary>
    public class DeviceValueCmd : BaseCmd
    {
        /// <summary>
        /// Device addresses are paired by index with the command's variables through GetObject(i),
        /// so their order must follow the order of the variables.
        /// </summary>
        private readonly string[] m_Addresses;

        public DeviceValueCmd(BaseBo bo, string hashkey, string[] addresses, int var, params int[] vars)
            : base(bo, hashkey, var, vars)
        {
            m_Addresses = addresses;
        }

        public string Protocol
        {
            set { ProtocolId = value; }
        }

        public override BaseTransactionInfo GetReadTransaction(string commref)
        {
            // Addresses are joined by commas; the Limits command, for example, sends
            // "READ:low,high".
            return new CmdTransaction(Hashkey, TRANSACTION_TYPE.UPLOAD, "READ:" + string.Join(",", m_Addresses));
        }

        public override BaseTransactionInfo GetWriteTransaction(string commref)
        {
            List<string> values = new List<string>();
            for (int i = 0; i < m_Addresses.Length; i++)
            {
                // Each address is written with the text of its variable; low 20 and high 80 give
                // "WRITE:low=20|high=80".
                values.Add(m_Addresses[i] + "=" + ToDevice(GetObject(i)));
            }
            return new CmdTransaction(Hashkey, TRANSACTION_TYPE.DOWNLOAD, "WRITE:" + string.Join("|", values));
        }

        protected override bool SetCmdData(BaseTransactionInfo info)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            // Pairs are split on '|' and each pair only at its first '=', so a value may itself
            // contain '='. A pair without '=' is skipped, and a repeated name keeps its last
            // value.
            foreach (string pair in info.Response.Split('|'))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                if (parts.Length == 2) values[parts[0]] = parts[1];
            }
            for (int i = 0; i < m_Addresses.Length; i++)
            {
                // A response that lacks any address fails the command, but variables for the
                // addresses before it have already been set.
                if (!values.ContainsKey(m_Addresses[i])) return false;
                GetObject(i).Value = FromDevice(values[m_Addresses[i]]);
            }
            return true;
        }

        protected virtual string ToDevice(CWGenericDataType value)
        {
            // The default conversion sends the variable's string form; subclasses override it
            // where the device uses another representation.
            return value.String;
        }

        protected virtual object FromDevice(string value)
        {
            // The raw response text is handed to the variable unchanged.
            return value;
        }
    }

    /// <summary>The pump's mode: the device holds it as a text, the BO as an enumeration.</summary>
    public class ModeCmd : DeviceValueCmd
    {
        private readonly CmdEnumTranslator m_Modes;

        public ModeCmd(BaseBo bo) : base(bo, "Mode", new[] { "mode" }, PumpBo.VarMode)
        {
            m_Modes = AddEnumTranslator("VarMode", 0, "OFF");
            // The ids 0 to 2 are the enumeration values held in VarMode; the texts are what the
            // device sends and expects.
            m_Modes.AddItem(0, "OFF");
            m_Modes.AddItem(1, "AUTO");
            m_Modes.AddItem(2, "MANUAL");
        }

        protected override string ToDevice(CWGenericDataType value)
        {
            // Maps the enumeration id to device text, so 1 becomes "AUTO".
            return GetEnumValue("VarMode", value.Int);
        }

        protected override object FromDevice(string value)
        {
            // Maps device text back to its id, so "MANUAL" becomes 2.
            return GetEnumId("VarMode", value);
        }
    }

    /// <summary>The pump's communication: its XML converter and connect validator.</summary>
    public class PumpComm : DeviceComm
    {
        /// <summary>
        /// This is the protocol id that PumpBo assigns to the Service command.
        /// </summary>
        public const string ServiceProtocol = "Example-Service";

        public PumpComm(params string[] protocols) : base(protocols)
        {
        }

        /// <summary>The communication error of the last refused connect request.</summary>
        public string ConnectFailure { get; private set; }

        protected override void GetCommunicationHelpers(out CWBaseXMLConverter xmlconverter, out ConnectValidator connectvalidator)
        {
            PumpXmlConverter converter = new PumpXmlConverter();
            // The handler overwrites the previous reason, so ConnectFailure holds the latest
            // refusal until another replaces it.
            converter.OnConnectRequestFailed += reason => ConnectFailure = reason;
            xmlconverter = converter;
            connectvalidator = new PumpValidator(DTMModule);
        }
    }

    public class PumpXmlConverter : BaseXMLConverter
    {
    }

    /// <summary>Validates the connection: the device must report the DTM's device name as its identity.</summary>
    public class PumpValidator : ConnectValidator
    {
        /// <summary>
        /// Set by the reply to the identity read and consumed when the block's state changes.
        /// </summary>
        private bool m_Identified;

        public PumpValidator(CWBaseDTM dtm) : base(dtm)
        {
        }

        public override TransactionQueue GetValidationTransactions()
        {
            TransactionQueue queue = new TransactionQueue();
            // The single validation request; OnTransactionResponse checks its reply.
            queue.Enqueue(new BaseTransactionInfo(TRANSACTION_TYPE.VALIDATION, "READ:ident"));
            return queue;
        }

        public override void OnTransactionResponse(BaseTransactionInfo TInfo)
        {
            // Requires an error-free reply that exactly equals "ident=" plus the DTM's device
            // name; a device named P1 must answer "ident=P1".
            m_Identified = TInfo.CommError == COMMDLLERROR.OK && TInfo.Response == "ident=" + Dtm.DtmDeviceName;
        }

        public override void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState)
        {
            // A positive result needs both the identity match and a successfully completed block.
            OnValidateFinished(m_Identified && blockState == TBLOCK_STATE.TBLOCK_COMPLETED_SUCCESSFULLY);
        }
    }
}
