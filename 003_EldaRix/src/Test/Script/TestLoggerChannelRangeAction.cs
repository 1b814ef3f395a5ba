/*
 * Script action that passes when the logged channel's lowest and highest values both lie within
 * the configured min and max, inclusive.
 */
using System.Linq;
using System.Xml.Serialization;


namespace EldaRix.Test.Script
{
    [XmlType( "testLoggerChannelRange")]
    public class TestLoggerChannelRangeAction : GetLoggerChannelDataBaseAction
    {

        [XmlAttribute("min")]
        public string varMin { get; set; }
        public double Min { get { return GetDouble( varMin ); } }

        [XmlAttribute("max")]
        public string varMax { get; set; }
        public double Max { get { return GetDouble( varMax ); } }




        public override void Execute( TestContext context )
        {
            base.Execute( context );

            double min = this.getNumberAnalysis().Min;
            double max = this.getNumberAnalysis().Max;

            // For example, with min 0 and max 5, observed values 1 to 4 pass and 1 to 6 fail. The
            // number analysis is requested twice, once for each observed bound.
            bool pass = ( min >= this.Min && min <= this.Max && max >= this.Min && max <= this.Max );

            this.SetExpectedText( string.Format( "{0} to {1}", Min, Max ) );
            this.SetResult( pass ? TestFunctionStatus.Pass : TestFunctionStatus.Fail, string.Format( "{0} to {1}", min, max ) );
        }
    }
}
