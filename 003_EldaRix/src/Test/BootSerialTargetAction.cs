/*
 * Boots a target over a serial port from a test script. The XML attributes give the port, two baud
 * rates, a bootstrap type and the loader and boot file names, and Execute passes them to the
 * procedure's BootSerialTarget. Any result other than Success aborts the test; otherwise the item
 * is marked passed with "Done".
 */
using System.IO;
using System.Xml.Serialization;

using EldaRix.Document;
using EldaRix.Document.CodeObject.IEEE695;
using EldaRix.IO.Serial;

namespace EldaRix.Test
{
    [XmlType("bootSerialTarget")]
    public class BootSerialTargetAction : TestScriptAction
    {
        [XmlAttribute("port")]
        public string Port { get; set; }

        [XmlAttribute("initbaud")]
        public int InitialBaudRate { get; set; }

        [XmlAttribute("blockbaud")]
        public int BootBlockBaudRate { get; set; }

        [XmlAttribute("bootstrap")]
        public BootStrapType BootStrap;

        [XmlAttribute("loaderfile")]
        public string LoaderFile { get; set; }

        [XmlAttribute("bootfile")]
        public string BootFile { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Both names are joined to the script's code file folder. Path.Combine returns the
            // second part unchanged when it is already rooted, so absolute paths in the script are
            // used as given.
            string p1 = Path.Combine(Script.SendCodeFileSourcePath, LoaderFile);
            string p2 = Path.Combine(Script.SendCodeFileSourcePath, BootFile);
            TestProcedure.RebootOverSerialResult result = procedure.BootSerialTarget(Port, InitialBaudRate, BootBlockBaudRate, p1, p2, BootStrap);
            if (result != TestProcedure.RebootOverSerialResult.Success)
            {
                throw new TestAbortException(string.Format("Failed XC2000 Boot over Serial procedure with result {0}", result.ToString()));
            }

            item.OnInitialization = context == TestScriptActionContext.Init;
            item.ActualResultText = "Done";
            item.Status = TestFunctionStatus.Pass;
        }
    }
}
