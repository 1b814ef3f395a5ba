/*
 * Script step that reboots a target over a serial port. The port, both baud rates, the loader and
 * boot file names and the bootstrap type come from raw XML attribute text; each typed property
 * converts that text through a base-class helper whenever it is read. Execute logs the converted
 * values, resolves both file names in the code-file source folder and hands everything to the
 * procedure's serial boot routine. It marks the step done only when that routine reports Done.
 */
using System.Xml.Serialization;

using EldaRix.IO.Serial;

namespace EldaRix.Test.Script
{
    [XmlType("bootSerialTarget")]
    public class BootSerialTargetAction : TestScriptAction
    {
        /// <summary>
        /// The var property holds the attribute text as deserialized; the paired property converts
        /// it on each read.
        /// </summary>
        [XmlAttribute("port")]
        public string varPort { get; set; }
        public string Port { get { return (GetString(varPort)); } }

        [XmlAttribute("initbaud")]
        public string varInitialBaudRate { get; set; }
        public int InitialBaudRate { get { return (GetDec32(varInitialBaudRate)); } }

        [XmlAttribute("blockbaud")]
        public string varBootBlockBaudRate { get; set; }
        public int BootBlockBaudRate { get { return (GetDec32(varBootBlockBaudRate)); } }

        [XmlAttribute("loaderfile")]
        public string varLoaderFile { get; set; }
        public string LoaderFile { get { return (GetString(varLoaderFile)); } }

        [XmlAttribute("bootfile")]
        public string varBootFile { get; set; }
        public string BootFile { get { return (GetString(varBootFile)); } }


        [XmlAttribute("bootstrap")]
        public string varBootStrap { get; set; }
        public EldaRix.IO.Serial.BootStrapType BootStrap { get { return (GetEnum<EldaRix.IO.Serial.BootStrapType>(varBootStrap)); } }

        public override void Execute(TestContext context)
        {
            base.Execute(context);
            WriteLine("bootSerialTarget: Port={0}, InitialBaudRate={1}, BootBlockBaudRate={2}, LoaderFile={3}, BootFile={4}, BootStrap={5}",
                new string[6] { this.Port,
                                this.InitialBaudRate.ToString(),
                                this.BootBlockBaudRate.ToString(),
                                this.LoaderFile,
                                this.BootFile,
                                this.BootStrap.ToString() });

            // Both names resolve against the same CodeFileSource folder.
            string loaderpath = Context.Folders.GetPath(TestFileType.CodeFileSource, LoaderFile);
            string bootpath = Context.Folders.GetPath(TestFileType.CodeFileSource, BootFile);

            TestProcedure.RebootOverSerialResult r;
            // Port, baud rates and bootstrap type are converted again here, on a second property
            // read.
            r = Context.Procedure.BootSerialTarget(Port, InitialBaudRate, BootBlockBaudRate, loaderpath, bootpath, BootStrap);

            // Any result other than Done aborts the script with the result name in the message.
            if (r != TestProcedure.RebootOverSerialResult.Done)
            {
                throw new TestScriptActionException(this, Context, string.Format("Failed Boot over Serial procedure with result {0}", r.ToString()));
            }
            SetAsDone();
        }
    }
}
