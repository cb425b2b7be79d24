/*
 * Defines the pump DTM and its business object. The DTM constructor creates a PumpBo and a
 * PumpComm for the given data folder and protocols and hands both to InitializeModules. PumpBo
 * declares fourteen numbered variables and registers them with defaults and persistence. It binds
 * them to device-address commands keyed by name, sets up a cyclic reader for the measured flow and
 * builds a print menu. Responses come back through OnTransactionResponse, which looks up the
 * command by the hashkey carried in the transaction and forwards read or write replies to it.
 */
using System;
using System.IO;
using CWBaseDefinitions;
using CWGenericBase;
using SELBERO.DTM.BusinessObject;
using SELBERO.DTM.Cmds;
using SELBERO.DTM.Communication;
using SELBERO.DTM.DeviceDescription;
using SELBERO.DTM.Dtm;
using SELBERO.DTM.Printing;

namespace Example
{
    /// <summary>A small device DTM for a pump, built on SELBERO.DTM.</summary>
    public class PumpDtm : DeviceDTM
    {
        /// <summary>
        /// A Data folder next to the assembly file, for callers that have no other data path.
        /// </summary>
        public static readonly string DefaultDataPath =
            Path.Combine(Path.GetDirectoryName(typeof(PumpDtm).Assembly.Location), "Data");

        public PumpDtm(string dataPath, params string[] protocols)
        {
            Parameter.Vendor = "SELBERO";
            Parameter.Version = "1.0.0";
            Parameter.Date = new DateTime(2024, 5, 1);
            Parameter.Description = "Example pump";
            Bo = new PumpBo(dataPath);
            Comm = new PumpComm(protocols);
            // Bo and Comm must exist before this call, which receives both along with the label
            // file from the data folder.
            InitializeModules(Bo, Comm, Path.Combine(dataPath, "Labels.xml"));
        }

        public PumpBo Bo { get; private set; }
        public PumpComm Comm { get; private set; }
    }

    /// <summary>The pump's business object: its variables, commands and print menu.</summary>
    public class PumpBo : BaseBo
    {
        /// <summary>
        /// Variable numbers start at 1 and index Names, so a new variable needs both a constant and
        /// a Names entry at the same position.
        /// </summary>
        public const int VarFlow = 1, VarLow = 2, VarHigh = 3, VarMode = 4, VarSetpoint = 5, VarText = 6,
            VarValidation = 7, VarLastFail = 8, VarTag = 9, VarAddress = 10, VarBusAddress = 11,
            VarMeasured = 12, VarService = 13, VarRaw = 14;

        /// <summary>
        /// Entry 0 is empty so that Names[VarFlow] is "VarFlow"; the print menu uses these same
        /// names as keys.
        /// </summary>
        private static readonly string[] Names = { "", "VarFlow", "VarLow", "VarHigh", "VarMode", "VarSetpoint",
            "VarText", "VarValidation", "VarLastFail", "VarTag", "VarAddress", "VarBusAddress", "VarMeasured",
            "VarService", "VarRaw" };

        public PumpBo(string dataPath) : base(dataPath, true)
        {
        }

        /// <summary>Reads the measured flow cyclically while a GUI is open.</summary>
        public CyclicCmdReader MeasuredReader { get; private set; }

        protected override string GetVariableName(int var)
        {
            // A number outside 0 to 14 throws IndexOutOfRangeException.
            return Names[var];
        }

