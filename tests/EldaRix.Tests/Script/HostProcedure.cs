using System;
using System.IO;

using EldaRix.Test;

namespace EldaRix.Tests.Script
{
    /// <summary>
    /// The host program's part of a test run: TestProcedure.Run is supplied by the program that
    /// derives from TestProcedure. This one runs the init, main and cleanup phases, records an
    /// abort, and keeps the data folder.
    /// </summary>
    internal class HostProcedure : TestProcedure
    {
        private readonly TestFolders m_folders;

        public HostProcedure(string scriptpath, string folder)
            : base(new Uri(scriptpath))
        {
            m_folders = new TestFolders(folder);
            Out.OutputToConsole = false;
        }

        public override bool Run(string variantkey)
        {
            Clear(false, true);
            CurrentContext.Folders = m_folders;
            InitialRunTime = DateTime.Now;

            try
            {
                executeinitscript();
                executemainscript();
            }
            catch (TestAbortException ex)
            {
                setaborted(ex.Message);
            }

            if (!(Status == TestFunctionStatus.Aborted && Script.DisableCleanUpOnAbort))
            {
                executecleanupscript();
            }

            NumberRuns++;
            return Status == TestFunctionStatus.Pass;
        }

        /// <summary>
        /// Writes a script into a new folder and returns that folder.
        /// </summary>
        public static string WriteScript(string xml, out string scriptpath)
        {
            string folder = Path.Combine(Path.GetTempPath(), "eldarix-script-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            scriptpath = Path.Combine(folder, "script.xml");
            File.WriteAllText(scriptpath, xml);
            return folder;
        }
    }
}
