/*
 * Script step that loads an IEEE-695 object file onto the named debug target. The source name is
 * resolved in the code-file source folder and loaded with an optional override key. An unknown
 * device or a null object from the loader aborts the script with an exception.
 */
using System.Xml.Serialization;

using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    [XmlType("debugLoadTargetObjectFile")]
    public class DebugLoadTargetObjectFileAction : TestScriptAction
    {
        [XmlAttribute("source")]
        public string varSourcePath { get; set; }
        public string SourcePath { get { return (GetString(varSourcePath)); } }

        [XmlAttribute("key")]
        public string varOverrideKey { get; set; }
        public string OverrideKey { get { return (GetString(varOverrideKey)); } }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestDebugTarget d = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (d == null) throw new TestScriptActionException(this, Context, string.Format("Debug operation on unknown target device {0}.", Device));


            string p = Context.Folders.GetPath(TestFileType.CodeFileSource, SourcePath);


            EldaRix.Document.CodeObject.IEEE695.IEEE695ObjectFile o;
            // The key text goes through as given, and a null return is the only failure checked.
            o = d.LoadObjectFile(p, OverrideKey);
            if (o == null) throw new TestScriptActionException(this, Context, string.Format("Failed to load object file {0}.", p));

            SetAsDone();
        }
    }
}
