/*
 * Sends a box file's extracted code and data to the ECU by running a SendCodeToECUTask and a
 * SendAllDataToECUTask in a chosen order. SetBoxFile must come first: it opens the box file,
 * checks its stamp, may install a device template the file carries, and records the order. run
 * then applies any security code to the ECU and runs the two subtasks, skipping the second when
 * the first fails, so Result holds the status of the last subtask or preparation step run. Each
 * subtask shows its own progress dialog.
 */
using System.Linq;
using EldaRix.IO;
using EldaRix.Compression;
using EldaRix.VirtualECUManagement;

namespace EldaRix.App.Tasks
{
    /// <summary>
    /// Task for sending code and data from a box file to the ECU by extracting items to disk.
    /// </summary>
    public class SendBoxFileToECUTask : ECUCommunicationsTask
    {
        protected BoxFile m_boxfile;
        /// <summary>
        /// True sends data before code; false sends code before data.
        /// </summary>
        protected bool m_datafirst;

        // Extra functionality for auto-loading device templates at the same time as the data (and code!)
        public bool AllowInstallAvailableTemplate = true;

        public SendBoxFileToECUTask(Device dev) : base(dev)
        {
        }

        public SendBoxFileToECUTask(VirtualECUDevice vecud)
            : base(vecud)
        {
        }

        /// <summary>
        /// Set the task with a box file by pathname
        /// </summary>
        /// <param name="pathname">Pathname to box file</param>
        /// <param name="datafirst">True to send data first, false to send code first</param>
        /// <returns>True if pathname can be opened as a BoxFile, false otherwise.</returns>
        public bool SetBoxFile(string pathname, bool datafirst)
        {
            // A null BoxFile after the nested task means the file could not be opened, which
            // yields FileNotOpened.
            OpenBoxFileTask obf = new OpenBoxFileTask(pathname, true);
            obf.Run();
            m_boxfile = obf.BoxFile;

            if (m_boxfile == null)
            {
                this.Result = Status.FileNotOpened;
                return false;
            }

            // Check if allowed to open owing to stamp restrictions
            if (GarriNex.Core.BoxFileSettings.IsBoxFileStampPermitted(m_boxfile.Stamp.Variant) == false)
            {
                this.Result = Status.FileSecure;
                return false;
            }

            // Need to install the device template if file says so
            if (this.m_boxfile.ContainsTemplate == true && AllowInstallAvailableTemplate == true)
            {
                if (System.IO.File.Exists(this.m_boxfile.TemplateExtractedPath))
                {
                    // Copy to same directory but without the tempory file name. Install needs the file 
                    // name to match the device ID
                    try
                    {
                         string extractedpath = System.IO.Path.GetFullPath(this.m_boxfile.TemplateExtractedPath);
                         string extractfolder = System.IO.Path.GetDirectoryName(extractedpath);
                         string newpath = System.IO.Path.GetFullPath(System.IO.Path.Combine(extractfolder, this.m_boxfile.TemplateFilename));

                         // The copy is made only when the combined name resolves back into the
                         // extraction folder; a TemplateFilename with a subfolder or a ".." part
                         // lands elsewhere and is skipped.
                         if (string.Equals(System.IO.Path.GetDirectoryName(newpath), extractfolder, System.StringComparison.OrdinalIgnoreCase))
                         {
                            // File.Copy does not overwrite, so an existing file at newpath throws;
                            // that and any other exception here is swallowed, skipping the install
                            // without failing SetBoxFile.
                            System.IO.File.Copy(this.m_boxfile.TemplateExtractedPath, newpath);
                            Identifiers.DeviceTemplateFileIdentifier template = Identifiers.DeviceTemplateFileIdentifier.TryMakeTemplateId(newpath);

                            if (template != null)
                            {
                               InstallTemplateTask instask = new InstallTemplateTask(template, true);
                               instask.Run();
                            }

                            // When nothing has thrown, the renamed copy is removed after the
                            // install attempt, whether or not a template id could be made from it.
                            System.IO.File.Delete(newpath);
                         }
                    }
                    catch
                    {
                    }
                }
            }

            // Stored only once the file has opened and passed the stamp check; the template step
            // cannot stop this.
            m_datafirst = datafirst;
            this.Result = Status.Ready;
            return true;
        }

        protected override void run()
        {
            // if we have a security code, set member of virtual ecu to use for data and code subtasks
            if (this.ECUSecurityCode != null && m_virtualecu.ECU != null)
            {
                m_virtualecu.ECU.SetGroupSecurityProperites(true, this.ECUSecurityCode);
            }

            // The second step runs only when the first returned true, e.g. with datafirst set a
            // failed data send means no code is sent and Result keeps the data task's status.
            if (m_datafirst)
            {
                if (senddata())
                {
                    sendcode(true);
                }
            }
            else
            {
                if (sendcode(false))
                {
                    senddata();
                }
            }
        }

