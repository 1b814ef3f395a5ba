using System;
using System.Xml.Serialization;
using EldaRix.Data;
using System.Windows.Forms;
using EldaRix.IO;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// An action that sends an ASCII identifier to a device. The identifier is retrieved from the last action result.
    /// </summary>
    [XmlType("retrieveLastIdentifier")]
    public class RetrieveLastIdentifierAction : TestScriptAction
    {
        #region Action methods

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // The device is not null-checked here, unlike the ECU lookups in other actions.
            TestEquipment s = getdevicekeyedtesthardware<TestEquipment>();

            // Stores the identifier the equipment currently holds; nothing is sent here.
            SetResult(s.CurrentIdentifier);
        }

        #endregion
    }
}
