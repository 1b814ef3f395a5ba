/*
 * Describes a keyed measure-and-test command that holds a byte count and a valid value range.
 * After the base read succeeds, ReadFromDefinition reads an integer count and then two doubles for
 * the minimum and maximum. These are serialized as nbytes, min and max. The only difference from
 * the signed variant is CommandId.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_GetScaledBytes : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_GetScaledBytes;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.MeasureAndTest;
            }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get
            {
                // Four, one more than the count and the two limits read below.
                return 4;
            }
        }
        /// <summary>
        /// Retrieves a scaled integer response from the target
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // The count is read as an integer and the limits as doubles, so a range such as 0.5 to
            // 12.75 is kept with its fractions. No check here ties the count to the range or
            // orders the limits.
            NumberBytes = readint();
            Minimum = readdouble();
            Maximum = readdouble();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// number of bytes retrieved
        /// </summary>
        [XmlAttribute("nbytes")]
        public int NumberBytes
        { get; set; }
        /// <summary>
        /// valid minimum value
        /// </summary>
        [XmlAttribute("min")]
        public double Minimum
        { get; set; }
        /// <summary>
        /// valid maximum value
        /// </summary>
        [XmlAttribute("max")]
        public double Maximum
        { get; set; }
        #endregion
    }
}
