/*
 * ECU action command carrying a timeout and a minimum count of good messages, both integers read
 * from a parsed definition and serialized as XML attributes.
 */
using EldaRix.Document.SourceText;
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_ECU_UAVProtocolRecieveMessageTest : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_UAVProtocolRecieveMessageTest; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Action; } }
        /// <summary>
        /// Three is one more than the two values read below.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 3; } }
        [XmlAttribute("timeout")]
        public int Timeout { get; set; }
        [XmlAttribute("mingood")]
        public int MinimumGoodMessages { get; set; }
        /// <summary>
        /// After a successful base read, the timeout is read before the minimum count; both use the
        /// same int reader, so only this order keeps them apart, and a base failure returns false
        /// with neither set.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            Timeout = readint();
            MinimumGoodMessages = readint();
            return true;
        }
    }
}
