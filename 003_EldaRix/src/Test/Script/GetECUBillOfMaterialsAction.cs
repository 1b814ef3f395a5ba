using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles reading the BOM in the ECU
    /// </summary>
    [XmlType("getECUBillOfMaterials")]
    public class GetECUBillOfMaterialsAction : TestScriptAction
    {
        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="context">The context in which to execute.</param>
        public override void Execute(TestContext context)
        {
            // Always call into base implmentation
            base.Execute(context);

            // Get the device
            EldaRix.Test.Equipment.TestECUSystem dev = this.getdevicekeyasECU();
            if (dev == null)
            {
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");
            }

            // Use the device to read the BOM
            string bom;
            SystemResult sysResult = dev.System.GetBillOfMaterialsNumber(out bom);
            if (sysResult == SystemResult.Success)
            {
                // The number is recorded as read, with no format check.
                SetResult(TestFunctionStatus.Pass, bom);
            }
            else
            {
                SetResult(TestFunctionStatus.Fail, sysResult.ToString());
            }

        }

    }
}
