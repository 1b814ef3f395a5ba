using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    /// <summary>
    /// Hardware-setup command with no values of its own. Only the device key is needed.
    /// </summary>
    public class LegacyTest_DMM_Resume : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.DMM_Resume; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
        [XmlIgnore]
        public override int MinimumParameters { get { return 1; } }
    }
}
