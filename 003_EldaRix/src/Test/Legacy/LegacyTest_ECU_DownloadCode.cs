/*
 * Describes a keyed action command that reads one file path from its definition and serializes it
 * as the path attribute. ReadFromDefinition runs the base read first and reads the string only
 * when that succeeds. The fixed id, usage and minimum count are kept out of XML.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_DownloadCode : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_DownloadCode;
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
                // Two, one more than the single string this class reads.
                return 2;
            }
        }
        /// <summary>
        /// Downloads a binary file to the target.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // On failure Pathname is never assigned and stays null.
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
