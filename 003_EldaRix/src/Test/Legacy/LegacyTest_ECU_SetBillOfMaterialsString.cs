/*
 * ECU action command holding a bill-of-materials value as text, read from a parsed definition and
 * written to the bom XML attribute.
 */
using EldaRix.Document.SourceText;
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_ECU_SetBillOfMaterialsString : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_SetBillOfMaterialsString; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Action; } }
        /// <summary>
        /// Two is one more than the single string read here.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 2; } }
        /// <summary>
        /// Uses the same bom attribute name as the hex variant but is a string, so the text is kept
        /// as read.
        /// </summary>
        [XmlAttribute("bom")]
        public string BOMNumber { get; set; }
        /// <summary>
        /// Reads the string only when the base read succeeds, otherwise returning false with
        /// BOMNumber unchanged.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            BOMNumber = readstring();
            return true;
        }
    }
}
