using System;
using System.Collections.Generic;
using System.Linq;
using EldaRix.Identifiers;
using EldaRix.IO;
using EldaRix.EC3;
using EldaRix.App.Projects;
using EldaRix.VirtualECUManagement;
using System.Net;
using EldaRix.App.Tasks;
using System.Timers;
using EldaRix.App.Settings;
using EldaRix.App.Files;

namespace EldaRix.App.Management
{
	/// <summary>
	/// Application manager class. Encapsulates access to the main Management objects
    /// as defined by the deriving class. 
    /// A singleton class per application. Used in many places to get access
	/// to the main components of the application.
	/// </summary>
	public abstract class AppManager : IVirtualECUNameServer
	{
       /// <summary>
		/// Reference to the application main window if this is a main UI based application.
		/// </summary>
		protected object m_mainwindow;

        /// <summary>
		/// Events that fires when the application performs a lengthy process.
        /// This event is typically hooked (during startup) to the 'derivied' application core.
        /// The double is the total units processed.
        /// The string is the message to the user with respect to the progress.
		/// </summary>
		public event NewGenericProgressDelegate Progress;

        #region EventHooks

        /// <summary>
        /// This should be called by deriving classes to signal a progress event.
        /// Typically usee in the long duration functions such as project file install.
        /// </summary>
        /// <param name="currentunits">Total applicable progress units to far - typically bytes/files.</param>
        /// <param name="progressmessage">Message to the user relating to the latest item progressed.</param>
        protected void OnProgress(double currentunits, string progressmessage)
        {
            // Nothing is raised when no handler is attached.
            if (Progress != null)
            {
                Progress(currentunits, progressmessage);
            }
        }

        #endregion EventHooks

        /// <summary>
        /// Indicates that the application is gracefully shutting down
        /// </summary>
        public bool IsShutdown { get; protected set; }


        /// <summary>
        /// Default constructor.
        /// </summary>
        public AppManager()
		{
            IsShutdown = false;
            
		}

        #region StartupShutdown

        /// <summary>
        /// The derived core class should instantiate any settings on which
        /// proper behaviour depends. If a default settings instance is insufficient
        /// for proper start-up behaviour, override this method and instantiate
        /// the initial settings objects.
        /// </summary>
        protected abstract void on_startapp_createdefaultsettings();


        protected abstract bool on_startapp_loadinstallsettings();
        protected abstract bool on_startapp_loadsessionsettings();
        protected abstract bool on_exitapp_savesessionsettings();



        /// <summary>
        /// Override to setup default folders for this application.
        /// </summary>
        protected abstract bool on_startapp_setupdefaultfolders();

        protected abstract bool on_projectcontrol_loadprojectsettings();
        protected abstract Project on_projectcontrol_loadproject(string pathname);
        protected abstract string on_projectcontrol_userselectprojectwhennoproject();

        /// <summary>
        /// Deriving applications must initialise this property with an appropriate
        /// registration key in order to retrieve installation-related settings from
        /// the registry.
        /// </summary>
        public abstract string AppRegistryKey
        {
            get;
        }

        /// <summary>
        /// The deriving class should make this property available to exposed 
        /// global settings.
        /// </summary>
        public abstract GlobalApplicationSettings Settings { get; }

        /// <summary>
        /// The deriving class should make this property available to exposed 
        /// session settings.
        /// </summary>
        public abstract BaseSessionSettings CommonSessionSettings { get; }

        /// <summary>
        /// The deriving class should make this property available to exposed 
        /// communications settings.
        /// </summary>
        public abstract CommunicationSettings CommsSettings { get; }

        /// <summary>
        /// The deriving class should make this available to expose box-file install and box-file enable settings.
        /// </summary>
        public abstract BoxFileControlSettings BoxFileSettings { get; }

        public EldaRix.App.Comms.CommsManager Comms { get; protected set; }
        public EldaRix.App.Comms.CommsIndicatorManager CommsIndicator { get; protected set; }
        public EldaRix.App.Data.DataManager Data { get; protected set; }
        public EldaRix.App.Files.FileManager Files { get; protected set; }
        public EldaRix.App.Templates.TemplateManager Templates { get; protected set; }
        public EldaRix.App.Projects.ProjectManager Projects { get; protected set; }
        public EldaRix.App.Views.ViewManager Views { get; protected set; }


        /// <summary>
        /// Perform the appropriate business logic to start the application.
        /// </summary>
        public virtual void StartApplication()
        {
            IsShutdown = false;
            on_startapp_createdefaultsettings();

            bool ok;
            // A null key skips registry loading entirely. A key that fails to load shows a
            // message, exits the application and returns before any component is created.
            if (AppRegistryKey != null)
            {
                ok = Settings.LoadStaticInstallationSettingsFromRegistry(AppRegistryKey);
                if (!ok)
                {
                    GarriNex.ShowStandardUserMessage(StandardUserMessage.StartApp_FailedToLoadRegistrySettings, null);
                    GarriNex.ExitApplication();
                    return;
                }
            }

            // These steps must run in this order. Settings have to be loaded before createlogic,
            // because StartComms later reads CommsSettings. The return values of these hooks are
            // ignored.
            on_startapp_loadinstallsettings();
            on_startapp_loadsessionsettings();

            createlogic();

            on_startapp_setupdefaultfolders();
        }

