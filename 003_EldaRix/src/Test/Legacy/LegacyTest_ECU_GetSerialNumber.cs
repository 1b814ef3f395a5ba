/*
 * Declares the command that gets the ECU serial number, a Measure step that adds no parameters and
 * requires at least one item.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;


public class LegacyTest_ECU_GetSerialNumber : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_GetSerialNumber; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Measure; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 1; } }
}

} //namespace
