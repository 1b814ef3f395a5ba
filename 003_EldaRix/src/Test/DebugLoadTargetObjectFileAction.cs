/*
 * Asks the debug target for Device to load an IEEE695 object file, passing an optional override
 * key. A null result aborts the test with the path that was tried.
 */
using System.Xml.Serialization;

using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugLoadTargetObjectFile")]
    public class DebugLoadTargetObjectFileAction : TestScriptAction
    {
        [XmlAttribute("source")]
        public string SourcePath { get; set; }

        [XmlAttribute("key")]
        public string OverrideKey { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            string filepath = SourcePath;
            // File.Exists checks the path as given, relative to the current directory when it is
            // not rooted. Only when that check misses is the path rebuilt under the code file
            // folder. The rebuilt path is not checked again, so a missing file shows up as a null
            // load result.
            if (!System.IO.File.Exists(filepath))
            {
                // Path was not a file relative to the CWD so try to open it as a shorthand path relative to the Factory Script Data folder
                filepath = string.Format("{0}\\{1}", Script.SendCodeFileSourcePath, SourcePath);
            }

            EldaRix.Document.CodeObject.IEEE695.IEEE695ObjectFile file = target.LoadObjectFile(filepath, OverrideKey);
            if (file == null)
            {
                throw new TestAbortException(string.Format("Failed to load object file {0}.", filepath));
            }
        }
    }
}