        /// <summary>
        /// Create the comms, data, device template and project components.
        /// </summary>
        protected virtual void createlogic()
        {
            // The core components of the application
            Data = new Data.DataManager();
            // CommsIndicator is created alongside the other managers, and OnMainWindowLoad calls
            // its Update method.
            Comms = new Comms.CommsManager();
            CommsIndicator = new Comms.CommsIndicatorManager();
            Templates = new Templates.TemplateManager();
            Projects = new Projects.ProjectManager();
            Files = new Files.FileManager();
            // Data is created first because the view manager takes it in its constructor.
            Views = new Views.ViewManager(Data);

            // Wire-up the events between the core components
            Comms.NewECUDeviceDetected += Comms_NewECUDeviceDetected;
            Comms.NewInterfaceDeviceDetected += Comms_NewInterfaceDeviceDetected;
            Comms.NewDeviceInBootModeDetected += Comms_NewDeviceInBootModeDetected;
            Comms.DeviceRemoved += Comms_DeviceRemoved;

            // The reconnect event is posted through BeginInvoke, so the handler runs later on the
            // application's invoke thread rather than on the raising thread.
            Data.VirtualECUReconnected += (vecu) => GarriNex.BeginInvoke(new Action(() => handle_data_virtualecureconnected(vecu)), new object[0]);
        }

        #endregion StartupShutdown

        #region Session
        
        private void handle_data_virtualecureconnected(VirtualECU vecu)
        {
            if (!(vecu is VirtualECUDevice))
            {
                return;
            }

            VirtualECUDevice vecud = vecu as VirtualECUDevice;

            if (!GarriNex.Core.Projects.HasCurrentProject)
            {
                return;
            }

            // Real-time comms are restarted only for devices that belong to the open project. The
            // pre-start hook runs before comms begin.
            if (GarriNex.Core.Projects.CurrentProject.IsECUAssociatedWithProject(vecud))
            {
                on_connect_prestartrealtime(vecud);
                GarriNex.Core.Data.StartComms();
            }
        }

        #region SessionOpenClose

        public void StartSession()
        {
            // Work out which project we should try to open...
            string pathname = resolvecurrentproject();

            // Now try to open it...
            if (!(string.IsNullOrEmpty(pathname)))
            {
                OpenProject(pathname);
            }

            if (!GarriNex.Core.Projects.HasCurrentProject)
            {
                StartProjectLess();
            }
        }

        protected string resolvecurrentproject()
        {
            string pathname;
            ApplicationFileFolder projectsfolder = GarriNex.Core.Files.GetDefaultApplicationFolder(EldaRix.App.Files.ApplicationFileType.Project , EldaRix.App.Files.ApplicationFolderPosition.User);
            pathname = CommonSessionSettings.CurrentProjectPathname;
            if (projectsfolder != null && !string.IsNullOrEmpty(pathname))
            {
                // The stored path is relative to the user projects folder, the same form
                // ShutDownSession writes. A null folder leaves the stored path used as is.
                pathname = System.IO.Path.Combine(projectsfolder.FolderUri, CommonSessionSettings.CurrentProjectPathname);
            }
            
            bool isloaded = false;
            // The loop keeps asking until a project loads or the user cancels. Cancelling returns
            // null. A file that fails to load is reported, and then the user is asked again.
            while (!isloaded)
            {
                if (!System.IO.File.Exists(pathname))
                {
                    pathname = on_projectcontrol_userselectprojectwhennoproject();
                    if (string.IsNullOrEmpty(pathname))
                    {
                        return null;
                    }
                }

                // The project is loaded here only to check that it loads. OpenProject in
                // StartSession loads the same path again.
                Project project = on_projectcontrol_loadproject(pathname);
                if ((project == null))
                {
                    GarriNex.ShowStandardUserMessage(StandardUserMessage.ProjectControl_FailedToOpenProjectFile, pathname);
                    pathname = null;
                }
                else
                {
                    isloaded = true;
                }
            }

            return pathname;
        }
        
