/*
 * Sets a code breakpoint at a source line of a module in an object file and stores it under Key,
 * the key that the wait and remove breakpoint actions take. A null breakpoint aborts the test.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugSetCodeBreakpoint")]
    public class DebugSetCodeBreakpointAction : TestScriptAction
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("object")]
        public string ObjectKey { get; set; }

        [XmlAttribute("module")]
        public string Module { get; set; }

        [XmlAttribute("line")]
        public int LineNumber { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            TestDebugTarget.CodeBreakpoint bp = target.SetCodeBreakpoint(ObjectKey, Module, LineNumber, Key);
            if (bp == null)
            {
                // The message shows "0" for the object when ObjectKey is null. For example,
                // LineNumber 120 in module main with no object attribute reads "(object 0)".
                throw new TestAbortException(string.Format("Failed to set breakpoint on line {0} of module {1} (object {2}).", LineNumber.ToString(), Module, ObjectKey == null ? "0" : ObjectKey));
            }
        }
    }
}
