/*
 * Holds a project's serialized identity and its list of device associations, and links those
 * associations to live virtual ECUs and devices. Each association carries a key, a device type
 * such as Main or Auxillary, and an optional bound ECU. Most members walk the Devices linked list
 * from first to last. Binding or releasing through the project raises the connected or
 * disconnected events declared in the other part of the class, except when an auxiliary is added
 * and bound in one step. After XML deserialization, PostRead must run so that each association,
 * each view and the current view receive the owning project. NewProjectProperties gathers defaults
 * for a new project, and ProjectFileIdentifier summarises a project file by loading it.
 */
using System;
using System.Collections.Generic;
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

namespace EldaRix.App.Projects
{
    [XmlRoot("Project")]
    public abstract partial class Project : IComparable<Project>
    {
        // Basic project management

        [XmlAttribute("guid")]
        public Guid Guid { get; set; }

        [XmlAttribute("Revision")]
        public int Revision { get; set; }

        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlAttribute("lastupdate")]
        public DateTime LastUpdate { get; set; }

        [XmlAttribute("customer")]
        public string Customer { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }

        // internals

        [XmlArray("Devices")]
        [XmlArrayItem("Device")]
        public SerializableLinkedList<ProjectDeviceAssociation> Devices { get; set; }

        [XmlArrayItem("View")]
        [XmlArray("Views")]
        public SerializableLinkedList<ProjectViewFileReference> Views { get; set; }
        
        [XmlElement("CurrentView")]
        public ProjectViewFileReference CurrentView { get; set; }

        // MEMBER DATA (non Serialized)

        /// <summary>
        /// Gets the address of the file last loaded or saved.
        /// </summary>
        /// <value>
        /// The last path.
        /// </value>
        [XmlIgnore]
        public string LastPath { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the project has changed since load or save to a project file.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is dirty; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsDirty { get; protected set; }

        /// <summary>
        /// Null unless LastPath names a file that exists, so a project never saved or loaded, or
        /// whose file has since gone, has no folder.
        /// </summary>
        [XmlIgnore]
        public string ProjectFolder
        {
            get
            {
                if (!(File.Exists(LastPath))) return null;
                return Path.GetDirectoryName(LastPath);
            }
        }

        /// <summary>
        /// A title that already contains the Str_Project text, ignoring case, is returned
        /// unchanged; otherwise the result is the title, a space, then that text; a null or empty
        /// title yields the text alone.
        /// </summary>
        [XmlIgnore]
        public string ExplicitTitle
        {
            get
            {
                string project = GarriNex.GetText("Str_Project");

                if (string.IsNullOrEmpty(this.Title)) return project;

                if (this.Title.IndexOf(project, StringComparison.CurrentCultureIgnoreCase) >= 0) return this.Title;

                return String.Format("{0} {1}", this.Title, project);
            }
        }

        // CONSTRUCTOR

        // xml attribute constructor
        protected Project()
        {
        }

        // interpreted constructor
        public Project(string templatepathname)
            : this()
        {
            // A new project gets a fresh Guid, the current time, empty Views, and a single Main
            // association under MainDeviceKey for the given template; IsDirty starts false.
            Guid = Guid.NewGuid();
            LastUpdate = DateTime.Now;
            this.Views = new SerializableLinkedList<ProjectViewFileReference>();

            Devices = new SerializableLinkedList<ProjectDeviceAssociation>();

            this.IsDirty = false;

            // This is the association that GetProjectMainECUDevice and ProjectFileIdentifier later
            // find through MainDeviceKey.
            ProjectDeviceAssociation pd = new ProjectDeviceAssociation(this, templatepathname, MainDeviceKey, ProjectDeviceType.Main);
            Devices.AddLast(pd);
        }

        /// <summary>
        /// Uses &amp;= rather than &amp;&amp;, so every association's CreateDevice is still called
        /// after one fails; the result is true only if all succeeded, and true for an empty list.
        /// </summary>
        public bool CreateDevices()
        {
            bool output = true;

            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                output &= ptr.Value.CreateDevice();
            }

            return output;
        }

