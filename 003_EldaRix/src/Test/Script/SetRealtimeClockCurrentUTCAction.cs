using System;
using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles setting the realtime clock to the current UTC date and time
    /// </summary>
    [XmlType("setRealtimeClockCurrentUTC")]
    public class SetRealtimeClockCurrentUTCAction : TestScriptAction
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
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");
            }

            // Set the actual RTC
            DateTime date = DateTime.UtcNow;
            // Each component is narrowed to the device's parameter widths. The year needs ushort
            // because it exceeds 255.
            SystemResult sysResult = dev.System.SetRealtimeClock(
                (ushort)date.Year,
                (byte)date.Month,
                (byte)date.Day,
                (byte)date.Hour,
                (byte)date.Minute,
                (byte)date.Second,
                (ushort)date.Millisecond);


            if (sysResult == SystemResult.Success)
            {
                // The reported time has full seconds and uses the station's culture formatting.
                SetResult(TestFunctionStatus.Pass, string.Format("{0} {1}", date.ToShortDateString(), date.ToLongTimeString()));
            }
            else
            {
                SetResult(TestFunctionStatus.Fail, sysResult.ToString());
            }

        }

    }
}
