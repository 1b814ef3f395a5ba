/*
 * DMM command classed as Measure that carries only a channel number, read from a parsed definition
 * and written as the channel XML attribute.
 */
using EldaRix.Document.SourceText;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_DMM_TakeMeasurement : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.DMM_TakeMeasurement; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Measure; } }
        /// <summary>
        /// Two is one more than the single channel value read below.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 2; } }
        [XmlAttribute("channel")]
        public int Channel { get; set; }
        /// <summary>
        /// Reads the channel only after the base read succeeds; a base failure returns false with
        /// Channel left unchanged.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            Channel = readint();
            return true;
        }
    }
}
