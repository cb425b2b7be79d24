/*
 * Tests of the DTM's general services. They cover messages and labels with fill text, language
 * strings chosen by id, dialogs and windows opened through the frame, and release. They also cover
 * how the tag and addresses reach the parameter and bus address, and the documentation XML printed
 * from a menu.
 */
using CWBaseDefinitions;
using CWGenericBase;
using Example;
using SELBERO.DTM.BusinessObject;
using SELBERO.DTM.General;
using SELBERO.DTM.Printing;
using Xunit;

namespace Tests
{
    public class DtmTests
    {
        [Fact]
        public void Messages_and_labels_come_from_the_label_file_with_fill_text()
        {
            Pump pump = new Pump();
            // The fill text is split on '|' across the message's placeholders. An unknown message,
            // label or language string comes back wrapped in '#'.
            Assert.Equal("Pump A saved to disk", pump.Bo.GetLangStringMsg("MsgSaved", "Pump A|disk"));
            Assert.Equal("#Unknown message: MsgNone#", pump.Bo.GetLangStringMsg("MsgNone", ""));
            Assert.Equal("Flow", pump.Bo.GetLangString("VarFlow", "x"));
            Assert.Equal("#Nothing#", pump.Bo.GetLangString("Nothing", "Nothing"));
            Assert.Equal("CSV files", ToolFunctions.GetLabel(pump.Dtm.Resource, "frmExport", "FilterCsv", "csv", "", false));
            // A missing label falls back to the given default, with its %s1 filled from "1".
            Assert.Equal("default 1", ToolFunctions.GetLabel(pump.Dtm.Resource, "frmExport", "Missing", "default %s1", "1", false));
            Assert.Equal("#VarNone#", pump.Dtm.Resource.GetLabel("VarNone"));

            // Both the business object and ToolFunctions add to the frame's error list in call
            // order, each with its message text in front.
            pump.Bo.ErrorMessage("MsgReadError", "timeout");
            ToolFunctions.ShowErrorMessage(pump.Dtm, "MsgWriteError", "busy");
            Assert.Equal(new[] { "Reading from the device failed: timeout", "Writing to the device failed: busy" }, pump.Frame.ErrorMessages);
        }

        [Fact]
        public void Language_comes_from_the_data_path_else_from_the_framework()
        {
            PumpDtm dtm = new Pump().Dtm;
            Assert.Equal("de", dtm.GetLangStringFromLangId(1031));
            Assert.Equal("fr", dtm.GetLangStringFromLangId(1036));
        }

        [Fact]
        public void Frame_windows_and_release()
        {
            Pump pump = new Pump();
            Assert.Same(pump.Frame, pump.Dtm.FDTContainer);
            // Both calls reach the frame as function calls that carry their function ids, in call
            // order.
            Assert.True(pump.Bo.OpenModalDialog(3));
            Assert.True(pump.Bo.OpenWindow(4));
            Assert.Contains("func:functionId=\"3\"", pump.Frame.FunctionCalls[0]);
            Assert.Contains("func:functionId=\"4\"", pump.Frame.FunctionCalls[1]);

            // Clearing after release happens later, so it is polled. Once the DTM is released,
            // PrepareToRelease returns false.
            Assert.True(pump.Dtm.PrepareToRelease());
            Assert.True(Pump.WaitFor(() => pump.Bo.DeviceDescriptorList == null && pump.Bo.Validator == null));
            Assert.True(Pump.WaitFor(() => !pump.Dtm.PrepareToRelease()));
        }

        [Fact]
        public void Tag_and_addresses_reach_the_parameter_and_the_bus_address()
        {
            Pump pump = new Pump();
            // Each of the two writes changes the parameter once. The address byte 5 becomes the
            // text "5" and also the bus address.
            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarTag, "PUMP-7");
            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarAddress, (byte)5);
            Assert.Equal("PUMP-7", pump.Dtm.Parameter.Tag);
            Assert.Equal("5", pump.Dtm.Parameter.Address);
            Assert.Equal((byte)5, pump.Dtm.Comm.BusAddress);
            Assert.Equal(2, pump.Frame.ParameterChanges);

            // An imported topology sets the tag, and its master-slave bus address 3 becomes the
            // bus address. The slave address stays 5, and there is no user address variable.
            Assert.True(pump.Bo.ImportVariables(new XmlSeeker("<FDT xmlns='x-schema:DTMParameterSchema.xml' xmlns:fdt='x-schema:FDTDataTypesSchema.xml'>"
                + "<DtmDevice fdt:tag='PUMP-9'><BusInformation><MasterSlaveBus busAddress='3'/></BusInformation></DtmDevice></FDT>"), EXPORT.TOPOLOGY));
            Assert.Equal("PUMP-9", pump.Bo.GetExtensionVar(enumExtensionVariable.FdtTagName).Value);
            Assert.Equal("PUMP-9", pump.Dtm.Parameter.Tag);
            Assert.Equal("3", pump.Dtm.Parameter.MasterSlaveAddress);
            Assert.Equal(3, pump.Dtm.Comm.BusAddress);
            Assert.Equal((byte)5, pump.Bo.GetExtensionVar(enumExtensionVariable.SlaveAddress).Value);
            Assert.Null(pump.Bo.GetExtensionVar(enumExtensionVariable.UserAddress));

            // OnTagChanged copies the given variable's value to the parameter tag, even for a
            // variable built outside the business object.
            CWGenericDataType tag = new CWGenericDataType("VarTag", "PUMP-X", "", PERSISTENT.PERSISENT_NO);
            pump.Bo.OnTagChanged(tag);
            Assert.Equal("PUMP-X", pump.Dtm.Parameter.Tag);
        }

        [Fact]
        public void Documentation_holds_the_device_the_labels_and_the_valid_variables()
        {
            Pump pump = new Pump();
            // The print XML holds the device header, the variables grouped by menu with display
            // value and descriptor, units, and mode as its enumeration text. Raw data is left out,
            // and the result must parse as XML.
            string xml = pump.Bo.GetPrintMenu("MenuRoot").GetPrintXml(pump.Dtm);
            Assert.Contains("title=\"Pump A\"", xml);
            Assert.Contains("vendor=\"SELBERO\" version=\"1.0.0\" date=\"2024-05-01\" descriptor=\"Example pump\"", xml);
            Assert.Contains("<DocumentVariables fdt:name=\"Process\">", xml);
            Assert.Contains("fdt:name=\"Flow\"  fdt:display=\"12.5\"  fdt:descriptor=\"Flow through the pump\"", xml);
            Assert.Contains("name=\"l/min\"", xml);
            Assert.Contains("fdt:display=\"Manual\"", xml);
            Assert.DoesNotContain("Raw data", xml);
            Assert.Null(pump.Bo.GetPrintMenu("MenuNone"));
            new System.Xml.XmlDocument().LoadXml(xml);

            // Disposing a root menu also disposes the sub nodes added to it.
            PrintRootMenu root = new PrintRootMenu(pump.Bo.Tracer, "MenuRoot");
            PrintMenu process = new PrintMenu(pump.Bo.Tracer, "MenuProcess");
            root.AddSubNode(process);
            root.Dispose();
            Assert.True(process.IsDisposed);
        }
    }
}
