using System;
using System.Text;
using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Defines a test script action that sends a code file using diagnostic services.
    /// </summary>
    [XmlType("sendCode")]
    public class SendCodeAction : TestScriptAction
    {
        #region XML Sourced Properties

        [XmlAttribute("source")]
        public string varSourcePath { get; set; }
        /// <summary>
        /// The key to the filament that contains the source data.
        /// </summary>
        public string SourcePath { get { return this.GetString(this.varSourcePath); } }


        [XmlAttribute("internaldata")]
        public string varInternalDataPath { get; set; }
        /// <summary>
        /// The key to the data filament that contains the data which is to be replaced inside the code segment.
        /// </summary>
        public string InternalDataPath
        {
            get
            {
                return this.GetString(this.varInternalDataPath);
            }
        }


        [XmlAttribute("abortonfail")]
        public string varAbortOnFailure { get; set; }
        /// <summary>
        /// Whether an error should trigger an abort.
        /// </summary>
        public bool AbortOnFailure { get { return this.GetBool(this.varAbortOnFailure); } }

        #endregion

        public SendCodeAction()
        {
            varAbortOnFailure = "True";
        }

        #region Action methods

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // The code path is resolved here, but the file is only read after the device check.
            string filename = Context.Folders.GetPath(TestFileType.CodeFileSource, this.SourcePath);
            EldaRix.Data.BinaryFile f = null;

            // GetString returning null means no internal data; only then is the patch skipped.
            if (InternalDataPath != null)
            {
                string filename2 = Context.Folders.GetPath(TestFileType.DataFileSource, this.InternalDataPath);

                try
                {
                    f = new EldaRix.Data.BinaryFile(filename2);
                }

                catch
                {
                    throw new TestScriptActionException(this, Context, String.Format("Internal data file {0} was specified" +
                        " for the SendCode action but was not found.", filename2));
                }
            }

            TestECUSystem s = getdevicekeyasECU();

            if (s == null)
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");

            EldaRix.TextFile.IntelHex.IntelHexDocument cf;

            try
            {
                cf = new EldaRix.TextFile.IntelHex.IntelHexDocument();
                if (cf.Import(filename, null, true, 0) != EldaRix.TextFile.IntelHex.IntelHexReadResult.Complete)
                    throw new Exception();
            }
            catch
            {
                throw new TestScriptActionException(this, Context, "The ECU software file could not be accessed/read/decoded.");
            }


            // now we need to overwrite the internal data with the optional internal data file.
            EC3.Ec3InternalDataProperties idp = s.Template.Properties.InternalData;

            // The patch needs both a loaded data file and an enabled template setting; otherwise
            // the code goes out as imported.
            if ((idp != null) && (cf != null) && (f != null) && (idp.Enabled))
            {
                cf.AddBinaryFile(f, idp.CodeSegment, idp.CodeOffset);

                // Marker byte at CodeOffset + FlagOffset within the code segment; the ushort cast
                // wraps on overflow.
                cf.AddData(new byte[] { idp.FlagValue }, idp.CodeSegment, (ushort)(idp.CodeOffset + idp.FlagOffset));
            }


            // now we send the code segment using diagnostic tricks
            Context.Procedure.EraseCode(s);
            Context.Procedure.WaitForTime("Preparing to send code.", 2000, 250);
            // AbortOnFailure defaults to true.
            Context.Procedure.SendCode(s, cf, AbortOnFailure);
            Context.Procedure.WaitForTime("Terminating code write.", 2000, 250);
            SetAsDone();
        }

        #endregion
    }
}
