/*
 * Tests of the DTM's instance and device data access over FDT item-list XML. They cover listing,
 * reading selections, and writing with errors per item. They also cover asynchronous requests
 * answered through the frame, cancelling a queued request, and answers after release. Select and
 * Items build the request XML, and Answer flattens each response into one comparable line.
 */
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using CodeWrights.JobManager;
using Example;
using Xunit;

namespace Tests
{
    public class DataAccessTests
    {
        /// <summary>
        /// Default namespace and fdt prefix for every request; Answer queries the same two schema
        /// namespaces.
        /// </summary>
        private const string Head = "<FDT xmlns='x-schema:DTMItemListSchema.xml' xmlns:fdt='x-schema:FDTDataTypesSchema.xml'>";

        /// <summary>Writes flow as binary data, which the DTM does not take.</summary>
        private const string BinaryFlow = Head + "<DtmItemList><DtmItem fdt:id='1'><fdt:Variant><fdt:BinaryData binary='00'/></fdt:Variant></DtmItem></DtmItemList></FDT>";

        /// <summary>
        /// One DtmItemSelection per id; with no ids the selection list is empty.
        /// </summary>
        private static string Select(params string[] ids)
        {
            string xml = Head + "<DtmItemSelectionList>";
            foreach (string id in ids) xml += "<DtmItemSelection fdt:id='" + id + "'/>";
            return xml + "</DtmItemSelectionList></FDT>";
        }

        /// <summary>
        /// Each entry is "id=value". The value goes into a NumberData number attribute even when it
        /// is not numeric, such as "2=seven", which the write tests use to get Invalid value.
        /// </summary>
        private static string Items(params string[] values)
        {
            string xml = Head + "<DtmItemList>";
            foreach (string value in values)
            {
                string[] parts = value.Split('=');
                xml += "<DtmItem fdt:id='" + parts[0] + "'><fdt:Variant><fdt:NumberData number='" + parts[1] + "'/></fdt:Variant></DtmItem>";
            }
            return xml + "</DtmItemList></FDT>";
        }

        /// <summary>The answer's items: "id=value" for a value, "id:error" for an item error.</summary>
        private static string Answer(string xml)
        {
            List<string> items = new List<string>();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("x", "x-schema:DTMItemListSchema.xml");
            ns.AddNamespace("fdt", "x-schema:FDTDataTypesSchema.xml");
            foreach (XmlElement item in doc.SelectNodes("//x:DtmItem", ns))
            {
                // A value is a number attribute one or two levels below the item, and an item
                // error carries its text in fdt:descriptor. The attribute's LocalName chooses "="
                // for a value and ":" for an error.
                XmlNode value = item.SelectSingleNode("*/@number|*/*/@number|*/*/@fdt:descriptor", ns);
                items.Add(item.GetAttribute("fdt:id") + (value.LocalName == "number" ? "=" : ":") + value.Value);
            }
            // Item-list answers hold DtmItemInfo entries, which are flattened as id, data type,
            // write access and label.
            foreach (XmlElement info in doc.SelectNodes("//x:DtmItemInfo", ns))
            {
                items.Add(info.GetAttribute("fdt:id") + " " + info.GetAttribute("fdt:dataType") + " " + info.GetAttribute("fdt:writeAccess") + " " + info.GetAttribute("label"));
            }
            return string.Join(", ", items);
        }