        /// <summary>
        /// Opens a project as the current project for this session.
        /// </summary>
        public bool OpenProject(string pathname)
        {
            if (string.IsNullOrEmpty(pathname))
            {
                GarriNex.ShowInternalError("LoadCurrentProject() - supplied with null path. Corrupted settings?");
                return false;
            }

            if (!System.IO.File.Exists(pathname))
            {
                GarriNex.ShowStandardUserMessage(StandardUserMessage.ProjectControl_FailedToOpenProjectFile, pathname);
                return false;
            }

            Project project = on_projectcontrol_loadproject(pathname);
            if (project == null)
            {
                GarriNex.ShowStandardUserMessage(StandardUserMessage.ProjectControl_FailedToOpenProjectFile, pathname);
                return false;
            }


            // Project settings are merged after the project is loaded. On failure the project is
            // unloaded, so no half-configured project stays current.
            if (!(on_projectcontrol_loadprojectsettings()))
            {
                GarriNex.ShowInternalError("Failed to load/merge settings for this project. Aborting project load.");
                GarriNex.Core.Projects.UnloadCurrentProject();
                return false;
            }

            // Do another diagnostic on which templates we should be using:

            // Determine the list of template files that will be tested for
            LoadAllTemplatesForProjectTask task = new LoadAllTemplatesForProjectTask(GarriNex.Core.Projects.CurrentProject);
            task.Run();

            // Project is now loaded
            if (task.Result == LoadAllTemplatesForProjectTask.Status.FailedToLoad)
            {
                // If templates can't be loaded, we just abort the whole shebang
                GarriNex.ShowStandardUserMessage(StandardUserMessage.ProjectControl_FailedToLoadProjectTemplates, null);
                // If templates fail, the project is unloaded before devices or views are created.
                GarriNex.Core.Projects.UnloadCurrentProject();
                return false;
            }
            
            // Devices are created before views, and comms start last, so that detections arrive
            // once the project can claim them.
            GarriNex.Core.Projects.CurrentProject.CreateDevices();
            on_projectcontrol_loadviews();

            GarriNex.Core.Projects.CurrentProject.CurrentProjectECUConnected += CurrentProject_CurrentProjectECUConnected;

            StartComms();

            return true;
        }

        /// <summary>
        /// Removes and reloads the current project from disk.
        /// </summary>
        public bool ReOpenCurrentProject()
        {
            // Invalid to re-open when there is no project
            if (!GarriNex.Core.Projects.HasCurrentProject)
            {
                return false;
            }

            // Get the current project name
            string pathname = GarriNex.Core.Projects.CurrentProject.LastPath;
            if (!System.IO.File.Exists(pathname))
            {
                return false;
            }

            // Close the project
            CloseCurrentProject();

            // Reopen it again
            return OpenProject(pathname);
        }

        private void CurrentProject_CurrentProjectECUConnected(string devicekey, VirtualECUDevice ecu)
        {
            GarriNex.Core.Data.StartComms();
        }

        public void StartProjectLess()
        {
            StartComms();
        }

        protected virtual bool on_projectcontrol_loadviews()
        {
            return GarriNex.Core.Views.LoadAllCurrentProjectViews();
        }

        /// <summary>
        /// Closes the current project and all resources after saving all views.
        /// </summary>
        public void CloseCurrentProject()
        {
            endprojectvalidation();

            // If the save hook returns false, the close is cancelled and comms and the project
            // stay as they were. Only the pending validation has been ended.
            if (!(on_projectcontrol_savecurrentproject()))
            {
                return;
            }

            StopComms();

            GarriNex.Core.Views.CloseAllViews();

            GarriNex.Core.Projects.UnloadCurrentProject();

            GarriNex.Core.Data.RemoveAllVirtualECUs();
            GarriNex.Core.Comms.ClearAllDevices();
            GarriNex.Core.Templates.ClearAll();
            // Views are closed a second time after the data and templates are cleared.
            GarriNex.Core.Views.CloseAllViews();
        }

        public void ShutDownSession()
        {
            // The stored path is reset first, so a session without a project does not reopen the
            // old project on the next start.
            CommonSessionSettings.CurrentProjectPathname = null;
            if (GarriNex.Core.Projects.HasCurrentProject)
            {
                ApplicationFileFolder projectsfolder = GarriNex.Core.Files.GetDefaultApplicationFolder(EldaRix.App.Files.ApplicationFileType.Project, EldaRix.App.Files.ApplicationFolderPosition.User);
                if (projectsfolder != null)
                {
                    CommonSessionSettings.CurrentProjectPathname = StringUtility.GetPathRelativeTo(GarriNex.Core.Projects.CurrentProject.LastPath, projectsfolder.FolderUri);
                }
            }

            // Session settings are saved before the project is closed. The save hook in
            // CloseCurrentProject can still cancel the close.
            on_exitapp_savesessionsettings();

            CloseCurrentProject();
        }

        public void RestartSession()
        {
            ShutDownSession();
            StartSession();
        }

        #endregion SessionOpenClose

        #region ApplicationStartStop

        public void ShutDownApplication()
        {
            IsShutdown = true;
            ShutDownSession();
        }

        /// <summary>
        /// The InternalMode application should call this after its main
        /// UI window has been loaded.
        /// </summary>
        /// <param name="mainwindow">Typically the form of the main window.</param>
        public virtual void OnMainWindowLoad(object mainwindow)
        {
            m_mainwindow = mainwindow;
            StartSession();
            CommsIndicator.Update();
        }

        #endregion ApplicationStartStop

        #region CommsCommands

        public virtual void ResetComms(bool andrestart)
        {
            // Comms stop before devices are disconnected and cleared. The hook runs with comms
            // down, and a restart comes last.
            StopComms();

            GarriNex.Core.Data.DisconnectAllDevices();
            GarriNex.Core.Comms.ClearAllDevices();

            on_resetcomms(andrestart);

            if (andrestart)
            {
                StartComms();
            }
        }

        protected virtual void on_resetcomms(bool andrestart)
        {
            
        }

        public virtual void StartComms()
        {
            GarriNex.Core.Comms.Start(CommsSettings);
            GarriNex.Core.Data.StartComms();
        }

        public virtual void SuspendComms()
        {
            GarriNex.Core.Data.StopComms();
            GarriNex.Core.Comms.Suspend();
        }

