/*
 * Describes a keyed action command for downloading code to a slave target, holding one file path
 * that is serialized as the path attribute. It reads the same way as the plain download command:
 * the base read comes first, and the path is read only after that succeeds. Only CommandId tells
 * the two classes apart.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_DownloadCodeToSlave : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_DownloadCodeToSlave;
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
                // Two, one more than the path read below.
                return 2;
            }
        }
        /// <summary>
        /// Downloads a (.cde) file to the target.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // A base failure returns false before the path is read, so Pathname stays null.
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            Pathname = readstring();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// file path to download
        /// </summary>
        [XmlAttribute("path")]
        public string Pathname
        { get; set; }
        #endregion
    }
}
