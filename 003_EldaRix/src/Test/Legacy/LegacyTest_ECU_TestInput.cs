namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System.Xml.Serialization;

    /// <summary>
    /// Keyed action and test that measures an input on a multiplexer channel and checks the change
    /// against integer bounds.
    /// </summary>
    public class LegacyTest_ECU_TestInput : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_TestInput;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.ActionAndTest;
            }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get
            {
                // One more than the four values read below.
                return 5;
            }
        }
        /// <summary>
        /// Triggers the target device to start or stop measuring a variable being exercised.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // Nothing is read after a failed base read.
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // Order is multiplexer, channel, minimum delta, maximum delta; each is decimal, unlike
            // the hex codes used elsewhere.
            MultiplexerNumber = readint();
            AnalogChannel = readint();
            // The delta bounds share the min and max attribute names with other commands, but here
            // they are ints.
            MinimumDelta = readint();
            MaximumDelta = readint();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// multiplexer number to use
        /// </summary>
        [XmlAttribute("mux")]
        public int MultiplexerNumber
        { get; set; }
        /// <summary>
        /// analog channel number
        /// </summary>
        [XmlAttribute("channel")]
        public int AnalogChannel
        { get; set; }
        /// <summary>
        /// valid minimum measured delta
        /// </summary>
        [XmlAttribute("min")]
        public int MinimumDelta
        { get; set; }
        /// <summary>
        /// valid maximum measured delta
        /// </summary>
        [XmlAttribute("max")]
        public int MaximumDelta
        { get; set; }
        #endregion
    }
}
