using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;


using EldaRix.Test.Equipment;

using EldaRix.Office.Word;
using System.Windows.Forms;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Script action to create a report attached to the test run when executed.
    /// Creates a working copy of the Word template and keeps it open
    /// for the device until it is saved.
    /// </summary>
    [XmlType("createReport")]
    public class CreateReportAction : TestScriptAction
    {
        [XmlAttribute("template")]
        public string varTemplate { get; set; }
        /// <summary>
        /// Get the name of the Word document used as the report template.
        /// </summary>
        public string Template
        {
            get
            {
                return GetString(this.varTemplate);
            }
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // Validate the device is defined.
            if (Device == null || Device == "")
            {
                throw new TestScriptActionException(this, Context, "You must associate the report with a device using dev=\"\"");
            }

            // Is the report already open. If so, ignore this further call.
            if (Context.Procedure.Reports.ContainsKey(Device) == true)
                return;

            // Validate the Word documeent being supplied as a template.
            if (Template == null || Template == "")
            {
                throw new TestScriptActionException(this, Context, "You must supply a suitable Word document to use as a template using template=\"\"");
            }

            // Create the actual report.
            WordDocument report_word = null;
            try
            {
                // Get the template file pathname.
                string templatepathname = context.Folders.GetPath(TestFileType.Templates, Template);
                if (File.Exists(templatepathname) == false)
                {
                    throw new TestScriptActionException(this, Context,
                        string.Format("{0} not found. To create a report you need to supply a suitable DOCX word document as template.", templatepathname));
                }

                // Create a temporary file to populate.
                // Workaround because Word file is locked if we use template file name (MS bug?)
                string workingpathname = Path.GetTempFileName();

                File.Copy(templatepathname, workingpathname, true);
                report_word = new WordDocument(workingpathname, true);
            }
            catch (Exception ex)
            {
                // Any failure, including the not-found exception above, is rewrapped with only its
                // message.
                throw new TestScriptActionException(this, Context, string.Format("Aborted when creating report file with exception {0}", ex.Message));
            }

            if (report_word == null)
            {
                throw new TestScriptActionException(this, Context, "Failed to create report file from template. Is report template a valid Word document?");
            }

            // Keep track of report file until saved.
            Context.Procedure.Reports[Device] = report_word;
        }

    }

    /// <summary>
    /// Script action to save a report attached to the test run when executed.
    /// </summary>
    [XmlType("saveReport")]
    public class SaveReportAction : TestScriptAction
    {
        public SaveReportAction()
        {
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // Validate the report file exists.
            if (Context.Procedure.Reports.ContainsKey(Device) == false)
            {
                throw new TestScriptActionException(this, Context,
                    string.Format("No open report could be found for device {0}.", Device));
            }

            // Save the report to the temp file location.
            WordDocument doc = Context.Procedure.Reports[Device];

            string tempname = doc.Pathname;
            if (doc.Save() == false)
            {
                throw new TestScriptActionException(this, Context,
                    string.Format("Failure to save report to temp file {0}", tempname));
            }

            // Close the doc so the file is released before it is moved. See:
            // https://serverfault.com/questions/138917/microsoft-word-application-cant-fully-close
            // https://bytes.com/topic/visual-basic-net/answers/910979-when-do-you-actually-close-word-app-interop-quits-your-process
            doc.Dispose();

            // Build a unique document here.
            string docname = string.Format("{0}_{1}_{2}.docx",
                Context.Procedure.Key, Device, Context.Procedure.InitialRunTime.ToString("yyyyMMdd_HHmmss"));

            // Move the report from the temp to a real location.
            string savepathname = Path.Combine(Path.GetDirectoryName(tempname), docname);

            // Move from the temporary directory.
            try
            {
                File.Move(tempname, savepathname);
            }
            catch (Exception ex)
            {
                throw new TestScriptActionException(this, Context,
                    string.Format("Failed to copy out saved report file with message {0}", ex.Message));
            }

            // Note the saved file in the generated files list.
            Context.Procedure.GeneratedFileList.AddLast(savepathname);

            // Remove from Open Reports list.
            Context.Procedure.Reports.Remove(Device);
        }
    }
}
