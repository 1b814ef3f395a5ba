/*
 * Declares the ECU identifier check, a MeasureAndTest command whose only own parameter,
 * ExpectedId, is read as a string after the base parse and serialized as attribute id.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

public class LegacyTest_ECU_CheckIdentifier : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_CheckIdentifier; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 /// <summary>
 /// Two is one more than the single string read in ReadFromDefinition.
 /// </summary>
 [XmlIgnore]
 public override int MinimumParameters { get { return 2; } }

 [XmlAttribute("id")]
 public string ExpectedId { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  ExpectedId = readstring();
  
  return true;
 }

}

} //namespace
