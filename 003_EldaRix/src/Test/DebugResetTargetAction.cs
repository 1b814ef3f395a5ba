/*
 * Resets the debug target bound to Device, passing Halt to ResetTarget. An unknown device aborts
 * the test.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugResetTarget")]
    public class DebugResetTargetAction : TestScriptAction
    {
        /// <summary>
        /// Halt has no XmlAttribute, so the serializer reads it from a child element named Halt. It
        /// stays false when that element is absent.
        /// </summary>
        public bool Halt { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            target.ResetTarget(Halt);
        }
    }
}
