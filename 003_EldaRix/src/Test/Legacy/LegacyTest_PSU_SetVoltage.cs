namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Command is issued to tell the application to write output voltage into the power supply.
/// </summary>
public class LegacyTest_PSU_SetVoltage : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Two parameters: device key, then the voltage as a decimal number.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_SetVoltage; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareCommand; } }
 
 [XmlIgnore]
 public override int MinimumParameters { get { return 2; } }

 [XmlAttribute("volts")]
 public double Voltage { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  // Read as a double, so "13.8" stays 13.8 rather than being truncated.
  Voltage = readdouble();
  
  return true;
 }

}

} //namespace
