using System.Xml.Serialization;
using EldaRix.Identifiers;

namespace EldaRix.Test.Script {
	/// <summary>
	/// Test the ECU hardware identifier string to see if it matches the requirement.
  /// The text result must be in the "standard" format, and have the hex serial number,
  /// even if it does not match the required serial number.  This test will only match
  /// the hardware part type, software part type and hardware version string.
	/// </summary>
	[XmlType("testECUHardwareId")]
	public class TestECUHardwareIdAction : TestScriptAction {
    [XmlAttribute("value")]
    public string varValue { get; set; }
    public string Value {
      get { return GetString(varValue); }
    }

    public override void Execute(TestContext context) {
      base.Execute(context);
      SetExpectedText(Value);
			SetDevice(Device);
			// The device is set before the comparison, because the pass branch returns early.
			DeviceClassIdentifier dc = DeviceClassIdentifier.TryMakeDeviceId(Context.Item.ActualResultText, true);
			// Text that cannot be parsed as a hardware identifier gives a null result and counts
			// as a fail.
			if (dc != null) {
				if (dc.IsSameHardware(Value)) {
					SetResult(TestFunctionStatus.Pass);
					return;
				}
			}
			SetResult(TestFunctionStatus.Fail);
		}
	}
}
