/*
 * Describes a keyed end-action command that holds an accepted range for a measured delta. After
 * the base read succeeds, ReadFromDefinition reads two integers into properties serialized as min
 * and max. The two values are stored as read, and no ordering between them is enforced here.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_EndTestInput : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_EndTestInput;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.EndAction;
            }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get
            {
                // Three, one more than the two integers read below.
                return 3;
            }
        }
        /// <summary>
        /// triggers the target device to stop measuring a variable being exercised
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // Order sets the range. If the two values read here are 5 and 20, MinimumDelta becomes
            // 5 and MaximumDelta becomes 20. If the line lists them the other way round, the
            // stored range is reversed.
            MinimumDelta = readint();
            MaximumDelta = readint();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// valid minimum measured delta
        /// </summary>
        [XmlAttribute("min")]
        public int MinimumDelta
        { get; set; }
        /// <summary>
        /// valid maximum measured delta
        /// </summary>
        [XmlAttribute("max")]
        public int MaximumDelta
        { get; set; }
        #endregion
    }
}
