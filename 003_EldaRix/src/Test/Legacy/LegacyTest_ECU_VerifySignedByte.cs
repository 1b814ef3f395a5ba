namespace EldaRix.Test.Legacy {
using System.Linq;
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Command is issued to tell the application to verify that the value obtained from ECU is comparison value of signed integer.
/// </summary>
public class LegacyTest_ECU_VerifySignedByte : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Three parameters: device key, comparison kind and hex value.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_VerifySignedByte; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 3; } }

 [XmlAttribute("compare")]
 public LegacyTestValueComparison CompareType { get; set; }
 
 [XmlAttribute("data")]
 public int Data { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  // The comparison precedes the value, matching the unsigned variant's order.
  CompareType = readlegacytestvaluecomparison();
  this.Data = readhex();
  
  return true;
 }

}

} //namespace