        public virtual void ResumeComms()
        {
            GarriNex.Core.Comms.Resume();
            GarriNex.Core.Data.StartComms();
        }

        public virtual void StopComms()
        {
            // Stopping comms always cancels a pending validation. Otherwise the timer could judge
            // a device set that is being torn down.
            endprojectvalidation();
            GarriNex.Core.Data.StopComms();
            GarriNex.Core.Comms.Stop();
        }

        #endregion CommsCommands

        #region DeviceManagementHandling
        public enum DeviceManagementAction
        {
            Continue,
            Reacquire,      // A device needs to be reacquired
            Disable,           // A device needs to be disabled
            Recover,         // A device needs a box-file download
            Ignore,          // Ignore this device, and leave it, playing no further role.
            Shutdown        // Whole thing needs shutting down gracefully (e.g. a data-fault occured)
        }

        protected void Comms_NewECUDeviceDetected(Device dev)
        {
            DeviceManagementAction action = connect_ECU(dev);

            switch (action)
            {
                case DeviceManagementAction.Continue:
                    break;
                case DeviceManagementAction.Reacquire:
                    // Restarting comms makes detection run again, so the device is reported
                    // afresh.
                    StartComms();
                    break;
                case DeviceManagementAction.Disable:
                    GarriNex.Core.Comms.DisableDevicePort(dev);
                    StartComms();
                    break;
                case DeviceManagementAction.Recover:
                    break;
                case DeviceManagementAction.Ignore:
                    break;
                case DeviceManagementAction.Shutdown:
                    break;
                default:
                    break;
            }
        }

        protected void Comms_NewInterfaceDeviceDetected(Device dev)
        {
            connect_Interface(dev);
        }

        protected void Comms_NewDeviceInBootModeDetected(Device dev)
        {
            endprojectvalidation();


            // The recovery hook runs with comms stopped. A full reset with restart follows
            // whatever the hook returns.
            StopComms();
            on_connect_handlebootmoderecovery(dev);
            ResetComms(true);
        }

        protected void Comms_DeviceRemoved(Device dev)
        {
            endprojectvalidation();

            LinkedList<VirtualECU> vecus = GarriNex.Core.Data.GetVirtualECUsUsingDevice(dev);
            // Virtual ECUs that use the device are disconnected before it is marked Disconnected
            // and before the removal hook runs. Comms are then restarted to pick up what remains.
            GarriNex.Core.Data.DisconnectVirtualECUs(vecus, true);
            if (dev != null)
            {
                dev.Status = DeviceStatus.Lost;
            }

            on_deviceremoved(dev);

            StartComms();
        }


        protected virtual void on_deviceremoved(Device dev)
        {
        }


