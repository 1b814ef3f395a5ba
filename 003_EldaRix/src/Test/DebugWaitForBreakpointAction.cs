/*
 * Blocks until the debug target reports the breakpoint registered under Key, giving up after
 * Timeout. A missed breakpoint or an unknown device aborts the test.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugWaitForBreakpoint")]
    public class DebugWaitForBreakpointAction : TestScriptAction
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("timeout")]
        public int Timeout { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            if (!target.WaitForBreakpoint(Key, Timeout))
            {
                // The message treats Timeout as milliseconds, so timeout="5000" reads "in 5000ms".
                throw new TestAbortException(string.Format("Failed to hit breakpoint {0} in {1}ms", Key, Timeout));
            }
        }
    }
}
