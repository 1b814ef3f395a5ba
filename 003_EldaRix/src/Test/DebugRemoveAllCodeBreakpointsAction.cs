/*
 * Clears every code breakpoint on the debug target bound to Device. Only a missing device aborts
 * the test; the call's outcome is not checked or recorded.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugRemoveAllCodeBreakpoints")]
    public class DebugRemoveAllCodeBreakpointsAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            target.RemoveAllCodeBreakpoints();
        }
    }
}