        /// <summary>
        /// Entry point for each newly detected ECU. It identifies the device, reuses a known
        /// virtual ECU if there is one, otherwise picks and loads a template and binds it to the
        /// first free matching project device. Every successful path restarts the deferred project
        /// check, so a burst of connections is judged together once the last one settles.
        /// </summary>
        protected virtual DeviceManagementAction
             connect_ECU(Device dev)
        {
            // Any pending project check is cancelled first, so the deferred check never runs while
            // this device is half connected.
            endprojectvalidation();

            /***************
             * PARSE AND IDENTIFY THE DEVICE
             ***************/
            DeviceClassIdentifier id = null;

            try
            {
                id = new DeviceClassIdentifier(dev.GetCurrentIdentifier());
            }
            catch
            {
                // An identifier that cannot be parsed leaves the device unclassified. The override
                // decides what to do, and by default the port is reacquired.
                return on_connect_handlebadid(dev);
            }

            int serialnumber = dev.GetCurrentSerialNumber();

            /***************
             * ASE IF IT IS A PREVIOUSLY REGISTERED DEVICE
             ***************/
            VirtualECUDevice vecu = null;
            // A match needs both the class identifier and the serial number, so two units of the
            // same class are still told apart.
            vecu = Data.GetVirtualECUDeviceFromUniqueId(id, serialnumber);
            if (vecu != null)
            {
                // It's a reconnection of a device 'known' by the Virtual ECU store.
                if (!(Data.ReconnectVirtualECUDevice(vecu, dev)))
                {
                   // If the reconnect fails, the caller restarts comms and the device is detected
                   // again from scratch.
                   return DeviceManagementAction.Reacquire;
                }

                startprojectvalidation();

                return DeviceManagementAction.Continue;
            }

            /***************
             * IDENTIFY THE OPTIMUM DEVICE
             ***************/
            // Select an appropriate template
            Ec3Document template = null;
            DeviceTemplateFileIdentifier knowntemplateid = null;
            DeviceTemplateFileIdentifier localtemplateid = null;

            knowntemplateid = Templates.GetExistingTemplateIdForDevice(id);
            localtemplateid = Templates.GetBestTemplateFromLocalFoldersForDevice(id);

            // A local template is only considered when it is rated an exact or close match. A
            // weaker local match never replaces a known template.
            if (localtemplateid != null)
            {
                DeviceFileMatchRating localrating = localtemplateid.GetMatchRating(id.GetTemplateMatchProperties(localtemplateid));
                if ((localrating ==  DeviceFileMatchRating.Perfect) || (localrating == DeviceFileMatchRating.NotIdeal))
                {
                    if (knowntemplateid == null)
                    {
                        knowntemplateid = localtemplateid;
                    }
                    else
                    {
                        // If both a known and a local template exist, the local one wins only when
                        // it is more recent than the known one. On any other outcome the known
                        // template is kept.
                        DeviceFileComparison comparison = id.GetClosestMatchingTemplateFile(knowntemplateid, localtemplateid);
                        if (comparison == DeviceFileComparison.FileBIsBest)
                        {
                            knowntemplateid = localtemplateid;
                        }
                    }
                }
            }

            // This loop only ends when a template is loaded and accepted, or when the user
            // declines to pick one. A failed load or a rejected template clears the id and sends
            // control back to the user prompt.
            while (template == null)
            {
                // 3) If we still don't know what template to use, we ask the user what is best.
                if (knowntemplateid == null)
                {
                    // We ask the user to select a file
                    DeviceManagementAction action = on_connect_askusertoresolvetemplate(id, dev, out knowntemplateid);
                    if (knowntemplateid == null)
                    {
                        // No template was chosen, so the action from the override is returned
                        // unchanged. With the default override this is Ignore, and the device
                        // takes no further part.
                        return action;
                    }
                }

            // Load the preferred template
            LoadTemplateForDeviceTask task = new LoadTemplateForDeviceTask(knowntemplateid, id);
            // The load runs synchronously, so the result and the error flag are read straight
            // after Run returns.
            task.Run();

            bool haserrors = task.LoadedWithErrors;
            template = task.Template;

            // If the file failed to load, we go back to the select file near the start.
            // That way the user can either pick a different file and try that one out.
            if (template == null)
            {
                // Cause knowntemplateid to be null, in which case we resolve with the user.
                knowntemplateid = null;
            }
            else 
            {
                    // If the file loaded, but has any errors, we warn the user (if enabled in the system) and pick the one (if wanted), or cancel and go
                    // back to the start to pick another.
                    if (haserrors)
                    {
                        // Conversion errors are only raised with the user when the global setting
                        // allows it. If it is off, a template loaded with errors is accepted
                        // silently.
                        if (GarriNex.Core.Settings.WarnOnTemplateConversionErrors)
                        {
                            bool accepted = on_connect_askuserifcontinuewithtemplateerror(template, knowntemplateid);
                            if (!accepted)
                            {
                                // A rejected template is unloaded before it is dropped, so it does
                                // not stay registered with the template manager.
                                GarriNex.Core.Templates.UnloadTemplate(template);
                                template = null;
                                knowntemplateid = null;
                            }
                        }
                    }
             }
            }

            /***************
             * IDENTIFY AS KNOWN PROJECT DEVICE OR CREATE A NEW VIRTUAL ECU
             ***************/
            // If there is a current project available...
            if (GarriNex.Core.Projects.HasCurrentProject)
            {
                // Only a project device that is not already connected can be bound. A second
                // identical unit takes the next free association, or is left unbound if none is
                // free.
                ProjectDeviceAssociation projectdevice = GarriNex.Core.Projects.CurrentProject.GetFirstUnConnectedDeviceAssociationThatMatchesDevice(dev);

                if (projectdevice != null)
                {
                    // Re-template the VECU and make the association.
                    if (!(Data.ReTemplateVirtualECU(projectdevice.ECU, template)))
                    {
                        return DeviceManagementAction.Reacquire;
                    }

                    if (!GarriNex.Core.Projects.CurrentProject.UpdateProjectDeviceTemplate(projectdevice.Key, template))
                    {
                        return DeviceManagementAction.Reacquire;
                    }

                    if (!(Data.ReconnectVirtualECUDevice(projectdevice.ECU, dev)))
                    {
                        return DeviceManagementAction.Reacquire;
                    }

                    startprojectvalidation();

                    return DeviceManagementAction.Continue;
                }
            }

            // This point is reached when there is no project, or no free matching association. The
            // device stays connected but unbound, and the deferred check decides whether another
            // project fits better.
            startprojectvalidation();

            /***************
             * OPEN FOR ANY INTENT THAT THIS APPLICATION NEEDS TO HANDLE BEFORE RETURNING SUCCESS.
             ***************/

            return DeviceManagementAction.Continue;
        }

        protected virtual void connect_Interface(Device dev)
        {
        }

        protected virtual DeviceManagementAction on_connect_handlebadid(Device dev)
        {
            // We warn and re-acquire.
            // We don't even know if this is a device which we have to deal with, because we could not reliably
            // identify its hardware platform.
            return DeviceManagementAction.Reacquire;
        }

        protected virtual DeviceManagementAction on_connect_askusertoresolvetemplate(DeviceClassIdentifier id, Device dev, out DeviceTemplateFileIdentifier templateid)
        {
            templateid = null;
            return DeviceManagementAction.Ignore;
        }

        protected virtual bool on_connect_askuserifcontinuewithtemplateerror(Ec3Document template, DeviceTemplateFileIdentifier templateid)
        {
            return true;
        }

        protected virtual bool on_connect_handlebootmoderecovery(Device dev)
        {
            return false;
        }

