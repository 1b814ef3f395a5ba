/*
 * Programs an STM32 target by running an external command-line tool instead of the debug target
 * equipment. It builds one argument string that connects over SWD, programs and verifies an
 * optional boot file and an optional application file, and optionally sets read protection. The
 * action then waits for the tool to exit and maps the exit code onto the item's result text and
 * status. Only exit code 0 passes; failing to start the tool throws TestAbortException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;

using EldaRix.Document;
using EldaRix.Document.CodeObject.IEEE695;
using EldaRix.IO.Debug;

namespace EldaRix.Test
{
    [XmlType("doSTM32LinkBootProcedure")]
    public class DoSTM32LinkBootProcedureAction : TestScriptAction
    {
        [XmlAttribute("bootfile")]
        public string BootFile { get; set; }

        [XmlAttribute("appfile")]
        public string AppFile { get; set; }

        [XmlAttribute("readprotect")]
        public bool ReadProtect { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            Process p = new Process();
            // The tool is looked for only at this fixed location.
            p.StartInfo.FileName = "C:\\Program Files (x86)\\STMicroelectronics\\STM32 ST-LINK Utility\\ST-LINK Utility\\ST-LINK_CLI.exe";

            // Create the arguments 
            StringBuilder args = new StringBuilder();
            // Each argument group ends with a space so the next group can be appended without
            // adding a separator.
            args.Append("-c ID=0 SWD SWCLK=0 LPM RM=Hrst ");  // SWD mode, SWCLK freq = 0 (max), LPM - eliminate low power messages, RM = HRst

            // Note we make the assumption here that the Code is programmed into the MCU flash
            if (!string.IsNullOrEmpty(BootFile))
            {
                // The quotes keep a path with spaces as one argument. Path.Combine keeps a rooted
                // file name as it is.
                args.Append("-P \"");
                args.Append(Path.Combine(Script.SendCodeFileSourcePath, BootFile));
                args.Append("\" -V after_programming ");
            }

            if (!string.IsNullOrEmpty(AppFile))
            {
                // Program and verify the application firmware file
                args.Append("-P \"");
                args.Append(Path.Combine(Script.SendCodeFileSourcePath, AppFile));
                args.Append("\" -V after_programming ");
            }

            // Read protection is appended last, after both programming groups.
            if (ReadProtect)
            {
                args.Append("-OB RDP=1");       // Set read protect to Level 1
            }

            p.StartInfo.Arguments = args.ToString();
            if (p.Start())
            {
                // WaitForExit has no timeout, so the test blocks until the tool ends.
                p.WaitForExit();
                item.OnInitialization = context == TestScriptActionContext.Init;

                // Exit code 0 passes. Codes 1 to 13 each fail with their own short text, and any
                // other code, including a negative one, fails as "Unknown Err".
                switch (p.ExitCode)
                {
                    case 0:     // SUCCESS
                        item.ActualResultText = "Success";
                        item.Status = TestFunctionStatus.Pass;
                        break;
                    case 1:     // COMMAND_ARGUMENTS_ERROR
                        item.ActualResultText = "Cmd args error";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    case 2:     // NO_CONNECTION_ERROR
                        item.ActualResultText = "No Connect";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    case 3:     // UNSUPPORTED_COMMAND_ERROR
                        item.ActualResultText = "Cmd NA";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    case 4:     // WRITING_ERROR
                        item.ActualResultText = "Write Error";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    case 5:     // READING_ERROR
                        item.ActualResultText = "Read Error";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    case 6:     // CANT_RESET_MCU_ERROR
                        item.ActualResultText = "Cannot reset MCU";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    case 7:     // CANT_RUN_CORE_ERROR
                        item.ActualResultText = "Failed to Run";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    case 8:     // CANT_HALT_CORE_ERROR
                        item.ActualResultText = "Failed to Halt";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    case 9:     // CANT_STEP_CORE_ERROR
                        item.ActualResultText = "Failed to Step";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    case 10:     // BREAKPOINT_ERROR
                        item.ActualResultText = "BrkPoint Error";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    case 11:     // FAILED_TO_ERASE_SECTOR
                        item.ActualResultText = "Failed Sector Erase";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    case 12:     // PROG_VERIFY_ERROR
                        item.ActualResultText = "Prog/Verify Fail";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    case 13:     // MASS_ERASE_ERROR
                        item.ActualResultText = "Option Byte Fail";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                    default: // Other Error
                        item.ActualResultText = "Unknown Err";
                        item.Status = TestFunctionStatus.Fail;
                        break;
                }
            }
            else
            {
                // Reached when Start reports that no process was started; the item is not updated.
                throw new TestAbortException("STM32 ST-Link Utility failed to launch. Check that it is installed on this PC in the default folder, it can be downloaded from ST website.");
            }
        }
    }
}
