namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Command is issued to tell the application to write output current limit into the power supply.
/// </summary>
public class LegacyTest_PSU_SetCurrentLimit : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Two parameters: device key, then the limit as a decimal number.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_SetCurrentLimit; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareCommand; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 2; } }
 
 [XmlAttribute("limit")]
 public double CurrentLimit { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  // Read as a double, so fractional limits such as "0.5" are kept.
  CurrentLimit = readdouble();
  
  return true;
 }

}

} //namespace
