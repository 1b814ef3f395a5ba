/*
 * Stands in for a host program with no UI, so framework tasks and managers can run in tests. The
 * constructor creates user and program folders, points the static GarriNex hooks at this instance
 * and at inline handlers, and then calls StartApplication. The overridden on_ methods supply
 * default settings, register the two folders, and report loads and saves as done without touching
 * any file. Because the hooks are static, a newer TestHost replaces an older one. Progress dialog
 * settings and user messages are kept in lists that tests read afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EldaRix.App;
using EldaRix.App.Files;
using EldaRix.App.Management;
using EldaRix.App.Projects;
using EldaRix.App.Settings;
using Xunit;

namespace EldaRix.Tests.App
{
    /// <summary>
    /// Tests that set the static GarriNex hooks run one at a time.
    /// </summary>
    [CollectionDefinition("GarriNex")]
    public class GarriNexCollection
    {
    }

    /// <summary>
    /// What a host program adds to the framework, with no UI: it derives AppManager, registers its
    /// folders, and sets the GarriNex hooks. A progress "dialog" starts the task's worker thread
    /// and returns when the task has raised FinishProgress and the worker has ended.
    /// </summary>
    public class TestHost : AppManager
    {
        public readonly string UserFolder;
        public readonly string ProgramFolder;
        /// <summary>
        /// Each BeginProgressUpdate call adds its settings here, in order, so tests can count
        /// dialogs and read their messages and maximum values.
        /// </summary>
        public readonly List<GenericProgressDialogSettings> Dialogs = new List<GenericProgressDialogSettings>();
        /// <summary>
        /// Each message shown through ShowStandardUserMessage is kept here.
        /// </summary>
        public readonly List<StandardUserMessage> Messages = new List<StandardUserMessage>();

        /// <summary>
        /// The overridden properties return these instances, so changes made through them persist
        /// for the life of this host.
        /// </summary>
        private readonly GlobalApplicationSettings m_settings = new GlobalApplicationSettings();
        private readonly HostSessionSettings m_session = new HostSessionSettings();
        private readonly CommunicationSettings m_comms = new CommunicationSettings();
        private readonly BoxFileControlSettings m_boxfile = new BoxFileControlSettings();

        public class HostSessionSettings : BaseSessionSettings
        {
        }

        public TestHost(string root)
        {
            UserFolder = Path.Combine(root, "user");
            ProgramFolder = Path.Combine(root, "program");
            Directory.CreateDirectory(UserFolder);
            Directory.CreateDirectory(ProgramFolder);

            // Core is static, so from here on framework code reaches this host and no longer an
            // earlier one.
            GarriNex.Core = this;
            // Text lookup returns the key itself, so displayed text can be compared to the keys.
            GarriNex.GetText = key => key;
            // Invoke and BeginInvoke both run the delegate at once on the calling thread, so
            // posted work finishes before the call returns.
            GarriNex.Invoke = (function, parameters) => function.DynamicInvoke(parameters);
            GarriNex.BeginInvoke = (function, parameters) => function.DynamicInvoke(parameters);
            // Every message is recorded and answered with OK, so no test waits on a user.
            GarriNex.ShowStandardUserMessage = (message, information) => { Messages.Add(message); return UserMessageResponse.OK; };
            GarriNex.ShowInternalError = message => { };
            GarriNex.EnableUserInput = () => { };
            GarriNex.DisableUserInput = () => { };
            GarriNex.MinimizeMainWindow = () => { };
            GarriNex.RestoreMainWindow = () => { };
            GarriNex.EndProgressUpdate = () => { };
            GarriNex.BeginProgressUpdate = (source, settings) =>
            {
                Dialogs.Add(settings);
                // The handler is attached before the worker starts, so a FinishProgress raised at
                // once cannot be missed.
                var finished = new ManualResetEvent(false);
                CommonVoidDelegate onfinish = () => finished.Set();
                source.FinishProgress += onfinish;
                // With no worker thread, the wait succeeds only if FinishProgress is raised some
                // other way within 60 seconds.
                if (settings.WorkerThread != null) settings.WorkerThread.Start();
                Assert.True(finished.WaitOne(TimeSpan.FromSeconds(60)), "the task never finished its progress");
                // Invoke runs the completion on the worker, not on a UI thread, so the dialog
                // returns only when the worker has run all of it, as the modal dialog does.
                if (settings.WorkerThread != null) Assert.True(settings.WorkerThread.Join(TimeSpan.FromSeconds(60)));
                // Detached afterwards, so a later progress from the same source does not signal
                // this finished event.
                source.FinishProgress -= onfinish;
            };

            // Called last, after every hook is set.
            StartApplication();
        }

        /// <summary>
        /// A null registry key.
        /// </summary>
        public override string AppRegistryKey { get { return null; } }
        public override GlobalApplicationSettings Settings { get { return m_settings; } }
        public override BaseSessionSettings CommonSessionSettings { get { return m_session; } }
        public override CommunicationSettings CommsSettings { get { return m_comms; } }
        public override BoxFileControlSettings BoxFileSettings { get { return m_boxfile; } }

        /// <summary>
        /// The user folder becomes the base user folder, template conversion warnings are off and
        /// comms start disabled.
        /// </summary>
        protected override void on_startapp_createdefaultsettings()
        {
            m_settings.BaseUserFolder = UserFolder;
            m_settings.WarnOnTemplateConversionErrors = false;
            m_comms.IsCommsEnabled = false;
        }

        /// <summary>
        /// Nothing is read or written; each step just reports success.
        /// </summary>
        protected override bool on_startapp_loadinstallsettings() { return true; }
        protected override bool on_startapp_loadsessionsettings() { return true; }
        protected override bool on_exitapp_savesessionsettings() { return true; }

        /// <summary>
        /// The user folder takes templates, projects and logged data, and the program folder takes
        /// templates only.
        /// </summary>
        protected override bool on_startapp_setupdefaultfolders()
        {
            Files.AddSourceFolder(UserFolder, ApplicationFolderPosition.User,
                ApplicationFileType.AllTemplates | ApplicationFileType.Project | ApplicationFileType.LoggedData, true, ApplicationFolderOrganisation.None);
            Files.AddSourceFolder(ProgramFolder, ApplicationFolderPosition.Program,
                ApplicationFileType.AllTemplates, true, ApplicationFolderOrganisation.None);
            return true;
        }

        protected override bool on_projectcontrol_loadprojectsettings() { return true; }

        protected override Project on_projectcontrol_loadproject(string pathname)
        {
            // Projects are loaded as HostProject.
            return Projects.LoadCurrentProject<HostProject>(pathname);
        }

        /// <summary>
        /// With no project open, none is chosen.
        /// </summary>
        protected override string on_projectcontrol_userselectprojectwhennoproject() { return null; }
    }

    /// <summary>The host program's project class.</summary>
    public class HostProject : Project
    {
        protected HostProject()
        {
        }

        public HostProject(string templatepathname)
            : base(templatepathname)
        {
        }
    }
}
