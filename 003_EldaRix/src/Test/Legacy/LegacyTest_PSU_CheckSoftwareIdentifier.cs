/*
 * Declares the power supply software identifier check as a device-keyed MeasureAndTest command
 * with no parameters of its own and a one-item minimum.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;


public class LegacyTest_PSU_CheckSoftwareIdentifier : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_CheckSoftwareIdentifier; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 1; } }

}

} //namespace
