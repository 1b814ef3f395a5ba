/*
 * Declares the ECU close command, a HardwareSetup step that takes no parameters of its own and
 * needs at least one item.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;


public class LegacyTest_ECU_Close : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_Close; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 1; } }

}

} //namespace
