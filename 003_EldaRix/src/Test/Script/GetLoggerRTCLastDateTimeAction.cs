/*
 * Script action that reports the last timestamp of the logged data's RTC timeline as text, in the
 * same way as the first-timestamp action but reading End.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    [XmlType("getLoggerRTCLastDateTime")]
    public class GetLoggerRTCLastDateTimeAction : GetLoggerChannelDataBaseAction
    {
        public override void Execute( TestContext context )
        {
            base.Execute( context );

            LoggerAnalysisCSVFile data = this.getcurrentloggeddata();

            if ( data.Timeline == null )
                data.AnalyseTimeline( this.Context );

            LoggerAnalysisRTCTimeline t = data.Timeline as LoggerAnalysisRTCTimeline;
            if ( t == null )
                throw new TestScriptActionException( this, Context, "Logger timeline is not valid or is not in RTC date/time format." );

            // Uses the same 24-hour, millisecond layout as the first-timestamp action, so the two
            // results share one format.
            this.SetResult( t.End.ToString( "yyyy-MM-dd HH:mm:ss.fff" ) );
        }

    }
}
