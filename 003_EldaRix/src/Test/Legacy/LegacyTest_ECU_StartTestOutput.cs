/*
 * Describes a keyed action command that holds one command string, serialized as the command
 * attribute. ReadFromDefinition reads the string only after the base read succeeds. Its end
 * counterpart takes no parameters of its own.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_StartTestOutput : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_StartTestOutput;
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
        /// triggers the target device to start or stop exercising a variable
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // The string is stored as read. If the base read fails, the method returns false
            // before this line and Command stays null.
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
