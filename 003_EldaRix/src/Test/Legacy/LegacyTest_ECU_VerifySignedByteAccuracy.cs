namespace EldaRix.Test.Legacy {
using System.Linq;
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Command is issued to tell the application to verify that the value obtained from ECU is within margin from value of signed integer.
/// </summary>
public class LegacyTest_ECU_VerifySignedByteAccuracy : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Three parameters: device key, hex target, then a decimal margin.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_VerifySignedByteAccuracy; } }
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
  
  // Target read as hex and margin as decimal, so "FE 2" gives 254 and 2.
  this.Data = readhex();
  Tolerance = readint();
  
  return true;
 }

}

} //namespace
