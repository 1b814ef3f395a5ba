using System;
using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles testing the realtime clock against the current UTC date and time
    /// </summary>
    [XmlType("testRealtimeClockAgainstCurrentUTC")]
    public class TestRealtimeClockAgainstCurrentUTCAction : TestScriptAction
    {
        #region XML Properties

        /// <summary>
        /// The variable for the channel key holding the year
        /// </summary>
        [XmlAttribute("year")]
        public string varYear { get; set; }

        /// <summary>
        /// The channel key holding the year
        /// </summary>
        public string Year
        {
            get
            {
                return GetString(varYear);
            }
        }

        /// <summary>
        /// The variable for the channel key holding the month
        /// </summary>
        [XmlAttribute("month")]
        public string varMonth { get; set; }

        /// <summary>
        /// The channel key holding the month
        /// </summary>
        public string Month
        {
            get
            {
                return GetString(varMonth);
            }
        }

        /// <summary>
        /// The variable for the channel key holding the day
        /// </summary>
        [XmlAttribute("day")]
        public string varDay{ get; set; }

        /// <summary>
        /// The channel key holding the day
        /// </summary>
        public string Day
        {
            get
            {
                return GetString(varDay);
            }
        }

        /// <summary>
        /// The variable for the channel key holding the hour
        /// </summary>
        [XmlAttribute("hour")]
        public string varHour { get; set; }

        /// <summary>
        /// The channel key holding the hour
        /// </summary>
        public string Hour
        {
            get
            {
                return GetString(varHour);
            }
        }

        /// <summary>
        /// The variable for the channel key holding the minute
        /// </summary>
        [XmlAttribute("minute")]
        public string varMinute { get; set; }

        /// <summary>
        /// The channel key holding the minute
        /// </summary>
        public string Minute
        {
            get
            {
                return GetString(varMinute);
            }
        }

        /// <summary>
        /// The variable for the channel key holding the second
        /// </summary>
        [XmlAttribute("second")]
        public string varSecond { get; set; }

        /// <summary>
        /// The channel key holding the second
        /// </summary>
        public string Second
        {
            get
            {
                return GetString(varSecond);
            }
        }

        /// <summary>
        /// The value variable for the allowed margin
        /// </summary>
        [XmlAttribute("margin")]
        public string varMarginInSeconds { get; set; }

        /// <summary>
        /// The allowed margin in seconds
        /// </summary>
        public double MarginInSeconds
        {
            get
            {
                return GetDouble(varMarginInSeconds);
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

            // Get the channels for the values
            EldaRix.EC3.Data.Channel chYear = getecuchannel(dev, Year);
            EldaRix.EC3.Data.Channel chMonth = getecuchannel(dev, Month);
            EldaRix.EC3.Data.Channel chDay = getecuchannel(dev, Day);
            EldaRix.EC3.Data.Channel chHour = getecuchannel(dev, Hour);
            EldaRix.EC3.Data.Channel chMinute = getecuchannel(dev, Minute);
            EldaRix.EC3.Data.Channel chSecond = getecuchannel(dev, Second);

            #region Get values

            // Get the RTC twice so it updates.
            int year = 0;
            int month = 0;
            int day = 0;
            int hour = 0;
            int minute = 0; 
            int second = 0;
            int iter = 0;
            bool equalValues = false;
            // Set again at every sample, so the comparison uses the station time taken right after
            // the last read.
            DateTime dtNow = DateTime.UtcNow;

            // We'll loop until we have two sets of the same clock values, or we exceed our attempts.
            do
            {
                // Initial call always times out and returns zero, as well as initializes record
                // Sleeping at least 1 second ensures that next call is not time out condition
                // Consecutive calls are then guaranteed to get newest value from ECU
                // For one specific controller, need 3 retries to ensure the EC3 Control takes the latest value
                chYear.TakeSnapshot(dev.System, 3);
                chMonth.TakeSnapshot(dev.System, 3);
                chDay.TakeSnapshot(dev.System, 3);
                chHour.TakeSnapshot(dev.System, 3);
                chMinute.TakeSnapshot(dev.System, 3);
                chSecond.TakeSnapshot(dev.System, 3);

                // Grab the system time at each sample
                dtNow = DateTime.UtcNow;

                // Check if the values were equal
                if (iter > 0)
                {
                    // Two consecutive reads match when all fields are equal and the second has not
                    // gone backwards. This lets the seconds tick between reads without forcing
                    // another loop.
                    if (year == (int)chYear.RawDecimalValue &&
                        month == (int)chMonth.RawDecimalValue &&
                        day == (int)chDay.RawDecimalValue &&
                        hour == (int)chHour.RawDecimalValue &&
                        minute == (int)chMinute.RawDecimalValue &&
                        second <= (int)chSecond.RawDecimalValue)
                    {
                        equalValues = true;
                    }
                }

                // Set the new
                year = (int)chYear.RawDecimalValue;
                month = (int)chMonth.RawDecimalValue;
                day = (int)chDay.RawDecimalValue;
                hour = (int)chHour.RawDecimalValue;
                minute = (int)chMinute.RawDecimalValue;
                second = (int)chSecond.RawDecimalValue;

                // Wait
                if (!equalValues)
                {
                    System.Threading.Thread.Sleep(1100);
                }
                iter++;

            } while (iter < 5 && !equalValues);

            #endregion
            
            DateTime date = new DateTime();
            bool success = false;
            try
            {
                // Fields read from the ECU can form an impossible date, for example day 0 after a
                // timed-out read. In that case the constructor throws and the components are
                // reported as a failure instead.
                date = new DateTime(year, month, day, hour, minute, second);
                success = true;
            }
            catch
            {
            }

            if (success)
            {
                //**************************
                //MISRA: C&E Sect 15.5c
                //Caused by: If Valid Date becomes Invalid.  
                //Analysis: Only 1 of following exceptions could be caused
                //A: Format Exception  - Not likely because of arithmetic of the values
                //B: Argument Exception - Not likely because of arithmetic of the date, values.
                //In order to satisfy the ambiguous rule MISRA: C&E Sect 15.5c, catch all exceptions.
                //**************************
                TimeSpan span = dtNow - date;
                // The check is strict, so a difference exactly equal to the margin fails. The
                // margin's sign is ignored.
                bool inMargin = (Math.Abs(span.TotalSeconds) < Math.Abs(MarginInSeconds));
                string actualDateTime = string.Format("{0} {1}", date.ToShortDateString(), date.ToString("HH:mm:ss"));
                // The expected text shows the station's UTC time to tenths of a second. The actual
                // text uses whole seconds.
                SetExpectedText(string.Format("{0} {1} +/- {2} secs", dtNow.ToShortDateString(), dtNow.ToString("HH:mm:ss.f"), Math.Abs(MarginInSeconds)));
                SetResult(inMargin ? TestFunctionStatus.Pass : TestFunctionStatus.Fail, actualDateTime);
                return;
            }
            
            SetResult(TestFunctionStatus.Fail,
              string.Format("Date/time read from ECU not valid with components: Year={0}, Month={1}, Day={2}, Hour={3}, Minute={4}, Second={5}",
              year, month, day, hour, minute, second));
        }
    }
}
