/*
 * DMM script command with no parameters of its own: it only fixes its command id, its
 * MeasureAndTest usage and a minimum of one parameter, all excluded from XML.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_DMM_CheckSoftwareIdentifier : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.DMM_CheckSoftwareIdentifier; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
        [XmlIgnore]
        public override int MinimumParameters { get { return 1; } }
    }
}
