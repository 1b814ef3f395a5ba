/*
 * Declares the ECU bill-of-materials filename check as a device-keyed command with no parameters
 * of its own, fixing only its id, its MeasureAndTest usage and a one-item minimum.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;


public class LegacyTest_ECU_CheckBillOfMaterialsFilename : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_CheckBillOfMaterialsFilename; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.MeasureAndTest; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 1; } }

}

} //namespace
