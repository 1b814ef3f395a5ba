/*
 * ECU action command that stores one bill-of-materials number, obtained through a hex reader from
 * a parsed definition, as an int XML attribute.
 */
using EldaRix.Document.SourceText;
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_ECU_SetBillOfMaterialsHex : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_SetBillOfMaterialsHex; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Action; } }
        [XmlIgnore]
        public override int MinimumParameters { get { return 2; } }
        /// <summary>
        /// Held as an int, so the bom attribute is written in decimal digits whatever form the
        /// source text used.
        /// </summary>
        [XmlAttribute("bom")]
        public int BOMNumber { get; set; }
        /// <summary>
        /// The hex read runs only after the base read succeeds; otherwise false is returned and
        /// BOMNumber keeps its earlier value.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            BOMNumber = readhex();
            return true;
        }
    }
}
