/*
 * Script action that starts the procedure's stopwatch; the endStopWatch action later reads it.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    [XmlType("beginStopWatch")]
    public class BeginStopWatchAction : TestScriptAction
    {

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            this.Context.Procedure.BeginStopWatch();
           
        }

    }
}
