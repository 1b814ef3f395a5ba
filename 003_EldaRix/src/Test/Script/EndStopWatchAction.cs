/*
 * Script action that ends the procedure stopwatch and stores the elapsed seconds, as text, in the
 * context under the resolved key.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    [XmlType("endStopWatch")]
    public class EndStopWatchAction : TestScriptAction
    {

        [XmlAttribute("key")]
        public string varKey { get; set; }
        public string Key { get { return GetString(varKey); } }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var reading = this.Context.Procedure.EndStopWatch();

            // Total seconds pass through Maths.Truncate with 3 and true before being turned into
            // text.
            this.Context.SetValue(this.Key, Maths.Truncate( reading.TotalSeconds, 3, true ).ToString() );
        }
    }
}