        /// <summary>
        /// Load calls this after XmlFiler fills the object; it hands this project to each device
        /// association, each view reference and the current view.
        /// </summary>
        protected void PostRead()
        {
            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                ptr.Value.PostRead(this);
            }
            for (LinkedListNode<ProjectViewFileReference> ptr = this.Views.First; ptr != null; ptr = ptr.Next)
            {
                ptr.Value.PostRead(this);
            }

            if (CurrentView != null) CurrentView.PostRead(this);
        }

        // support links between devices and ECUs using any kind of identifier

        public bool MatchesMainDevice(DeviceClassIdentifier identifier)
        {
            // Only Main-type associations are tested; the first one whose MatchesDevice accepts
            // the identifier gives true.
            if (identifier == null) return false;

            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if (ptr.Value.DeviceType != ProjectDeviceType.Main) continue;

                if (ptr.Value.MatchesDevice(identifier)) return true;
            }

            return false;
        }

        /// <summary>
        /// Same scan as the identifier overload, but each Main association is matched against a
        /// live ECU.
        /// </summary>
        public bool MatchesMainDevice(VirtualECUDevice ecu)
        {
            if (ecu == null) return false;

            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if (ptr.Value.DeviceType != ProjectDeviceType.Main) continue;

                if (ptr.Value.MatchesDevice(ecu)) return true;
            }

            return false;
        }

        /// <summary>
        /// Skips associations that already have a connected ECU, whatever their type, so a free
        /// Main entry counts here too.
        /// </summary>
        public bool MatchesAnyNonAssignedDevice(VirtualECUDevice ecu)
        {
            if (ecu == null) return false;

            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if (ptr.Value.IsConnected) continue;

                if (ptr.Value.MatchesDevice(ecu)) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first ECU in list order that matches a Main association, or null when none
        /// does.
        /// </summary>
        public VirtualECUDevice MatchesMainDevice(LinkedList<VirtualECUDevice> ecus)
        {
            for (LinkedListNode<VirtualECUDevice> ptr = ecus.First; ptr != null; ptr = ptr.Next)
            {
                if (this.MatchesMainDevice(ptr.Value)) return ptr.Value;
            }

            return null;
        }

        /// <summary>
        /// The optional channel narrows the match. With no value, the first association matching
        /// the identifier wins. With a value, associations whose MatchesStandardCANChannel rejects
        /// it are skipped and the scan continues.
        /// </summary>
        public ProjectDeviceAssociation GetFirstDeviceAssociation(DeviceClassIdentifier identifier, uint? standardcanchannel)
        {
            if (identifier == null) return null;

            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if (!ptr.Value.MatchesDevice(identifier)) continue;

                // same device...

                if (!standardcanchannel.HasValue) return ptr.Value;

                if (ptr.Value.MatchesStandardCANChannel(standardcanchannel.Value)) return ptr.Value;
            }

            return null;
        }

        public ProjectDeviceAssociation GetFirstUnConnectedDeviceAssociationThatMatchesDevice(Device dev)
        {
            // For an MBECANDevice, GetRENTEVANChannel supplies the channel when it succeeds; other
            // devices, or a failed call, leave channel null, and then any channel matches below.
            uint? channel = null;

            if (dev is MBECANDevice)
            {
                MBECANDevice mcan = dev as MBECANDevice;
                byte channelvalue;

                if (mcan.GetRENTEVANChannel(out channelvalue))
                {
                    channel = (uint)channelvalue;
                }
            }

            DeviceClassIdentifier id;
            // Any exception while reading or wrapping the device's current identifier makes the
            // device unmatchable; the exception is not passed on.
            try
            {
                id = new DeviceClassIdentifier(dev.GetCurrentIdentifier());
            }
            catch
            {
                return null;
            }

            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                // Only free associations are candidates; after that, the same
                // identifier-then-channel filter as GetFirstDeviceAssociation applies.
                if (ptr.Value.IsConnected) continue;

                if (!ptr.Value.MatchesDevice(id)) continue;

                // same device...

                if (!channel.HasValue) return ptr.Value;

                if (ptr.Value.MatchesStandardCANChannel(channel.Value)) return ptr.Value;
            }

            return null;
        }

        public ProjectDeviceAssociation GetProjectDeviceAssociation(string key)
        {
            // A null or empty key returns null without scanning; keys are compared with ==
            // (case-sensitive), and with duplicate keys the first in list order wins.
            if (String.IsNullOrEmpty(key)) return null;

            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if (ptr.Value.Key == key) return ptr.Value;
            }

            return null;
        }

        public ProjectDeviceAssociation GetProjectDeviceAssociation(VirtualECUDevice ecu)
        {
            if (ecu == null) return null;

            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if (ptr.Value.ECU == ecu) return ptr.Value;
            }

            return null;
        }

        /// <summary>
        /// Null when the key is unknown or the association has no ECU attached.
        /// </summary>
        public VirtualECUDevice GetProjectECUDevice(string key)
        {
            ProjectDeviceAssociation pd = GetProjectDeviceAssociation(key);
            if (pd == null) return null;
            if (pd.ECU == null) return null;

            if (pd.ECU == null) return null;

            return pd.ECU;
        }

        public VirtualECUDevice GetProjectMainECUDevice()
        {
            return GetProjectECUDevice(Project.MainDeviceKey);
        }

        /// <summary>
        /// False when there is no MAIN association or it has no ECU; otherwise it reflects the
        /// ECU's own IsConnected flag.
        /// </summary>
        public Boolean IsMainECUConnected
        {
            get
            {
                var mainecu = GetProjectMainECUDevice();
                if (mainecu == null) return false;
                return mainecu.IsConnected;
            }
        }

        /// <summary>
        /// Walks the associations, not the input list, so output order follows Devices order; a
        /// connected ECU's MasterDevice is included only if inputlist contains it.
        /// </summary>
        public LinkedList<Device> GetDevicesConnectedToProject(LinkedList<Device> inputlist)
        {
            LinkedList<Device> output = new LinkedList<Device>();
            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if ((ptr.Value.ECU != null) && (ptr.Value.ECU.IsConnected) && (inputlist.Contains(ptr.Value.ECU.MasterDevice)))
                    output.AddLast(ptr.Value.ECU.MasterDevice);
            }

            return output;
        }

        public LinkedList<Device> GetDevicesNotConnectedToProject(LinkedList<Device> inputlist)
        {
            LinkedList<Device> connectedlist = GetDevicesConnectedToProject(inputlist);
            // Except yields the input devices not in the connected set, keeping first-occurrence
            // order and collapsing duplicates in inputlist to one.
            LinkedList<Device> output = new LinkedList<Device>(inputlist.Except(connectedlist));

            return output;
        }

        /// <summary>
        /// Same rule as GetDevicesConnectedToProject, but returns the ECUs themselves instead of
        /// their master devices.
        /// </summary>
        public LinkedList<VirtualECUDevice> GetECUsConnectedToProject(LinkedList<VirtualECUDevice> inputlist)
        {
            LinkedList<VirtualECUDevice> output = new LinkedList<VirtualECUDevice>();
            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if ((ptr.Value.ECU != null) && (ptr.Value.ECU.IsConnected) && (inputlist.Contains(ptr.Value.ECU)))
                    output.AddLast(ptr.Value.ECU);
            }

            return output;
        }

        public LinkedList<VirtualECUDevice> GetECUsNotConnectedToProject(LinkedList<VirtualECUDevice> inputlist)
        {
            LinkedList<VirtualECUDevice> connectedlist = GetECUsConnectedToProject(inputlist);
            // Except is the way to say: return all elements in inputlist that are not also in connectedlist
            LinkedList<VirtualECUDevice> output = new LinkedList<VirtualECUDevice>(inputlist.Except(connectedlist));

            return output;
        }

        /// <summary>
        /// Unrelated covers both a null ECU and an ECU that no association holds.
        /// </summary>
        public ProjectDeviceType GetProjectDeviceType(VirtualECUDevice ecu)
        {
            if (ecu == null) return ProjectDeviceType.Unrelated;

            ProjectDeviceAssociation pd = GetProjectDeviceAssociation(ecu);

            if (pd == null) return ProjectDeviceType.Unrelated;

            return pd.DeviceType;
        }

        /// <summary>
        /// Returns false at the first Main association that is already connected, even if a later
        /// Main one is free. Otherwise it binds the ECU to the first Main association it matches
        /// and raises the connected event with that association's key.
        /// </summary>
        public bool AssociateMainDevice(VirtualECUDevice ecu)
        {
            if (ecu == null) return false;

            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if (ptr.Value.DeviceType != ProjectDeviceType.Main) continue;

                if (ptr.Value.IsConnected) return false;

                if (ptr.Value.MatchesDevice(ecu))
                {
                    ptr.Value.Associate(ecu);
                    this.NotifyCurrentProjectECUConnected(ptr.Value.Key, ecu);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike AssociateMainDevice, there is no match test: the ECU is bound to the first Main
        /// association if that one is free. It returns false if that association is connected or no
        /// Main association exists.
        /// </summary>
        public bool ForceAssociateMainDevice(VirtualECUDevice ecu)
        {
            if (ecu == null) return false;

            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if (ptr.Value.DeviceType != ProjectDeviceType.Main) continue;

                if (ptr.Value.IsConnected) return false;

                ptr.Value.Associate(ecu);
                this.NotifyCurrentProjectECUConnected(ptr.Value.Key, ecu);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any association that is not Main-typed is a candidate; the ECU is bound to the first
        /// free one it matches.
        /// </summary>
        public bool AssociateAuxillaryDevice(VirtualECUDevice ecu)
        {
            if (ecu == null) return false;

            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if (ptr.Value.IsConnected) continue;

                if (ptr.Value.DeviceType == ProjectDeviceType.Main) continue;

                if (ptr.Value.MatchesDevice(ecu))
                {
                    ptr.Value.Associate(ecu);
                    this.NotifyCurrentProjectECUConnected(ptr.Value.Key, ecu);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears every Main association; the disconnected event fires only for those that held an
        /// ECU.
        /// </summary>
        public void DisassociateMainDevice()
        {
            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if (ptr.Value.DeviceType != ProjectDeviceType.Main) continue;

                // The ECU is read before Disassociate so that the event can still report it.
                VirtualECUDevice ecu = ptr.Value.ECU;

                ptr.Value.Disassociate();
                if (ecu != null)
                    this.NotifyCurrentProjectECUDisconnected(ptr.Value.Key, ecu);
            }
        }

        /// <summary>
        /// A null list is ignored, and entries that are not VirtualECUDevice are skipped.
        /// </summary>
        public void DisassociateECUs(LinkedList<VirtualECU> vecus)
        {
            if (vecus == null) return;
            for (LinkedListNode<VirtualECU> ptr = vecus.First; ptr != null; ptr = ptr.Next)
            {
                if (!(ptr.Value is VirtualECUDevice)) continue;
                this.DisassociateECU(ptr.Value as VirtualECUDevice);
            }
        }

        /// <summary>
        /// Unlike the associate methods, this keeps scanning, so every association holding this ECU
        /// is released and each raises its own disconnected event.
        /// </summary>
        public void DisassociateECU(VirtualECUDevice ecu)
        {
            if (ecu == null) return;

            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                if (ptr.Value.ECU != ecu) continue;

                ptr.Value.Disassociate();
                this.NotifyCurrentProjectECUDisconnected(ptr.Value.Key, ecu);
            }
        }

        public void DisassociateAllECUs()
        {
            for (LinkedListNode<ProjectDeviceAssociation> ptr = this.Devices.First; ptr != null; ptr = ptr.Next)
            {
                // The event fires for every association, including those with no ECU, so handlers
                // receive a null ecu in that case.
                var ecu = ptr.Value.ECU;
                ptr.Value.Disassociate();
                this.NotifyCurrentProjectECUDisconnected(ptr.Value.Key, ecu);
            }
        }

        public Boolean IsECUAssociatedWithProject(VirtualECUDevice ecu)
        {
            // True when at least one association holds this ECU; a null argument matches any
            // association with no ECU.
            var query = from e
                        in this.Devices.Cast<ProjectDeviceAssociation>()
                        where e.ECU == ecu
                        select e;
            if (query.Count<ProjectDeviceAssociation>() > 0) return true;
            return false;
        }

        /// <summary>
        /// Each of the four count properties filters Devices by one ProjectDeviceType and is
        /// recomputed on every read.
        /// </summary>
        public int MainDeviceCount
        {
            get
            {
                var query = from element in this.Devices
                            where element.DeviceType == ProjectDeviceType.Main
                            select element;
                return query.Count();
            }
        }

        public int ArrayDeviceCount
        {
            get
            {
                var query = from element in this.Devices
                            where element.DeviceType == ProjectDeviceType.Arrayed
                            select element;
                return query.Count();
            }
        }

        public int AuxillaryDeviceCount
        {
            get
            {
                var query = from element in this.Devices
                            where element.DeviceType == ProjectDeviceType.Auxillary
                            select element;
                return query.Count();
            }
        }

        public int SlaveDeviceCount
        {
            get
            {
                var query = from element in this.Devices
                            where element.DeviceType == ProjectDeviceType.Subsystem
                            select element;
                return query.Count();
            }
        }

        public void AddAndAssociateAuxillaryECUs(LinkedList<VirtualECUDevice> ecus)
        {
            // A null list is ignored; each ECU gets its own new association through
            // AddAndAssociateAuxillaryECU.
            if (ecus == null) return;

            for (LinkedListNode<VirtualECUDevice> ptr = ecus.First; ptr != null; ptr = ptr.Next)
            {
                this.AddAndAssociateAuxillaryECU(ptr.Value);
            }
        }

        public void AddAndAssociateAuxillaryECU(VirtualECUDevice ecu)
        {
            if (ecu == null) return;

            // The key comes from the count of Auxillary entries before adding: with two already
            // present, the new key is "AUX2".
            string keyadded = String.Format("AUX{0}", this.AuxillaryDeviceCount);
            // The new association uses the ECU's own template path, is appended to the end of
            // Devices and bound at once; no connected event is raised and IsDirty is left
            // unchanged.
            ProjectDeviceAssociation newaux = new ProjectDeviceAssociation(this, ecu.Template.Pathname, keyadded, ProjectDeviceType.Auxillary);
            Devices.AddLast(newaux);

            newaux.Associate(ecu);
        }

        public bool IsSameProjectFile(Project p)
        {
            if (p == null) return false;

            // Compares LastPath ignoring case; two projects that were never saved or loaded both
            // have a null LastPath and so count as the same file.
            if (String.Compare(p.LastPath, this.LastPath, true) == 0) return true;

            return false;
        }

        /// <summary>
        /// Orders projects by LastUpdate, so sorting puts the oldest first.
        /// </summary>
        public int CompareTo(Project other)
        {
            if (this.LastUpdate < other.LastUpdate) return -1;
            if (this.LastUpdate > other.LastUpdate) return +1;
            return 0;
        }

        public bool UpdateProjectDeviceTemplate(string key, Ec3Document newtemplate)
        {
            if (newtemplate == null) return false;

            ProjectDeviceAssociation pd = GetProjectDeviceAssociation(key);
            if (pd == null) return false;

            // A new template with the same file name as the current one, ignoring case and folder,
            // counts as success and changes nothing.
            if (String.Compare(Path.GetFileName(newtemplate.Pathname), pd.TemplateFile, true) == 0) return true;

            if (!pd.SetNewTemplate(newtemplate)) return false;

            // IsDirty is set once the association accepts the template and before the
            // GarriNex.Core.Templates call, so it stays set even if that call returns false.
            this.IsDirty = true;

            return GarriNex.Core.Templates.SetNewTemplateForProject(this, key, newtemplate);
        }

        public bool UpdateProjectMainDeviceTemplate(Ec3Document newtemplate)
        {
            return this.UpdateProjectDeviceTemplate(MainDeviceKey, newtemplate);
        }
    }

    /// <summary>
    /// Settings for creating a project; both constructors run init for the folder and comms
    /// defaults.
    /// </summary>
    public class NewProjectProperties
    {
        public string Title { get; set; }
        public string BaseFolder { get; set; }
        public string Description { get; set; }
        public string Customer { get; set; }
        public string MainECUTemplatePathname { get; set; }
        /// <summary>
        /// Rebuilt on every read; null while MainECUTemplatePathname is not a valid template file.
        /// </summary>
        public DeviceTemplateFileIdentifier MainECUTemplateId
        {
            get
            {
                if (DeviceTemplateFileIdentifier.IsValidTemplateFile(MainECUTemplatePathname))
                    return new DeviceTemplateFileIdentifier(MainECUTemplatePathname);
                return null;
            }
        }
        public NewProjectMainCommsType CommsType { get; set; }
        public int CommsChannel { get; set; }
        public string SecurityCode { get; set; }
        public UserCANBaudRate CANBaudRate { get; set; }

        public NewProjectProperties()
        {
            init();
        }

        public NewProjectProperties(string mainecutemplatefile)
        {
            DeviceTemplateFileIdentifier tfi = new DeviceTemplateFileIdentifier(mainecutemplatefile);
            // init fills the defaults first; the pathname, the Title taken from the template's
            // Model, and the description are set after it.
            init();
            this.MainECUTemplatePathname = mainecutemplatefile;
            this.Title = tfi.Model;
            this.Description = GetDefaultDescriptionForDeviceTemplate(tfi);
        }

        public static string GetDefaultDescriptionForDeviceTemplate(DeviceTemplateFileIdentifier templateid)
        {
            // Joins the looked-up prefix text, the model and the Str_ECU text with single spaces.
            return String.Format("{0} {1} {2}", GarriNex.GetText("Str_NewProject_DefaultTitlePrefix"),
                                                templateid.Model, GarriNex.GetText("Str_ECU"));
        }

        protected void init()
        {
            // The base folder defaults to the user-position project folder; channel 1, CAN and 500
            // kbit/s are the comms defaults.
            this.BaseFolder = GarriNex.Core.Files.GetDefaultApplicationFolder(ApplicationFileType.Project, ApplicationFolderPosition.User).FolderUri;
            this.CommsChannel = 1;
            this.CommsType = NewProjectMainCommsType.CAN;
            this.CANBaudRate = UserCANBaudRate.Kbits500;
        }
    }

    /// <summary>
    /// Describes a project file by loading it in full and copying the title, description, customer,
    /// and the main device's model and first variant.
    /// </summary>
    public class ProjectFileIdentifier : DeviceAssociatedFileIdentifier
    {
        public string Title { get; protected set; }
        public string Customer { get; protected set; }

        protected ProjectFileIdentifier()
        {
        }

        public ProjectFileIdentifier(string filepath)
            : base(filepath)
        {
            // Load also runs PostRead, so building an identifier costs a full project load. The
            // constructor throws when the file does not load or has no association under
            // MainDeviceKey.
            Project p = Project.Load<Project>(filepath);
            if (p == null) throw new Exception("ProjectFileIdentifier() - with no recognised project file.");
            this.Title = p.Title;
            this.Description = p.Description;
            this.Customer = p.Customer;
            ProjectDeviceAssociation main = p.GetProjectDeviceAssociation(Project.MainDeviceKey);
            if (main == null) throw new Exception("ProjectFileIdentifier() - No main ECU for project.");
            this.Model = main.Model;
            // Variant takes the first character of the first specific variant string; with no
            // variants it is left unset here.
            if (main.SpecificVariants.Count > 0) this.Variant = main.SpecificVariants.First.Value.ToCharArray()[0];
        }

        /// <summary>
        /// Any exception from the constructor becomes a null result.
        /// </summary>
        public static ProjectFileIdentifier GetIdentifier(string filepath)
        {
            try
            {
                return new ProjectFileIdentifier(filepath);
            }
            catch
            {
                return null;
            }
        }
    }
}
