namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System.Xml.Serialization;

    /// <summary>
    /// Setup command that stores special, proceed and confirm codes and a timeout for later code
    /// entry.
    /// </summary>
    public class LegacyTest_ECU_SetCodeSequence : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_SetCodeSequence;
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
                // The device key plus the four values read below.
                return 5;
            }
        }
        /// <summary>
        /// Identifies the special code and proceed code for subsequent test code entered.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // Return before reading the codes if the base read fails.
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // The three codes are hex, so 0A becomes 10; the order is special, proceed, confirm.
            SpecialCode = readhex();
            ProceedCode = readhex();
            ConfirmCode = readhex();
            // Timeout is decimal, unlike the codes before it.
            Timeout = readint();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// code that can't normally be sent in the Command
        /// </summary>
        [XmlAttribute("special")]
        public int SpecialCode
        { get; set; }
        /// <summary>
        /// code that requests the target to respond with confirmation
        /// </summary>
        [XmlAttribute("proceed")]
        public int ProceedCode
        { get; set; }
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
