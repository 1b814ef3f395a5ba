/*
 * Script step that boots an XC2000 target over CAN. The bus speed is converted to a CANBaudRate
 * enum and two file names come from attributes. Execute logs the values, resolves both files in
 * the code-file source folder and runs the procedure's CAN boot routine. It marks the step done
 * only on a Done result.
 */
using System.Xml.Serialization;

using EldaRix.IO;

namespace EldaRix.Test.Script
{
    [XmlType("bootXC2000CANTarget")]
    public class BootXC2000CANTargetAction : TestScriptAction
    {
        [XmlAttribute("canspeed")]
        public string varCANSpeed { get; set; }
        /// <summary>
        /// Converted by GetEnum from the attribute text each time it is read.
        /// </summary>
        public CANBaudRate CANSpeed { get { return (GetEnum<CANBaudRate>(varCANSpeed)); } }


        [XmlAttribute("loaderfile")]
        public string varLoaderFile { get; set; }
        public string LoaderFile { get { return (GetString(varLoaderFile)); } }

        [XmlAttribute("bootfile")]
        public string varBootFile { get; set; }
        public string BootFile { get { return (GetString(varBootFile)); } }

        
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            WriteLine("bootXC2000CANTarget: CANSpeed={0}, LoaderFile={1}, BootFile={2}",
                new string[3] { this.CANSpeed.ToString(),
                                this.LoaderFile,
                                this.BootFile });

            // The loader and boot names resolve against the same CodeFileSource folder.
            string loaderpath = Context.Folders.GetPath(TestFileType.CodeFileSource, LoaderFile);
            string bootpath = Context.Folders.GetPath(TestFileType.CodeFileSource, BootFile);

            TestProcedure.RebootOverCANResult r;
            r = Context.Procedure.BootXC2000CANTarget(CANSpeed, loaderpath, bootpath);

            // Any result other than Done aborts the script with the result name in the message.
            if (r != TestProcedure.RebootOverCANResult.Done)
            {
                throw new TestScriptActionException(this, Context, string.Format("Failed XC2000 Boot over CAN procedure with result {0}", r.ToString()));
            }
            SetAsDone();
        }
    }
}
