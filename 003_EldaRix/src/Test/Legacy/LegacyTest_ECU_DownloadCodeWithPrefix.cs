namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Keyed action that sends a prefix file and then a code file.
    /// </summary>
    public class LegacyTest_ECU_DownloadCodeWithPrefix : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_DownloadCodeWithPrefix;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.Action;
            }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get
            {
                // The device key plus the two paths read below.
                return 3;
            }
        }
        /// <summary>
        /// Downloads a prefix and a file to the target.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // Nothing is read after a failed base read.
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // Prefix path comes before the code path on the script line; swapping these reads
            // would swap the files.
            PrefixPath = readstring();
            CodePath = readstring();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// file path of the prefix to download
        /// </summary>
        [XmlAttribute("prefix")]
        public string PrefixPath
        { get; set; }
        /// <summary>
        /// file path to download
        /// </summary>
        [XmlAttribute("code")]
        public string CodePath
        { get; set; }
        #endregion
    }
}
