/*
 * Script step that programs an STM32 through the ST-LINK command-line utility. It builds one
 * argument string from fixed connection options, an optional boot file, an optional application
 * file and an optional read-protect option. It then starts the utility and waits for it to finish,
 * and turns its exit code into a pass or a named failure. A false return from starting the process
 * aborts the script with an exception instead.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    [XmlType("doSTM32LinkBootProcedure")]
    public class DoSTM32LinkBootProcedureAction : TestScriptAction
    {
        [XmlAttribute("bootfile")]
        public string varBootFile { get; set; }
        public string BootFile { get { return GetString(varBootFile); } }

        [XmlAttribute("appfile")]
        public string varAppFile { get; set; }
        public string AppFile { get { return GetString(varAppFile); } }

        [XmlAttribute("readprotect")]
        public string varReadProtect { get; set; }
        public bool ReadProtect { get { return GetBool(varReadProtect); } }

        public override void Execute(TestContext context)
        {
            base.Execute(context);
            WriteLine("doSTM32LinkBootProcedure: BootFile={0}, AppFile={1}, ReadProtect={2}", new string[3] { BootFile, AppFile, ReadProtect.ToString() });

            System.Diagnostics.Process p;
            p = new System.Diagnostics.Process();

            // The utility runs from this fixed install path, and no other location is tried.
            p.StartInfo.FileName = @"C:\Program Files (x86)\STMicroelectronics\STM32 ST-LINK Utility\ST-LINK Utility\ST-LINK_CLI.exe";
            StringBuilder sb;
            sb = new StringBuilder();
            // Connection options always come first. For example, a boot file, no app file and
            // ReadProtect true give these options, then -P with the quoted boot path and -V
            // after_programming, then -OB RDP=1.
            sb.Append("-c ID=0 SWD SWCLK=0 LPM RM=Hrst ");
            
            // Each file present adds its own program-and-verify pair, boot before app; with
            // neither set, only the connection and option-byte switches are passed.
            if (!string.IsNullOrEmpty(BootFile))
            {
                sb.Append("-P \"");
                sb.Append(Context.Folders.GetPath(TestFileType.CodeFileSource, BootFile));
                sb.Append("\" -V after_programming ");
            }

            if(!string.IsNullOrEmpty(AppFile))
            {
                sb.Append("-P \"");
                sb.Append(Context.Folders.GetPath(TestFileType.CodeFileSource, AppFile));
                sb.Append("\" -V after_programming ");
            }

            if (ReadProtect) sb.Append("-OB RDP=1");

            p.StartInfo.Arguments = sb.ToString();
            if (p.Start())
            {
                // Blocks the script, with no time limit, until the utility exits.
                p.WaitForExit();

                // Exit code 0 is the only pass. Codes 1 to 13 map to fixed failure texts, and any
                // other code reports Unknown Err.
                switch (p.ExitCode)
                {
                    case 0: SetResult(TestFunctionStatus.Pass, "Success"); break;
                    case 1: SetResult(TestFunctionStatus.Fail, "Cmd args error"); break;
                    case 2: SetResult(TestFunctionStatus.Fail, "No Connect"); break;
                    case 3: SetResult(TestFunctionStatus.Fail, "Cmd NA"); break;
                    case 4: SetResult(TestFunctionStatus.Fail, "Write Error"); break;
                    case 5: SetResult(TestFunctionStatus.Fail, "Read Error"); break;
                    case 6: SetResult(TestFunctionStatus.Fail, "Cannot reset MCU"); break;
                    case 7: SetResult(TestFunctionStatus.Fail, "Failed to Run"); break;
                    case 8: SetResult(TestFunctionStatus.Fail, "Failed to Halt"); break;
                    case 9: SetResult(TestFunctionStatus.Fail, "Failed to Step"); break;
                    case 10: SetResult(TestFunctionStatus.Fail, "BrkPoint Error"); break;
                    case 11: SetResult(TestFunctionStatus.Fail, "Failed Sector Erase"); break;
                    case 12: SetResult(TestFunctionStatus.Fail, "Prog/Verify Fail"); break;
                    case 13: SetResult(TestFunctionStatus.Fail, "Option Byte Fail"); break;
                    default: SetResult(TestFunctionStatus.Fail, "Unknown Err"); break;
                }
            }
            else
            {
                throw new TestScriptActionException(this, Context, "STM32 ST-Link Utility failed to launch. Check that it is installed on this PC in the default folder, it can be downloaded from ST website.");
            }
        }
    }
}
