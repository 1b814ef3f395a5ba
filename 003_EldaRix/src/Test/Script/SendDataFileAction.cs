using System;
using System.Text;
using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Defines a test script action that sends a data file using diagnostic services.
    /// </summary>
    [XmlType("sendDataFile")]
    public class SendDataFileAction : TestScriptAction
    {
        #region XML Sourced Properties

        [XmlAttribute("source")]
        public string varSourcePath { get; set; }
        /// <summary>
        /// The key to the filament that contains the source data.
        /// </summary>
        public string SourcePath { get { return this.GetString(this.varSourcePath); } }

        #endregion

        #region Action methods

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem s = getdevicekeyasECU();
            if (s == null)
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");

            // Only the data segment is written; code is not touched.
            EldaRix.Data.BinaryFile f;

            try
            {
                // first we read the filament from the src file specified.
                string s2 = Context.Folders.GetPath(TestFileType.DataFileSource, this.SourcePath);
                f = new EldaRix.Data.BinaryFile(s2);
            }
            catch
            {
                throw new TestScriptActionException(this, Context, "The source data-file path is not valid.");
            }

            // now we send the data segment using diagnostic tricks
            Context.Procedure.SendDataFile(s, f);

            SetAsDone();
        }

        #endregion
    }



    /// <summary>
    /// Defines a test script action that sends a BOX file using diagnostic services.
    /// </summary>
    [XmlType("sendBoxFile")]
    public class SendBoxFileAction : TestScriptAction
    {
        #region XML Sourced Properties

        [XmlAttribute("source")]
        public string varSourcePath { get; set; }
        /// <summary>
        /// The key to the filament that contains the source data.
        /// </summary>
        public string SourcePath { get { return this.GetString(this.varSourcePath); } }


        [XmlAttribute("datafirst")]
        public string varDataFirst { get; set; }
        /// <summary>
        /// Whethere the data is sent first or not.
        /// </summary>
        public bool DataFirst { get { return this.GetBool(this.varDataFirst); } }


        [XmlAttribute("internaldata")]
        public string varHasInternalData { get; set; }
        /// <summary>
        /// Whethere the arbitrary data in the source BOX file is used for the internal data in code or not.
        /// </summary>
        public bool HasInternalData { get { return this.GetBool(this.varHasInternalData); } }



        #endregion

        public SendBoxFileAction()
        {
            // By default data is written before code.
            varDataFirst = "true";
        }

        #region Action methods

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // get a source box file.
            EldaRix.Compression.BoxFile b;

            string filePath = Context.Folders.GetPath(TestFileType.BoxFileSource, this.SourcePath);
            // A file that opens as a different packed type becomes null through "as" and is
            // rejected below.
            b = EldaRix.Compression.PackedFile.Open(filePath, true) as EldaRix.Compression.BoxFile;

            if (b == null)
                throw new TestScriptActionException(this, Context, 
                    String.Format("Failed to open the specified BOX file {0}", this.SourcePath));

            // The variant stamp must match exactly, so a file built for another project is refused
            // before any ECU access.
            if (b.Stamp.Variant != "UAV")
                throw new TestScriptActionException(this, Context, "The BOX file is not compatible with this software. It has been created for another project.");

            TestECUSystem s = getdevicekeyasECU();
            if (s == null)
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");

            EldaRix.Data.BinaryFile f;
            EldaRix.TextFile.IntelHex.IntelHexDocument c;

            try
            {
                // these are the ethereal versions of the ECU image (minus the cal file)
                f = new EldaRix.Data.BinaryFile(b.DataExtractedPath);

                c = new EldaRix.TextFile.IntelHex.IntelHexDocument();
                if (c.Import(b.CodeExtractedPath, null, true, 0) != EldaRix.TextFile.IntelHex.IntelHexReadResult.Complete)
                    throw new Exception();
            }
            catch
            {
                throw new TestScriptActionException(this, Context, "The data-file or ECU software file could not be accessed/read/decoded.");
            }

            // now we need to overwrite the internal data with the optional internal data file.
            EC3.Ec3InternalDataProperties idp = s.Template.Properties.InternalData;

            // Internal data is only patched into the code image when the script asks for it and
            // the template enables it.
            if ((this.HasInternalData) && (idp != null) && (c != null) && (f != null) && (idp.Enabled))
            {
                // Both the patch and the flag go into the code image in memory; the data file
                // itself is unchanged.
                c.AddBinaryFile(f, idp.CodeSegment, idp.CodeOffset);

                // The flag byte sits at CodeOffset + FlagOffset; the cast wraps past 65535.
                c.AddData(new byte[] { idp.FlagValue }, idp.CodeSegment, (ushort)(idp.CodeOffset + idp.FlagOffset));
            }

            // Erase always comes right before the code write; the order setting only moves the
            // data write before or after that pair.
            if (DataFirst)
            {
                // now we send the data segment using diagnostic tricks
                Context.Procedure.SendDataFile(s, f);
                // The waits of 3000 or 2000 ms, with 250 ms steps, sit between steps so the unit
                // can settle before the next diagnostic operation.
                Context.Procedure.WaitForTime("Preparing to erase code.", 3000, 250);

                // now we send the code segment using diagnostic tricks
                Context.Procedure.EraseCode(s);
                Context.Procedure.WaitForTime("Preparing to send code.", 2000, 250);
                Context.Procedure.SendCode(s, c, true);
                Context.Procedure.WaitForTime("Terminating code write.", 2000, 250);
            }
            else
            {
                // now we send the code segment using diagnostic tricks
                Context.Procedure.EraseCode(s);
                Context.Procedure.WaitForTime("Preparing to send code.", 2000, 250);
                Context.Procedure.SendCode(s, c, true);
                Context.Procedure.WaitForTime("Terminating code write.", 2000, 250);

                // now we send the data segment using diagnostic tricks
                Context.Procedure.SendDataFile(s, f);
                Context.Procedure.WaitForTime("Terminating data write.", 3000, 250);
            }

            SetAsDone();
        }

        #endregion
    }

}
