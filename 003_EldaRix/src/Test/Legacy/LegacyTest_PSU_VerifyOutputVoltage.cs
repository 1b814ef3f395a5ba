namespace EldaRix.Test.Legacy {
using System.Linq;
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Command is issued to tell the application to verify that the value obtained from the power supply is comparison value of voltage.
/// </summary>
public class LegacyTest_PSU_VerifyOutputVoltage : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Three parameters: device key, comparison kind, then the voltage as a decimal number.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_VerifyOutputVoltage; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 3; } }

 [XmlAttribute("compare")]
 public LegacyTestValueComparison Compare { get; set; }
 
 [XmlAttribute("volts")]
 public double Voltage { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  // The comparison precedes the voltage on the script line.
  Compare = readlegacytestvaluecomparison();
  Voltage = readdouble();
  
  return true;
 }

}

} //namespace
