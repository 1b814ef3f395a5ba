namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Keyed action that sends a command and expects a single-character reply matching Code.
    /// </summary>
    public class LegacyTest_ECU_Function : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_Function;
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
                // One more than the two values read below.
                return 3;
            }
        }
        /// <summary>
        /// Sends a command string to the target and waits for a single character response.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // Nothing is read after a failed base read.
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // The reply code is hex and comes before the command, so token 41 means 65.
            Code = readhex();
            Command = readstring();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// expected response from the target that indicates acceptance
        /// </summary>
        [XmlAttribute("code")]
        public int Code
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
