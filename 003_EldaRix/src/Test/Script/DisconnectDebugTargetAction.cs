/*
 * Script step that asks the test procedure to disconnect the debug target for this action's
 * Device.
 */
using System.Xml.Serialization;


namespace EldaRix.Test.Script
{
    [XmlType("disconnectDebugTarget")]
    public class DisconnectDebugTargetAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            Context.Procedure.DisconnectDebugTarget(Device);
        }
    }
}
