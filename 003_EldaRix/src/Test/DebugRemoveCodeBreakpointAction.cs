/*
 * Removes the code breakpoint registered under Key on the debug target. The test aborts if the
 * device is unknown or RemoveCodeBreakpoint returns false. On success nothing is written to the
 * item.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugRemoveCodeBreakpoint")]
    public class DebugRemoveCodeBreakpointAction : TestScriptAction
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            if (!target.RemoveCodeBreakpoint(Key))
            {
                throw new TestAbortException(string.Format("Failed to remove code breakpoint {0}.", Key));
            }
        }
    }
}
