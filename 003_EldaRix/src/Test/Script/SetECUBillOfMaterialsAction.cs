using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles setting the BOM in the ECU
    /// </summary>
    [XmlType("setECUBillOfMaterials")]
    public class SetECUBillOfMaterialsAction : TestScriptAction
    {
        #region XML Properties

        /// <summary>
        /// The value variable to set the BOM to
        /// </summary>
        [XmlAttribute("value")]
        public string varValue { get; set; }

        /// <summary>
        /// The value to set the BOM to
        /// </summary>
        public string Value
        {
            get
            {
                return GetString(varValue);
            }
        }

        #endregion

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="context">The context in which to execute.</param>
        public override void Execute(TestContext context)
        {
            // Always call into base implmentation
            base.Execute(context);

            // The value is resolved before any device access, so a bad value fails without
            // touching the ECU.
            if (string.IsNullOrEmpty(Value))
            {
                throw new TestScriptActionException(this, Context, "Must supply a valid BOM to set BOM number in ECU.");
            }

            // The number must be exactly 8 characters. A length of 7 or 9 is rejected before
            // sending.
            if (Value.Length != 8)
            {
                throw new TestScriptActionException(this, Context, "Bill of Materials string must be exactly 8 characters.");
            }

            // Get the device
            EldaRix.Test.Equipment.TestECUSystem dev = this.getdevicekeyasECU();
            if (dev == null)
            {
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");
            }

            // Use the device to set the BOM
            SystemResult sysResult = dev.System.SetBillOfMaterialsNumber(Value);
            if (sysResult == SystemResult.Success)
            {
                // On success no result text is recorded. A device failure is recorded as Fail
                // rather than thrown.
                this.SetAsDone();
            }
            else
            {
                SetResult(TestFunctionStatus.Fail, sysResult.ToString());
            }

        }

    }
}
