/*
 * Tests that read a device list file into DeviceDescriptorList and DeviceDescriptor and save a
 * descriptor back as XML. The file is written to a new temporary folder. It is read once keeping
 * only active devices and once keeping all of them. Saved descriptors are parsed again to check
 * the round trip, and a missing folder is read to check the empty case.
 */
using System.IO;
using System.Text;
using System.Xml;
using SELBERO.DTM.DeviceDescription;
using Xunit;

namespace Tests
{
    public class DeviceCatalogueTests
    {
        [Fact]
        public void Devicelist_is_read_into_descriptors_and_saved_back()
        {
            string path = Path.Combine(Path.GetTempPath(), "catalogue-" + Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            // Four devices: Pump A and Pump B are active, Old pump is inactive, and Pump C is
            // inactive and has no ID attribute.
            File.WriteAllText(Path.Combine(path, "Devicelist.xml"),
                "<DEVICELIST>" +
                "<DEVICE ID='' Name='Pump A' DevicePartnumber='PA-1' DefValues='a.txt' RangeValues='a.xml' Active='1' Vendor='Acme' VersionDate='2024-05-01' Group='Pumps'/>" +
                "<DEVICE ID='' Name='Pump B' DefValues='b.txt' Active='1'/>" +
                "<DEVICE ID='' Name='Old pump' Active='0'/>" +
                "<DEVICE Name='Pump C' DefValues='c.txt' Active='0'/>" +
                "</DEVICELIST>");

            // A null file name reads the same Devicelist.xml as the explicit name. With true, only
            // Active='1' entries are kept, so the inactive Old pump is not found by name.
            using (DeviceDescriptorList active = new DeviceDescriptorList(path, null, true))
            using (DeviceDescriptorList all = new DeviceDescriptorList(path, "Devicelist.xml", false))
            {
                Assert.Equal(new[] { "Pump A", "Pump B" }, active.GetDeviceNameList());
                Assert.Equal(4, all.Count);
                Assert.Null(active.GetDescriptionByName("Old pump"));
                Assert.Null(active.GetDescriptionByName("Unknown"));

                DeviceDescriptor pump = active.GetDescriptionByName("Pump A");
                Assert.Equal("PA-1", pump.DevicePartnumber);
                // DefValues and RangeValues are resolved against the data path, while saving
                // writes the bare file names back.
                Assert.Equal(Path.Combine(path, "a.txt"), pump.DefFilename);
                Assert.Equal(Path.Combine(path, "a.xml"), pump.RangeFilename);
                Assert.Equal("Acme", pump.Vendor);
                Assert.Equal("Pumps", pump.Group);
                Assert.Equal(2024, pump.VersionDate.Value.Year);

                XmlElement saved = Saved(pump);
                DeviceDescriptor reread = new DeviceDescriptor(saved, path, "");
                Assert.Equal("Pump A", reread.DeviceName);
                Assert.Equal("2024-05-01", saved.GetAttribute("VersionDate"));
                Assert.Equal("a.txt", saved.GetAttribute("DefValues"));

                // a device without an ID keeps its files in the data path after saving and reading it again
                Assert.Equal(Path.Combine(path, "c.txt"), new DeviceDescriptor(Saved(all.GetDescriptionByName("Pump C")), path).DefFilename);
            }
            // A folder that does not exist gives an empty list rather than an exception.
            Assert.Equal(0, new DeviceDescriptorList(Path.Combine(path, "missing"), null, true).Count);
        }

        /// <summary>
        /// Saves through an XmlTextWriter and parses the text, so the tests can read the saved
        /// attributes and build a new descriptor from them.
        /// </summary>
        private static XmlElement Saved(DeviceDescriptor descriptor)
        {
            StringBuilder saved = new StringBuilder();
            using (XmlTextWriter writer = new XmlTextWriter(new StringWriter(saved)))
            {
                descriptor.Save(writer);
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(saved.ToString());
            return doc.DocumentElement;
        }
    }
}
