/*
 * Tests of cyclic reading of the measured value. Reading runs while online with a GUI open. It
 * stops when a count-down ends, when no GUI is open, when the DTM is offline, and after a Download
 * block ends with user cancel, until a new download request. A reader made with its last argument
 * true reads even without a GUI. Follows changes the device value and polls the WRITE set, so
 * false means the value was not followed within the timeout.
 */
using CWBaseDefinitions;
using CWGenericBase;
using Example;
using SELBERO.DTM.Communication;
using StandIns;
using Xunit;

namespace Tests
{
    public class CyclicReadingTests
    {
        /// <summary>True when the measured value follows the device to the new value within the time (ms).</summary>
        private static bool Follows(Pump pump, DeviceChannel device, string value, int timeout = 5000)
        {
            device["measured"] = value;
            // The string form of the WRITE value is compared with the device text, so "4.5"
            // matches a float that formats back to "4.5".
            return Pump.WaitFor(() => value == pump.Bo.GetObject(DATASET.WRITE, PumpBo.VarMeasured).String, timeout);
        }

        [Fact]
        public void The_measured_value_is_read_while_online_and_a_gui_is_open_until_the_count_down_ends()
        {
            Pump pump = new Pump();
            DeviceChannel device = Program.Device("Pump A");
            Assert.True(pump.Connect(device));
            string gui = pump.Frame.OpenGui(1);
            Assert.True(Follows(pump, device, "4.5"));
            Assert.True(Follows(pump, device, "5.5"));

            int changes = 0;
            pump.Bo.MeasuredReader.EnabledChanged += (sender, e) => changes++;
            // After the count-down of 2, the reader disables itself and raises EnabledChanged
            // once, and later device changes are not followed.
            pump.Bo.MeasuredReader.StartCountDownRead(2);
            Assert.True(Pump.WaitFor(() => changes == 1));
            Assert.False(pump.Bo.MeasuredReader.Enabled);
            Assert.False(Follows(pump, device, "6.5", 500));

            pump.Frame.CloseGui(gui);
            pump.Dtm.ReleaseCommunication();
        }

        [Fact]
        public void No_reading_without_a_gui_or_offline_or_during_a_cancelled_download()
        {
            Pump pump = new Pump();
            DeviceChannel device = Program.Device("Pump A");
            Assert.True(pump.Connect(device));
            Assert.False(Follows(pump, device, "1.5", 500));
            string gui = pump.Frame.OpenGui(1);
            Assert.True(Follows(pump, device, "2.5"));

            // A Download block that ends with user cancel stops reading. The following download
            // request starts reading again.
            pump.Bo.OnTransactionBlockStateChange(new TransactionBlock(null, pump.Bo, TRANSACTION_TYPE.TRANS_READ_PRIMARYLINK,
                TRANSACTION_PRIORITY.NORMAL, TBLOCK_ATTRIBUTES.NONE, "", "Download"), TBLOCK_STATE.TBLOCK_COMPLETED_WITH_USER_CANCEL);
            Assert.False(Follows(pump, device, "3.5", 500));
            Assert.True(pump.Dtm.Comm.DownloadRequest("download", ""));
            Assert.True(Follows(pump, device, "4.5"));

            // Closing the last GUI stops reading, opening one starts it again, and Disconnect
            // stops it even with a GUI open.
            pump.Frame.CloseGui(gui);
            Assert.False(Follows(pump, device, "5.5", 500));
            pump.Frame.OpenGui(1);
            Assert.True(Follows(pump, device, "6.5"));
            pump.Dtm.Comm.Disconnect();
            Assert.False(Follows(pump, device, "7.5", 500));
            pump.Dtm.ReleaseCommunication();
        }

        [Fact]
        public void With_abort_on_timeout_it_reads_without_a_gui()
        {
            Pump pump = new Pump();
            // With its last argument true, this reader follows the device without any GUI open.
            // The using block disposes the reader after release.
            using (new CyclicCmdReader(pump.Dtm, pump.Bo.GetCmd("Measured"), 50, true))
            {
                DeviceChannel device = Program.Device("Pump A");
                Assert.True(pump.Connect(device));
                Assert.True(Follows(pump, device, "8.5"));
                pump.Dtm.ReleaseCommunication();
            }
        }
    }
}
