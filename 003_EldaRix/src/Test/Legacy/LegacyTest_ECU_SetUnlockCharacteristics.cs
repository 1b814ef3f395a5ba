/*
 * Describes a keyed test-variable-setup command that holds whether unlocking is required and the
 * code to use. After the base read, ReadFromDefinition reads a boolean and then a string,
 * serialized as required and code. Both are read even when Required is false, so the code value
 * must still be present in that position.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_SetUnlockCharacteristics : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_SetUnlockCharacteristics;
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
                // Three, one more than the flag and the code read below.
                return 3;
            }
        }
        /// <summary>
        /// Sets the unlock requirement for subsequent tests.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // The flag is read before the code. If the base read fails, Required stays false and
            // SecurityCode stays null.
            Required = readbool();
            SecurityCode = readstring();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// true: unlock required
        /// </summary>
        [XmlAttribute("required")]
        public bool Required
        { get; set; }
        /// <summary>
        /// unlock code to use
        /// </summary>
        [XmlAttribute("code")]
        public string SecurityCode
        { get; set; }
        #endregion
    }
}
