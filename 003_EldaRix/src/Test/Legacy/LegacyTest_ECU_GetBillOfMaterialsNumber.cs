/*
 * Declares the command that gets the ECU bill-of-materials number, a Measure step with no
 * parameters of its own and a one-item minimum.
 */
namespace EldaRix.Test.Legacy {
using System.Xml.Serialization;


public class LegacyTest_ECU_GetBillOfMaterialsNumber : LegacyTestScriptDeviceKeyedCommand {

 [XmlIgnore]
 public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_GetBillOfMaterialsNumber; } }
 [XmlIgnore]
 public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Measure; } }
 [XmlIgnore]
 public override int MinimumParameters { get { return 1; } }

}

} //namespace
