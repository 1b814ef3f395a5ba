/*
 * Describes a keyed end-action script command that holds an expected confirmation code and a
 * timeout, read from a script definition and kept as XML attributes. ReadFromDefinition lets the
 * base class read first, then reads a hex value into ConfirmCode and an integer into Timeout.
 * CommandId, Usage and MinimumParameters are fixed values, and XmlIgnore keeps them out of
 * serialized XML.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_CheckASynchronousMagicCode : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_CheckASynchronousMagicCode;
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
                // Three, one more than the two values this override reads after the base call.
                return 3;
            }
        }
        /// <summary>
        /// Waits for confirmation from the target that the commanded procedure has been completed.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // If the base read fails, the method returns false at once and both properties keep
            // their default of 0.
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            ConfirmCode = readhex();
            Timeout = readint();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// expected response from the target to confirm
        /// </summary>
        [XmlAttribute("confirm")]
        public int ConfirmCode
        { get; set; }
        /// <summary>
        /// confirmation timeout
        /// </summary>
        [XmlAttribute("timeout")]
        public int Timeout
        { get; set; }
        #endregion
    }
}
