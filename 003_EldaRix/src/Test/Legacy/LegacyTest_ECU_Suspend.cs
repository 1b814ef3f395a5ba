/*
 * Declares the ECU suspend command, a HardwareSetup step that adds no parameters and requires a
 * minimum of one item.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;


public class LegacyTest_ECU_Suspend : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_Suspend; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 1; } }

}

} //namespace
