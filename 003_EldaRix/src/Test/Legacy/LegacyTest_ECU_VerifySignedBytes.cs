namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Command is issued to tell the application to get bytes and to verify that these share the same comparison value as signed integer.
/// </summary>
public class LegacyTest_ECU_VerifySignedBytes : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Four parameters: device key, decimal byte count, comparison kind and hex target.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_VerifySignedBytes; } }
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
  
  // Order is count, comparison, target; each read consumes the next item on the line.
  NumberBytes = readint();
  CompareType = readlegacytestvaluecomparison();
  TargetValue = readhex();
  
  return true;
 }

}

} //namespace
