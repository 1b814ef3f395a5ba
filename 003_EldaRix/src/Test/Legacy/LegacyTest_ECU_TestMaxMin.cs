/*
 * Describes a keyed action-and-test command that holds a command string and an integer range,
 * serialized as command, min and max. After the base read succeeds, ReadFromDefinition reads the
 * string and then the two bounds. The bounds here are integers, unlike the double limits of the
 * scaled-bytes commands.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_TestMaxMin : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_TestMaxMin;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.ActionAndTest;
            }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get
            {
                // Four, one more than the string and the two bounds read below.
                return 4;
            }
        }
        /// <summary>
        /// triggers the target device to measure a variable being exercised
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // The order is string, then minimum, then maximum. Because the bounds are read with
            // readint, they are whole numbers. The two bounds are stored without any ordering
            // check.
            Command = readstring();
            Minimum = readint();
            Maximum = readint();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// command string to send to target
        /// </summary>
        [XmlAttribute("command")]
        public string Command
        { get; set; }
        /// <summary>
        /// valid minimum value
        /// </summary>
        [XmlAttribute("min")]
        public int Minimum
        { get; set; }
        /// <summary>
        /// valid maximum value
        /// </summary>
        [XmlAttribute("max")]
        public int Maximum
        { get; set; }
        #endregion
    }
}
