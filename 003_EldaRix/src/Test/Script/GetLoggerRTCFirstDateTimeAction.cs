/*
 * Script action that reports the first timestamp of the logged data's RTC timeline as text.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    [XmlType("getLoggerRTCFirstDateTime")]
    public class GetLoggerRTCFirstDateTimeAction : GetLoggerChannelDataBaseAction
    {
      
        public override void Execute( TestContext context )
        {
            base.Execute( context );

            LoggerAnalysisCSVFile data = this.getcurrentloggeddata();

            // The timeline is analysed only when none is present yet. A timeline of another kind
            // fails the cast below, and the action then raises an exception.
            if ( data.Timeline == null )
                data.AnalyseTimeline( this.Context );

            LoggerAnalysisRTCTimeline t = data.Timeline as LoggerAnalysisRTCTimeline;
            if ( t == null )
                throw new TestScriptActionException( this, Context, "Logger timeline is not valid or is not in RTC date/time format." );
            
            // Formatted with a 24-hour clock and millisecond precision.
            this.SetResult( t.Start.ToString( "yyyy-MM-dd HH:mm:ss.fff" ) );
        }

    }
}
