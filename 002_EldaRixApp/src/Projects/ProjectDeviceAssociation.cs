using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using EldaRix.IO;
using EldaRix.Identifiers;
using EldaRix.Collections;
using EldaRix.VirtualECUManagement;
using EldaRix.EC3;

namespace EldaRix.App.Projects
{
  /// <summary>
  /// Class to define all of the specific attributes of a device (ECU) that is associated with a project.
  /// </summary>
  public class ProjectDeviceAssociation
  {
    #region PROPERTIES

    /// <summary>
    /// The <see cref="Project"/> with which the device is associated.
    /// </summary>
    [XmlIgnore]
    public Project Parent { get; protected set; }

    /// <summary>
    /// The programmatic identifier of the device.
    /// </summary>
    [XmlAttribute("key")]
    public string Key { get; set; }

    /// <summary>
    /// Whether the user has modified the device template since it was added to the project, and therefore that it should not be reloaded.
    /// </summary>
    [XmlAttribute("userlockedtemplate")]
    public bool UserLockedTemplate { get; set; }

    /// <summary>
    /// The device type of the associated device.
    /// </summary>
    [XmlAttribute("type")]
    public ProjectDeviceType DeviceType { get; set; }

    /// <summary>
    /// The model of the device.
    /// </summary>
    [XmlAttribute("model")]
    public string Model { get; set; }
    /// <summary>
    /// The specific variant or variants of the device (if any)
    /// </summary>
    [XmlArray("Variants")]
    [XmlArrayItem("Variant")]
    public SerializableLinkedList<string> SpecificVariants { get; set; }
    /// <summary>
    /// The minimum firmware level of the device (if any)
    /// </summary>
    [XmlElement("MinFirmware")]
    public uint? MinimumFirmware { get; set; }
    /// <summary>
    /// The maximum firmware level of the device (if any)
    /// </summary>
    [XmlElement("MaxFirmware")]
    public uint? MaximumFirmware { get; set; }
    /// <summary>
    /// The specific channel that is being used for non-subsystem CAN communications to the device (if any)
    /// </summary>
    [XmlElement("StandardCANChannel")]
    public uint? StandardCANChannel { get; set; }
    /// <summary>
    /// The device identifier of the device last known to be attached to this project
    /// </summary>
    [XmlElement("LastDeviceId")]
    public string LastDeviceIdentifier { get; set; }

    /// <summary>
    /// The name of the template file for this device.
    /// </summary>
    [XmlElement("TemplateFile")]
    public string TemplateFile { get; set; }

    /// <summary>
    /// The UI label for this device in the project.
    /// </summary>
    [XmlElement("Label")]
    public string Label { get; set; }

    /// <summary>
    /// A short UI label for this device in the project.
    /// </summary>
    [XmlElement("AbbreviatedLabel")]
    public string AbbreviatedLabel { get; set; }

    /// <summary>
    /// A live copy of the associated <see cref="VirtualECUDevice"/> if communications have been established.
    /// </summary>
    [XmlIgnore]
    public VirtualECUDevice ECU { get; protected set; }

    /// <summary>
    /// A live copy of the associated <see cref="Ec3Document"/> (device template) once it has been loaded.
    /// </summary>
    [XmlIgnore]
    public Ec3Document Template { get; protected set; }

    /// <summary>
    /// Whether the associated device is connected
    /// </summary>
    [XmlIgnore]
    public bool IsConnected 
    { 
      get 
      {
        if (ECU == null) { return false; }
        return ECU.IsConnected;
      } 
    }
    
    #endregion



    #region CONSTRUCTORS

    /// <summary>
    /// The parameterless constructor exists for XmlSerializer; it leaves Parent null until PostRead
    /// is called.
    /// </summary>
    protected ProjectDeviceAssociation() { }



