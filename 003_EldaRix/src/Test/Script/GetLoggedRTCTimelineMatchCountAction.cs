/*
 * Script action that checks the RTC timeline in logged data and reports the matching count. The
 * timeline is built from seven ECU channels, one each for millisecond, second, minute, hour, day,
 * month and year. It looks up all seven channels before it fetches the logged data.
 */
using System.Xml.Serialization;
using EldaRix.EC3.Data;

namespace EldaRix.Test.Script
{
    [XmlType("getLoggedRTCTimelineMatchCount")]
    public class GetLoggedRTCTimelineMatchCountAction : TestScriptAction
    {

        /// <summary>
        /// Each raw attribute string is kept as written and resolved by GetString every time its
        /// property is read.
        /// </summary>
        [XmlAttribute("ms")]
        public string varMillisecond { get; set; }
        public string Millisecond { get { return GetString(varMillisecond); } }

        [XmlAttribute("sec")]
        public string varSecond { get; set; }
        public string Second { get { return GetString(varSecond); } }

        [XmlAttribute("min")]
        public string varMinute { get; set; }
        public string Minute { get { return GetString(varMinute); } }

        [XmlAttribute("hour")]
        public string varHour { get; set; }
        public string Hour { get { return GetString(varHour); } }

        [XmlAttribute("day")]
        public string varDay { get; set; }
        public string Day { get { return GetString(varDay); } }

        [XmlAttribute("month")]
        public string varMonth { get; set; }
        public string Month { get { return GetString(varMonth); } }

        [XmlAttribute("year")]
        public string varYear { get; set; }
        public string Year { get { return GetString(varYear); } }


        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var ecu = getdevicekeyasECU();
            var ms = this.getecuchannel(ecu, this.Millisecond);
            var sec = this.getecuchannel(ecu, this.Second);
            var min = this.getecuchannel(ecu, this.Minute);
            var h = this.getecuchannel(ecu, this.Hour);
            var day = this.getecuchannel(ecu, this.Day);
            var month = this.getecuchannel(ecu, this.Month);
            var year = this.getecuchannel(ecu, this.Year);

            var data = getcurrentloggeddata();

            int outofmatchcount, matchingcount;
            // Channel definitions are passed in a fixed order, from milliseconds up to year. The
            // check also yields an out-of-match count.
            bool analyseresult = data.CheckLoggedRTCTimeline(ms.Definition, sec.Definition, min.Definition, h.Definition, day.Definition, month.Definition, year.Definition, this.Context, out outofmatchcount, out matchingcount);

            // A false return means the timeline could not be processed; the exception lists all
            // seven resolved channel names.
            if (!analyseresult)
                throw new TestScriptActionException(this, Context, string.Format("Couldn't process the timeline or check logged channels {0} {1} {2} {3} {4} {5} {6}", Millisecond, Second, Minute, Hour, Day, Month, Year));

            // The result is the matching count, not the out-of-match count.
            this.SetResult(matchingcount);
        }
    }
}
