/*
 * Defines the XML records that describe a BOX package: header details naming its code, data,
 * template and boot files with the serial numbers it is bound to, the ECU identity, and a wrapper
 * that combines both with a group security command string. The attributes fix each element name,
 * so renaming a C# member leaves the XML unchanged, while changing an attribute string changes the
 * format.
 */
using System.Xml.Serialization;

namespace EldaRix.Compression
{
    #region C166 BOX File-Related Structures

    [XmlRoot("boxFileInfo")]
    public class BoxFileHeaderInfo
    {
        /// <summary>
        /// Serialised as a serialNumbers element holding one serial element per entry.
        /// </summary>
        [XmlArray("serialNumbers"), XmlArrayItem("serial")]
        public Collections.SerializableLinkedList<string> BoundSerialNumbers;
        [XmlElement("code")]
        public string CodeFileName;
        [XmlElement("data")]
        public string DataFileName;
        [XmlElement("template")]
        public string TemplateFileName;
        [XmlElement("boot")]
        public string BootFileName;
        [XmlElement("codeExternal")]
        public bool? CodeIsExternal;
        [XmlElement("templateExternal")]
        public bool? TemplateIsExternal;
        [XmlElement("isUpgrade")]
        public bool? IsUpgrade;

        /// <summary>
        /// Both external flags start false, while IsUpgrade starts null.
        /// </summary>
        public BoxFileHeaderInfo()
        {
            this.CodeIsExternal = false;
            this.TemplateIsExternal = false;
        }
    }

    [XmlRoot("ecuInfo")]
    public class BoxFileECUInfo
    {
        [XmlElement("ecuIdentifier")]
        public string ECUIdentifier;
        [XmlElement("bootblockIdentifier")]
        public string BootblockIdentifier;
        [XmlElement("serialNumber")]
        public string SerialNumber;
        [XmlElement("vehicleIdNumber")]
        public string VehicleIdNumber;
        [XmlElement("bomNumber")]
        public string BillOfMaterialsNumber;

        public BoxFileECUInfo()
        {
            
        }
    }
    
    [XmlRoot("additionalDeviceInfo")]
    public class BoxFileAuxillaryDeviceInfo
    {
        [XmlElement("boxFileInfo")]
        public BoxFileHeaderInfo HeaderInfo;
        [XmlElement("ecuInfo")]
        public BoxFileECUInfo ECUInfo;
        [XmlElement("groupSecurity")]
        public string GroupSecurityCommand;

        public BoxFileAuxillaryDeviceInfo()
        {
            
        }
    }
    
    #endregion
}
