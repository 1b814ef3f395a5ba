using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Script element that runs a batch file which passes a coverage map to a bash script to update
    /// an RVS coverage report.
    /// </summary>
    [XmlType("debugRVSUpdateCoverageReport")]
    public class DebugRVSUpdateCoverageReportAction : TestScriptAction
    {
        [XmlAttribute("basepath")]
        public string BasePath { get; set; }

        [XmlAttribute("batch")]
        public string BatchPath { get; set; }

        [XmlAttribute("script")]
        public string BashPath { get; set; }

        [XmlAttribute("data")]
        public string MapPath { get; set; }

        [XmlAttribute("input")]
        public string InputReportPath { get; set; }

        [XmlAttribute("output")]
        public string OutputReportPath { get; set; }

        [XmlAttribute("testid")]
        public uint TestId { get; set; }

        [XmlAttribute("testdescription")]
        public string TestDescription { get; set; }

        [XmlAttribute("deleteinput")]
        public bool DeleteInputReport { get; set; }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            string batchpath, bashpath, mappath, inputreportpath, outputreportpath;
            // When the base folder exists every path is combined with it; otherwise each path is
            // used as given.
            if (Directory.Exists(BasePath))
            {
                batchpath = Path.Combine(BasePath, BatchPath);
                bashpath = Path.Combine(BasePath, BashPath);
                mappath = Path.Combine(BasePath, MapPath);
                inputreportpath = Path.Combine(BasePath, InputReportPath);
                outputreportpath = Path.Combine(BasePath, OutputReportPath);
            }
            else
            {
                batchpath = BatchPath;
                bashpath = BashPath;
                mappath = MapPath;
                inputreportpath = InputReportPath;
                outputreportpath = OutputReportPath;
            }

            // First check the batch file exists, and the bash and map files
            if (!File.Exists(batchpath))
            {
                throw new TestAbortException("Batch File for RVS coverage test does not exist.");
            }
            // All three inputs are checked before anything is deleted, so a missing file leaves
            // the old report in place.
            if (!File.Exists(bashpath))
            {
                throw new TestAbortException("Bash Script for RVS coverage test does not exist.");
            }
            if (!File.Exists(mappath))
            {
                throw new TestAbortException("Coverage map file from running test on target does not exist. Cannot continue.");
            }

            // If the input file exists, optionally delete it (it will be updated with new data when we run the test script)
            if (File.Exists(inputreportpath) && DeleteInputReport)
            {
                File.Delete(inputreportpath);
            }

            // Now build the command line to pass to the batch file (we need to use double quotes after the batch file name to ensure paths with . (dot) in them are treated correctly)
            StringBuilder s = new StringBuilder();
            // The whole argument list is wrapped in one pair of double quotes, with each value
            // single-quoted inside for bash.
            s.Append("\"");
            s.Append(" '");
            s.Append(bashpath.Replace('\\', '/')); // Switch round the slashes, or BASH on cygwin will not interpret correctly
            s.Append("'");
            s.Append(" '");
            s.Append(mappath.Replace('\\', '/'));  // Switch round the slashes, or BASH on cygwin will not interpret correctly
            s.Append("'");
            s.Append(" '");
            s.Append(inputreportpath.Replace('\\', '/'));  // Switch round the slashes, or BASH on cygwin will not interpret correctly
            s.Append("'");
            s.Append(" '");
            s.Append(outputreportpath.Replace('\\', '/'));  // Switch round the slashes, or BASH on cygwin will not interpret correctly
            s.Append("' ");
            // The test id goes unquoted as a number; the description is single-quoted, so a quote
            // inside it would split the argument.
            s.Append(TestId.ToString());
            s.Append(" '");
            s.Append(TestDescription);
            s.Append("'");
            s.Append(" \"");

            // Build the process to run the script
            ProcessStartInfo Info = new ProcessStartInfo();
            // The batch file runs from its own folder so relative paths inside it resolve there.
            Info.WorkingDirectory = System.IO.Path.GetDirectoryName(batchpath);
            Info.FileName = batchpath;
            Info.Arguments = s.ToString();
            // Shell execute lets Windows launch a batch file directly.
            Info.UseShellExecute = true;

            // Run the script
            Process P = new Process();
            P.StartInfo = Info;
            if (P.Start())
            {
                // Waits with no timeout, and the exit code is not checked, so a failed script does
                // not abort.
                P.WaitForExit();
            }
            else
            {
                throw new TestAbortException("RVS coverage script could not be executed. Check paths?");
            }
        }
    }
}
