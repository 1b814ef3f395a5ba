/*
 * Describes a keyed test-variable-setup command that holds a baud rate, read as an integer and
 * serialized as the baud attribute. The rate is read only after the base read succeeds. Unlike
 * most command values here, it is stored in a public field rather than a property.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_SetHighBaud : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_SetHighBaud;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.TestVariableSetup;
            }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get
            {
                return 2;
            }
        }
        /// <summary>
        /// Sets the desired baud rate for subsequent transmissions to the target device.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // Baud is a public field, and XmlSerializer still writes public fields, so the baud
            // attribute round-trips like the property-based attributes do. No range check is
            // applied to the value read.
            Baud = readint();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// high baud to set
        /// </summary>
        [XmlAttribute("baud")]
        public int Baud;
        #endregion
    }
}
