/*
 * Tests of the pump DTM's communication with a DeviceChannel made by Program.Device. They cover
 * the state sequence of connecting and releasing, protocol selection, identity validation and
 * refused connections. They also cover upload and download requests, the order of transaction
 * lists, command responses, handling switches, and how a download request carries the tag and
 * addresses into the parameter. Transactions finish asynchronously, so results are polled with
 * Pump.WaitFor rather than checked right after the call. Each test builds its own Pump and
 * channel.
 */
using System.Linq;
using System.Threading;
using CWBaseDefinitions;
using CWGenericBase;
using Example;
using SELBERO.DTM.Cmds;
using SELBERO.DTM.Communication;
using StandIns;
using Xunit;

namespace Tests
{
    public class CommunicationTests
    {
        [Fact]
        public void Connect_validates_the_device_reads_the_connect_commands_and_goes_online()
        {
            Pump pump = new Pump();
            // A successful Connect passes through these seven states in this exact order. By the
            // time Connect returns, the connect commands have already read measured as 3.5, and
            // the initial upload block Guid is Guid.Empty.
            Assert.True(pump.Connect(Program.Device("Pump A")));
            Assert.Equal(new[] { FDT_STATE.OPENED, FDT_STATE.CONFIGURED, FDT_STATE.STATE_RUNNING, FDT_STATE.FDT_COMMUNICATION_SET,
                FDT_STATE.STATE_CONNECTED, FDT_STATE.IDENTIFIED, FDT_STATE.ONLINE }, pump.States.ToArray());
            Assert.Equal(3.5f, pump.Value(PumpBo.VarMeasured));
            Assert.Equal(System.Guid.Empty.ToString(), pump.Dtm.Comm.InitalUploadBlockGuid);

            // Release appends three more states, so Skip(7) looks only at the states that release
            // added after the seven from connecting.
            Assert.True(pump.Dtm.ReleaseCommunication());
            Assert.Equal(new[] { FDT_STATE.OFFLINE, FDT_STATE.DISCONNECTED, FDT_STATE.FDT_COMMUNICATION_RELEASED }, pump.States.Skip(7).ToArray());
        }

        [Fact]
        public void Connect_branches_protocol_wrong_identity_and_refusal()
        {
            // With two protocols, the device offered on the service protocol is connected over it,
            // and the service read then appears in the upload list.
            Pump twoProtocols = new Pump("Pump A", "Example-Serial", PumpComm.ServiceProtocol);
            Assert.True(twoProtocols.Connect(Program.Device("Pump A", PumpComm.ServiceProtocol, "Example-Serial")));
            Assert.Equal(PumpComm.ServiceProtocol, twoProtocols.Dtm.Comm.CurrentProtocolId);
            Assert.Contains("READ:service", twoProtocols.Dtm.Comm.GetUploadTransactions().Select(info => info.Request));
            ConnectValidator serviceValidator = twoProtocols.Dtm.Comm.ConnectValidator;
            // The validator is kept before release so the test can show that reconnecting over the
            // serial protocol disposes the validator of the earlier service connection.
            twoProtocols.Dtm.ReleaseCommunication();
            Assert.True(twoProtocols.Connect(Program.Device("Pump A", "Example-Serial")));
            Assert.Equal("Example-Serial", twoProtocols.Dtm.Comm.CurrentProtocolId);
            Assert.True(serviceValidator.IsDisposed);

            // A default Pump is set up for Pump A but is connected to a Pump B channel. Connect
            // itself returns true, but the validator later reports failure, and IDENTIFIED is
            // never reached.
            Pump other = new Pump();
            other.Dtm.SetCommunication(Program.Device("Pump B"));
            bool? validated = null;
            other.Dtm.Comm.ConnectValidator.ValidateFinished += (validator, success) => validated = success;
            Assert.True(other.Dtm.Comm.Connect());
            Assert.True(Pump.WaitFor(() => validated.HasValue));
            Assert.False(validated.Value);
            Assert.False(other.HasState(FDT_STATE.IDENTIFIED));

            // A ConnectError on the channel makes Connect return false, keeps the error text in
            // ConnectFailure and leaves CommunicationReference empty.
            Pump refused = new Pump();
            DeviceChannel busy = Program.Device("Pump A");
            busy.ConnectError = "Device busy";
            refused.Dtm.SetCommunication(busy);
            Assert.False(refused.Dtm.Comm.Connect());
            Assert.Equal("Device busy", refused.Dtm.Comm.ConnectFailure);
            Assert.Equal("", refused.Dtm.Comm.CommunicationReference);
        }

