/*
 * Connects the procedure to a debug target through the named library, server and device index, and
 * records the MCDI result on the item. NoError passes; any other result fails the item without
 * aborting the script.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("connectToDebugTarget")]
    public class ConnectToDebugTargetAction : TestScriptAction
    {
        [XmlAttribute("library")]
        public string Library { get; set; }

        [XmlAttribute("server")]
        public string Server { get; set; }

        [XmlAttribute("ndev")]
        public int DeviceIndex { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            MCDI.Result result = procedure.ConnectToDebugTarget(Device, Library, Server, DeviceIndex, context == TestScriptActionContext.Init);
            // The item may be null; the connection is still made, but nothing is recorded.
            if (item != null)
            {
                item.OnInitialization = context == TestScriptActionContext.Init;
                item.ActualResultText = result.ToString();
                item.Status = (result == MCDI.Result.NoError  ? TestFunctionStatus.Pass : TestFunctionStatus.Fail);
            }
        }
    }
}
