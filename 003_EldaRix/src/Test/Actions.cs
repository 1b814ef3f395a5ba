/*
 * Script action, read from a setUseCommsSecurityCode XML element, that applies its use flag and
 * security code to the group security settings of the current item's ECU system.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{

    [XmlType("setUseCommsSecurityCode")]
    public class SetUseCommsSecurityCodeAction : TestScriptAction
    {
        [XmlAttribute("use")]
        public bool UseCode { get; set; }
        [XmlAttribute("code")]
        public string SecurityCode { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestECUSystem ecu = getdevicekeyasECU(procedure, item);
            // Nothing is applied when the ECU has no system.
            if (ecu.System != null)
                ecu.System.SetGroupSecurityProperites(UseCode, SecurityCode);
        }
    }
}