        /// <summary>
        /// Transaction callback that blocks inside OnTransactionResponse until Open is set, which
        /// holds later requests back.
        /// </summary>
        private class Gate : ITransactionCallback
        {
            public readonly ManualResetEvent Open = new ManualResetEvent(false);
            public void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState) { }
            public void OnTransactionResponse(BaseTransactionInfo TInfo) { Open.WaitOne(); }
        }

        [Fact]
        public void Upload_and_download_requests_move_the_values_and_reset_their_ids()
        {
            Pump pump = new Pump();
            DeviceChannel device = Program.Device("Pump A");
            Assert.True(pump.Connect(device));
            Gate gate = new Gate();
            // While the gate holds this transaction, UploadRequestId still reads "up" after
            // UploadRequest returns. Opening the gate lets the upload finish, and then the id is
            // cleared to "".
            pump.Dtm.Comm.TransactionRequest(new BaseTransactionInfo(TRANSACTION_TYPE.UPLOAD, "READ:flow"), gate);

            Assert.True(pump.Dtm.Comm.UploadRequest("up", ""));
            Assert.Equal("up", pump.Dtm.Comm.UploadRequestId);
            gate.Open.Set();
            Assert.True(Pump.WaitFor(() => pump.Dtm.Comm.UploadRequestId == ""));
            Assert.Equal(20.5f, pump.Value(PumpBo.VarFlow));
            Assert.Equal((byte)2, pump.Value(PumpBo.VarMode));

            // The download writes the GUI values. Flow 42f reaches the device as "42", and mode
            // byte 1 reaches it as the enumeration text "AUTO".
            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarFlow, 42f);
            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarMode, (byte)1);
            Assert.True(pump.Dtm.Comm.DownloadRequest("down", ""));
            Assert.True(Pump.WaitFor(() => pump.Dtm.Comm.DownloadRequestId == ""));
            Assert.Equal("42", device["flow"]);
            Assert.Equal("AUTO", device["mode"]);

            // PerformUpload and PerformDownload move values without a request id. The device value
            // is changed first so that the upload result shows as 7.25.
            device["flow"] = "7.25";
            Assert.True(pump.Dtm.Comm.PerformUpload());
            Assert.True(Pump.WaitFor(() => 7.25f.Equals(pump.Value(PumpBo.VarFlow))));
            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarSetpoint, 60f);
            Assert.True(pump.Dtm.Comm.PerformDownload());
            Assert.True(Pump.WaitFor(() => device["setpoint"] == "60"));
        }

        /// <summary>
        /// Business object whose PrepareDownload fails, so a download request cannot start.
        /// </summary>
        private class RefusingBo : PumpBo
        {
            public RefusingBo() : base(PumpDtm.DefaultDataPath) { }
            public override bool PrepareDownload() { return false; }
        }

        /// <summary>A pump DTM whose business object refuses to prepare a download.</summary>
        private class RefusingDtm : SELBERO.DTM.Dtm.DeviceDTM
        {
            /// <summary>
            /// Public so the test can call the communication module that InitializeModules receives
            /// along with RefusingBo and the label file.
            /// </summary>
            public readonly PumpComm Comm = new PumpComm();
            public RefusingDtm() { InitializeModules(new RefusingBo(), Comm, System.IO.Path.Combine(PumpDtm.DefaultDataPath, "Labels.xml")); }
        }

        [Fact]
        public void Requests_without_a_connection_fail_with_the_labelled_message()
        {
            // Without Connect, each of the four calls returns false and leaves the request ids
            // empty. The frame receives exactly two labelled errors, one for reading and one for
            // writing, with NO CONNECTION as fill text.
            Pump pump = new Pump();
            Assert.False(pump.Dtm.Comm.UploadRequest("up", ""));
            Assert.False(pump.Dtm.Comm.DownloadRequest("down", ""));
            Assert.False(pump.Dtm.Comm.PerformUpload());
            Assert.False(pump.Dtm.Comm.PerformDownload());
            Assert.Equal("", pump.Dtm.Comm.UploadRequestId);
            Assert.Equal(new[] { "Reading from the device failed: NO CONNECTION", "Writing to the device failed: NO CONNECTION" },
                pump.Frame.ErrorMessages);

            // The refusing DTM is loaded into its own frame and initialised for Pump A. Its failed
            // preparation is reported as START FAILED, and the download id stays empty.
            FrameContainer frame = new FrameContainer();
            RefusingDtm refusing = new RefusingDtm();
            frame.Load(refusing, "PUMP_1");
            refusing.InitNew("Pump A");
            Assert.False(refusing.Comm.DownloadRequest("down", ""));
            Assert.Equal("", refusing.Comm.DownloadRequestId);
            Assert.Equal(new[] { "Writing to the device failed: START FAILED" }, frame.ErrorMessages);
        }

        [Fact]
        public void Transaction_lists_put_priority_commands_first_without_doubles_and_skip_other_protocols()
        {
            // The upload list starts with the combined low,high read and then has one read per
            // remaining command, each request appearing once.
            Pump pump = new Pump();
            Assert.True(pump.Connect(Program.Device("Pump A")));
            Assert.Equal(new[] { "READ:low,high", "READ:flow", "READ:mode", "READ:setpoint", "READ:text", "READ:raw", "READ:measured" },
                pump.Dtm.Comm.GetUploadTransactions().Select(info => info.Request));
            // The command added for the service protocol is left out because Pump B is not using
            // that protocol. The download list writes Pump B's values, such as flow 10, joins low
            // and high with '|', writes an empty raw value and ends with the measured read.
            Pump pumpB = new Pump("Pump B");
            pumpB.Bo.AddCmd(new DeviceValueCmd(pumpB.Bo, "ServiceFirst", new[] { "service" }, PumpBo.VarService) { Protocol = PumpComm.ServiceProtocol }, false, false, false, true);
            Assert.Equal(new[] { "READ:low,high", "WRITE:flow=10", "WRITE:low=20|high=80", "WRITE:mode=AUTO", "WRITE:setpoint=40",
                "WRITE:text=alpha", "WRITE:raw=", "READ:measured" },
                pumpB.Dtm.Comm.GetDownloadTransactions().Select(info => info.Request));
        }

        [Fact]
        public void Command_responses_update_the_state_and_translate_enumerations()
        {
            Pump pump = new Pump();
            DeviceChannel device = Program.Device("Pump A");
            Assert.True(pump.Connect(device));
            // The device's read response replaces the GUI write. The handler gets true, and the
            // flow status falls back from OBJECT_WRITTEN to OBJECT_DATA_TO_BE_WRITTEN.
            BaseCmd flow = pump.Bo.GetCmd(PumpBo.VarFlow);
            bool? success = null;
            flow.OnCmdReadResponse += (source, info, ok) => success = ok;
            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarFlow, 30f);
            Assert.Equal(OBJECT_STATUS.OBJECT_WRITTEN, pump.Bo.GetObject(DATASET.WRITE, PumpBo.VarFlow).Status);

            Assert.True(pump.Dtm.Comm.TransactionRequest(flow.GetReadTransaction(""), pump.Bo));
            Assert.True(Pump.WaitFor(() => success.HasValue));
            Assert.True(success.Value);
            Assert.Equal(OBJECT_STATUS.OBJECT_DATA_TO_BE_WRITTEN, pump.Bo.GetObject(DATASET.WRITE, PumpBo.VarFlow).Status);

            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarFlow, 31f);
            success = null;
            // A transaction named Flow that reads an unknown key still reaches the Flow command's
            // handler, but with false. The GUI value 31 and its OBJECT_WRITTEN status stay.
            Assert.True(pump.Dtm.Comm.TransactionRequest(new CmdTransaction("Flow", TRANSACTION_TYPE.UPLOAD, "READ:nothing"), pump.Bo));
            Assert.True(Pump.WaitFor(() => success.HasValue));
            Assert.False(success.Value);
            Assert.Equal(31f, pump.Value(PumpBo.VarFlow));
            Assert.Equal(OBJECT_STATUS.OBJECT_WRITTEN, pump.Bo.GetObject(DATASET.WRITE, PumpBo.VarFlow).Status);

            // Mode's write turns the default byte 2 into the text MANUAL. A device text such as
            // BROKEN that matches no entry reads back as byte 0.
            BaseCmd mode = pump.Bo.GetCmd("Mode");
            Assert.Equal("WRITE:mode=MANUAL", mode.GetWriteTransaction("").Request);
            device["mode"] = "BROKEN";
            Assert.True(pump.Dtm.Comm.TransactionRequest(mode.GetReadTransaction(""), pump.Bo));
            Assert.True(Pump.WaitFor(() => (byte)0 == (byte)pump.Value(PumpBo.VarMode)));
            Assert.True(mode.IsCmdSupported(""));
            Assert.False(pump.Bo.GetCmd("Service").IsCmdSupported(""));
        }

        [Fact]
        public void Setting_and_releasing_the_communication_switches_handling_and_applies_release_values()
        {
            // Setting the communication makes measured read-only and service read-write in the
            // WRITE set. Releasing swaps both and sets measured to -1 in both the WRITE and ONLINE
            // sets. After release, the ONLINE handling of both variables is the opposite of the
            // WRITE handling.
            Pump pump = new Pump();
            CWGenericDataType measured = pump.Bo.GetObject(DATASET.WRITE, PumpBo.VarMeasured);
            CWGenericDataType service = pump.Bo.GetObject(DATASET.WRITE, PumpBo.VarService);
            pump.Dtm.SetCommunication(Program.Device("Pump A"));
            Assert.True(pump.Bo.IsCommunicationSet);
            Assert.Equal(HANDLING.HANDLING_READONLY, measured.Handling);
            Assert.Equal(HANDLING.HANDLING_READ_WRITE, service.Handling);
            Assert.Equal(HANDLING.HANDLING_READONLY, pump.Bo.GetObject(DATASET.ONLINE, PumpBo.VarMeasured).Handling);

            measured.Value = 5f;
            pump.Bo.GetObject(DATASET.ONLINE, PumpBo.VarMeasured).Value = 6f;
            pump.Dtm.ReleaseCommunication();
            Assert.False(pump.Bo.IsCommunicationSet);
            Assert.Equal(HANDLING.HANDLING_READ_WRITE, measured.Handling);
            Assert.Equal(HANDLING.HANDLING_READONLY, service.Handling);
            Assert.Equal(-1f, measured.Value);
            Assert.Equal(-1f, pump.Value(PumpBo.VarMeasured, DATASET.ONLINE));
            Assert.Equal(HANDLING.HANDLING_READONLY, pump.Bo.GetObject(DATASET.ONLINE, PumpBo.VarMeasured).Handling);
            Assert.Equal(HANDLING.HANDLING_READ_WRITE, pump.Bo.GetObject(DATASET.ONLINE, PumpBo.VarService).Handling);
        }

        [Fact]
        public void A_download_request_writes_the_tag_and_the_addresses_into_the_parameter()
        {
            // The filled values reach the parameter only when DownloadRequest runs, even though
            // there is no connection: Tag is null until then. Bus address 4 becomes the text
            // MasterSlaveAddress and is also copied to the communication's BusAddress.
            Pump pump = new Pump();
            pump.Bo.FillBoValue(PumpBo.VarTag, true, "PUMP-D");
            pump.Bo.FillBoValue(PumpBo.VarAddress, true, (byte)9);
            pump.Bo.FillBoValue(PumpBo.VarBusAddress, true, 4);
            Assert.Null(pump.Dtm.Parameter.Tag);
            pump.Dtm.Comm.DownloadRequest("down", "");
            Assert.Equal("PUMP-D", pump.Dtm.Parameter.Tag);
            Assert.Equal("9", pump.Dtm.Parameter.Address);
            Assert.Equal("4", pump.Dtm.Parameter.MasterSlaveAddress);
            Assert.Equal(4, pump.Dtm.Comm.BusAddress);
        }
    }
}
