namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Command is issued to tell the application to verify that the value of the power supply output current limit is comparison value.
/// </summary>
public class LegacyTest_PSU_VerifySetCurrentLimit : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Two parameters: device key and the expected limit; no comparison kind is read here.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_VerifySetCurrentLimit; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 2; } }

 [XmlAttribute("limit")]
 public double CurrentLimit { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  // Read as a double so fractional limits compare as written.
  CurrentLimit = readdouble();
  
  return true;
 }

}

} //namespace
