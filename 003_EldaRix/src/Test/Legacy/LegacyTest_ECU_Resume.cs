/*
 * Declares the ECU resume command, a HardwareSetup step that adds no parameters and requires a
 * minimum of one item.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;


public class LegacyTest_ECU_Resume : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_Resume; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 1; } }

}

} //namespace