        protected virtual void on_connect_prestartrealtime(VirtualECUDevice ecu)
        {
        }

        #region ProjectValidation

        /// <summary>
        /// Starts, or restarts, the debounce window. User input stays disabled until the window
        /// ends or something cancels it. The timer is one-shot, so it fires once per call to this
        /// method.
        /// </summary>
        protected void startprojectvalidation()
        {
            endprojectvalidation();

            GarriNex.DisableUserInput();

            // Each restart creates a new timer. With the default of 500 ms, three devices arriving
            // 200 ms apart lead to a single check about 500 ms after the third one.
            m_projectvalidationtimer = new Timer(m_projectvalidationdelaytime_ms);
            m_projectvalidationtimer.AutoReset = false;
            m_projectvalidationtimer.Elapsed += m_projectvalidationtimer_Elapsed;
            m_projectvalidationtimer.Start();
        }

        protected void endprojectvalidation()
        {
            // Input is re-enabled even when no timer is pending, so calling this method is
            // harmless when nothing is running.
            GarriNex.EnableUserInput();
            if (m_projectvalidationtimer != null)
            {
                m_projectvalidationtimer.Stop();
                m_projectvalidationtimer.Dispose();
                m_projectvalidationtimer = null;
            }
        }

        protected Timer m_projectvalidationtimer;
        /// <summary>
        /// The delay is in milliseconds and is read only when a timer is created. Changing it
        /// affects the next window, not the current one.
        /// </summary>
        protected double m_projectvalidationdelaytime_ms = 500.0;      // Give 500ms for the devices to all come on line

        /// <summary>
        /// We defer the decision about the new device configuration to allow other devices to process.
        /// </summary>
        private void m_projectvalidationtimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The Elapsed event is raised on a thread-pool thread, so the check is marshalled onto
            // the application's invoke thread before it touches UI or project state.
            GarriNex.Invoke(new CommonVoidDelegate(newdeviceconfiguration), new object[0]);

        }

        /// <summary>
        /// New device has been connected.
        /// Two main objectives:
        ///     1) Is this the pertinent device?
        /// Worst case thing about a new device is for a build that has more than one device. First one in, devices are detected, second device is detected. We would:
        ///     a) reconnect the new device
        ///     b) find another project that is better overall
        ///     c) pick the better project, which would shuffle off the current device to current project VECUs and we would reconnect the other device, causing a virtual data event.
        /// </summary>
        private void newdeviceconfiguration()
        {
            // Clearing the window here stops a late timer from running the check a second time.
            endprojectvalidation();

            // With no ECU connected there is nothing to compare projects against.
            if (GarriNex.Core.Comms.ECUDevices.Count < 1)
            {
                return;
            }

            LinkedList<Device> devices;
            bool maindeviceconnected;
            VirtualECUDevice mainvecu = null;

            if (GarriNex.Core.Projects.HasCurrentProject)
            {
                // With a project open, only devices that the project has not claimed count as
                // unknown. Without a project, every connected ECU is unknown.
                devices = GarriNex.Core.Projects.CurrentProject.GetDevicesNotConnectedToProject(GarriNex.Core.Comms.ECUDevices);
                maindeviceconnected = GarriNex.Core.Projects.CurrentProject.IsMainECUConnected;
                mainvecu = GarriNex.Core.Projects.CurrentProject.GetProjectMainECUDevice();
            }
            else
            {
                devices = GarriNex.Core.Comms.ECUDevices;
                maindeviceconnected = false;
            }

            // If no devices were unknown, we are done - nothing unknown to detect.
            if (devices.Count < 1)
            {
                if (GarriNex.Core.Projects.HasCurrentProject)
                {
                    if (GarriNex.Core.Projects.CurrentProject.IsDirty)
                    {
                        // Every device is accounted for, but the project changed while they
                        // connected, for example through re-templating. Reopening reloads it from
                        // disk. ReOpenCurrentProject closes the project first, and that close goes
                        // through the save hook.
                        ReOpenCurrentProject();
                    }
                }
                return;
            }

            // Only the first unknown device is used to choose the template. Any others only
            // influence which project is chosen.
            DeviceClassIdentifier id = DeviceClassIdentifier.TryMakeDeviceId(devices.First.Value.GetCurrentIdentifier());
            if (id == null)
            {
                return;
            }

            // There are some unknown devices. There might be different options...
            // Load the preferred template
            Ec3Document template = GarriNex.Core.Templates.GetTemplateForDevice(devices.First.Value);
            if (template == null)
            {
                return;
            }

            DeviceTemplateFileIdentifier templateid = GarriNex.Core.Templates.GetExistingTemplateIdForDevice(id);
            if (templateid == null)
            {
                return;
            }

            // Our task here is to find if any of the projects we have (up to 4) better match the current platform than the one
            // we currently have selected. If exactly one project is a better match, we switch to that one.
            // Find all the projects that match any of the devices connected...
            LinkedList<Project> bestprojects = on_projectcontrol_getbestprojectsfordeviceset(devices);

            Project newproj = null;
            // If we have exactly one project, we confirm that it is different to the current one.
            if (bestprojects != null && bestprojects.Count == 1)
            {
                // When there is no current project, CurrentProject is passed as the argument to
                // IsSameProjectFile.
                if (!( bestprojects.First.Value.IsSameProjectFile(GarriNex.Core.Projects.CurrentProject)))
                {
                    // If we don't have a current project, we always switch. It was just a session with no project.
                    if (!(GarriNex.Core.Projects.HasCurrentProject))
                    {
                        newproj = bestprojects.First.Value;

                    }
                    // If we have a current project, there is an intelligent behavour we should apply. We should check
                    // if the proposed best porject is an updated or revised version of the same project as our current
                    // project.
                    else if (on_projectcontrol_askuserifswitchtobetterproject(bestprojects.First.Value.Title))
                    {
                        newproj = bestprojects.First.Value;
                    }
                }
                else
                {
                    // We just re-apply the device to itself. I.e. the connected device changs id to that of a known device (software update / reflash), and we need
                    // to accept it as the new software version.
                    if (!maindeviceconnected)
                    {
                        Data.ReTemplateVirtualECU(mainvecu, template);
                        Data.ReconnectVirtualECUDevice(mainvecu, devices.First.Value);
                    }
                    return;
                }
            }

            // If no project determined yet (e.g. zero or multiple best projects, or switching is not intelligent)
            // We prompt the user to select a project to use.
            if (newproj == null)
            {
                newproj = on_projectcontrol_userselectproject();
            }

            // If we aren't going to use a new project, there is nothing more to do
            if (newproj == null)
            {
                return;
            }

            // The current project is closed before the new one is opened.
            string newpath = newproj.LastPath;
            if (GarriNex.Core.Projects.HasCurrentProject)
            {
                CloseCurrentProject();
                if (GarriNex.Core.Projects.HasCurrentProject)
                {
                    return;
                }
            }
            OpenProject(newpath);
        }

