/*
 * Describes a keyed measure command that holds a segment and an offset address, both read as hex
 * and serialized as the segment and address attributes. The base read must succeed first, and only
 * then are the two values read, segment before address. Its shape matches the 8-bit realtime
 * command, and only CommandId tells them apart.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_Get16bitRealtime : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_Get16bitRealtime;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.Measure;
            }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get
            {
                // Three, one more than the two hex values read below.
                return 3;
            }
        }
        /// <summary>
        /// retrieves a response from the target
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // The segment is read first and the address second. Both land in int properties, and
            // nothing here limits them to the 16 bits the attribute docs describe.
            Segment = readhex();
            Address = readhex();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// 16-bit segment address
        /// </summary>
        [XmlAttribute("segment")]
        public int Segment
        { get; set; }
        /// <summary>
        /// 16-bit offset address in the segment
        /// </summary>
        [XmlAttribute("address")]
        public int Address
        { get; set; }
        #endregion
    }
}
