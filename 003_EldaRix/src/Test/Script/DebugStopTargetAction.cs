/*
 * Script step that stops execution on the named debug target; an unknown device name aborts the
 * script with an exception.
 */
using System.Xml.Serialization;

using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    [XmlType("debugStopTarget")]
    public class DebugStopTargetAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestDebugTarget d = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (d == null) throw new TestScriptActionException(this, Context, string.Format("Debug operation on unknown target device {0}.", Device));

            d.StopTarget();
        }
    }
}
