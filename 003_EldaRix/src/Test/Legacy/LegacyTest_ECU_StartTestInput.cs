/*
 * Describes a keyed action command that holds a multiplexer number and an analog channel,
 * serialized as mux and channel. ReadFromDefinition reads both integers, multiplexer first, only
 * after the base read succeeds. Its end counterpart holds a delta range instead of these
 * selectors.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_StartTestInput : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_StartTestInput;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.Action;
            }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get
            {
                // Three, one more than the two integers read below.
                return 3;
            }
        }
        /// <summary>
        /// Triggers the target device to start measuring a variable being exercised.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // The multiplexer comes before the channel. With values 2 and 7 read here,
            // MultiplexerNumber becomes 2 and AnalogChannel becomes 7. Nothing here checks either
            // value against a range.
            MultiplexerNumber = readint();
            AnalogChannel = readint();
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
        #endregion
    }
}
