/*
 * Saves and loads projects as XML through XmlFiler, and raises events when an ECU is bound to or
 * released from a project association. The instance Save writes straight to the target and records
 * LastPath. The static Save writes to a temp file, reads it back, and only then copies it over the
 * target, leaving LastPath untouched. Load sets LastPath before running PostRead.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

using EldaRix;
using EldaRix.Collections;
using EldaRix.Identifiers;
using EldaRix.IO;
using EldaRix.IO.CAN;
using EldaRix.EC3;
using EldaRix.App.Settings;
using EldaRix.App.Files;
using EldaRix.VirtualECUManagement;
using System.Security.AccessControl;
using System.Security.Principal;

namespace EldaRix.App.Projects
{
    public abstract partial class Project : IComparable<Project>
    {
        // Save and Load
        // cannot make save and load static abstract so we do this:

        public virtual bool Save(string filename)
        {
            // LastUpdate is stamped before writing so that the saved file carries it; it is not
            // restored if the write fails.
            LastUpdate = DateTime.Now;
            
            bool workedokay = XmlFiler<Project>.Write(filename, this);
            if (workedokay)
            {
                LastPath = filename;
                // successful save so the current project state is consistent as far as Save goes.
                IsDirty = false;
            }

            return workedokay;
        }

        /// <summary>
        /// Returns null when XmlFiler cannot read the file; PostRead runs only on success, after
        /// LastPath is set.
        /// </summary>
        public static T Load<T>(string filename) where T : Project
        {
            T project = XmlFiler<T>.Read(filename);
            if (project != null)
            {
                project.LastPath = filename;
                project.PostRead();
            }

            return project;
        }

        public static bool Save<T>(T project, string filename) where T : Project
        {
            if (project == null) return false;

            // On each failed step the previous LastUpdate is restored and the temp file deleted,
            // so a failed save leaves the timestamp as it was.
            DateTime revert = project.LastUpdate;
            project.LastUpdate = DateTime.Now;
            string temp = Path.GetTempFileName();

            if (!XmlFiler<T>.Write(temp, project))
            {
                File.Delete(temp);
                project.LastUpdate = revert;
                return false;
            }

            // Reading the temp file back confirms it deserializes before the existing target is
            // overwritten.
            if (XmlFiler<T>.Read(temp) == null)
            {
                File.Delete(temp);
                project.LastUpdate = revert;
                return false;
            }

            try
            {
                // Overwriting is allowed; any exception from the copy turns into a false result.
                File.Copy(temp, filename, true);
            }
            catch
            {
                File.Delete(temp);
                project.LastUpdate = revert;
                return false;
            }

            File.Delete(temp);
            // successful save - so the project is consistent from the point of view of what's saved etc.
            project.IsDirty = false;

            return true;
        }

        /// <summary>
        /// Static and writable; this is the key of the association created for a new project's main
        /// template.
        /// </summary>
        public static string MainDeviceKey = "MAIN";

        // connected ECUs

        public delegate void ProjectECUEventDelegate(string devicekey, VirtualECUDevice ecu);

        /// <summary>
        /// Handlers receive the association key and the ECU; both notifiers do nothing when no
        /// handler is attached.
        /// </summary>
        public event ProjectECUEventDelegate CurrentProjectECUConnected;

        protected void NotifyCurrentProjectECUConnected(string devicekey, VirtualECUDevice ecu)
        {
            if (this.CurrentProjectECUConnected != null)
                CurrentProjectECUConnected(devicekey, ecu);
        }

        public event ProjectECUEventDelegate CurrentProjectECUDisconnected;

        protected void NotifyCurrentProjectECUDisconnected(string devicekey, VirtualECUDevice ecu)
        {
            if (this.CurrentProjectECUDisconnected != null)
                CurrentProjectECUDisconnected(devicekey, ecu);
        }
    }
}
