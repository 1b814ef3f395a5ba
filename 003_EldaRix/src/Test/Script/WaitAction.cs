using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    // wait
    [XmlType("wait")]
    public class WaitAction : TestScriptAction
    {
        [XmlAttribute("ms")]
        public int Time { get; set; }

        [XmlAttribute("message")]
        public string Message { get; set; }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // The display refresh period grows with the wait length: under 5000 ms it is 250 ms,
            // from 5000 ms it is 500 ms, and from 10000 ms it is 1000 ms.
            int refreshperiod = 250;

            if (this.Time >= 5000)
            {
                refreshperiod = 500;

                if (this.Time >= 10000)
                {
                    refreshperiod = 1000;
                }
            }            

            Context.Procedure.WaitForTime(this.Message, this.Time, refreshperiod);
        }
    }
}
