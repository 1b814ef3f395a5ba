/*
 * Declares the ECU software identifier check as a device-keyed MeasureAndTest command carrying no
 * parameters beyond the one-item minimum it requires.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;


public class LegacyTest_ECU_CheckSoftwareIdentifier : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_CheckSoftwareIdentifier; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 1; } }

}

} //namespace
