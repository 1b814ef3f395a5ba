namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Command is issued to tell the application to get bytes, and to verify that these share the same comparison value.
/// </summary>
public class LegacyTest_ECU_VerifyBytes : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Four parameters: device key, byte count, comparison kind and hex target, in that order.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_VerifyBytes; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 4; } }

 [XmlAttribute("nbytes")]
 public int NumberBytes { get; set; }
 
 [XmlAttribute("compare")]
 public LegacyTestValueComparison CompareType { get; set; }
 
 [XmlAttribute("target")]
 public int TargetValue { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  // The count is decimal while the target is hex, so "4 ... 10" means four bytes against 16.
  NumberBytes = readint();
  CompareType = readlegacytestvaluecomparison();
  TargetValue = readhex();
  
  return true;
 }

}

} //namespace
