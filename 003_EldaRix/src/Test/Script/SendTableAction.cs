using System;
using System.Text;
using System.Xml.Serialization;
using EldaRix.Data;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Defines a test script action that sends a table using diagnostic services.
    /// </summary>
    [XmlType("sendTable")]
    public class SendTableAction : TestScriptAction
    {
        #region XML Sourced Properties

        [XmlAttribute("key")]
        public string varKey { get; set; }
        /// <summary>
        /// The key to access the ECUTable which is to be sent.
        /// </summary>
        public string Key { get { return this.GetString(varKey); } }


        [XmlAttribute("source")]
        public string varSourcePath { get; set; }
        /// <summary>
        /// The key to the filament that contains the source data for the table.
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

            // The table definition is looked up before the file is read, so an unknown key fails
            // without touching the file.
            EC3.Data.ECUTable t = getecutable(s, this.Key);

            if (t == null)
                throw new TestScriptActionException(this, Context, "Map " + Key + "not found.");

            // Load failure and a map missing from the file both end up as the same message below.
            try
            {
                // first we read the filament from the src file specified.
                string s2 = Context.Folders.GetPath(TestFileType.TableFileSource, this.SourcePath);
                BinaryFile src = new BinaryFile(s2);

                // now we load only the relevant map contents into it (as the datafile can be a full datafile, we just want
                // the right data)
                if (!t.LoadFromBinaryFile(src))
                    throw new Exception();
            }
            catch (Exception ex)
            {
                ex.GetType();
                throw new TestScriptActionException(this, Context, "The source data-file path is not valid or the map is not part of the data-file.");
            }

            // now we send the table using diagnostic tricks
            this.Context.Procedure.SendTable(s, t);

            SetAsDone();
        }

        #endregion
    }
}
