/*
 * ECU action command with no fields of its own; it needs at least one parameter and uses the
 * inherited ReadFromDefinition unchanged, with its fixed properties kept out of XML.
 */
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
    public class LegacyTest_ECU_SetBillOfMaterialsFromFilename : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ECU_SetBillOfMaterialsFromFilename; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Action; } }
        [XmlIgnore]
        public override int MinimumParameters { get { return 1; } }
    }
}
