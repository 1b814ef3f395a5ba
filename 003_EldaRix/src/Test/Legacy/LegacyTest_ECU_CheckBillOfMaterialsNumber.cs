/*
 * Declares the ECU bill-of-materials number check, which reads one string into ExpectedId after
 * the base parse and writes it back out as the XML attribute id.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

public class LegacyTest_ECU_CheckBillOfMaterialsNumber : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_CheckBillOfMaterialsNumber; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 2; } }

 [XmlAttribute("id")]
 public string ExpectedId { get; set; }

 /// <summary>
 /// Stops with false before reading anything when the base parse fails, so ExpectedId is left as it
 /// was.
 /// </summary>
 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  ExpectedId = readstring();
  
  return true;
 }

}

} //namespace
