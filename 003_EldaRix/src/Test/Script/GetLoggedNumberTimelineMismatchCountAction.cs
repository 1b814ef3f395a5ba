/*
 * Script action that checks a logged number timeline built from the two ECU channels named by the
 * highword and lowword attributes, and reports the count the check returns as the action result.
 * It resolves both channels on the device's ECU before it fetches the current logged data. A
 * failed check raises a script exception naming both channels.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    [XmlType("getLoggedNumberTimelineMismatchCount")]
    public class GetLoggedNumberTimelineMismatchCountAction : TestScriptAction
    {

        [XmlAttribute("highword")]
        public string varHighWord { get; set; }
        public string HighWord { get { return GetString(varHighWord); } }

        [XmlAttribute("lowword")]
        public string varLowWord { get; set; }
        public string LowWord { get { return GetString(varLowWord); } }


        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var ecu = getdevicekeyasECU();
            var highword = this.getecuchannel(ecu, this.HighWord);
            var lowword = this.getecuchannel(ecu, this.LowWord);

            var data = getcurrentloggeddata();

            int count;
            var analyseresult = data.CheckLoggedNumberTimeline(highword.Definition, lowword.Definition, this.Context, out count);

            if (!analyseresult)
                throw new TestScriptActionException(this, Context, string.Format("Couldn't process the timeline or check logged channels {0} {1}", HighWord, LowWord));

            this.SetResult(count);
        }

    }
}
