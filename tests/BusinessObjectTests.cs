/*
 * Tests of the pump business object that the Pump helper builds. They cover which device
 * descriptor and defaults it loads, and how GUI writes change the status and the change flag. They
 * also cover how values return to their defaults, and how a reset with a message waits for a
 * Yes/No answer. Each test builds its own Pump, so the tests share no state.
 */
using System.Windows.Forms;
using CWBaseDefinitions;
using Example;
using Xunit;

namespace Tests
{
    public class BusinessObjectTests
    {
        [Fact]
        public void InitializeDataSet_takes_the_named_device_else_the_first_with_its_defaults()
        {
            // Pump B is in the device list, so its part number and its default flow of 10 are used
            // instead of Pump A's.
            Pump named = new Pump("Pump B");
            Assert.Equal("PB-200", named.Bo.DeviceDescriptor.DevicePartnumber);
            Assert.Equal(10f, named.Value(PumpBo.VarFlow));
            Assert.NotNull(named.Bo.Validator);

            // Pump Z is not listed, so the first listed device, Pump A, is used with its defaults.
            // For example, flow is 12.5, and GetVariableDefaultValue returns it as the text
            // "12.5".
            Pump unknown = new Pump("Pump Z");
            Assert.Equal("Pump A", unknown.Bo.DeviceDescriptor.DeviceName);
            Assert.Equal(12.5f, unknown.Value(PumpBo.VarFlow));
            Assert.Equal((byte)2, unknown.Value(PumpBo.VarMode));
            Assert.Equal("beta", unknown.Value(PumpBo.VarText));
            Assert.Equal("12.5", unknown.Bo.GetVariableDefaultValue("VarFlow"));
            Assert.Equal(new[] { "Pump A", "Pump B" }, unknown.Bo.DeviceDescriptorList.GetDeviceNameList());
        }

        [Fact]
        public void Defaults_and_change_state()
        {
            Pump pump = new Pump();
            PumpBo bo = pump.Bo;
            Assert.False(bo.DeviceParameterChanged());
            // After the GUI writes, DeviceParameterChanged turns from false to true and the
            // written flow carries OBJECT_WRITTEN.
            Assert.True(bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarFlow, 30f));
            Assert.True(bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarText, "alpha"));
            Assert.True(bo.DeviceParameterChanged());
            Assert.Equal(OBJECT_STATUS.OBJECT_WRITTEN, bo.GetObject(DATASET.WRITE, PumpBo.VarFlow).Status);

            // Setting one variable to its default brings flow back to 12.5.
            // ResetAllValuesToDefault with an empty message resets everything without asking and
            // returns true.
            bo.SetVariableToDefault(bo.GetObject(DATASET.WRITE, PumpBo.VarFlow));
            Assert.Equal(12.5f, pump.Value(PumpBo.VarFlow));
            Assert.True(bo.ResetAllValuesToDefault(""));
            Assert.Equal("beta", pump.Value(PumpBo.VarText));

            // FillBoValue sets the value but leaves the status at OBJECT_DATA_TO_BE_WRITTEN rather
            // than OBJECT_WRITTEN. An unknown variable id such as 99 makes WriteGUIValue return
            // false.
            bo.FillBoValue(PumpBo.VarLow, false, 15);
            Assert.Equal(15, pump.Value(PumpBo.VarLow));
            Assert.Equal(OBJECT_STATUS.OBJECT_DATA_TO_BE_WRITTEN, bo.GetObject(DATASET.WRITE, PumpBo.VarLow).Status);
            Assert.False(bo.WriteGUIValue(DATASET.WRITE, 99, 1));
        }

        [Fact]
        public void ResetAllValuesToDefault_with_a_message_asks_first()
        {
            Pump pump = new Pump();
            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarFlow, 30f);
            // WithDialog answers the confirmation box. No makes the reset return false and keeps
            // flow at 30, while Yes resets flow to the default 12.5.
            Assert.False(Pump.WithDialog(() => pump.Bo.ResetAllValuesToDefault("MsgReset"), box => box.DialogResult = DialogResult.No));
            Assert.Equal(30f, pump.Value(PumpBo.VarFlow));
            Assert.True(Pump.WithDialog(() => pump.Bo.ResetAllValuesToDefault("MsgReset"), box => box.DialogResult = DialogResult.Yes));
            Assert.Equal(12.5f, pump.Value(PumpBo.VarFlow));
        }
    }
}
