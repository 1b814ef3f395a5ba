/*
 * Two power-supply actions: connectPSU opens a supply through the procedure and records the
 * outcome in the current test item, and setPSUOnOff switches a supply already registered under the
 * dev key.
 */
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

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // The last argument marks the supply as initialization equipment when it is connected
            // during the Init phase.
            var psu = Context.Procedure.ConnectToPSU(this.Device, this.Port, this.Type, null, Context.Phase == TestProcedurePhase.Init);
            if (Context.Item != null)
            {
                Context.Item.OnInitialization = Context.Phase == TestProcedurePhase.Init;
                if (null != psu)
                    Context.Item.ActualResultText = psu.CurrentIdentifier;
                // A null supply means the connection failed, so the item fails and gets no result
                // text.
                Context.Item.Status = (null != psu) ? TestFunctionStatus.Pass : TestFunctionStatus.Fail;
            }
        }
    }

    [XmlType("setPSUOnOff")]
    public class SetPSUOnOffAction : TestScriptAction
    {
        [XmlAttribute("on")]
        public bool On;

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var psu = Context.Procedure.GetTestEquipment<Test.Equipment.TestPowerSupplyUnit>(this.Device);
            // An unknown key ends the run with TestAbortException rather than failing an item.
            if (null == psu)
                throw new TestAbortException(string.Format("PSU {0} not defined.", this.Device));

            psu.SetOnOff(On);
        }
    }
}
