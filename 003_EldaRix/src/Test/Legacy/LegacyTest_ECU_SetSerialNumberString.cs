/*
 * ECU action command holding a serial number as text, read from a parsed definition and written to
 * the serial XML attribute.
 */
using EldaRix.Document.SourceText;
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_ECU_SetSerialNumberString : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_SetSerialNumberString; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Action; } }
        /// <summary>
        /// Two is one more than the single string read here.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 2; } }
        /// <summary>
        /// Shares the serial attribute name with the hex variant but is a string, so the text is
        /// kept as read rather than as a number.
        /// </summary>
        [XmlAttribute("serial")]
        public string SerialNumber { get; set; }
        /// <summary>
        /// Reads the string only when the base read succeeds, returning false otherwise with
        /// SerialNumber unchanged.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            SerialNumber = readstring();
            return true;
        }
    }
}
