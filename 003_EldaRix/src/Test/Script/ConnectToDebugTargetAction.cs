/*
 * Script step that connects this action's Device to a debug target through the given library,
 * server and device index. The final flag is true only during the Init phase. The outcome goes
 * through SetResult rather than an exception, so a failed connect does not stop Execute.
 */
using System.Xml.Serialization;
using EldaRix.IO.Debug;


namespace EldaRix.Test.Script
{
    [XmlType("connectToDebugTarget")]
    public class ConnectToDebugTargetAction : TestScriptAction
    {
        [XmlAttribute("library")]
        public string varLibrary { get; set; }
        public string Library { get { return (GetString(varLibrary)); } }

        [XmlAttribute("server")]
        public string varServer { get; set; }
        public string Server { get { return (GetString(varServer)); } }

        [XmlAttribute("ndev")]
        public string varDeviceIndex { get; set; }
        /// <summary>
        /// Converted by GetDec32 from the attribute text on each read.
        /// </summary>
        public int DeviceIndex { get { return (GetDec32(varDeviceIndex)); } }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            EldaRix.IO.Debug.MCDI.Result r;
            r = Context.Procedure.ConnectToDebugTarget(Device, Library, Server, DeviceIndex, (Context.Phase == TestProcedurePhase.Init) ? true : false);
            // The result code name becomes the status text, with Pass only for Success.
            SetResult((r == EldaRix.IO.Debug.MCDI.Result.Success) ? TestFunctionStatus.Pass : TestFunctionStatus.Fail, r.ToString());
        }
    }
}
