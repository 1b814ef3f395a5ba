/*
 * Resolves the tool's start-up settings from the command line into the static properties of App,
 * and asks the user for anything still missing before the main window starts. Arguments are read
 * first, and without the expected KEY argument the application shuts down at once. The data source
 * mode is then settled from PATH, an Online Mode question and, if needed, a file picker. The
 * template picker and the CAN speed questions follow. Cancelling any prompt shuts down, and
 * base.OnStartup runs only after every setting is resolved.
 */
using EldaRix.IO;
using EldaRix.Profiles;
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace SDLogUtility
{
    public partial class App : Application
    {
        public const string Version = "R07";

        /// <summary>
        /// Set from args[0], which Environment.GetCommandLineArgs fills with the program's own file
        /// name rather than a user argument.
        /// </summary>
        public static string ToolPath { get; set; }

        /// <summary>
        /// ECU reads from a connected device, ZRaw from a single file and SDCard from an SDLOG
        /// folder. OnStartup replaces Prompt with ZRaw or SDCard, or shuts down.
        /// </summary>
        public static ToolMode Mode { get; set; }

        /// <summary>
        /// Holds the data file for ZRaw or the SDLOG folder for SDCard. When given on the command
        /// line it may name nothing that exists, which leads to the prompts.
        /// </summary>
        public static string Path { get; set; }

        /// <summary>
        /// Quotes are not trimmed while the argument is parsed; quotes and apostrophes are trimmed
        /// after the argument loop.
        /// </summary>
        public static string TemplatePath { get; set; }

        public static string OutputPath { get; set; }

        public static CANBaudRate CANSpeed { get; set; }

        /// <summary>
        /// Only OnStartup assigns this. A later PROFILE or LEGACYPROFILE argument replaces an
        /// earlier one, and it stays null when neither is given.
        /// </summary>
        public static UserProfile Profile { get; protected set; }

        public static bool RestartLogger { get; set; }

        public static bool IsDebug { get; set; }

        public static bool IsOffsetDateTime { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Process command-line argument(s) 
            string[] args = Environment.GetCommandLineArgs(); 
            // Default (-1) marks that no speed was given. The check before the CAN speed prompt
            // relies on it.
            App.CANSpeed = CANBaudRate.Default; 
            // These flags start false, so a switch that is not passed, or is passed with any value
            // other than TRUE, reads as off.
            App.RestartLogger = false;
            App.IsDebug = false;
            App.IsOffsetDateTime = false;
            bool valid = false;
            // The user's Documents folder is the report base unless OUTPUT overrides it.
            App.OutputPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (args.Length > 0) {
                App.ToolPath = args[0]; 
                for (int a = 1; a < args.Length; a ++)
                {
                    // Spaces, slashes, dashes and line breaks are trimmed from both ends, so
                    // /path:x, -path:x and path:x all match. Upper-casing makes keys and values
                    // case-insensitive, which is why values are compared against TRUE and why
                    // paths arrive upper-case.
                    string ArgumentLine = args[a].Trim(new char[] { ' ', '/', '-', '\t', '\n', '\r' }).ToUpperInvariant();
                    string key = null, value = null;
                    EldaRix.StringUtility.SingleSplit(ArgumentLine, ":", out key, out value); 
                    // Arguments whose split leaves the key or the value empty are skipped, and
                    // unknown keys fall through the switch.
                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                    {
                        switch (key)
                        {
                            // Validation Key
                            case "KEY":
                                // Only this match sets valid. A wrong or absent KEY leaves it
                                // false, and the app shuts down after the loop.
                                if (value == "LAUNCH_KEY_PLACEHOLDER") valid = true; 
                                break;
                            // Online Mode
                            case "ISONLINE":
                                // Any value other than TRUE selects Prompt, which leaves the
                                // choice to the checks after the loop.
                                if (value == "TRUE") App.Mode = ToolMode.ECU; else App.Mode = ToolMode.Prompt;
                                break;
                            // Path to data capture
                            case "PATH":
                                App.Path = value.Trim(new char[] { '"' });
                                break;
                            // Path to calibration file
                            case "TEMPLATE":
                                App.TemplatePath = value; 
                                break;
                            // CAN-Bus Speed for communication
                            case "SPEED":
                                // Parsing ignores case. A value that fails to parse is swallowed
                                // and keeps the earlier speed, which is Default unless a previous
                                // SPEED succeeded.
                                try { App.CANSpeed= (CANBaudRate)Enum.Parse(typeof(CANBaudRate), value, true); } catch { }; 
                                break;
                            // Output directory base for Reporting
                            case "OUTPUT":
                                App.OutputPath = value.Trim(new char[] { '"' });
                                break;
                            // Legacy profile file name
                            case "LEGACYPROFILE":
                                App.Profile = UserProfile.FromLegacyProfile(value.Trim(new char[] { '"' }));
                                break;
                            // Profile file name
                            case "PROFILE":
                                App.Profile = UserProfile.Open(value.Trim(new char[] { '"' })); 
                                break;
                            // Restart the logger on supported ECUs after "Reset ECU"
                            case "RESTARTLOGGER":
                                if (value == "TRUE") App.RestartLogger = true; else App.RestartLogger = false; 
                                break;
                            case "ISDEBUG":
                                // TRUE also lets the virtual ECU device accept intermediate ids.
                                // Any other value clears IsDebug but leaves that device setting
                                // unchanged.
                                if (value == "TRUE") { App.IsDebug = true; EldaRix.VirtualECUManagement.VirtualECUDevice.AllowIntermediateIds = true; }
                                else { App.IsDebug = false; }; 
                                break;
                            case "TIMEMODE":
                                if (value == "OFFSETPOWERON") App.IsOffsetDateTime = true;
                                else App.IsOffsetDateTime = false;
                                break; 
                        }
                    }
                }
            }
            // Shutdown does not end OnStartup by itself, so each shutdown path returns before
            // base.OnStartup.
            if (!valid)
            {
                MessageBox.Show("Standalone execution not supported. Please run interface software.");
                this.Shutdown();
                return;
            }
            // The question is asked only when no mode was given and PATH points at nothing.
            // Answering No keeps the mode Prompt so the file picker below runs.
            if (App.Mode == ToolMode.Prompt && (!Directory.Exists(App.Path)) && (!File.Exists(App.Path)))
            {
                MessageBoxResult result = MessageBox.Show("Load data from a Connected ECU?\n\nClick No to load from a file or SD-Card connected to the PC.", "Online Mode?", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Cancel)
                {
                    this.Shutdown();
                    return;
                }
                else App.Mode = ((result == MessageBoxResult.Yes) ? ToolMode.ECU : ToolMode.Prompt);
            }
            // Any existing file, whatever its extension, is treated as ZRaw, and an existing
            // folder is treated as the SD card.
            if (App.Mode == ToolMode.Prompt && File.Exists(App.Path)) App.Mode = ToolMode.ZRaw; 
            if (App.Mode == ToolMode.Prompt && Directory.Exists(App.Path))
            {
                App.Mode = ToolMode.SDCard;
            }
            if (App.Mode == ToolMode.Prompt)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "SD Logger Data Files (*.raw; *.zraw)|*.raw;*.zraw";
                bool? picked = dlg.ShowDialog();
                // Cancelling or closing the picker yields false or null, and both shut down.
                if (!picked.GetValueOrDefault() || !picked.HasValue)
                {
                    this.Shutdown();
                    return;
                }
                string type = System.IO.Path.GetExtension(dlg.FileName).ToUpperInvariant();
                // The extension was upper-cased, so .zraw in any letter case counts.
                if (type == ".ZRAW")
                {
                    App.Mode = ToolMode.ZRaw;
                    App.Path = dlg.FileName;
                }
                else
                {
                    string dir = System.IO.Path.GetDirectoryName(dlg.FileName);
                    string root = null, foldername = null;

                    // SingleSplit must find \SDLOG\ in the folder path of the chosen file;
                    // otherwise the file is refused.
                    if (!EldaRix.StringUtility.SingleSplit(dir, @"\SDLOG\", out root, out foldername))
                    {
                        MessageBox.Show("The selected file is not contained within the correct folder structure for an SD Card.\n\nCannot continue."); 
                        this.Shutdown();
                        return;
                    }
                    // Path is rebuilt as root, a separator and SDLOG, so a root of E: gives
                    // E:\SDLOG. That is the card folder, not the picked file.
                    App.Path = System.IO.Path.Combine(root + System.IO.Path.DirectorySeparatorChar, "SDLOG"); 
                    App.Mode = ToolMode.SDCard;
                }
            }
            // A template is required in every mode, and cancelling the .ec2 picker shuts down.
            if (string.IsNullOrEmpty(App.TemplatePath))
            {
                OpenFileDialog dlg2 = new OpenFileDialog();
                dlg2.Filter = "ECU Template Files (*.ec2)|*.ec2";

                bool? picked2 = dlg2.ShowDialog();
                if (!picked2.GetValueOrDefault() || !picked2.HasValue)
                {
                    this.Shutdown();
                    return; 
                }
                App.TemplatePath = dlg2.FileName;
            }
            else
            {
                App.TemplatePath = App.TemplatePath.Trim(new char[] { '"', '\'' }); // Remove extra leading and trailing portions of the template path
            }
            // Asked only in ECU mode and only when no SPEED argument parsed. Yes gives 250 kbit/s,
            // No then Yes gives 500, and No twice gives 1000.
            if (App.Mode == ToolMode.ECU && App.CANSpeed == CANBaudRate.Default)
            {
                MessageBoxResult result = MessageBox.Show("Yes for 250 kbits/s?\n\nNo for 500 or 1000 kbits/s.", "CAN Speed", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes) App.CANSpeed = CANBaudRate.At250kbps; else
                {
                    result = MessageBox.Show("Yes for 500 kbits/s?\n\nNo for 1000 kbits/s.", "CAN Speed", MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes) App.CANSpeed = CANBaudRate.At500kbps; else
                        App.CANSpeed = CANBaudRate.At1000kbps;
                }
            }
            SplashScreen ss = new SplashScreen("splash.png");
            // Passing true lets the splash screen close by itself once the application has loaded.
            ss.Show(true);
            // Runs last so the normal startup sees the resolved settings.
            base.OnStartup(e);

        }
    }
}
