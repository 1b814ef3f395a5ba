using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles reading the serial number in the ECU
    /// </summary>
    [XmlType("getECUSerialNumber")]
    public class GetECUSerialNumberAction : TestScriptAction
    {
        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="context">The context in which to execute.</param>
        public override void Execute(TestContext context)
        {
            // Always call into base implmentation
            base.Execute(context);

            // Get the device
            EldaRix.Test.Equipment.TestECUSystem dev = this.getdevicekeyasECU();
            if (dev == null)
            {
                throw new TestScriptActionException(this, Context, "Device not found.");
            }

            // Use the device to read the serial number
            string serial;
            SystemResult sysResult = dev.System.GetSerialNumber(out serial);
            if (sysResult == SystemResult.Success)
            {
                // Non-numeric serials become 0, which the range check below fails.
                SetResult(StringUtility.ToUInt32OrZero(serial));
				Context.Item.ActualValue = Context.Item.ActualDecimalValue;
                // In text format the displayed result is the raw serial, while the pass/fail check
                // still uses the numeric value.
                if (Format == TestResultFormat.Text)
                {
                    SetResult(serial);
                }

                // Valid serials are 1 to 99999999, so at most 8 digits. Only a serial that passes
                // is added as a target for this device.
                if (Context.Item.ActualDecimalValue > 0 &&
                    Context.Item.ActualDecimalValue <= 99999999)
                {
                    SetResult(TestFunctionStatus.Pass);
                    Context.Procedure.AddTargetSerialNumber((int)Context.Item.ActualDecimalValue, Device);
                }
                else
                {
                    SetResult(TestFunctionStatus.Fail);
                }
            }
            else
            {
                SetResult(TestFunctionStatus.Fail, sysResult.ToString());
            }

        }

    }
}