        /// <summary>
        /// If the current project doesn't match the devices, OpenProject() will try to find a 
        /// project that does match. If it finds a perfect match and the match isn't the current project,
        /// it will ask the user if they wish to switch.
        /// </summary>
        protected virtual bool on_projectcontrol_askuserifswitchtobetterproject(string betterprojecttitle)
        {
            return false;
        }

        /// <summary>
        /// If a device is not recognised by the list of existing projects, the user should be given
        /// the option to select an alternative project and go back online if the preferred project
        /// can accommodate all devices.
        /// The user should be given a way to select no project.
        /// </summary>
        protected virtual Project on_projectcontrol_userselectproject()
        {
            return null;
        }

        protected virtual LinkedList<Project> on_projectcontrol_getbestprojectsfordeviceset(LinkedList<Device> devices)
        {
            return null;
        }

        /// <summary>
        /// Assuming that all components of the project have been loaded as per normal operation, this function saves everything
        /// and returns true if successful.
        /// </summary>
        protected virtual bool on_projectcontrol_savecurrentproject()
        {
            return true;
        }

        #endregion ProjectValidation

        #endregion DeviceManagementHandling

        #endregion Session

        #region VECUNameServer
        
        public virtual string GetVirtualECUHardwareId(VirtualECU vecu)
        {
            if (vecu == null)
            {
                return null;
            }

            switch (vecu.Type)
            {
                case VirtualECUType.ECU:
                    VirtualECUDevice vecudevice = vecu as VirtualECUDevice;
                    // This assumes that an ECU type is always a VirtualECUDevice.
                    // Otherwise the as-cast yields null here.
                    return vecudevice.Identifier.HardwareId;
                default:
                    DeviceTemplateFileIdentifier templateid = DeviceTemplateFileIdentifier.TryMakeTemplateId(vecu.TemplateFilename);
                    return templateid.HardwareId;
            }
        }

        public virtual string GetVirtualECUTypeLabel(VirtualECU vecu, bool abbreviate)
        {
            if (vecu == null)
			{
				return null;
			}

            switch (vecu.Type)
            {
                case VirtualECUType.ECU:
                    // Without a project, or for a device that is not in the project, the label
                    // falls to the temporary-ECU text.
                    ProjectDeviceType type = ProjectDeviceType.Unrelated;
                    if (GarriNex.Core.Projects.HasCurrentProject)
                    {
                        type = GarriNex.Core.Projects.CurrentProject.GetProjectDeviceType(vecu as VirtualECUDevice);
                    }

                    switch (type)
                    {
                        case ProjectDeviceType.Main:
                            return GarriNex.GetText("Str_MainProjectECU");
                        case ProjectDeviceType.Arrayed:
                            return GarriNex.GetText("Str_ArrayedProjectECU");
                        case ProjectDeviceType.Auxillary:
                            return GarriNex.GetText("Str_AuxillaryProjectECU");
                        case ProjectDeviceType.Subsystem:
                            return GarriNex.GetText("Str_SubsystemProjectECU");
                        default:
                            return GarriNex.GetText("Str_TemporaryProjectECU");
                    }

                default:
                    break;
            }

            return null;
        }

