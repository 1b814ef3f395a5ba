/*
 * ECU action command that stores one serial number, obtained through a hex reader from a parsed
 * definition, as an int XML attribute.
 */
using EldaRix.Document.SourceText;
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_ECU_SetSerialNumberHex : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_SetSerialNumberHex; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Action; } }
        /// <summary>
        /// Two is one more than the single value read here.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 2; } }
        /// <summary>
        /// Held as an int, so the serial attribute is written in decimal digits regardless of how
        /// the source text expressed it.
        /// </summary>
        [XmlAttribute("serial")]
        public int SerialNumber { get; set; }
        /// <summary>
        /// The hex read runs only after the base read succeeds; a failure returns false with
        /// SerialNumber untouched.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            SerialNumber = readhex();
            return true;
        }
    }
}
