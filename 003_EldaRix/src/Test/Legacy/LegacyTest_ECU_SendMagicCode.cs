namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Keyed action that sends a code string with special, proceed and confirm codes and waits up
    /// to Timeout for the reply.
    /// </summary>
    public class LegacyTest_ECU_SendMagicCode : LegacyTestScriptDeviceKeyedCommand 
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_SendMagicCode;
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
                // One more than the five values read below; the base read runs first.
                return 6;
            }
        }
        /// <summary>
        /// Sends or receives a unique code via RS-232 communications to the target.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // Stop at once if the base read fails so the five values below are not read out of
            // place.
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // The three codes are read as hex, so a script token such as 1B becomes 27; the
            // command text is kept as a string.
            SpecialCode = readhex();
            ProceedCode = readhex();
            // Command sits between the proceed and confirm codes on the script line; moving this
            // read shifts every later value.
            Command = readstring();
            ConfirmCode = readhex();
            // Timeout is a plain integer, not hex, unlike the codes around it.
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
        /// command that is sent to the target
        /// </summary>
        [XmlAttribute("command")]
        public string Command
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
