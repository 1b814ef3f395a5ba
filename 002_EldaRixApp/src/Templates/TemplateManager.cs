/*
 * Keeps a cache of parsed device templates and records which device class, project device key or
 * data object uses each one, so several users can share one parsed document. The LoadTemplateFor
 * methods first look up an existing association and drop it if it names a different file. They
 * then reuse a template already loaded from the same file (ignoring its date), or read it through
 * loadtemplate, and add a new association. The Unload methods remove associations and then run
 * cleantemplatelist, which discards each loaded template that no association refers to any more. A
 * second group of methods scans program, user, network or snapshot folders for template files
 * matching a device and picks the best one by firmware level, revision and date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using EldaRix.App.Files;
using EldaRix.App.Projects;
using EldaRix.Document;
using EldaRix.EC3;
using EldaRix.IO;
using EldaRix.Identifiers;
using EldaRix.TextFile;

namespace EldaRix.App.Templates {
    public class TemplateManager {
        /// <summary>
        /// Raised through OnProgress; during folder searches it receives 0 units and the path of
        /// each folder about to be scanned.
        /// </summary>
        public event NewGenericProgressDelegate Progress;
        /// <summary>
        /// Raised only when loadtemplate actually reads a new template, not when it returns an
        /// entry already in the list.
        /// </summary>
        public event TemplateLoadedDelegate TemplateLoaded;

        //------------------------------------------------------------------------------------------
        // Fields
        protected LinkedList<LoadedTemplate> m_templates;

        /// <summary>
        /// Each association points at one entry of m_templates; the getassociation lookups return
        /// null at once when m_templates is empty, so an association is only found while at least
        /// one template is loaded.
        /// </summary>
        protected LinkedList<DeviceTemplateAssociation> m_deviceassociations;
        /// <summary>
        /// Keyed by a project instance together with a device key string; this list is handed out
        /// as-is by ProjectTemplateAssociations.
        /// </summary>
        protected LinkedList<ProjectTemplateAssociation> m_projectassociations;
        /// <summary>
        /// Keyed by any object; since Data and the argument are both typed object, the == used in
        /// lookups compares references.
        /// </summary>
        protected LinkedList<DataTemplateAssociation> m_dataassociations;
        
        /// <summary>
        /// Builds a fresh list of the parsed documents on each call, in load order; adding to or
        /// removing from it does not change the manager.
        /// </summary>
        public LinkedList<Ec3Document> CurrentTemplates { get {
            LinkedList<Ec3Document> list = new LinkedList<Ec3Document>();
            for (LinkedListNode<LoadedTemplate> l = m_templates.First; l != null; l = l.Next) {
                list.AddLast(l.Value.Content);
            }
            return list;
        } }

        /// <summary>
        /// Returns the live internal list, so callers see later changes, until ClearAll swaps in a
        /// new list and the one handed out earlier is left behind with its old contents.
        /// </summary>
        public LinkedList<ProjectTemplateAssociation> ProjectTemplateAssociations { get {
            return m_projectassociations;
        } }

        //------------------------------------------------------------------------------------------
        // Constructors
        public TemplateManager() {
            m_templates = new LinkedList<LoadedTemplate>();
            m_deviceassociations = new LinkedList<DeviceTemplateAssociation>();
            m_projectassociations = new LinkedList<ProjectTemplateAssociation>();
            m_dataassociations = new LinkedList<DataTemplateAssociation>();
        }

        //------------------------------------------------------------------------------------------
        // Protected Functions

        protected LoadedTemplate getloadedtemplate(Ec3Document content) {
            // Finds the loaded entry whose parsed document equals content under ==, returning the
            // first one in load order, or null.
            if (m_templates.Count == 0) { return null; }
            IEnumerable<LoadedTemplate> e = m_templates.Cast<LoadedTemplate>().Where(x => x.Content == content);
            if (e.Count() == 0) { return null; }
            else { return e.First(); }
        }

        /// <summary>
        /// Calls the Progress event only when it has subscribers; otherwise the message is dropped.
        /// </summary>
        protected void OnProgress(double currentunits, string message) {
            if (Progress != null) { Progress(currentunits, message); }
        }

        /// <summary>
        /// Matches with IsSameFileIgnoreDate, while the LoadTemplateFor methods test an existing
        /// association with IsSameFile; the first match in load order is returned.
        /// </summary>
        protected LoadedTemplate getloadedtemplatewithfileid(DeviceTemplateFileIdentifier id) {
            if (m_templates.Count == 0) { return null; }
            IEnumerable<LoadedTemplate> e = m_templates.Cast<LoadedTemplate>().Where(x => x.Identifier.IsSameFileIgnoreDate(id));
            if (e.Count() == 0) { return null; }
            else { return e.First(); }
        }

        //------------------------------------------------------------------------------------------
        protected DeviceTemplateAssociation getassociationwithdevice(DeviceClassIdentifier id) {
            // Returns the first association whose device class IsEqual to id;
            // LoadTemplateForDevice removes an existing association for a device before adding
            // another, so one per device is expected.
            if (m_templates.Count == 0) { return null; }
            IEnumerable<DeviceTemplateAssociation> e = m_deviceassociations.Cast<DeviceTemplateAssociation>().Where(x => x.DeviceIdentifier.IsEqual(id));  
            if (e.Count() > 0) { return e.First(); }
            return null;
        }

        /// <summary>
        /// Resolves a device class to its shared template through the association; null when the
        /// device has none.
        /// </summary>
        protected LoadedTemplate getloadedtemplatefordeviceid(DeviceClassIdentifier id) {
            DeviceTemplateAssociation a = getassociationwithdevice(id); if (a == null) { return null; }
            else { return a.LoadedTemplate; }
        }

        /// <summary>
        /// Both the project (with ==) and the key must match; the key comparison is string ==, so
        /// it is by value and case-sensitive.
        /// </summary>
        protected ProjectTemplateAssociation getassociationwithprojectdevice(Project p, string key) {
            if (m_templates.Count == 0) { return null; }
            IEnumerable<ProjectTemplateAssociation> e = m_projectassociations.Cast<ProjectTemplateAssociation>().Where(x => x.Project == p && x.Key == key);
            if (e.Count() > 0) { return e.First(); }
            return null;
        }

        protected LoadedTemplate getloadedtemplateforproject(Project p, string key) {
            ProjectTemplateAssociation a = getassociationwithprojectdevice(p, key); if (a == null) { return null; }
            else { return a.LoadedTemplate; }
        }

        //------------------------------------------------------------------------------------------
        protected DataTemplateAssociation getassociationwithdata(object o) {
            // Matches the data object by reference and returns the first such association.
            if (m_templates.Count == 0) { return null; }
            IEnumerable<DataTemplateAssociation> e = m_dataassociations.Cast<DataTemplateAssociation>().Where(x => x.Data == o);
            if (e.Count() > 0) { return e.First(); }
            return null;
        }

        protected LoadedTemplate getloadedtemplatefordata(object o) {
            DataTemplateAssociation a = getassociationwithdata(o); if (a == null) { return null; }
            else { return a.LoadedTemplate; }
        }

        //------------------------------------------------------------------------------------------
        // Public Functions 
        public LoadedTemplate loadtemplate(DeviceTemplateFileIdentifier templateid, out bool witherrors) {
            // A null identifier is reported as an error with a null result, whereas the
            // LoadTemplateFor methods throw on null input.
            witherrors = false; if (templateid == null) { witherrors = true; return null; }
            // When the file is already loaded, witherrors stays false (the entry's own
            // ConversionErrors is not consulted) and TemplateLoaded is not raised.
            LoadedTemplate t = getloadedtemplatewithfileid(templateid); if (t != null) { return t; } // Template already loaded.
            // err starts at the enum's default value and is only filled in by the EC2 conversion.
            Ec3Document c = null; DocumentErrorLevel err = default(DocumentErrorLevel); 
            // Any template type other than EC3 or EC2 leaves c null, so the method returns null
            // without setting witherrors.
            switch (templateid.Type) {
                case DeviceTemplateType.EC3:
                    // EC3 files are read directly and never set witherrors.
                    c = Ec3Document.Read(templateid.Path);
                    break;
                case DeviceTemplateType.EC2:
                    Ec2ToEc3Converter ec2convert = new Ec2ToEc3Converter();
                    c = ec2convert.Convert(templateid.Path, DocumentErrorLevel.StructuralError, ref err);
                    // The conversion is run at StructuralError level. The caller gets witherrors = true
                    // for relational, structural or syntax errors, while the converted document is
                    // still kept and returned if one was produced.
                    if (err == DocumentErrorLevel.RelationalError || err == DocumentErrorLevel.StructuralError || err == DocumentErrorLevel.SyntaxError) { witherrors = true; }
                    break;
            }
            // A failed read or conversion adds nothing, but witherrors keeps what the conversion
            // set, so a caller can get true together with a null result.
            if (c == null) { return null; }

            // The new entry has no association yet, so the next cleantemplatelist run (from any
            // Unload method) removes it unless something has been associated with it by then.
            t = new LoadedTemplate(templateid, c, witherrors);
            m_templates.AddLast(t);
            // Subscribers run after the entry is already in the list, so they can see it through
            // CurrentTemplates.
            if (TemplateLoaded != null) { TemplateLoaded(t); }
            return t;
        }

        /// <summary>
        /// Function Called to load a template for a device. 
        /// </summary>
        /// <param name="templateid">Identifier of the device template to use.</param>
        /// <param name="deviceid">Identifier of the device for which the template is to be used.</param>
        public Ec3Document LoadTemplateForDevice(DeviceTemplateFileIdentifier templateid, DeviceClassIdentifier deviceid, out bool witherrors) {
            // witherrors only reports errors of a load done during this call; reusing an
            // association or an already loaded template leaves it false.
            witherrors = false;
            if (templateid == null || deviceid == null) { throw new Exception("LoadTemplateForDevice() - with invalid input."); }

            // If this device already have a template file loaded, check if it's the same that f we are given.
            DeviceTemplateAssociation a = getassociationwithdevice(deviceid); // Check if this device already have a template file associated.
            if (a != null) {
                // Reuse here needs IsSameFile to hold, while the cache lookup below uses
                // IsSameFileIgnoreDate, so the two tests can disagree on the same pair of
                // identifiers.
                if (a.LoadedTemplate.Identifier.IsSameFile(templateid)) { // it's the same file...
                    return a.LoadedTemplate.Content;
                } else { // not the same file, unloads everything on that device association. 
                    // Unloading runs before the cache lookup: if this device was the only user of
                    // the old template, cleantemplatelist removes it now, and when
                    // IsSameFileIgnoreDate still matches the new identifier the file is read again
                    // from disk below.
                    UnloadTemplateForDevice(deviceid);
                }
            }

            LoadedTemplate x = getloadedtemplatewithfileid(templateid); // check if a template file with that fileid is already loaded.
            if (x == null) { // Need to load it!
                x = loadtemplate(templateid, out witherrors);
                // On a failed load any previous association has already been removed, so the
                // device is left with no template.
                if (x == null) { return null; }
            }

            // Create a new association with this device.
            a = new DeviceTemplateAssociation(deviceid, x);
            // The association is added even when witherrors is true, so a template with conversion
            // errors is still used.
            m_deviceassociations.AddLast(a);
            return x.Content;
        }

        /// <summary>
        /// Loads a device template and associates it with a project device key. Will be use with LoadTemplateForDevice manually.
        /// </summary>
        public Ec3Document LoadTemplateForProject(DeviceTemplateFileIdentifier templateid, Project p, string devicekey, out bool witherrors) {
            witherrors = false;
            // A null project, or a null or empty device key, throws instead of returning null.
            if (templateid == null || p == null || string.IsNullOrEmpty(devicekey)) { throw new Exception("LoadTemplateForProject() - with invalid input."); }

            ProjectTemplateAssociation a = getassociationwithprojectdevice(p, devicekey); // check if this device already have a template file associated.
            if (a != null) {
                if (a.LoadedTemplate.Identifier.IsSameFile(templateid)) { // it's the same file...
                    return a.LoadedTemplate.Content;
                } else { // not the same file, unloads everything on that device association. 
                    // Removes the association for this project and key only; cleantemplatelist
                    // then drops the old template if nothing else uses it.
                    UnloadTemplateForProject(p, devicekey);
                }
            }

            LoadedTemplate x = getloadedtemplatewithfileid(templateid); // check if a template file with that fileid is already loaded.
            if (x == null) { // Need to load it!
                x = loadtemplate(templateid, out witherrors);
                // As for devices, a failed load leaves this project key with no template, because
                // the old association is already gone.
                if (x == null) { return null; }
            }

            // Create a new association with this project.
            a = new ProjectTemplateAssociation(p, devicekey, x);
            // Several keys of one project, or several projects, can share one loaded template
            // through separate associations.
            m_projectassociations.AddLast(a);
            return x.Content;
        }

        //---------------------------------------------------------------------------------
        /// <summary>
        /// Loads a template and associates it with an object (maintly used for plot parts).
        /// </summary>
        public Ec3Document LoadTemplateForData(DeviceTemplateFileIdentifier templateid, object data, out bool witherrors) {
            witherrors = false;
            // data is matched by reference later on, so callers must pass the same instance to
            // find or unload this association.
            if (templateid == null || data == null) { throw new Exception("LoadTemplateForData() - with invalid input."); }

            DataTemplateAssociation a = getassociationwithdata(data); // Check if this data already have a template file associated.
            if (a != null) {
                if (a.LoadedTemplate.Identifier.IsSameFile(templateid)) { // it's the same file...
                    return a.LoadedTemplate.Content;
                } else { // not the same file, unloads everything on that data association. 
                    // Removes the association for this data object; the old template stays loaded
                    // only if another association still points to it.
                    UnloadTemplateForData(data);
                }
            }

            LoadedTemplate x = getloadedtemplatewithfileid(templateid); // check if a template file with that fileid is already loaded.
            if (x == null) { // Need to load it!
                x = loadtemplate(templateid, out witherrors);
                if (x == null) { return null; }
            }

            // Create a new association with this data.
            a = new DataTemplateAssociation(data, x);
            // Each data object gets its own association, even when many share the same template
            // file.
            m_dataassociations.AddLast(a);
            return x.Content;
        }

        //---------------------------------------------------------------------------------
        public void UnloadTemplate(Ec3Document template) {
            // Null documents, or documents not in the loaded list, are ignored.
            if (template == null) { return; }
            LoadedTemplate t = getloadedtemplate(template); if (t == null) { return; }

            // Next is saved before Remove because a removed node no longer belongs to the list and
            // its Next would end the loop early.
            for (LinkedListNode<DeviceTemplateAssociation> p = m_deviceassociations.First; p != null; ) { // Unloads all device association.
                LinkedListNode<DeviceTemplateAssociation> last = p.Next;
                if (p.Value.LoadedTemplate == t) { m_deviceassociations.Remove(p); }
                p = last;
            }
            for (LinkedListNode<ProjectTemplateAssociation> p = m_projectassociations.First; p != null; ) { // Unloads all project association.
                LinkedListNode<ProjectTemplateAssociation> last = p.Next;
                if (p.Value.LoadedTemplate == t) { m_projectassociations.Remove(p); }
                p = last;
            }

            // The entry is removed directly here rather than through cleantemplatelist.
            m_templates.Remove(t);
        }

        //---------------------------------------------------------------------------------
        /// <summary>
        /// Unload all template loaded for all device association matching the given deviceclass.
        /// </summary>
        /// <param name="deviceid"></param>
        public void UnloadTemplateForDevice(DeviceClassIdentifier deviceid) {
            // Removes every device association whose class IsEqual deviceid; a null deviceid
            // removes none, but the cleanup below still runs.
            for (LinkedListNode<DeviceTemplateAssociation> p = m_deviceassociations.First; p != null;){ // Unloads all device association.
                LinkedListNode<DeviceTemplateAssociation> last = p.Next;
                if (deviceid != null && p.Value.DeviceIdentifier.IsEqual(deviceid)) { m_deviceassociations.Remove(p.Value); } 
                p = last;
            }
            // The cleanup runs once after all removals and can also drop templates that were
            // loaded through loadtemplate and never associated.
            cleantemplatelist();
        }

        //---------------------------------------------------------------------------------
        public void UnloadTemplateForProject(Project p, string devicekey) {
            for (LinkedListNode<ProjectTemplateAssociation> d = m_projectassociations.First; d != null; ) { // Unloads all project association.
                LinkedListNode<ProjectTemplateAssociation> last = d.Next;
                // LoadTemplateForProject never stores a null project or an empty key, so such
                // arguments remove nothing here.
                if (d.Value.Project == p && d.Value.Key == devicekey) { m_projectassociations.Remove(d.Value); }
                d = last;
            }
            cleantemplatelist();
        }

        //---------------------------------------------------------------------------------
        /// <summary>
        /// Unload all template loaded for all data association matching the given data object.
        /// </summary>
        /// <param name="data"></param>
        public void UnloadTemplateForData(object data) {
            for (LinkedListNode<DataTemplateAssociation> d = m_dataassociations.First; d != null; ) { // Unloads all data association.
                LinkedListNode<DataTemplateAssociation> last = d.Next;
                // Matches by reference, so a different but equal-looking object removes nothing.
                if (d.Value.Data == data) { m_dataassociations.Remove(d.Value); }
                d = last;
            }
            cleantemplatelist();
        }

        //---------------------------------------------------------------------------------
        protected void cleantemplatelist() {
            // Keeps every template that at least one device, project or data association points to
            // and removes the rest; the next node is saved first for the same reason as in the
            // unload loops.
            for (LinkedListNode<LoadedTemplate> pos = m_templates.First; pos != null; ) { // Unloads all templates without association.
                LinkedListNode<LoadedTemplate> last = pos.Next;
                bool c = false; 
                // Count() runs at once, so the lambdas read pos while it still refers to the
                // current node.
                IEnumerable<DeviceTemplateAssociation> e = m_deviceassociations.Cast<DeviceTemplateAssociation>().Where(d => d.LoadedTemplate == pos.Value); if (e.Count() > 0) { c = true; }
                if (!c) { IEnumerable<ProjectTemplateAssociation> f = m_projectassociations.Cast<ProjectTemplateAssociation>().Where(p => p.LoadedTemplate == pos.Value); if (f.Count() > 0) { c = true; } }
                if (!c) { IEnumerable<DataTemplateAssociation> g = m_dataassociations.Cast<DataTemplateAssociation>().Where(p => p.LoadedTemplate == pos.Value); if (g.Count() > 0) { c = true; } }
                // For example, with templates A and B loaded and only A associated with a device,
                // B is removed and A kept.
                if (!c) { m_templates.Remove(pos.Value); }
                pos = last;
            }

        }

        //---------------------------------------------------------------------------------
        public void ClearAll() {
            // Replaces the lists rather than clearing them, so lists handed out earlier keep their
            // old contents; no events are raised and the documents themselves are left alone.
            m_deviceassociations = new LinkedList<DeviceTemplateAssociation>();
            m_projectassociations = new LinkedList<ProjectTemplateAssociation>();
            m_dataassociations = new LinkedList<DataTemplateAssociation>();
            m_templates = new LinkedList<LoadedTemplate>();
        }

        //------------------------------------------------------------------------------------------
        // GetTemplateForXXXXX functions.
        public DeviceTemplateFileIdentifier GetExistingTemplateIdForDevice(DeviceClassIdentifier id) { 
            // Gives the identifier of the file currently associated with the device class, or null
            // when none is.
            if (id == null) { return null; }
            LoadedTemplate t = getloadedtemplatefordeviceid(id);
            if (t == null) { return null; }
            else { return t.Identifier; }
        }

        /// <summary>
        /// Returns the template for a given device.
        /// </summary>
        public Ec3Document GetTemplateForDevice(Device device) {
            if (device == null) { return null; }
            // When the device's current identifier cannot be turned into a class identifier, the
            // result is null, the same as for a device with no template.
            DeviceClassIdentifier id = DeviceClassIdentifier.TryMakeDeviceId(device.GetCurrentIdentifier()); if (id == null) { return null; }
            LoadedTemplate t = getloadedtemplatefordeviceid(id); if (t == null) { return null; } else { return t.Content; }
        }

        //---------------------------------------------------------------------------------
        public Ec3Document GetTemplateForData(object o) {
            // LoadTemplateForData never stores a null object, so a null argument always gives
            // null.
            LoadedTemplate t = getloadedtemplatefordata(o); if (t == null) { return null; } else { return t.Content; }
        }

        //---------------------------------------------------------------------------------
        public Ec3Document GetTemplateForProject(Project p, string devicekey) {
            LoadedTemplate t = getloadedtemplateforproject(p, devicekey); if (t == null) { return null; } else { return t.Content; }
        }

        public Ec3Document GetMainTemplateForProject(Project p) {
            // The project's main template is the one stored under Project.MainDeviceKey.
            return GetTemplateForProject(p, Project.MainDeviceKey);
        }

        public Ec3Document GetMainTemplateForCurrentProject() {
            // The application-wide current project is read at call time; a null project finds no
            // association and gives null.
            return GetMainTemplateForProject(GarriNex.Core.Projects.CurrentProject);
        }

        public Ec3Document GetTemplateForCurrentProject(string key) {
            return GetTemplateForProject(GarriNex.Core.Projects.CurrentProject, key);
        }

        
        //================================================================================
        // BestTemplate finders
        public DeviceTemplateFileIdentifier GetBestTemplateFromLocalFoldersForDevice(DeviceClassIdentifier id) {
            // Program folders are searched before user folders into one candidate list; on a full
            // tie in getbestmatchingdevicetemplate the earlier entry wins, so a program folder
            // template is kept over an identical user one.
            if (id == null) { return null; }
            LinkedList<DeviceTemplateFileIdentifier> l = new LinkedList<DeviceTemplateFileIdentifier>();
            LinkedList<ApplicationFileFolder> folders = GarriNex.Core.Files.GetApplicationFolderList(ApplicationFileType.AllTemplates, ApplicationFolderPosition.Program);
            getmatchingdevicetemplatesfromfolders(folders, id, l);
            folders = GarriNex.Core.Files.GetApplicationFolderList(ApplicationFileType.AllTemplates, ApplicationFolderPosition.User);
            getmatchingdevicetemplatesfromfolders(folders, id, l);

            if (l.Count == 0) { return null; }
            else { return getbestmatchingdevicetemplate(l, id); }
        }

        //---------------------------------------------------------------------------------
        public DeviceTemplateFileIdentifier GetBestTemplateFromNetworkFoldersForDevice(DeviceClassIdentifier id) {
            if (id == null) { return null; }
            LinkedList<DeviceTemplateFileIdentifier> list = new LinkedList<DeviceTemplateFileIdentifier>();
            // Only network folders are searched here; local folders are handled by
            // GetBestTemplateFromLocalFoldersForDevice.
            LinkedList<ApplicationFileFolder> folders = GarriNex.Core.Files.GetApplicationFolderList(ApplicationFileType.AllTemplates, ApplicationFolderPosition.Network);
            getmatchingdevicetemplatesfromfolders(folders, id, list);

            if (list.Count == 0) { return null; }
            else { return getbestmatchingdevicetemplate(list, id); }
        }

        //---------------------------------------------------------------------------------
        public DeviceTemplateFileIdentifier GetBestTemplateFromOnlineFoldersForDevice(LinkedList<FolderSnapshot> folders, DeviceClassIdentifier id) {
            // Null arguments give null here instead of the exception the snapshot helper would
            // throw.
            if (folders == null || id == null) { return null; }
            LinkedList<DeviceTemplateFileIdentifier> list = new LinkedList<DeviceTemplateFileIdentifier>();
            getmatchingdevicetemplatesfromfolders(folders, id, list);
            if (list.Count == 0) { return null; }
            else { return getbestmatchingdevicetemplate(list, id); }
        }

        //================================================================================
        /// <summary>
        /// Finds all templates in a given list of template folders.
        /// </summary>
        /// <param name="folders"> The folders to search.</param>
        /// <returns>A list of templates found.</returns>
        public LinkedList<DeviceTemplateFileIdentifier> GetAllTemplatesInFolders(LinkedList<ApplicationFileFolder> folders) {
            // Returns an empty list for null folders; unlike the device search, it keeps every
            // valid template file whatever device it is for, and always scans each folder's root
            // path.
            LinkedList<DeviceTemplateFileIdentifier> list = new LinkedList<DeviceTemplateFileIdentifier>();
            if (folders == null) { return list; }
            for (LinkedListNode<ApplicationFileFolder> f = folders.First; f != null; f = f.Next) { getalltemplatesinfolder(f.Value, list); }
            return list;
        }

        //---------------------------------------------------------------------------------
        protected void getalltemplatesinfolder(ApplicationFileFolder folder, LinkedList<DeviceTemplateFileIdentifier> templates) {
            // A null entry inside the folder list throws here and so aborts the whole
            // GetAllTemplatesInFolders call.
            if (folder == null) { throw new Exception("GetAllTemplatesInFolder() - with no folder."); }
            // Online folders cannot be listed on disk; the snapshot overloads handle them.
            if (folder.LocationType == ApplicationFolderPosition.Online) { throw new Exception("GetAllTemplatesInFolder() - onlines sources are not valid, use the file snapshot version of this function instead."); }
            string folderpath = folder.FolderUri;
            bool subfolders = folder.IncludeSubFolders;
            string[] filepaths = null;
            // Any failure while listing, such as a missing or unreadable directory, makes this
            // folder contribute nothing, with no error reported.
            try { filepaths = System.IO.Directory.GetFiles(folderpath, "*", subfolders ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly); } catch { return; }
            for (int i = 0; i < filepaths.Length; i++) {
                // Only files accepted by IsValidTemplateFile become identifiers, in the order
                // GetFiles returns them.
                if (DeviceTemplateFileIdentifier.IsValidTemplateFile(filepaths[i])) {
                    DeviceTemplateFileIdentifier did = new DeviceTemplateFileIdentifier(filepaths[i]);
                    templates.AddLast(did);
                }
            }
        }

        //---------------------------------------------------------------------------------
        protected void getmatchingdevicetemplatesfromfolders(LinkedList<ApplicationFileFolder> folders, DeviceClassIdentifier id, LinkedList<DeviceTemplateFileIdentifier> list) {
            if (list == null || id == null) { throw new Exception(); }
            for (LinkedListNode<ApplicationFileFolder> p = folders.First; p != null; p = p.Next) {
                string path = p.Value.FolderUri;
                // For folders organised by device model, the scan starts at
                // GetModelSpecialisedPath(id) instead of the folder root.
                if (p.Value.Organisation == ApplicationFolderOrganisation.ByDeviceModel) { path = p.Value.GetModelSpecialisedPath(id);  }
                // Progress is reported once per folder, before it is scanned, with 0 units and the
                // path actually used.
                OnProgress(0, path);
                getmatchingdevicetemplatesfromfolder(path, p.Value.IncludeSubFolders, id, list);
            }
        }

        //---------------------------------------------------------------------------------
        protected void getmatchingdevicetemplatesfromfolder(string folderpath, bool includesubfolders, DeviceClassIdentifier id, LinkedList<DeviceTemplateFileIdentifier> list) {
            if (list == null || id == null) { throw new Exception(); }
            String[] list2 = null;
            // As in getalltemplatesinfolder, a folder that cannot be listed adds no candidates and
            // raises nothing.
            try { list2 = System.IO.Directory.GetFiles(folderpath, "*", includesubfolders ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly); } catch { return; }
            for (int j = 0; j < list2.Length; j++) {
                if (DeviceTemplateFileIdentifier.IsValidTemplateFile(list2[j])) {
                    DeviceTemplateFileIdentifier t = new DeviceTemplateFileIdentifier(list2[j]);
                    // Matches are appended, so the list collects candidates from all folders in
                    // search order.
                    if (t.MatchesDevice(id)) {list.AddLast(t); }
                }
            }
        }

        //---------------------------------------------------------------------------------
        protected void getmatchingdevicetemplatesfromfolders(LinkedList<FolderSnapshot> folders, DeviceClassIdentifier id, LinkedList<DeviceTemplateFileIdentifier> list) {
            if (folders == null || id == null || list == null) { throw new Exception(); }
            for (LinkedListNode<FolderSnapshot> p = folders.First; p != null; p = p.Next) {
                getmatchingdevicetemplatesfromfolder(p.Value, id, list);
            }
        }

        //---------------------------------------------------------------------------------
        protected void getmatchingdevicetemplatesfromfolder(FolderSnapshot foldersnapshot, DeviceClassIdentifier id, LinkedList<DeviceTemplateFileIdentifier> list) {
            if (foldersnapshot == null || id == null || list == null) { throw new Exception(); }
            // Works on a snapshot listing rather than the file system, so no directory access
            // happens here.
            LinkedList<FileSnapshot> files = foldersnapshot.AllFiles;
            for (LinkedListNode<FileSnapshot> f = files.First; f != null; f = f.Next) {
                Uri uri = f.Value.Uri;
                if (DeviceTemplateFileIdentifier.IsValidTemplateFile(uri)) {
                    // The identifier takes its date from the snapshot's LastModified, which later
                    // decides date ties in getbestmatchingdevicetemplate.
                    DeviceTemplateFileIdentifier t = new DeviceTemplateFileIdentifier(uri, f.Value.LastModified);
                    if (t.MatchesDevice(id)) { list.AddLast(t); }
                }
            }
        }

        //---------------------------------------------------------------------------------
        protected DeviceTemplateFileIdentifier getbestmatchingdevicetemplate(LinkedList<DeviceTemplateFileIdentifier> templates, DeviceClassIdentifier id) {
            // Null or empty input gives null rather than an exception.
            if (templates == null || id == null) { return null; }
            if (templates.Count == 0) { return null; }

            LinkedListNode<DeviceTemplateFileIdentifier> p = templates.First;
            // The first candidate is the starting best; every later one is compared only with the
            // current best.
            DeviceTemplateFileIdentifier bestid = templates.First.Value;
            for (p = templates.First.Next; p != null; p = p.Next) {
                // Distances are device firmware level minus template firmware level, cast to int:
                // positive means the template targets an older level, zero the same level,
                // negative a newer one.
                int testid = (int)(id.FirmwareLevel - p.Value.FirmwareLevel);
                int bestid2 = (int)(id.FirmwareLevel - bestid.FirmwareLevel);
                // A template for older or equal firmware is always preferred over a newer one, and
                // among templates on the same side the one closest to the device level wins.
                // Device 12 with best at 10 (distance 2) and candidate 11 (distance 1) switches to
                // 11. With best at 10 (distance 2) and candidate 14 (distance -2) there is no
                // switch, whatever the list order.
                if (testid != bestid2) {
                    // If one is negative and the other not : take the non-negative one.
                    // If all have same sign : take the one closer to the device level.
                    if ((testid >= 0 && bestid2 >= 0) ? testid < bestid2 : ((testid < 0 && bestid2 < 0) ? testid > bestid2 : testid >= 0)) { bestid = p.Value; continue; }
                } 
                // Only when both distances are equal does the higher Revision win, then the later
                // Date; e.g. two templates at distance 0 with revisions 2 and 3 give 3, and with
                // equal revisions the later date wins.
                if (testid == bestid2) {
                    if (p.Value.Revision > bestid.Revision) { bestid = p.Value; }
                    else if (p.Value.Revision == bestid.Revision) { 
                        if (p.Value.Date > bestid.Date) { bestid = p.Value; }
                    }
                }
            }
            // If distance, revision and date are all equal, the earliest candidate in the list is
            // kept.
            return bestid; 
        }
        //================================================================================

        //================================================================================
        // Function to modify templates, custom to the Capreq GUI.
        public bool SetNewTemplateForProject(Project p, string key, Ec3Document newtemplate) {
            // newtemplate must already be in the loaded list, found with ==; otherwise false is
            // returned and nothing changes.
            LoadedTemplate t = getloadedtemplate(newtemplate);
            if (t == null) { return false; }

            // An association for this project and key must already exist; this method never
            // creates one.
            ProjectTemplateAssociation a = getassociationwithprojectdevice(p, key);
            if (a == null) { return false; }

            // This method itself runs no cleanup, so the template the association used before is
            // not removed here.
            a.SetNewTemplate(t);
            return true;
        }
    }

    //==============================================================================================
    public class LoadedTemplate {
        /// <summary>
        /// Identifier of the template
        /// </summary>
        public DeviceTemplateFileIdentifier Identifier { get; protected set; }

        /// <summary>
        /// Template file content.
        /// </summary>
        public Ec3Document Content { get; protected set; }   

        /// <summary>
        /// Set from witherrors of the load that created the entry; true means the EC2 conversion
        /// reported a relational, structural or syntax error.
        /// </summary>
        public bool ConversionErrors { get; protected set; }
        //------------------------------------------------------------------------------------------
        public LoadedTemplate(DeviceTemplateFileIdentifier id, Ec3Document content, bool errors) {
            // Every entry in the manager therefore has both an identifier and a parsed document.
            if (id == null || content == null) { throw new Exception("LoadedTemplate() - with no id and/or content."); }
            Identifier = id;
            Content = content;
            ConversionErrors = errors;
        }
    }
}
