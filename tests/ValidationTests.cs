/*
 * Tests the pump's validation rules. A request written to VarValidation as
 * "n:name=value|name=value" is judged by its first variable, and the later pairs give the values
 * it is checked against. VarLastFail then reads "name:+" or "name:-". A rejected value may be
 * answered by writing "UPDATE:name=value" back to VarValidation.
 */
using System.Collections.Generic;
using CWBaseDefinitions;
using Example;
using Xunit;

namespace Tests
{
    public class ValidationTests
    {
        [Fact]
        public void A_value_out_of_range_is_answered_with_the_adjusted_value_and_the_rules_message()
        {
            Pump pump = new Pump();
            List<string> answers = new List<string>();
            // The delegate records every string VarValidation takes, including the answer written
            // back.
            pump.Bo.GetObject(DATASET.WRITE, PumpBo.VarValidation).AddDelegate(changed => answers.Add(changed.String));

            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarValidation, "7:VarFlow=150");

            Assert.Contains("UPDATE:VarFlow=100", answers);
            Assert.Equal("VarFlow:-", pump.Value(PumpBo.VarLastFail));
            Assert.Equal(new[] { "150 is outside the range of Flow (0.0 .. 50.0)" }, pump.Frame.ErrorMessages);
        }

        /// <summary>
        /// In "VarSetpoint=5|VarMode=2|VarLow=10|VarHigh=90" the setpoint must lie between 10 and
        /// 90. So 50 passes, while 5 and 95 fail without an update; other rules answer with an
        /// adjusted value.
        /// </summary>
        [Theory]
        [InlineData("VarFlow=30", "VarFlow:+", null)]
        [InlineData("VarFlow=0", "VarFlow:+", null)]
        [InlineData("VarFlow=55", "VarFlow:-", "UPDATE:VarFlow=0")]
        [InlineData("VarLow=85|VarHigh=90", "VarLow:+", null)]
        [InlineData("VarLow=88|VarHigh=90", "VarLow:-", "UPDATE:VarLow=85")]
        [InlineData("VarHigh=15|VarLow=10", "VarHigh:+", null)]
        [InlineData("VarHigh=12|VarLow=10", "VarHigh:-", "UPDATE:VarHigh=15")]
        [InlineData("VarHigh=0|VarLow=10", "VarHigh:+", null)]
        [InlineData("VarSetpoint=5|VarMode=1", "VarSetpoint:+", null)]
        [InlineData("VarSetpoint=50|VarMode=2|VarLow=10|VarHigh=90", "VarSetpoint:+", null)]
        [InlineData("VarSetpoint=5|VarMode=2|VarLow=10|VarHigh=90", "VarSetpoint:-", null)]
        [InlineData("VarSetpoint=95|VarMode=2|VarLow=10|VarHigh=90", "VarSetpoint:-", null)]
        [InlineData("VarText=beta", "VarText:+", null)]
        [InlineData("VarText=gamma", "VarText:-", null)]
        [InlineData("VarUnknown=1", "VarUnknown:-", null)]
        public void Each_rule_accepts_or_adjusts(string request, string lastFail, string update)
        {
            Pump pump = new Pump();
            List<string> answers = new List<string>();
            pump.Bo.GetObject(DATASET.WRITE, PumpBo.VarValidation).AddDelegate(changed => answers.Add(changed.String));

            pump.Bo.WriteGUIValue(DATASET.WRITE, PumpBo.VarValidation, "1:" + request);

            Assert.Equal(lastFail, pump.Value(PumpBo.VarLastFail));
            Assert.Equal(update, answers.Find(answer => answer.StartsWith("UPDATE:")));
            // Each rejection of a known variable adds exactly one error message; an unknown
            // variable fails without one.
            Assert.Equal(lastFail.EndsWith("-") && !request.StartsWith("VarUnknown"), pump.Frame.ErrorMessages.Length == 1);
        }
    }
}
