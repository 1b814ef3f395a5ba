/*
 * Command that records the port, signal-device type and expected identifier for bringing up the
 * device, read from a parsed definition and kept as XML attributes.
 */
using EldaRix.Document.SourceText;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_SIG_Open : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SIG_Open; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
        /// <summary>
        /// Four is one more than the three values this class reads.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 4; } }
        [XmlAttribute("port")]
        public string Port { get; set; }
        /// <summary>
        /// An enum, so XmlSerializer writes its member name in the type attribute.
        /// </summary>
        [XmlAttribute("type")]
        public LegacyTestRigSIGType SIGType { get; set; }
        [XmlAttribute("id")]
        public string ExpectedId { get; set; }
        /// <summary>
        /// Returns false without touching Port, SIGType or ExpectedId when the base read fails;
        /// otherwise it reads a string, the type, then another string, and both strings share a
        /// reader, so call order alone separates them.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            Port = readstring();
            SIGType = readlegacytestrigsigtype();
            ExpectedId = readstring();
            return true;
        }
    }
}
