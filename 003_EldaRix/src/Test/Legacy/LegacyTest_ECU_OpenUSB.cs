namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;


/// <summary>
/// Command tells the application to open the USB driver, and to search for each USB ECU.
/// </summary>
public class LegacyTest_ECU_OpenUSB : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Hardware search step with only the device key as its parameter.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_OpenUSB; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSearch; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 1; } }

}

} //namespace