        [Fact]
        public void Instance_data_is_listed_read_and_written()
        {
            Pump pump = new Pump();
            // Instance data lists flow, low and the read-only measured. Unknown id 99 gets an
            // error item while 1 and 2 are still answered.
            Assert.Equal("1 float 1 Flow, 2 int 1 Low, 12 float 0 Measured", Answer(pump.Dtm.GetItemList()));
            Assert.Equal("1=12.5, 2=10, 99:Variable id not found", Answer(pump.Dtm.Read(Select("1", "2", "99"))));
            // A write answers each item in request order: accepted values are echoed, while
            // read-only 12 and unknown 99 get errors. The rejected "seven" does not stop 1=33.5,
            // and the binary flow is refused, so flow stays 33.5 and measured stays 0.
            Assert.Equal("1=33.5, 2=7, 12:Variable is readonly, 99:Variable id not found",
                Answer(pump.Dtm.Write(Items("1=33.5", "2=7", "12=4", "99=1"))));
            Assert.Equal("2:Invalid value, 1=33.5", Answer(pump.Dtm.Write(Items("2=seven", "1=33.5"))));
            Assert.Equal("1:Invalid value", Answer(pump.Dtm.Write(BinaryFlow)));
            Assert.Equal(33.5f, pump.Value(PumpBo.VarFlow));
            Assert.Equal(7, pump.Value(PumpBo.VarLow));
            Assert.Equal(0f, pump.Value(PumpBo.VarMeasured));
            // An empty selection gives an empty string rather than an answer document.
            Assert.Equal("", pump.Dtm.Read(Select()));
        }

        [Fact]
        public void Device_data_requests_are_answered_through_the_frame()
        {
            // Device data lists high in place of low, so id 2 is unknown here while 3 is readable
            // and writable. The answers arrive later and are fetched from the frame by request id.
            Pump pump = new Pump();
            pump.Dtm.ItemListRequest("list");
            pump.Dtm.ReadRequest("read", Select("3", "12", "2"));
            pump.Dtm.WriteRequest("write", Items("1=x", "3=70", "12=1"));
            pump.Dtm.WriteRequest("binary", BinaryFlow);
            Assert.Equal("1 float 1 Flow, 3 int 1 High, 12 float 0 Measured", Answer(pump.Frame.WaitForResponse("list", 5000)));
            Assert.Equal("3=90, 12=0, 2:Variable id not found", Answer(pump.Frame.WaitForResponse("read", 5000)));
            Assert.Equal("1:Invalid value, 3=70, 12:Variable is readonly", Answer(pump.Frame.WaitForResponse("write", 5000)));
            Assert.Equal("1:Invalid value", Answer(pump.Frame.WaitForResponse("binary", 5000)));
            Assert.Equal(70, pump.Value(PumpBo.VarHigh));
        }

        [Fact]
        public void A_cancelled_request_is_not_answered_and_a_released_DTM_answers_empty()
        {
            Pump pump = new Pump();
            ManualResetEvent gate = new ManualResetEvent(false);
            // The held job blocks the job manager, so the read stays queued and can be cancelled;
            // an unknown id cannot be cancelled.
            pump.Dtm.JobManager.QueueJob(new clsAsyncJob(0, "hold", (job, synchronous) => gate.WaitOne()));
            pump.Dtm.ReadRequest("cancelled", Select("1"));
            Assert.True(pump.Dtm.CancelRequest("cancelled"));
            Assert.False(pump.Dtm.CancelRequest("unknown"));
            pump.Dtm.ItemListRequest("after");
            gate.Set();
            // Once the gate opens, the later request is answered and the cancelled one never is.
            Assert.NotNull(pump.Frame.WaitForResponse("after", 5000));
            Assert.Null(pump.Frame.WaitForResponse("cancelled", 0));

            // After PrepareToRelease has cleared the descriptor list, each kind of request is
            // answered with an empty string.
            pump.Dtm.PrepareToRelease();
            Assert.True(Pump.WaitFor(() => pump.Bo.DeviceDescriptorList == null));
            pump.Dtm.ItemListRequest("released");
            pump.Dtm.ReadRequest("released read", Select("1"));
            pump.Dtm.WriteRequest("released write", Items("1=5"));
            Assert.Equal("", pump.Frame.WaitForResponse("released", 0));
            Assert.Equal("", pump.Frame.WaitForResponse("released read", 0));
            Assert.Equal("", pump.Frame.WaitForResponse("released write", 0));
        }
    }
}