        public virtual string GetVirtualECUSoftwareId(VirtualECU vecu)
        {
            if (vecu == null)
            {
                return null;
            }

            switch (vecu.Type)
            {
                case VirtualECUType.ECU:
                    VirtualECUDevice vecudevice = vecu as VirtualECUDevice;
                    return vecudevice.Identifier.SoftwareId;
                default:
                    DeviceTemplateFileIdentifier templateid = DeviceTemplateFileIdentifier.TryMakeTemplateId(vecu.TemplateFilename);
                    return templateid.SoftwareId;
            }
        }

        public virtual string GetVirtualECUTitle(VirtualECU vecu, bool abbreviate)
        {
            if (vecu == null)
			{
				return null;
			}

            // The result has the form "hardware typelabel (software) - path". If the type label is
            // null, which happens for anything other than a physical device, the slot is left
            // empty.
            return string.Format("{0} {1} ({2}) - {3}", GetVirtualECUHardwareId(vecu), GetVirtualECUTypeLabel(vecu , abbreviate), GetVirtualECUSoftwareId(vecu), abbreviate ? vecu.AbbreviatedAccessPathName : vecu.AccessPathName);
        }

        public virtual string GetVirtualECUDescription(VirtualECU vecu)
        {
            return null;
        }

        #endregion VECUNameServer

        #region FileManagement

        public DeviceTemplateFileIdentifier InstallTemplateFromNetwork(DeviceTemplateFileIdentifier networkfile, bool returnexisting)
        {
            // Check that we were passed something
            if (networkfile == null)
            {
                return null;
            }

            // Determine where to install it
            ApplicationFileFolder target = GarriNex.Core.Files.GetDefaultApplicationFolder(EldaRix.App.Files.ApplicationFileType.AllTemplates, EldaRix.App.Files.ApplicationFolderPosition.User);
            // The target folder is used without a null check. A missing user template folder
            // throws here.
            string path = target.FolderUri;
            if (target.Organisation == EldaRix.App.Files.ApplicationFolderOrganisation.ByDeviceModel)
            {
                path = target.GetModelSpecialisedPath(networkfile);
            }
            // The installed file keeps the source file name, so a different template with the same
            // name in the same folder collides with it.
            string unc = System.IO.Path.Combine(path, System.IO.Path.GetFileName(networkfile.Path));
            if (returnexisting)
            {
                // With returnexisting set, a file that is already present is trusted without
                // comparing it to the source.
                if (System.IO.File.Exists(unc))
                {
                    return new DeviceTemplateFileIdentifier(unc);
                }
            }

            // Copy the file from the source to the target
            OnProgress(0, string.Format("{0} {1}", GarriNex.GetText("Str_FileOp_Installing"), networkfile.Path));
            System.IO.Directory.CreateDirectory(path);
            try
            {
                // Overwrite is true, so an existing file is replaced here. A copy error returns
                // null rather than leaving an older file to count as success.
                System.IO.File.Copy(networkfile.Path, unc, true);
            }
            catch
            {
                return null;
            }

            // Confirm it exists
            if (!(System.IO.File.Exists(unc)))
            {
                return null;
            }

            // Return an id referencing this file
            return new DeviceTemplateFileIdentifier(unc);
        }

        /// <summary>
        /// Installs a template file from the passed web path, returning an identifier for the local path to the file.
        /// Unless the file is installed at a local location expected of the application, the file will be deleted or overwritten with
        /// subsequent downloads.
        /// 
        /// Checks applications template folders for a file of the same name and if found, assumes it is the same as the download
        /// and returns that reference instead.
        /// 
        /// This process over-writes an outdated template file if it finds one.
        /// </summary>
        /// <param name="onlinefile">Valid web path identifier.</param>
        public DeviceTemplateFileIdentifier InstallTemplateFromOnline(DeviceTemplateFileIdentifier onlinefile, WebClient webclient, bool returnexisting)
        {
            // Check that we were passed something and can verify the file exists
            if (onlinefile == null || webclient == null)
            {
                return null;
            }

            // Determine where to install it
            ApplicationFileFolder target = GarriNex.Core.Files.GetDefaultApplicationFolder(EldaRix.App.Files.ApplicationFileType.AllTemplates, EldaRix.App.Files.ApplicationFolderPosition.User);
            // The target folder is used without a null check here too, unlike the null checks made
            // for the projects folder.
            string path = target.FolderUri;
            if (target.Organisation == EldaRix.App.Files.ApplicationFolderOrganisation.ByDeviceModel)
            {
                path = target.GetModelSpecialisedPath(onlinefile);
            }

            string filename = System.IO.Path.GetFileName(onlinefile.Path);
            string unc = System.IO.Path.Combine(path, filename);
            if (returnexisting)
            {
                if (System.IO.File.Exists(unc))
                {
                    return new DeviceTemplateFileIdentifier(unc);
                }
            }

            // Copy the file from the source to the target
            OnProgress(0, string.Format("{0} {1}", GarriNex.GetText("Str_FileOp_Downloading"), filename));
            System.IO.Directory.CreateDirectory(path);
            try
            {
                // DownloadFile writes to unc and overwrites a file that is already there. Any
                // failure returns null. A failed download may leave a partial file at unc.
                webclient.DownloadFile(onlinefile.Path, unc);
                return new DeviceTemplateFileIdentifier(unc);
            }
            catch
            {
                return null;
            }
        }

        #endregion FileManagement
    }
}
