/*
 * DMM command classed as HardwareCommand that holds one command string, read from a parsed
 * definition and stored in the command XML attribute.
 */
using EldaRix.Document.SourceText;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_DMM_SendCommand : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.DMM_SendCommand; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareCommand; } }
        /// <summary>
        /// Two is one more than the single string read here.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 2; } }
        [XmlAttribute("command")]
        public string CommandString { get; set; }
        /// <summary>
        /// The string is read only when the base read succeeds; on failure false is returned and
        /// CommandString keeps its earlier value.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            CommandString = readstring();
            return true;
        }
    }
}
