/*
 * Tests that a pump DTM's data can be exported to csv, txt and xml files and imported back, both
 * by path and through the file dialogs. The tests also check that a file from another device, with
 * no device name or with the wrong root element is refused, and that writing to a missing folder
 * fails. The constructor gives each test instance its own temporary folder. Changed builds a pump
 * whose values differ from the defaults. Data wraps a pump's business object for export and
 * import, and ThroughDialog answers the dialog that the parameterless calls open.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CWBaseDefinitions;
using Example;
using SELBERO.DTM.BusinessObject;
using Xunit;

namespace Tests
{
    public class ExportImportTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test writes into its own randomly
        /// named folder.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "export-" + Path.GetRandomFileName());

        public ExportImportTests()
        {
            Directory.CreateDirectory(m_Folder);
            // Mono's file dialog falls back to the desktop folder when its last folder is gone, and refuses Save / Open while that is missing.
            Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory));
        }

        private static ExportImportDeviceData Data(Pump pump)
        {
            return new ExportImportDeviceData(pump.Bo.Tracer, pump.Bo);
        }

        /// <summary>A pump with values other than the defaults, and raw data.</summary>
        private static Pump Changed()
        {
            Pump pump = new Pump();
            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarFlow, 33.75f);
            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarMode, (byte)0);
            // The raw variable holds two lines; export writes one VarRaw row per line, and import
            // returns them with a newline after each, as "0A 0B\n0C 0D\n".
            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarRaw, "0A 0B\n0C 0D");
            // Quotes and a newline test how each format escapes text; txt keeps only the first
            // line, as the dialog test asserts.
            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarText, "say \"hi\"\nbye");
            return pump;
        }

        /// <summary>Fills in the file dialog: its file type (1 csv, 2 txt, 3 xml) and name, then presses Save or Open.</summary>
        private static bool ThroughDialog(string file, int type, System.Func<bool> call)
        {
            return Pump.WithDialog(call, dialog =>
            {
                // The exact type check drops controls derived from ComboBox; the first remaining
                // box is the file type and the second the file name, so type 1..3 becomes index
                // 0..2.
                ComboBox[] boxes = dialog.Controls.OfType<ComboBox>().Where(box => box.GetType() == typeof(ComboBox)).ToArray();
                boxes[0].SelectedIndex = type - 1;
                boxes[1].Text = file;
                // Matching either caption lets one helper serve both the save and the open dialog.
                dialog.Controls.OfType<Button>().First(button => button.Text == "Save" || button.Text == "Open").PerformClick();
            });
        }

        [Fact]
        public void Export_by_name_to_each_format_and_read_the_txt_back()
        {
            Pump pump = Changed();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a decimal comma, yet the files are expected to hold "33.75", so
            // the export must not depend on the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(Data(pump).ExportToFile(Path.Combine(m_Folder, "pump.csv"), enumExportType.UseExtension, "VarRaw"));
                // An explicit Txt type wins over the .dat extension, while UseExtension picks csv
                // or xml from the file name.
                Assert.True(Data(pump).ExportToFile(Path.Combine(m_Folder, "pump.dat"), enumExportType.Txt, "VarRaw"));
                Assert.True(Data(pump).ExportToFile(Path.Combine(m_Folder, "pump.xml"), enumExportType.UseExtension, "VarRaw"));
            }
            finally
            {
                // Restored in finally so a failing export cannot leave the culture changed for
                // other tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            string[] csv = File.ReadAllLines(Path.Combine(m_Folder, "pump.csv"));
            // Row 1 is not checked; rows 0, 2 and 3 are the device name, the raw variable name and
            // the first value.
            Assert.Equal(new[] { "\"#DEVICE#\",\"Pump A\"", "\"#RAW#\",\"VarRaw\"", "\"VarFlow\",\"33.75\"" }, new[] { csv[0], csv[2], csv[3] });
            Assert.Equal(new[] { "\"VarRaw\",\"0A 0B\"", "\"VarRaw\",\"0C 0D\"" }, csv.Skip(csv.Length - 2));
            string[] txt = File.ReadAllLines(Path.Combine(m_Folder, "pump.dat"));
            // VarLow=10 shows that unchanged default values are exported as well.
            Assert.Equal(new[] { "#DEVICE#=Pump A", "#RAW#=VarRaw", "VarFlow=33.75", "VarLow=10" }, new[] { txt[0], txt[2], txt[3], txt[4] });
            string xml = File.ReadAllText(Path.Combine(m_Folder, "pump.xml"));
            Assert.Contains("<DtmData device=\"Pump A\"", xml);
            Assert.Contains("<Item name=\"VarFlow\" label=\"Flow\" unit=\"l/min\">33.75</Item>", xml);
            Assert.Contains("<Item name=\"VarRaw\" label=\"Raw data\">0C 0D</Item>", xml);

            Pump other = new Pump();
            // Importing by path needs no dialog; the last two arguments are left empty.
            Assert.True(Data(other).ImportFromFile(Path.Combine(m_Folder, "pump.dat"), "VarRaw", "", ""));
            Assert.Equal(33.75f, other.Value(PumpBo.VarFlow));
            Assert.Equal((byte)0, other.Value(PumpBo.VarMode));
            Assert.Equal("0A 0B\n0C 0D\n", other.Value(PumpBo.VarRaw));
        }

        [Fact]
        public void Export_and_import_through_the_file_dialogs()
        {
            Pump pump = Changed();
            string[] files = { Path.Combine(m_Folder, "dialog.csv"), Path.Combine(m_Folder, "dialog.txt"), Path.Combine(m_Folder, "dialog.xml") };
            for (int type = 1; type <= 3; type++)
            {
                Assert.True(ThroughDialog(files[type - 1], type, () => Data(pump).ExportToFile("VarRaw")));
                Pump other = new Pump();
                Assert.True(ThroughDialog(files[type - 1], type, () => Data(other).ImportFromFile(rawvariablename: "VarRaw")));
                Assert.Equal(33.75f, other.Value(PumpBo.VarFlow));
                Assert.Equal((byte)0, other.Value(PumpBo.VarMode));
                Assert.Equal("0A 0B\n0C 0D\n", other.Value(PumpBo.VarRaw));
                // Only the txt file (type 2) loses the text after the newline.
                Assert.Equal(type == 2 ? "say \"hi\"" : "say \"hi\"\nbye", other.Value(PumpBo.VarText));
                Assert.Empty(other.Frame.ErrorMessages);
            }

            // The file was written for "Pump A", so this pump must refuse it, keep its default
            // flow of 10 and report exactly one message.
            Pump pumpB = new Pump("Pump B");
            Assert.False(ThroughDialog(files[0], 1, () => Data(pumpB).ImportFromFile(rawvariablename: "VarRaw")));
            Assert.Equal(10f, pumpB.Value(PumpBo.VarFlow));
            Assert.Equal(new[] { "The file " + files[0] + " could not be loaded: Devicename Pump A invalid" }, pumpB.Frame.ErrorMessages);
        }

        [Fact]
        public void Files_without_a_device_or_root_are_refused_and_bad_paths_fail()
        {
            Pump pump = new Pump();
            string csv = Path.Combine(m_Folder, "nodevice.csv");
            File.WriteAllText(csv, "\"VarFlow\",\"1\"\n");
            string xml = Path.Combine(m_Folder, "other.xml");
            File.WriteAllText(xml, "<Other/>");
            Assert.False(ThroughDialog(csv, 1, () => Data(pump).ImportFromFile()));
            Assert.False(ThroughDialog(xml, 3, () => Data(pump).ImportFromFile()));
            // A missing file returns false but adds no message, since only the two messages below
            // are expected.
            Assert.False(Data(pump).ImportFromFile(Path.Combine(m_Folder, "none.txt"), "", "", ""));
            Assert.Equal(new[] { "The file " + csv + " could not be loaded: Devicename not found",
                "The file " + xml + " could not be loaded: Rootelement DtmData not found" }, pump.Frame.ErrorMessages);
            // After the refused imports, the flow still has the value of a freshly created pump.
            Assert.Equal(12.5f, pump.Value(PumpBo.VarFlow));

            ExportImportDeviceData data = Data(pump);
            Assert.False(data.ExportToFile(Path.Combine(m_Folder, "missing", "pump.csv"), enumExportType.Csv));
            // The failed write returns false and keeps the exception in LastWriteException.
            Assert.IsType<DirectoryNotFoundException>(data.LastWriteException);
        }
    }
}
