using System.Xml.Serialization;
using EldaRix.Identifiers;

namespace EldaRix.Test.Script {
	/// <summary>
	/// Test the ECU hardware identifier string to see if it matches the requirement.
	/// The text result must be in the "standard" format, and have the hex serial number,
	/// even if it does not match the required serial number.  This test will only match
	/// the hardware part type, software part type and hardware version string.
	/// </summary>
	[XmlType("testECUHardwareIdEither")]
	public class TestECUHardwareIdEitherAction : TestScriptAction {
		[XmlAttribute("value1")]
		public string varValue1 { get; set; }
		public string Value1 {
			get { return GetString(varValue1); }
		}

		[XmlAttribute("value2")]
		public string varValue2 { get; set; }
		public string Value2 {
			get { return GetString(varValue2); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			SetExpectedText(string.Format("{0} or {1}", Value1, Value2));
			SetDevice(Device);
			// The device is set first because the pass branch returns before the end of the
			// method.
			DeviceClassIdentifier dc = DeviceClassIdentifier.TryMakeDeviceId(Context.Item.ActualResultText, true);
			if (dc != null) {
				// Only hardware fields are compared, so a different serial number can still pass
				// against either value.
				if (dc.IsSameHardware(Value1) || dc.IsSameHardware(Value2)) {
					SetResult(TestFunctionStatus.Pass);
					return;
				}
			}
			// Reached when the text is not a valid identifier or matches neither value.
			SetResult(TestFunctionStatus.Fail);
		}

	}
}