    /// <summary>
    /// Convenience constructor that sets the parent, key, and DeviceType properties in one call. 
    /// </summary>
    /// <param name="p">The device's parent <see cref="Project"/> to be set immediately.</param>
    /// <param name="key">A string to remain constant as a developer identifier for the device.</param>
    /// <param name="templatepath">The path of the device template file to use.</param>
    /// <param name="type">A value from <see cref="ProjectDeviceType"></see> to set the type of the device.</param>
    public ProjectDeviceAssociation(Project p, string templatepath, string key, ProjectDeviceType type)
      : base()
    {
      // Each argument is checked before any property is set, so a failed call leaves no half-built
      // association.
      if (p == null)
      {
        throw new Exception("ProjectDeviceAssociation with null parent.");
      }
      if (String.IsNullOrEmpty(templatepath))
      {
        throw new Exception("ProjectDeviceAssociation with no template.");
      }
      if (String.IsNullOrEmpty(key))
      {
        throw new Exception("ProjectDeviceAssociation with no key.");
      }

      // The model is taken from the template path itself, so the path must parse as a device
      // template identifier.
      DeviceTemplateFileIdentifier templateid = new DeviceTemplateFileIdentifier(templatepath);
      
      // Only a path relative to the default template folders is stored, which lets the project
      // move between machines; a template outside those folders is rejected.
      TemplateFile = GarriNex.Core.Files.GetRelativePathToDefaultLocalFolders(templatepath, EldaRix.App.Files.ApplicationFileType.AllTemplates);
      if (TemplateFile == null) { throw new Exception("ProjectDeviceAssociation template not resolved."); }

      Parent = p;
      Model = templateid.Model;
      Key = key;
      DeviceType = type;
      UserLockedTemplate = false;
    }


    /// <summary>
    /// Method called after the project has been restored from a file, to restore any missing references
    /// </summary>
    /// <param name="p">The project into which this device has been restored</param>
    public void PostRead(Project p)
    {
      // Parent is not serialized, so it must be restored here after reading or
      // LoadTemplateForProject passes a null project.
      Parent = p;
    }

    #endregion



    #region METHODS

    /// <summary>
    /// Determines if a given device template is appropriate for the 
    /// type of device represented by this ProjectDeviceAssociation.
    /// All of the non-null properties of this ProjectDeviceAssociation 
    /// must match exactly.
    /// </summary>
    /// <param name="identifier">The DeviceClassIdentifier for the device of interest.</param>
    /// <returns>True only if all of the non-null properties match exactly.</returns>
    public bool MatchesDevice(DeviceClassIdentifier identifier)
    {
      // A null identifier never matches, so callers need not check first.
      if (identifier == null) { return false; }

      // first the model:
      if (String.Compare(Model, identifier.Model, true) != 0) { return false; }
      // now the specific variants, if any specified
      // if none specified, return true for this item
      if (SpecificVariants != null && SpecificVariants.Count != 0)
      {
        // Any one listed variant is enough; the comparison ignores case, so "A" and "a" both
        // match.
        LinkedListNode<string> vstr = SpecificVariants.First;
        bool okvariant = false;
        while (vstr != null)
        {
          if (String.Compare(vstr.Value, identifier.Variant.ToString(), true) == 0) { okvariant = true; break; }
          vstr = vstr.Next;
        }
        if (okvariant == false) { return false; }
      }
      // Firmware limits are inclusive: with a minimum of 3 and a maximum of 5, levels 3, 4 and 5
      // all pass, and a null limit leaves that side open.
      if (MinimumFirmware != null) { if (identifier.FirmwareLevel < MinimumFirmware.Value) { return false; } }
      if (MaximumFirmware != null) { if (identifier.FirmwareLevel > MaximumFirmware.Value) { return false; } }
      
      return true;
    }

    /// <summary>
    /// Determines if a given VirtualECU is appropriate for the device represented by this association.
    /// Both the device identifier and the CAN channel are checked, if relevant.
    /// </summary>
    /// <param name="ecu">The candidate VirtualECU.</param>
    /// <returns>True only if the candidate VirtualECU matches this ProjectDeviceAssociation.</returns>
    public bool MatchesDevice(VirtualECUDevice ecu)
    {
      if (ecu == null) { return false; }
      if (MatchesDevice(ecu.Identifier) == false) { return false; }

      // The channel is only checked for CAN devices; USB or serial devices pass whatever
      // StandardCANChannel holds.
      if (StandardCANChannel != null)
      {
        if (ecu.CommsType == VirtualECUDeviceCommsType.CAN)
        {
          if (MatchesStandardCANChannel((uint)ecu.CommsChannel) == false) { return false; }
        }
      }

      return true;
    }



