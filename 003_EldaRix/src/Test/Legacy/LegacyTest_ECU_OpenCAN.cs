namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Command tells the application to open the CAN driver to search for each CAN ECU.
/// </summary>
public class LegacyTest_ECU_OpenCAN : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Minimum of three covers device key, channel and expected id; the speed is optional.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_OpenCAN; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSearch; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 3; } }

 [XmlAttribute("channel")] public int Channel { get; set; }
 [XmlAttribute("id")] public string ExpectedId { get; set; }
 // OPTIONALS:
 public int CANSpeed { get; set; }
 
 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  Channel = readint();
  ExpectedId = readstring();
  // The speed is read only while items remain, so CANSpeed stays zero when the script line omits
  // it.
  if (m_readitempos != null) { CANSpeed = readint(); }
  
  return true;
 }

}

} //namespace
