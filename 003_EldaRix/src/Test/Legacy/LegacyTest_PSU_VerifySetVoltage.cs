namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Command is issued to tell the application to verify that the value of the power supply output voltage is comparison value.
/// </summary>
public class LegacyTest_PSU_VerifySetVoltage : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Two parameters: device key and the expected voltage; no comparison kind is read here.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_VerifySetVoltage; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 2; } }

 [XmlAttribute("volts")]
 public double Voltage { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  // Read as a double so fractional voltages compare as written.
  Voltage = readdouble();
  
  return true;
 }

}

} //namespace