    /// <summary>
    /// Returns whether the associated device matches the given channel (if any is specified).
    /// </summary>
    /// <param name="channel">The CAN channel of a CAN device.</param>
    /// <returns>True only if the device matches the given channel, or no specific channel has been associated.</returns>
    public bool MatchesStandardCANChannel(uint channel)
    {
      // No channel configured means any channel is accepted.
      if (StandardCANChannel == null) { return true; }
      if (StandardCANChannel.Value != channel) { return false; }

      return true;
    }



    /// <summary>
    /// Associate a virtual ECU device with this project device association.
    /// </summary>
    /// <param name="vecud">The candidate <see cref="VirtualECU"></see> to associate.</param>
    public void Associate(VirtualECUDevice vecud)
    {
      // This replaces any earlier ECU without disconnecting it.
      ECU = vecud;
    }



    /// <summary>
    /// Disassociates the <see cref="VirtualECU"></see> from this project device association.
    /// </summary>
    public void Disassociate()
    {
      ECU = null;
    }



    /// <summary>
    /// Called to create a <see cref="VirtualECUDevice"/> from this <see cref="ProjectDeviceAssociation"/>, and
    /// immediately associate it.
    /// </summary>
    public bool CreateDevice()
    {
      // LoadTemplateForProject or SetNewTemplate must have succeeded first, since the device is
      // built from the loaded template.
      if (Template == null) { return false; }

      ECU = GarriNex.Core.Data.CreateVirtualECUDevice(Template);

      if (ECU == null) { return false;  }
      return true;
    }



    /// <summary>
    /// Called to load the project template file into memory for connection to a device.
    /// </summary>
    /// <returns>The loaded <see cref="EldaRix.EC3.Ec3Document"/> if a template was loaded successfully.</returns>
    public Ec3Document LoadTemplateForProject(out bool witherrors)
    {
      // The old template is cleared first, so a failed load leaves Template null rather than
      // stale.
      Template = null;
      witherrors = false;

      // TemplateFile is relative, so it is resolved against the default template folders; a
      // missing file gives null with witherrors false.
      string tfile = GarriNex.Core.Files.GetFirstMatchingLocalFileInDefaultFolders(EldaRix.App.Files.ApplicationFileType.AllTemplates, TemplateFile);
      if (tfile == null) { return null; }
      if (DeviceTemplateFileIdentifier.IsValidTemplateFile(tfile) == false) { return null; }
      DeviceTemplateFileIdentifier fid = new DeviceTemplateFileIdentifier(tfile);

      // witherrors may be true even when a template is returned.
      Template = GarriNex.Core.Templates.LoadTemplateForProject(fid, Parent, Key, out witherrors);
      
      return Template;
    }



    /// <summary>
    /// Determines whether this ProjectDeviceAssociation already has an instance of ECU connected for a given IO.Device.
    /// </summary>
    /// <param name="device">The device to be checked.</param>
    /// <returns>True if the device is already connected.</returns>
    public bool IsConnectedToDevice(EldaRix.IO.Device device)
    {
      if (device == null) { return false; }
      if (ECU == null) { return false; }
      return ECU.DependsOnDevice(device);
    }



    /// <summary>
    /// Attempts to change the template that this project device is using to be the new template supplied.
    /// This must be validated with the project before calling, to make sure that it is a valid change.
    /// </summary>
    /// <param name="newtemplate">The new template to use, after validation.</param>
    /// <returns>True if the template was set successfully.</returns>
    public bool SetNewTemplate(Ec3Document newtemplate)
    {
      if (newtemplate == null) { return false; }
      // The file must exist because only its name is kept below.
      if (File.Exists(newtemplate.Pathname) == false) { return false; }
      
      // we are all set. Use the new template.
      Template = newtemplate;
      // Only the file name is stored, so the template must later be found by name in the default
      // template folders.
      TemplateFile = Path.GetFileName(newtemplate.Pathname);

      return true;
    }

    #endregion
  }
}
