/*
 * Signal-device command that carries one expected identifier string, filled from a parsed
 * definition and kept as the id XML attribute.
 */
using EldaRix.Document.SourceText;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_SIG_CheckIdentifier : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SIG_CheckIdentifier; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
        /// <summary>
        /// Two is one more than the single value this class reads itself.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 2; } }
        [XmlAttribute("id")]
        public string ExpectedId { get; set; }
        /// <summary>
        /// Returns false as soon as the base read fails, leaving ExpectedId untouched; otherwise it
        /// reads one string into it.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            ExpectedId = readstring();
            return true;
        }
    }
}
