/*
 * Script actions for a bench power supply: two set its output voltage or current limit, and two
 * read back the measured voltage or current into the TestItem. Each looks up the
 * TestPowerSupplyUnit named by Device and aborts the run if none is defined.
 */
using System;
using System.Xml.Serialization;

namespace EldaRix.Test
{
    [XmlType("setPSUVoltage")]
    public class SetPSUVoltageAction : TestScriptAction
    {
        [XmlAttribute("volts")]
        public double Volts;

        /// <summary>
        /// Sends the XML volts value unchanged and records nothing on the item, so this step sets
        /// neither a result nor a status.
        /// </summary>
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var psu = procedure.GetTestEquipment<Test.Equipment.TestPowerSupplyUnit>(this.Device);
            if (null == psu)
                throw new TestAbortException(string.Format("PSU {0} not defined.", this.Device));

            psu.SetVoltage(Volts);
        }
    }

    [XmlType("setPSUCurrentLimit")]
    public class SetPSUCurrentLimitAction : TestScriptAction
    {
        [XmlAttribute("amps")]
        public double Amps;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var psu = procedure.GetTestEquipment<Test.Equipment.TestPowerSupplyUnit>(this.Device);
            if (null == psu)
                throw new TestAbortException(string.Format("PSU {0} not defined.", this.Device));

            // Like the voltage action, this sets only the limit and leaves the item untouched.
            psu.SetCurrentLimit(Amps);
        }
    }

    [XmlType("getPSUMeasuredVoltage")]
    public class GetPSUMeasuredVoltageAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var psu = procedure.GetTestEquipment<Test.Equipment.TestPowerSupplyUnit>(this.Device);
            if (null == psu)
                throw new TestAbortException(string.Format("PSU {0} not defined.", this.Device));

            item.OnInitialization = context == TestScriptActionContext.Init;
            // The reading goes into ActualValue, and its default ToString form becomes the result
            // text; no pass or fail status is set here.
            item.ActualValue = psu.GetMeasuredVoltage();
            item.ActualResultText = item.ActualValue.ToString();
        }
    }

    [XmlType("getPSUMeasuredCurrent")]
    public class GetPSUMeasuredCurrentAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var psu = procedure.GetTestEquipment<Test.Equipment.TestPowerSupplyUnit>(this.Device);
            if (null == psu)
                throw new TestAbortException(string.Format("PSU {0} not defined.", this.Device));

            item.OnInitialization = context == TestScriptActionContext.Init;
            item.ActualValue = psu.GetMeasuredCurrent();
            item.ActualResultText = item.ActualValue.ToString();
        }
    }
}
