using System;
using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Defines a test script action that waits until a channel is inside a specified value range (and optionally
    /// sends a control command to assist in this act)
    /// </summary>
    [XmlType("waitForChannelInRange")]
    public class WaitForChannelInRangeAction : WaitForChannelBaseAction
    {
        #region XML Sourced Properties
        
        /// <summary>
        /// Both limits are always passed, so this action always has a two-sided range.
        /// </summary>
        [XmlAttribute("min")]
        public string varMinimum { get; set; }
        /// <summary>
        /// The minimum limit applied to the channel.
        /// </summary>
        public double Minimum {get {return this.GetDouble(this.varMinimum);}}

        [XmlAttribute("max")]
        public string varMaximum { get; set; }
        /// <summary>
        /// The maximum limit applied to the channel.
        /// </summary>
        public double Maximum { get { return this.GetDouble(this.varMaximum); } }

        [XmlElement("isIncreasing")]
        public string varIsIncreasing { get; set; }
        /// <summary>
        /// If set, indicates on wether the channel is expected to transition from low to high or high to low.
        /// </summary>
        public bool? IsIncreasing
        {
            get
            {
                // Empty or absent means no overshoot check in the base wait.
                if (String.IsNullOrEmpty(varIsIncreasing))
                    return null;

                return this.GetBool(this.varIsIncreasing);
            }
        }

    #endregion


    #region Action methods

        public override void Execute(TestContext context)
        {
            // The base execute sets the context itself; it is set here too so Context is available
            // before that call.
            this.Context = context;

            // Minimum and Maximum are read here, before execute runs.
            this.execute(context, this.Minimum, this.Maximum, this.IsIncreasing);
        }

        #endregion
    }
}
