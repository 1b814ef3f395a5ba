/*
 * Compares a function of two logged ECU channels against one expected value. The two concrete
 * actions only choose the function, Sum or Phase16bit, and pass it to the shared Execute. That
 * method resolves both channels, can limit the analysis to a time window, and gets two numbers
 * back from Analyse2Channels.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    [XmlType("testLoggerChannelsSummedValue")]
    public class TestLoggerChannelsSummedValueAction : TestLogger2ChannelActionBase
    {
        public override void Execute(TestContext context)
        {
            this.Execute(context, LoggerAnalysisCSVFile.TwoChannelFunction.Sum);
        }
    }


    [XmlType("testLoggerChannels16bitPhaseDifference")]
    public class TestLoggerChannels16bitPhaseDifferenceAction : TestLogger2ChannelActionBase
    {
        public override void Execute(TestContext context)
        {
            this.Execute(context, LoggerAnalysisCSVFile.TwoChannelFunction.Phase16bit);
        }
    }


    public abstract class TestLogger2ChannelActionBase : GetLoggerChannelDataBaseAction
    {

        [XmlAttribute("value")]
        public string varValue { get; set; }
        public double Value { get { return GetDouble(varValue); } }

        [XmlAttribute("key1")]
        public string varKey1 { get; set; }
        public string Key1 { get { return GetString(varKey1); } }

        [XmlAttribute("key2")]
        public string varKey2 { get; set; }
        public string Key2 { get { return GetString( varKey2); } }

        
        public void Execute( TestContext context, LoggerAnalysisCSVFile.TwoChannelFunction function )
        {
            base.Execute( context );

            var ecu = this.getdevicekeyasECU();
            var channel1 = this.getecuchannel(ecu, this.Key1);
            var channel2 = this.getecuchannel(ecu, this.Key2);

            var data = getcurrentloggeddata();

            // StartTime and EndTime are in seconds; a null time stays null rather than becoming
            // zero seconds.
            TimeSpan? start = (this.StartTime == null ? (TimeSpan?)null : TimeSpan.FromSeconds( this.StartTime.Value ) );
            TimeSpan? end = (this.EndTime == null ? (TimeSpan?)null : TimeSpan.FromSeconds( this.EndTime.Value ) );

            // A start time always triggers timeline analysis; an end time triggers it only when no
            // timeline exists yet.
            if ( start != null || (end != null && data.Timeline == null ) )
                data.AnalyseTimeline( this.Context );

            double writeresult1, writeresult2;
            bool analyseresult = data.Analyse2Channels( function, channel1.Definition, channel2.Definition, this.Context, start, end, out writeresult1, out writeresult2 );
            if ( !analyseresult )
                throw new TestScriptActionException( this, Context, string.Format( "Failed to find channels {0} and/or {1} in the logged data.", Key1, Key2 ) );

            // Pass needs both numbers to equal Value exactly, and when the two differ the result
            // is always Fail, shown as a range. For example, with Value 10: 10 and 10 gives Pass
            // "10", 9 and 9 gives Fail "9", and 10 and 12 gives Fail "10 to 12".
            bool pass = ( writeresult1 == Value && writeresult2 == Value );
            bool unhelpful = ( writeresult1 == writeresult2 );

            this.SetExpectedText( this.Value.ToString() );
            if ( unhelpful )
                this.SetResult( pass ? TestFunctionStatus.Pass : TestFunctionStatus.Fail, string.Format( "{0}", writeresult1 ) );
            else
                this.SetResult( TestFunctionStatus.Fail, string.Format( "{0} to {1}", writeresult1, writeresult2 ) );
        }


    }
}
