namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

/// <summary>
/// Command is issued to tell the application to write command into the power supply.
/// </summary>
public class LegacyTest_PSU_SendCommand : LegacyTestScriptDeviceKeyedCommand {

 /// <summary>
 /// Two parameters: device key, then the command text passed to the supply as a single string item.
 /// </summary>
 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_SendCommand; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareCommand; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 2; } } 

 [XmlAttribute("command")]
 public string CommandString { get; set; }

 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  // Read as a single item, so the command is taken as one string.
  CommandString = readstring();
  
  return true;
 }

}

} //namespace
