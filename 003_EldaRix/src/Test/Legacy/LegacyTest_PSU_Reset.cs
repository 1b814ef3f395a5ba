namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;


/// <summary>
/// Command is issued to tell the application to write ctrl-C and reset into the power supply.
/// </summary>
public class LegacyTest_PSU_Reset : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Setup step with only the device key as its parameter.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_Reset; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 1; } }

}

} //namespace
