namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Keyed action that sends a box file of vehicle settings; the path and both flags are read from
    /// the script line.
    /// </summary>
    public class LegacyTest_ECU_DownloadBoxFile : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_DownloadBoxFile;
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
                // The device key, the path and the two flags read below.
                return 4;
            }
        }
        /// <summary>
        /// Sends vehicle settings (.bx) that are not covered with DownloadCode
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // Return false before touching the path if the base read fails.
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            Pathname = readstring();
            DataFirst = readbool();
            IntegrateWithCode = readbool();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// file path of box file to download
        /// </summary>
        [XmlAttribute("path")]
        public string Pathname
        { get; set; }
        /// <summary>
        /// true: send box file before code
        /// </summary>
        [XmlAttribute("datafirst")]
        public bool DataFirst
        { get; set; }
        /// <summary>
        /// true: integrate box file with code before sending
        /// </summary>
        [XmlAttribute("integratewithcode")]
        public bool IntegrateWithCode
        { get; set; }
        #endregion
    }
}
