/*
 * Script action, read from a doExternalProcess XML element, that launches an external program with
 * the given arguments through the shell. When waiting is requested, it blocks until the program
 * ends and stores the exit code as the current item's decimal result. Otherwise it returns right
 * after launch and records no result.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;

namespace EldaRix.Test.Script
{
    [XmlType("doExternalProcess")]
    public class DoExternalProcessAction : TestScriptAction
    {
        [XmlAttribute("path")]
        public string Path { get; set; }
        [XmlAttribute("cmd")]
        public string CommandLine { get; set; }
        [XmlAttribute("wait")]
        public bool WaitForExit { get; set; }

        #region INFORMATION_INTERFACE_COM

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // A missing executable aborts the test before any launch is attempted.
            if (!File.Exists(Path))
            {
                throw new TestAbortException("External process path doesn't exist.");
            }

            ProcessStartInfo startInfo = new ProcessStartInfo(Path, CommandLine);
            startInfo.UseShellExecute = true;

            Process process = new Process();
            process.StartInfo = startInfo;
            if (process.Start())
            {
                if (WaitForExit)
                {
                    process.WaitForExit();

                    // Marks whether the result came from the Init phase before the exit code is
                    // stored.
                    Context.Item.OnInitialization = (Context.Phase == TestProcedurePhase.Init);
                    Context.Item.ActualDecimalValue = process.ExitCode;
                }
            }
            else
            {
                throw new TestAbortException("External process could not be executed. Check paths?");
            }
        }

        #endregion
    }
}
