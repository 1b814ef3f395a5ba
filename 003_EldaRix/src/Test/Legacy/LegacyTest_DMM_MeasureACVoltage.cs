/*
 * DMM measurement-setup command that takes a channel, a range and a rate from a parsed definition
 * once the base class has read its part, and keeps them as XML attributes.
 */
using EldaRix.Document.SourceText;
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_DMM_MeasureACVoltage : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.DMM_MeasureACVoltage; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
        /// <summary>
        /// Four is one more than the three values read below.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 4; } }
        [XmlAttribute("channel")]
        public int Channel { get; set; }
        /// <summary>
        /// A double filled by a range-specific reader, so the range attribute holds a plain number.
        /// </summary>
        [XmlAttribute("range")]
        public double Range { get; set; }
        [XmlAttribute("rate")]
        public LegacyTestRigDMMMeasurementRate Rate { get; set; }
        /// <summary>
        /// A failed base read returns false with Channel, Range and Rate untouched; the
        /// argument-free readers make the call order the only thing tying each value to its
        /// property.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            Channel = readint();
            Range = readdmmmeasurementrange();
            Rate = readlegacytestrigmeasurementrate();
            return true;
        }
    }
}
