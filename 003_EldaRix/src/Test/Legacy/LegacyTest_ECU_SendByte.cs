namespace EldaRix.Test.Legacy {
using System;
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Tells the application to put a byte onto the serial bus to the ECU.
/// </summary>
public class LegacyTest_ECU_SendByte : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Two parameters: device key, then the byte value written in hex.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_SendByte; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Action; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 2; } }

 [XmlAttribute("data")]
 public int Data { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  // The value is hex, so "A5" on the script line gives 165.
  this.Data = readhex();
  
  return true;
 }

}

} //namespace
