namespace EldaRix.Test.Legacy {
using System.Linq;
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Command is issued to tell the application to verify that the value obtained from the power supply is comparison value of current.
/// </summary>
public class LegacyTest_PSU_VerifyOutputCurrent : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Three parameters: device key, comparison kind, then the current as a decimal number.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_VerifyOutputCurrent; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 
 [XmlIgnore]
 public override int MinimumParameters { get { return 3; } }

 [XmlAttribute("compare")]
 public LegacyTestValueComparison Compare { get; set; }

 [XmlAttribute("current")]
 public double Current { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  // The comparison is read before the value, so the script line must give it first.
  Compare = readlegacytestvaluecomparison();
  Current = readdouble();
  
  return true;
 }

}

} //namespace