        protected override void OnInitializeDataset(DeviceDescriptor devdesc)
        {
            // keep marks the configuration values; temporary is used only for the validation,
            // last-failure, measured and service variables.
            const PERSISTENT keep = PERSISTENT.PERSISTENT_YES, temporary = PERSISTENT.PERSISENT_NO;
            AddObjectInt(VarFlow, 10f, "l/min", keep, true, null, true, DATASET.WRITE, DATASET.WRITE);
            AddObjectInt(VarLow, 20, "l/min", keep, true, null, true, DATASET.WRITE);
            AddObjectInt(VarHigh, 80, "l/min", keep, true, null, true, null, DATASET.WRITE);
            AddObjectInt(VarMode, (byte)1, "", keep, true, null, enumReadOnlyHandling.ReadWrite, true);
            AddObjectInt(VarSetpoint, 40f, "l/min", keep, true, null, true);
            AddObjectInt(VarText, "alpha", "", keep, true, null, true);
            AddObjectInt(VarValidation, "", "", temporary, true, null, false);
            AddObjectInt(VarLastFail, "", "", temporary, true, null, false);
            // Both variables are added just above; here they are designated as the validation
            // variables.
            SetValidationVariables(VarValidation, VarLastFail);
            AddObjectInt(VarTag, "PUMP-1", "", keep, true, null, enumReadOnlyHandling.ReadWrite, true, false, null, enumExtensionVariable.FdtTagName);
            AddObjectInt(VarAddress, (byte)1, "", keep, true, null, enumReadOnlyHandling.ReadWrite, true, false, null, enumExtensionVariable.SlaveAddress);
            AddObjectInt(VarBusAddress, 0, "", keep, true, null, enumReadOnlyHandling.ReadWrite, true, false, null, enumExtensionVariable.MasterSlaveAddress);
            AddObjectInt(VarMeasured, 0f, "l/min", temporary, true, null, enumReadOnlyHandling.ReadOnlyOffline, false, false, -1f, DATASET.WRITE, DATASET.WRITE);
            AddObjectInt(VarService, (byte)0, "", temporary, true, null, enumReadOnlyHandling.ReadOnlyOnline, false, false, (byte)0, HANDLING.HANDLING_READONLY);
            AddObjectInt(VarRaw, "", "", keep, false, null, enumReadOnlyHandling.ReadWrite, false);

            // Each hashkey, such as "Flow" or "Limits", is the key that GetCmd and
            // OnTransactionResponse use to find the command again.
            AddCmd(new DeviceValueCmd(this, "Flow", new[] { "flow" }, VarFlow), true, true);
            // Limits pairs "low" with VarLow and "high" with VarHigh, by position.
            AddCmd(new DeviceValueCmd(this, "Limits", new[] { "low", "high" }, VarLow, VarHigh), true, true, false, true);
            AddCmd(new ModeCmd(this), true, true);
            AddCmd(new DeviceValueCmd(this, "Setpoint", new[] { "setpoint" }, VarSetpoint), true, true);
            AddCmd(new DeviceValueCmd(this, "Text", new[] { "text" }, VarText), true, true);
            AddCmd(new DeviceValueCmd(this, "Measured", new[] { "measured" }, VarMeasured), false, false, true);
            // Only the Service command sets a protocol id, the ServiceProtocol that PumpComm
            // declares.
            AddCmd(new DeviceValueCmd(this, "Service", new[] { "service" }, VarService) { Protocol = PumpComm.ServiceProtocol }, true, false);
            AddCmd(new DeviceValueCmd(this, "Raw", new[] { "raw" }, VarRaw), true, true);

            // GetCmd("Measured") can find the command only because it was added above.
            MeasuredReader = new CyclicCmdReader(DTMModule, GetCmd("Measured"), 100, false);
            AddCyclicDataReader(MeasuredReader);

            // The root menu holds the process submenu (flow, mode, raw) and the tag; its node
            // names match entries in Names.
            PrintRootMenu root = new PrintRootMenu(Tracer, "MenuRoot");
            PrintMenu process = new PrintMenu(Tracer, "MenuProcess");
            process.AddSubNode(new PrintVariable(Tracer, "VarFlow"));
            process.AddSubNode(new PrintVariable(Tracer, "VarMode"));
            process.AddSubNode(new PrintVariable(Tracer, "VarRaw"));
            root.AddSubNode(process);
            root.AddSubNode(new PrintVariable(Tracer, "VarTag"));
            AddPrintMenu(root);
        }

        /// <summary>Hands each transaction response to its command.</summary>
        public override void OnTransactionResponse(BaseTransactionInfo TInfo)
        {
            // Only a CmdTransaction carries a hashkey, so other transactions, such as the
            // validator's identity read, are ignored here, as are unknown keys.
            CmdTransaction transaction = TInfo as CmdTransaction;
            BaseCmd cmd = transaction == null ? null : GetCmd(transaction.Hashkey);
            if (cmd != null)
            {
                // DOWNLOAD marks replies to write requests; every other type goes to the read
                // handler.
                if (TInfo.Type == TRANSACTION_TYPE.DOWNLOAD) cmd.OnWriteTransactionResponse(TInfo);
                else cmd.OnReadTransactionResponse(TInfo);
            }
        }
    }
}
