/*
 * DMM command classed as MeasureAndTest that holds a channel, a comparison kind and a target
 * value, read from a parsed definition and serialized as XML attributes.
 */
using EldaRix.Document.SourceText;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_DMM_VerifyMeasurement : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.DMM_VerifyMeasurement; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
        /// <summary>
        /// Four is one more than the three values read below.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 4; } }
        [XmlAttribute("channel")]
        public int Channel { get; set; }
        /// <summary>
        /// An enum, so XmlSerializer stores its member name in the compare attribute.
        /// </summary>
        [XmlAttribute("compare")]
        public LegacyTestValueComparison CompareType { get; set; }
        [XmlAttribute("value")]
        public double TargetValue { get; set; }
        /// <summary>
        /// After a successful base read the values are taken as int, comparison, then double; a
        /// base failure returns false before any of them is set.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            Channel = readint();
            CompareType = readlegacytestvaluecomparison();
            TargetValue = readdouble();
            return true;
        }
    }
}
