/*
 * Describes a keyed action command that holds one command string, serialized as the command
 * attribute. ReadFromDefinition reads it only after the base read succeeds. The class has the same
 * members as the start-output command, and only CommandId distinguishes the two.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_TestOutput : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_TestOutput;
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
                // Two, one more than the command string read below.
                return 2;
            }
        }
        /// <summary>
        /// Sends a command to the target device which requests that it exercise a variable.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // The string is read with readstring and stored as it stands. A failed base read
            // returns false before this line, so Command stays null.
            Command = readstring();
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
        #endregion
    }
}
