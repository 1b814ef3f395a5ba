/*
 * Declares the power supply identifier check, a MeasureAndTest command that reads one expected id
 * string after the base parse and serializes it as attribute id.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

public class LegacyTest_PSU_CheckIdentifier : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_CheckIdentifier; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 2; } }

 [XmlAttribute("id")]
 public string ExpectedId { get; set; }

 /// <summary>
 /// Returns false at once if the base parse fails, leaving ExpectedId as it was.
 /// </summary>
 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  ExpectedId = readstring();
  
  return true;
 }

}

} //namespace
