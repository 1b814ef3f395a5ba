/*
 * ECU action command that collects two baud rates, a strap type and two file paths from a parsed
 * definition and mirrors them as XML attributes.
 */
using EldaRix.Document.SourceText;
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_ECU_Reboot : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_Reboot; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Action; } }
        /// <summary>
        /// Six is one more than the five values this class reads.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 6; } }
        [XmlAttribute("initialbaud")]
        public int InitialBaud { get; set; }
        /// <summary>
        /// Both baud rates use the same int reader, so only their call order below tells this one
        /// apart from InitialBaud.
        /// </summary>
        [XmlAttribute("bootbaud")]
        public int BootBlockBaud { get; set; }
        [XmlAttribute("straptype")]
        public LegacyTestRebootStrapType BootStrapType { get; set; }
        [XmlAttribute("bootloader")]
        public string BootLoaderPathname { get; set; }
        [XmlAttribute("bootblock")]
        public string BootBlockPathname { get; set; }
        /// <summary>
        /// Returns false if the base read fails, leaving all five fields as they were; otherwise it
        /// reads both bauds, the strap type, then the loader path before the block path, the two
        /// paths again sharing one reader.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            InitialBaud = readint();
            BootBlockBaud = readint();
            BootStrapType = readlegacyrebootstraptype();
            BootLoaderPathname = readstring();
            BootBlockPathname = readstring();
            return true;
        }
    }
}
