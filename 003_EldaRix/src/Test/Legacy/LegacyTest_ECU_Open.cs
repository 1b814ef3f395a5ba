/*
 * Declares the ECU open command, a HardwareSetup step whose definition supplies three strings
 * after the base parse, kept as the XML attributes port, type and id.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Define when the hardware is already plugged in on a specific COM port.
/// </summary>
public class LegacyTest_ECU_Open : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_Open; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
 /// <summary>
 /// Four is one more than the three strings read in ReadFromDefinition.
 /// </summary>
 [XmlIgnore]
 public override int MinimumParameters { get { return 4; } }

 [XmlAttribute("port")] public string Port { get; set; }
 [XmlAttribute("type")] public string ECUType { get; set; }
 [XmlAttribute("id")] public string ExpectedId { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  // Items are taken in sequence: port first, then ECU type, then expected id.
  Port = readstring();
  ECUType = readstring();
  ExpectedId = readstring();
  
  return true;
 }


}

} //namespace
