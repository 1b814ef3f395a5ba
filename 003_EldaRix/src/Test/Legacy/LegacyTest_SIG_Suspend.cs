/*
 * Signal-device command classed as HardwareSetup with no parameters of its own; it needs at least
 * one and adds no parsing to the inherited ReadFromDefinition.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_SIG_Suspend : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SIG_Suspend; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
        [XmlIgnore]
        public override int MinimumParameters { get { return 1; } }
    }
}
