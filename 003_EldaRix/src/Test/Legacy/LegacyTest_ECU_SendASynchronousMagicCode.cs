namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// First half of an asynchronous exchange: sends the command without waiting; the confirm code
    /// and timeout belong to the matching check command.
    /// </summary>
    public class LegacyTest_ECU_SendASynchronousMagicCode : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_SendASynchronousMagicCode;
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
                // One more than the three values read below; there is no confirm code or timeout
                // here.
                return 4;
            }
        }
        /// <summary>
        /// Sends a request to the target; when we receive confirmation, we will launch CheckECUMagicCodeAsynchronous.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // Return early on base failure so no parameter is consumed.
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // Codes are hex, so a token such as 0D becomes 13; the order special, proceed, command
            // must match the script line.
            SpecialCode = readhex();
            ProceedCode = readhex();
            // Command is read last, after both hex codes.
            Command = readstring();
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
        #endregion
    }
}
