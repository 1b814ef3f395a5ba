/*
 * Boots a target over CAN. It reads the CAN speed and the loader and boot file names from XML
 * attributes, resolves the files under the script's code file folder and calls
 * BootXC2000CANTarget. Anything but Success throws TestAbortException, and success marks the item
 * passed with "Done".
 */
using System.IO;
using System.Xml.Serialization;

using EldaRix.Document;
using EldaRix.Document.CodeObject.IEEE695;
using EldaRix.IO;

namespace EldaRix.Test
{
    [XmlType("bootXC2000CANTarget")]
    public class BootXC2000CANTargetAction : TestScriptAction
    {
        [XmlAttribute("canspeed")]
        public CANBaudRate CANSpeed;

        [XmlAttribute("loaderfile")]
        public string LoaderFile { get; set; }

        [XmlAttribute("bootfile")]
        public string BootFile { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            string p1 = Path.Combine(Script.SendCodeFileSourcePath, LoaderFile);
            string p2 = Path.Combine(Script.SendCodeFileSourcePath, BootFile);
            TestProcedure.RebootOverCANResult result = procedure.BootXC2000CANTarget(CANSpeed, p1, p2);
            if (result != TestProcedure.RebootOverCANResult.Success)
            {
                throw new TestAbortException(string.Format("Failed XC2000 Boot over CAN procedure with result {0}", result.ToString()));
            }

            // OnInitialization is true only when the action runs in the Init context, so the
            // recorded result carries the context it ran in.
            item.OnInitialization = context == TestScriptActionContext.Init;
            item.ActualResultText = "Done";
            item.Status = TestFunctionStatus.Pass;
        }
    }
}
