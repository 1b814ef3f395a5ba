namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Keyed action that tells the target to switch off its relays; only the relay count is read
    /// here.
    /// </summary>
    public class LegacyTest_ECU_TurnOffAllRelays : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_TurnOffAllRelays;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.Action;
            }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get
            {
                // One more than the single count read below.
                return 2;
            }
        }
        /// <summary>
        /// Sends a command to the target that disables all of the relays in the relay polygon/pyramid for the controller being tested.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // Return false before reading the count if the base read fails.
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // NumberRelays is a public field rather than a property; XmlSerializer still writes it
            // as the nrelays attribute.
            NumberRelays = readint();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// number of relays
        /// </summary>
        [XmlAttribute("nrelays")]
        public int NumberRelays;
        #endregion
    }
}
