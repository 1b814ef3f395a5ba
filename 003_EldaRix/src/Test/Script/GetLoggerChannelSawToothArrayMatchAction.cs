/*
 * Script action that measures how a block of logged channels follows a sawtooth array and reports
 * the mismatch count. It starts from the channel named by key and passes the channel count, the
 * optional first value, the x and y steps and the min/max bounds to GetSawToothArrayMismatchCount
 * on the logged data. A false return raises a script exception.
 */
using System;
using System.Xml.Serialization;
using EldaRix.EC3.Data;

namespace EldaRix.Test.Script
{
    [XmlType("getLoggerChannelSawToothArrayMatch")]
    public class GetLoggerChannelSawToothArrayMatchAction : TestScriptAction
    {

        [XmlAttribute("nchannels")]
        public string varNChannels { get; set; }
        public int NChannels { get { return GetDec32(varNChannels); } }

        [XmlAttribute("key")]
        public string varFirstChannel { get; set; }
        public string FirstChannel { get { return GetString(varFirstChannel); } }

        [XmlAttribute("ivalue")]
        public string varFirstValue { get; set; }
        /// <summary>
        /// Unlike the other numbers, this one may be absent. A null or empty ivalue attribute
        /// yields null, and any other value goes through GetDec32.
        /// </summary>
        public Nullable<int> FirstValue
        {
            get
            {
                if ( string.IsNullOrEmpty( varFirstValue ) )
                    return null;

                return GetDec32(varFirstValue);
            }
        }

        [XmlAttribute("xstep")]
        public string varXStep { get; set; }
        public int XStep { get { return GetDec32(varXStep); } }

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
            var eccchannel = this.getecuchannel(ecu, this.FirstChannel);

            var data = this.getcurrentloggeddata();
            int totalcount = 0;
            int outofmatchcount = 0;

            // NChannels, the steps and the bounds are resolved from their strings at this call.
            // The total count is collected, but only the out-of-match count becomes the result.
            var analyseresult = data.GetSawToothArrayMismatchCount(eccchannel.Definition, this.NChannels, this.FirstValue, this.XStep, YStep, Min, Max, context, out totalcount, out outofmatchcount);

            if (!analyseresult)
                throw new TestScriptActionException(this, Context, "Invalid parameters for analysis of sawtooth array or not enough data.");

            this.SetResult(outofmatchcount);
        }
    }
}
