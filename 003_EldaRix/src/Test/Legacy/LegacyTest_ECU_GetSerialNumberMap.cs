/*
 * Declares the serial-number-map read, a Measure command that parses three numbers after the base
 * parse: Segment and Address through readhex, then Size through readint.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

public class LegacyTest_ECU_GetSerialNumberMap : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_GetSerialNumberMap; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Measure; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 4; } }
 

 /// <summary>
 /// These three properties carry no XML attributes, so XmlSerializer writes them as child elements
 /// rather than as attributes.
 /// </summary>
 public int Segment { get; set; }
 public int Address { get; set; }
 public int Size { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  Segment = readhex();
  Address = readhex();
  Size = readint();
  
  return true;
 }

}

} //namespace
