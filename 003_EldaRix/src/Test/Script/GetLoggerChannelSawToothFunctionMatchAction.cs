/*
 * Script action that compares one logged channel against a sawtooth function and reports the
 * mismatch count returned by the logged data's analysis. The channel comes from key, and the
 * sample mode is parsed as a LoggerSampleMode enum. The first value, interval, y step and bounds
 * are decimal integers, each resolved from its attribute string on every read. The interval is
 * validated before the logged data is loaded.
 */
using System.Xml.Serialization;
using EldaRix.EC3.Data;

namespace EldaRix.Test.Script
{
    [XmlType("getLoggerChannelSawToothFunctionMatch")]
    public class GetLoggerChannelSawToothFunctionMatchAction : TestScriptAction
    {

        [XmlAttribute("key")]
        public string varKey { get; set; }
        public string Key { get { return GetString(varKey); } }

        [XmlAttribute("mode")]
        public string varSampleMode { get; set; }
        public LoggerSampleMode SampleMode { get { return GetEnum<LoggerSampleMode>(varSampleMode); } }

        [XmlAttribute("ivalue")]
        public string varFirstValue { get; set; }
        public int FirstValue { get { return GetDec32(varFirstValue); } }

        [XmlAttribute("interval")]
        public string varInterval { get; set; }
        public int Interval { get { return GetDec32(varInterval); } }

        [XmlAttribute("ystep")]
        public string varYStep { get; set; }
        public int YStep { get { return GetDec32(varYStep); } }

        [XmlAttribute("min")]
        public string varMin { get; set; }
        public int Min { get { return GetDec32(varMin); } }

        [XmlAttribute("max")]
        public string varMax { get; set; }
        public int Max { get { return GetDec32(varMax); } }


        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var ecu = this.getdevicekeyasECU();
            var eccchannel = this.getecuchannel(ecu, this.Key);

            // Zero and negative intervals are rejected; for example, interval="0" throws before
            // any logged data is fetched, though the channel lookup above has already run.
            if (Interval < 1)
                throw new TestScriptActionException(this, Context, "Interval for logger channel sawtooth function match must be at least +1");

            var data = this.getcurrentloggeddata();
            int totalfulfilledinterpolationcount = 0;
            int outofmatchfulfilledcount = 0;

            var analyseresult = data.GetSawToothFunctionMismatchCount( eccchannel.Definition, FirstValue, YStep, Min, Max, SampleMode, Interval, context, out totalfulfilledinterpolationcount, out outofmatchfulfilledcount );

            if (!analyseresult)
                throw new TestScriptActionException(this, Context, "Invalid parameters for analysis of sawtooth function or not enough data.");

            // The reported result is the out-of-match count; the total interpolation count is not
            // reported.
            this.SetResult(outofmatchfulfilledcount);
        }
    }
}
