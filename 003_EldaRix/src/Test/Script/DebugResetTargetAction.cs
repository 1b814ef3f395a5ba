/*
 * Script step that resets the named debug target, halting it when the halt attribute converts to
 * true. An unknown device name throws.
 */
using System.Xml.Serialization;

using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    [XmlType("debugResetTarget")]
    public class DebugResetTargetAction : TestScriptAction
    {
        [XmlAttribute("halt")]
        public string varHalt { get; set; }
        /// <summary>
        /// Converted by GetBool from the attribute text on each read.
        /// </summary>
        public bool Halt { get { return (GetBool(varHalt)); } }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestDebugTarget d = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (d == null) throw new TestScriptActionException(this, Context, string.Format("Debug operation on unknown target device {0}.", Device));

            d.ResetTarget(Halt);
        }
    }
}
