using System;
using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles setting the realtime clock to a particular date and time
    /// </summary>
    [XmlType("setRealtimeClock")]
    public class SetRealtimeClockAction : TestScriptAction
    {
        #region XML Properties

        /// <summary>
        /// The value variable to set the year to
        /// </summary>
        [XmlAttribute("year")]
        public string varYear { get; set; }

        /// <summary>
        /// The value to set the year to
        /// </summary>
        public ushort Year
        {
            get
            {
                return GetDecU16(varYear);
            }
        }

        /// <summary>
        /// The value variable to set the month to
        /// </summary>
        [XmlAttribute("month")]
        public string varMonth { get; set; }

        /// <summary>
        /// The value to set the month to
        /// </summary>
        public byte Month
        {
            get
            {
                return GetDecU8(varMonth);
            }
        }

        /// <summary>
        /// The value variable to set the day to
        /// </summary>
        [XmlAttribute("day")]
        public string varDay{ get; set; }

        /// <summary>
        /// The value to set the day to
        /// </summary>
        public byte Day
        {
            get
            {
                return GetDecU8(varDay);
            }
        }

        /// <summary>
        /// The value variable to set the hour to
        /// </summary>
        [XmlAttribute("hour")]
        public string varHour { get; set; }

        /// <summary>
        /// The value to set the hour to
        /// </summary>
        public byte Hour
        {
            get
            {
                return GetDecU8(varHour);
            }
        }

        /// <summary>
        /// The value variable to set the minute to
        /// </summary>
        [XmlAttribute("minute")]
        public string varMinute { get; set; }

        /// <summary>
        /// The value to set the minute to
        /// </summary>
        public byte Minute
        {
            get
            {
                return GetDecU8(varMinute);
            }
        }

        /// <summary>
        /// The value variable to set the second to
        /// </summary>
        [XmlAttribute("second")]
        public string varSecond { get; set; }

        /// <summary>
        /// The value to set the second to
        /// </summary>
        public byte Second
        {
            get
            {
                return GetDecU8(varSecond);
            }
        }

        /// <summary>
        /// The value variable to set the millisecond to
        /// </summary>
        [XmlAttribute("millisecond")]
        public string varMillisecond { get; set; }

        /// <summary>
        /// The value to set the millisecond to
        /// </summary>
        public ushort Millisecond
        {
            get
            {
                return GetDecU16(varMillisecond);
            }
        }


        #endregion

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

            // Get the value to display
            DateTime date = new DateTime(
                Year, Month, Day, Hour, Minute, Second, Millisecond);

            // Set the actual RTC
            SystemResult sysResult = dev.System.SetRealtimeClock(
                Year, 
                Month, 
                Day,
                Hour,
                Minute,
                Second, 
                Millisecond);


            if (sysResult == SystemResult.Success)
            {
                // The short time string omits seconds and milliseconds, so the report shows less
                // precision than was set.
                SetResult(TestFunctionStatus.Pass, string.Format("{0} {1}", date.ToShortDateString(), date.ToShortTimeString()));
            }
            else
            {
                SetResult(TestFunctionStatus.Fail, sysResult.ToString());
            }

        }

    }
}
