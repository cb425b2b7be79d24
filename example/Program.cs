/*
 * Runs a pump DTM through the calls an FDT frame would make and prints each result through Show.
 * Everything runs against one FrameContainer, one PumpDtm and its PumpBo: the demo loads and
 * initializes the DTM, writes and validates values, reads messages and languages, and opens
 * windows. It then imports topology, serves item lists, connects a DeviceChannel, and uploads and
 * downloads. Last, it exports and reimports files and releases the DTM. Handlers are attached
 * before the calls whose effects they record. Asynchronous effects are awaited by polling with
 * WaitFor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CWBaseDefinitions;
using CWGenericBase;
using SELBERO.DTM.BusinessObject;
using StandIns;

namespace Example
{
    /// <summary>Does the FDT frame's part for the pump DTM and prints what each job returned.</summary>
    public static class Program
    {
        /// <summary>
        /// Opening FDT element with the item list and data type namespaces; Select and Write append
        /// their bodies to it and close it.
        /// </summary>
        private const string Items = "<FDT xmlns='x-schema:DTMItemListSchema.xml' xmlns:fdt='x-schema:FDTDataTypesSchema.xml'>";
        /// <summary>
        /// Asks for the items with ids 1, 12 and 99.
        /// </summary>
        private const string Select = Items + "<DtmItemSelectionList><DtmItemSelection fdt:id='1'/><DtmItemSelection fdt:id='12'/>"
            + "<DtmItemSelection fdt:id='99'/></DtmItemSelectionList></FDT>";
        /// <summary>
        /// Writes 33.5 to item 1 and 4 to item 12.
        /// </summary>
        private const string Write = Items + "<DtmItemList><DtmItem fdt:id='1'><fdt:Variant><fdt:NumberData number='33.5'/></fdt:Variant></DtmItem>"
            + "<DtmItem fdt:id='12'><fdt:Variant><fdt:NumberData number='4'/></fdt:Variant></DtmItem></DtmItemList></FDT>";

        /// <summary>
        /// Convert.ToString turns a null result into "". The regex drops whitespace between tags,
        /// so an XML result prints on one line.
        /// </summary>
        private static void Show(string job, object result)
        {
            Console.WriteLine(job + ": " + Regex.Replace(Convert.ToString(result), @">\s+<", "><"));
        }

        /// <summary>
        /// Polls at most 250 times, 20 ms apart, so it waits about 5 s at most. It returns quietly
        /// on timeout, so the next Show prints whatever state has been reached.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 250 && !condition(); i++) Thread.Sleep(20);
        }

        /// <summary>A pump device with the given identity, on the given protocols.</summary>
        public static DeviceChannel Device(string identity, params string[] protocols)
        {
            // With no protocols given, the channel offers "Example-Serial" only.
            DeviceChannel device = new DeviceChannel(protocols.Length > 0 ? protocols : new[] { "Example-Serial" });
            // The channel's values are strings keyed by name; Main changes them later to steer
            // what the DTM reads from the device.
            device["ident"] = identity;
            device["flow"] = "20.5";
            device["low"] = "5";
            device["high"] = "95";
            device["mode"] = "MANUAL";
            device["setpoint"] = "33";
            device["text"] = "alpha";
            device["measured"] = "3.5";
            device["service"] = "1";
            device["raw"] = "0A 0B";
            return device;
        }

        public static void Main()
        {
            FrameContainer frame = new FrameContainer();
            PumpDtm dtm = new PumpDtm(PumpDtm.DefaultDataPath);
            frame.Load(dtm, "PUMP_1");
            dtm.InitNew("Pump A");
            PumpBo bo = dtm.Bo;

            Show("device", bo.DeviceDescriptor.DeviceName + ", flow " + bo.GetObject(DATASET.WRITE, PumpBo.VarFlow).Value
                + ", validator " + (bo.Validator != null));

            // Writes 30 as the GUI would, then asks whether the device parameters count as
            // changed.
            bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarFlow, 30f);
            Show("changed after GUI write", bo.DeviceParameterChanged());
            // After the reset, the printed flow can be compared with the default that
            // GetVariableDefaultValue gives for the same variable.
            bo.ResetAllValuesToDefault("");
            Show("flow after reset / default", bo.GetObject(DATASET.WRITE, PumpBo.VarFlow).Value + " / " + bo.GetVariableDefaultValue("VarFlow"));

            CWGenericDataType validation = bo.GetObject(DATASET.WRITE, PumpBo.VarValidation);
            // The delegate is attached before the validation requests, so any answer written back
            // into this object that starts with "UPDATE:" is printed.
            validation.AddDelegate(changed => { if (changed.String.StartsWith("UPDATE:")) Show("answer", changed.String); });
            bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarValidation, "1:VarFlow=150");
            Show("last fail", bo.GetObject(DATASET.WRITE, PumpBo.VarLastFail).Value);
            // This request carries two name=value pairs joined by "|".
            bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarValidation, "2:VarHigh=12|VarLow=10");
            Show("last fail", bo.GetObject(DATASET.WRITE, PumpBo.VarLastFail).Value);
            Show("frame messages", string.Join(" / ", frame.ErrorMessages));

            Show("message", bo.GetLangStringMsg("MsgSaved", "Pump A|disk"));
            Show("unknown message", bo.GetLangStringMsg("MsgNone", ""));
            Show("languages 1031 / 1036", dtm.GetLangStringFromLangId(1031) + " / " + dtm.GetLangStringFromLangId(1036));

            bo.OpenModalDialog(3);
            bo.OpenWindow(4);
            // Index 1 reads the second recorded call; its newlines are flattened so it prints on
            // one line.
            Show("frame windows", frame.FunctionCalls.Length + ", last: " + frame.FunctionCalls[1].Replace("\n", " "));

            bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarTag, "PUMP-7");
            bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarAddress, (byte)5);
            Show("tag / address", dtm.Parameter.Tag + " / " + dtm.Parameter.Address + " / bus " + dtm.Comm.BusAddress);
            bo.ImportVariables(new XmlSeeker("<FDT xmlns='x-schema:DTMParameterSchema.xml' xmlns:fdt='x-schema:FDTDataTypesSchema.xml'>"
                + "<DtmDevice fdt:tag='PUMP-9'><BusInformation><SlaveAddress slaveAddress='12'/><MasterSlaveBus busAddress='3'/></BusInformation></DtmDevice></FDT>"), EXPORT.TOPOLOGY);
            Show("imported tag / address", bo.GetExtensionVar(SELBERO.DTM.BusinessObject.enumExtensionVariable.FdtTagName).Value
                + " / " + dtm.Parameter.Address + " / " + dtm.Parameter.MasterSlaveAddress);

            Show("documentation", bo.GetPrintMenu("MenuRoot").GetPrintXml(dtm));

            Show("item list", dtm.GetItemList());
            Show("read", dtm.Read(Select));
            Show("write", dtm.Write(Write));
            // All three requests are queued before the first wait, so they can run while the demo
            // waits. Each response is then fetched by its id, with a limit of 5000 per wait.
            dtm.ItemListRequest("list");
            dtm.ReadRequest("read", Select);
            dtm.WriteRequest("write", Write);
            Show("item list request", frame.WaitForResponse("list", 5000));
            Show("read request", frame.WaitForResponse("read", 5000));
            Show("write request", frame.WaitForResponse("write", 5000));

            DeviceChannel device = Device("Pump A");
            List<string> states = new List<string>();
            dtm.Delegates.DelegateStateChanged += (oldState, newState) => states.Add(newState.ToString());
            dtm.SetCommunication(device);
            Show("measured / service handling with communication", bo.GetObject(DATASET.WRITE, PumpBo.VarMeasured).Handling
                + " / " + bo.GetObject(DATASET.WRITE, PumpBo.VarService).Handling);
            Show("connect", dtm.Comm.Connect());
            WaitFor(() => states.Contains("ONLINE"));
            Show("states", string.Join(" ", states));
            Show("measured read on connect", bo.GetObject(DATASET.WRITE, PumpBo.VarMeasured).Value);

            string gui = frame.OpenGui(1);
            foreach (string measured in new[] { "4.5", "5.5" })
            {
                // Changing the channel's value is what the cyclic read has to pick up. The wait
                // ends once the business object's string matches this loop's value.
                device["measured"] = measured;
                WaitFor(() => measured == bo.GetObject(DATASET.WRITE, PumpBo.VarMeasured).String);
                Show("measured read cyclically", bo.GetObject(DATASET.WRITE, PumpBo.VarMeasured).Value);
            }
            bool enabledChanged = false;
            // The handler is attached before the countdown starts, so the change cannot be missed.
            bo.MeasuredReader.EnabledChanged += (sender, e) => enabledChanged = true;
            bo.MeasuredReader.StartCountDownRead(3);
            WaitFor(() => enabledChanged);
            Show("reader enabled after counting down", bo.MeasuredReader.Enabled);
            frame.CloseGui(gui);

            Show("upload requested", dtm.Comm.UploadRequest("upload-1", ""));
            // The wait treats an empty UploadRequestId as the end of the upload.
            WaitFor(() => dtm.Comm.UploadRequestId == "");
            Show("uploaded flow / mode", bo.GetObject(DATASET.WRITE, PumpBo.VarFlow).Value + " / " + bo.GetObject(DATASET.WRITE, PumpBo.VarMode).Value);
            bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarFlow, 42f);
            bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarMode, (byte)0);
            Show("download requested", dtm.Comm.DownloadRequest("download-1", ""));
            WaitFor(() => dtm.Comm.DownloadRequestId == "");
            Show("device flow / mode", device["flow"] + " / " + device["mode"]);
            Show("parameter tag / address on download", dtm.Parameter.Tag + " / " + dtm.Parameter.Address);
            device["flow"] = "7.25";
            Show("perform upload", dtm.Comm.PerformUpload());
            // The float 7.25f equals the boxed Value only when Value holds a float equal to 7.25.
            // Any other type keeps the wait running to its limit.
            WaitFor(() => 7.25f.Equals(bo.GetObject(DATASET.WRITE, PumpBo.VarFlow).Value));
            Show("uploaded flow", bo.GetObject(DATASET.WRITE, PumpBo.VarFlow).Value);
            Show("upload transactions", string.Join(" ", dtm.Comm.GetUploadTransactions().Select(info => info.Request)));
            Show("download transactions", string.Join(" ", dtm.Comm.GetDownloadTransactions().Select(info => info.Request)));

            // Release disconnects first; the states printed next include those fired by the
            // disconnect and the release.
            dtm.ReleaseCommunication();
            Show("states", string.Join(" ", states));
            Show("measured / service handling, measured after release", bo.GetObject(DATASET.WRITE, PumpBo.VarMeasured).Handling
                + " / " + bo.GetObject(DATASET.WRITE, PumpBo.VarService).Handling + ", " + bo.GetObject(DATASET.WRITE, PumpBo.VarMeasured).Value);
            // Shows the request's result without a channel, next to the newest frame message.
            Show("upload without connection", dtm.Comm.UploadRequest("upload-2", "") + ", " + frame.ErrorMessages.Last());

            // The same channel is attached again, now set to refuse connecting; the failure reason
            // is read back from Comm.
            device.ConnectError = "Device busy";
            dtm.SetCommunication(device);
            Show("refused connect", dtm.Comm.Connect() + ", reason: " + dtm.Comm.ConnectFailure);
            dtm.ReleaseCommunication();

            // CreateDirectory does nothing when the folder exists, so repeated runs reuse it and
            // overwrite the files.
            string folder = Path.Combine(Path.GetTempPath(), "pump-export");
            Directory.CreateDirectory(folder);
            // The raw value spans two lines, so each export has to carry a line break; Csv reads
            // quoted fields that hold one.
            bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarRaw, "0A 0B\n0C 0D");
            ExportImportDeviceData data = new ExportImportDeviceData(bo.Tracer, bo);
            foreach (string extension in new[] { ".csv", ".txt", ".xml" })
            {
                // UseExtension leaves the format to each file's extension; the file is printed as
                // written.
                Show("export to " + extension, data.ExportToFile(Path.Combine(folder, "pump" + extension), enumExportType.UseExtension, "VarRaw"));
                Console.WriteLine(File.ReadAllText(Path.Combine(folder, "pump" + extension)));
            }
            // A second DTM in its own frame, set up for the same device, shows its values before
            // the import for comparison.
            PumpDtm other = new PumpDtm(PumpDtm.DefaultDataPath);
            new FrameContainer().Load(other, "PUMP_2");
            other.InitNew("Pump A");
            Show("other BO's flow / raw", other.Bo.GetObject(DATASET.WRITE, PumpBo.VarFlow).Value + " / " + other.Bo.GetObject(DATASET.WRITE, PumpBo.VarRaw).Value);
            // Reads back the .txt export into the second business object; the printed flow and raw
            // value show what arrived, with line breaks shown as "|".
            new ExportImportDeviceData(other.Bo.Tracer, other.Bo).ImportFromFile(Path.Combine(folder, "pump.txt"), "VarRaw", "", "");
            Show("imported flow / raw", other.Bo.GetObject(DATASET.WRITE, PumpBo.VarFlow).Value + " / "
                + other.Bo.GetObject(DATASET.WRITE, PumpBo.VarRaw).String.Replace("\n", "|"));

            // Compares references: true only if the DTM holds this very frame object.
            Show("container / release queued", (dtm.FDTContainer == frame) + " / " + dtm.PrepareToRelease());
            // Release is only queued, so this polls up to 100 times, 20 ms apart, for the
            // descriptor list to become null.
            for (int i = 0; i < 100 && bo.DeviceDescriptorList != null; i++) Thread.Sleep(20);
            Show("released", bo.DeviceDescriptorList == null);
        }
    }
}
