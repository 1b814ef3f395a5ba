/*
 * ECU action command carrying a single integer timeout, read from a parsed definition and
 * serialized as the timeout XML attribute.
 */
using EldaRix.Document.SourceText;
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_ECU_UAVProtocolIgnitionCutTest : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_UAVProtocolIgnitionCutTest; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Action; } }
        /// <summary>
        /// Two is one more than the single timeout value read here.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 2; } }
        /// <summary>
        /// No unit or range is enforced here; any int the reader returns is stored.
        /// </summary>
        [XmlAttribute("timeout")]
        public int Timeout { get; set; }
        /// <summary>
        /// Reads the timeout only after the base read succeeds; a base failure returns false with
        /// Timeout unchanged.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            Timeout = readint();
            return true;
        }
    }
}