        protected bool senddata()
        {
            SendAllDataToECUTask task;

            // The data task targets the virtual ECU only when it has a template and is connected;
            // otherwise it targets the master device.
            if (m_virtualecu.HasTemplate && m_virtualecu.IsConnected)
            {
                task = new SendAllDataToECUTask(m_virtualecu);
            }
            else
            {
                task = new SendAllDataToECUTask(m_virtualecu.MasterDevice);
            }

            task.RestartCommsOnExit = this.RestartCommsOnExit;

            if (this.ECMPostFixMessage != null)
            {
                task.TextDefaultInitialHeader = string.Format("{0}{1}", task.TextDefaultInitialHeader, this.ECMPostFixMessage);
            }

            // A data file that cannot be read ends the step as FileInvalid without running the
            // task.
            if (task.SetData(this.m_boxfile.DataExtractedPath) == false)
            {
                this.Result = Status.FileInvalid;
                return false;
            }

            task.Run();

            this.Result = task.Result;

            if (this.Result != Status.Success)
            {
                return false;
            }

            return true;
        }

        protected bool sendcode(bool datafirst)
        {
            SendCodeToECUTask task;

            // Unlike senddata, the code task uses the virtual ECU whenever it has a template,
            // connected or not.
            if (m_virtualecu.HasTemplate)
            {
                task = new SendCodeToECUTask(m_virtualecu);
            }
            else
            {
                task = new SendCodeToECUTask(m_virtualecu.MasterDevice);
            }

            if (this.ECMPostFixMessage != null)
            {
                task.ECMPostFixMessage = this.ECMPostFixMessage;
            }

            task.RestartCommsOnExit = this.RestartCommsOnExit;

            // When code goes first, comms are always resumed after it whatever the caller asked;
            // when code goes last, the caller's RestartCommsOnExit decides.
            if (datafirst == false)
            {
                task.RestartCommsOnExit = true;
            }

            if (task.AddCode(this.m_boxfile.CodeExtractedPath) == false)
            {
                this.Result = Status.FileInvalid;
                return false;
            }

            // Data inside code transformation?
            if (m_virtualecu.HasTemplate && m_boxfile.ContainsData &&
                m_virtualecu.Template.Properties.InternalData != null &&
                m_virtualecu.Template.Properties.InternalData.Enabled == true)
            {
                // Set only when the box data has been encoded into the code buffer; any false step
                // or exception leaves it false, and the step fails with EncodingFailure before any
                // code is sent.
                bool transformok = false;

                // Test code transformation
                try
                {
                    EldaRix.Data.BinaryFile boxdata = new EldaRix.Data.BinaryFile(this.m_boxfile.DataExtractedPath);
                    // The data is placed at the template's data offset, its flag byte at
                    // FlagOffset is set to FlagValue, and the whole block is added to the code as
                    // Intel hex at CodeSegment and CodeOffset, so the data goes out with the code
                    // send.
                    boxdata.BaseOffset = m_virtualecu.Template.Properties.DataOffsetAddress;

                    // Set internal flag
                    boxdata.Data[m_virtualecu.Template.Properties.InternalData.FlagOffset] =
                        m_virtualecu.Template.Properties.InternalData.FlagValue;

                    TextFile.IntelHex.IntelHexDocument doc = new TextFile.IntelHex.IntelHexDocument();

                    if (doc.AddBinaryFile(boxdata, m_virtualecu.Template.Properties.InternalData.CodeSegment,
                        m_virtualecu.Template.Properties.InternalData.CodeOffset) == true)
                    {
                        if (task.AddCode(doc) == true)
                        {
                            transformok = true;
                        }
                    }
                }
                catch
                {
                }

                if (transformok == false)
                {
                    this.Result = Status.EncodingFailure;
                    return false;
                }
            }

            task.Run();

            // The code task's status becomes this task's, so a failure here is what run reports.
            this.Result = task.Result;

            if (this.Result != Status.Success)
            {
                return false;
            }

            return true;
        }

        protected override void ecu_transactioncomplete(ECUSystem ecu, TransactionType type)
        {
            this.CloseProgressBox();
        }

        /// <summary>
        /// Left empty because each subtask opens and updates its own progress dialog.
        /// </summary>
        protected override void ecu_newtransactionprogress(ECUSystem ecu, TransactionType type, TransactionStage stage, double total, double current)
        {
        }
    }
}
