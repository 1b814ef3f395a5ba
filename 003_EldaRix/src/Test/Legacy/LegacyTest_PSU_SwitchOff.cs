/*
 * Declares the power supply switch-off command, a HardwareCommand step that adds no parameters and
 * needs at least one item.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;


public class LegacyTest_PSU_SwitchOff : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_SwitchOff; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareCommand; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 1; } }

}

} //namespace
