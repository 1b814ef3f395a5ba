/*
 * Describes a keyed measure-and-test command that holds a byte count plus a minimum and maximum,
 * serialized as nbytes, min and max. ReadFromDefinition reads them only after the base read
 * succeeds. Its members and parameter count match the unsigned scaled-bytes command, and only
 * CommandId marks it as the signed form.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_GetScaledSignedBytes : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_GetScaledSignedBytes;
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
                // Four, one more than the three values read below.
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
            // The order is fixed as integer count, then the double minimum, then the double
            // maximum. If the base read fails, all three keep their default of 0.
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
