namespace EldaRix.Test.Legacy {
using System.Linq;
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Verify that the value obtained from ECU is within margin from value of 8-bit integer
/// </summary>
public class LegacyTest_ECU_VerifyByteAccuracy : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Three parameters: device key, hex target value, then a decimal margin.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_VerifyByteAccuracy; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 3; } }

 [XmlAttribute("data")]
 public int Data { get; set; }
 
 [XmlAttribute("margin")]
 public int Tolerance { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  // Target is hex and margin decimal, so "80 5" means 128 with a margin of 5.
  this.Data = readhex();
  Tolerance = readint();
  
  return true;
 }

}

} //namespace
