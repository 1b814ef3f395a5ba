using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    [XmlType("connectPSU")]
    public class ConnectPSUAction : TestScriptAction
    {
        [XmlAttribute("port")]
        public int Port;
        [XmlAttribute("type")]
        public PSUType Type;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var psu = procedure.ConnectToPSU(this.Device, this.Port, this.Type, context == TestScriptActionContext.Init);
            // item may be null here, so the result is recorded only when an item is supplied.
            if (item != null)
            {
                item.OnInitialization = context == TestScriptActionContext.Init;
                if (null != psu)
                    item.ActualResultText = psu.CurrentIdentifier;
                item.Status = (null != psu) ? TestFunctionStatus.Pass : TestFunctionStatus.Fail;
            }
        }
    }

    [XmlType("setPSUOnOff")]
    public class SetPSUOnOffAction : TestScriptAction
    {
        [XmlAttribute("on")]
        public bool On;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Looks up an already connected PSU by device key; connectPSU must have run earlier in
            // the script.
            var psu = procedure.GetTestEquipment<Test.Equipment.TestPowerSupplyUnit>(this.Device);
            if (null == psu)
                throw new TestAbortException(string.Format("PSU {0} not defined.", this.Device));

            psu.SetOnOff(On);
        }
    }
}
