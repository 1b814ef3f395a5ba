/*
 * Programs XC2000 flash from an object file on the debug target, identified by ObjectKey, with
 * optional erase and verify. A false result aborts the test, since later steps cannot continue on
 * an unprogrammed target.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugWriteXC2000CodeFromObjectFile")]
    public class DebugWriteXC2000CodeFromObjectFileAction : TestScriptAction
    {
        /// <summary>
        /// Unless the script says otherwise, the write does not erase and does verify.
        /// </summary>
        public DebugWriteXC2000CodeFromObjectFileAction()
        {
            Erase = false;
            Verify = true;
        }

        [XmlAttribute("key")]
        public string ObjectKey { get; set; }

        [XmlAttribute("erase")]
        public bool Erase { get; set; }

        [XmlAttribute("verify")]
        public bool Verify { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            if (!target.WriteXC2000CodeFromObjectFile(ObjectKey, Erase, Verify))
            {
                throw new TestAbortException("Failed to write code from object file to debug target. Cannot continue.");
            }
        }
    }
}
