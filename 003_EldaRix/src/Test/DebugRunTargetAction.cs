/*
 * Starts execution on the debug target bound to the action's Device. An unknown device aborts the
 * test, and the run call's outcome is neither checked nor written to the item.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugRunTarget")]
    public class DebugRunTargetAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            target.RunTarget();
        }
    }
}
