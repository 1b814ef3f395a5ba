/*
 * Declares the command that sends several bytes to the ECU, an Action step whose only own
 * parameter is a list filled by readhexlist after the base parse.
 */
namespace EldaRix.Test.Legacy {
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

public class LegacyTest_ECU_SendBytes : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_SendBytes; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Action; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 2; } }

 /// <summary>
 /// Serialized as a data element that holds one byte child per list entry.
 /// </summary>
 [XmlArray("data")] [XmlArrayItem("byte")]
 public LinkedList<int> Data { get; set; }
 
 public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
 {
  if (!base.ReadFromDefinition(a)) { return false; }
  
  this.Data = readhexlist();
  
  return true;
 }

}

} //namespace
