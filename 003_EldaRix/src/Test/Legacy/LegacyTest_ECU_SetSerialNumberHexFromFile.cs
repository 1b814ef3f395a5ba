/*
 * ECU action command that keeps one path string, read from a parsed definition and stored in the
 * path XML attribute, for setting a hex serial number.
 */
using EldaRix.Document.SourceText;
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_ECU_SetSerialNumberHexFromFile : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_SetSerialNumberHexFromFile; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Action; } }
        /// <summary>
        /// Two is one more than the single path read here.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 2; } }
        [XmlAttribute("path")]
        public string Pathname { get; set; }
        /// <summary>
        /// Reads the path only after the base read succeeds; a base failure returns false and
        /// Pathname keeps its earlier value.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            Pathname = readstring();
            return true;
        }
    }
}
