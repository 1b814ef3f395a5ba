/*
 * Programs XC2000 flash on the debug target from a hex file, optionally erasing first and
 * verifying afterwards. Any false result from WriteXC2000CodeFromHexFile aborts the test.
 */
using System.IO;
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugWriteXC2000CodeFromHexFile")]
    public class DebugWriteXC2000CodeFromHexFileAction : TestScriptAction
    {
        /// <summary>
        /// These defaults apply when the erase or verify attributes are missing: no erase, and
        /// verify on.
        /// </summary>
        public DebugWriteXC2000CodeFromHexFileAction()
        {
            Erase = false;
            Verify = true;
        }

        [XmlAttribute("source")]
        public string SourcePath { get; set; }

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

            string filepath = SourcePath;
            // A path that does not exist as given is retried under the code file folder, joined
            // with a backslash, so "boot.hex" becomes the folder path followed by "\boot.hex". The
            // retried path is passed on without a second existence check.
            if (!System.IO.File.Exists(filepath))
            {
                // Path was not a file relative to the CWD so try to open it as a shorthand path relative to the Factory Script Data folder
                filepath = string.Format("{0}\\{1}", Script.SendCodeFileSourcePath, SourcePath);
            }

            if (!target.WriteXC2000CodeFromHexFile(filepath, Erase, Verify))
            {
                throw new TestAbortException("Failed to write code from hex file to debug target. Cannot continue.");
            }
        }
    }
}
