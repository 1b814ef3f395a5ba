using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;
using System.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles reading the file name of the template used by the ECU
    /// </summary>
    [XmlType("getECUTemplateFile")]
    public class GetECUTemplateFileAction : TestScriptAction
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
            if (dev != null)
            {
                // Only the file name is recorded, without its directory.
                SetResult(Path.GetFileName(dev.Template.Pathname));
            }
            else
            {
                SetResult(TestFunctionStatus.Fail, "No device");
            }
        }

    }
}
