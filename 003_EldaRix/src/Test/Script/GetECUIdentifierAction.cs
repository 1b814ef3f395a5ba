using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles reading the identifier in the ECU
    /// </summary>
    [XmlType("getECUIdentifier")]
    public class GetECUIdentifierAction : TestScriptAction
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

            // Use the device to read the identifier
            string identifier;
            SystemResult sysResult = dev.System.GetIdentifier(out identifier);
            if (sysResult == SystemResult.Success)
            {
                // The identifier string is recorded as the actual value on success. Otherwise the
                // failure code name is recorded.
                SetResult(TestFunctionStatus.Pass, identifier);
            }
            else
            {
                SetResult(TestFunctionStatus.Fail, sysResult.ToString());
            }

        }

    }
}
