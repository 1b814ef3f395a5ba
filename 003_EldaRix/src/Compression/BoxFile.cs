/*
 * Describes one packed box file that is read and written with XmlSerializer. It holds a header,
 * ECU information and an optional list of auxiliary devices, plus derived properties that report
 * what the package holds. Each Filename property reads a name from HeaderInfo and returns null
 * when there is no header. The matching Contains property turns that name into a yes or no, and
 * each ExtractedPath property gives a fixed subfolder of the handle's working folder.
 * GetTargetModel opens a file from disk and takes a model string from the template name, then from
 * the code name, and finally from the path itself.
 */
using System;
using System.IO;


using System.Xml.Serialization;

using EldaRix.Collections;
using EldaRix.Identifiers;

namespace EldaRix.Compression {
	    /// <summary>
	    /// Uses the same compositeFile root element name as TestPackageFile, so the root element
	    /// name alone does not tell the two kinds apart.
	    /// </summary>
	    [XmlRoot("compositeFile")]
    public class BoxFile : PackedFile {

        #region Constructor

		public BoxFile() { }

        #endregion

		#region Serialisation

        [XmlElement("boxFileInfo")]
        public BoxFileHeaderInfo HeaderInfo;

        [XmlElement("ecuInfo")]
        public  BoxFileECUInfo ECUInfo;

        [XmlArray("auxillaryDevices")]
        [XmlArrayItem("auxillaryDevice")]
        public SerializableLinkedList<BoxFileAuxillaryDeviceInfo> AuxillaryDevices = null;

        #endregion

		[XmlAttribute("type")]
		public override string TypeId { get { return "BOX"; } }

        [XmlIgnore]
        public string CodeFilename {
            get {
				if (HeaderInfo == null) {
                    return null;
                }

                return HeaderInfo.CodeFileName;
            }
        }

        [XmlIgnore]
        public bool ContainsCode {
            get {
                string filename = CodeFilename;
                if (string.IsNullOrEmpty(filename)) {
                    return false;
                }

                // HeaderInfo cannot be null here, because the non-empty name came from it. A
                // missing CodeIsExternal value counts as embedded code, so only an explicit true
                // excludes the code.
                if (HeaderInfo.CodeIsExternal.HasValue  &&  HeaderInfo.CodeIsExternal.Value) {
                    return false;
                }

                return true;
            }
        }

        [XmlIgnore]
        public string CodeExtractedPath {
            get {
                // A fixed subfolder under the handle's working folder, returned whether or not the
                // package actually contains code.
                return Path.Combine(m_handle.WorkingFolder, "CODE");
            }
        }

        [XmlIgnore]
        public string DataFilename {
            get {
                if (HeaderInfo == null) {
                    return null;
                }

                return HeaderInfo.DataFileName;
            }
        }

        [XmlIgnore]
        public bool ContainsData {
            get {
                string filename = DataFilename;
                // Only the name is checked: no external flag is consulted for data, and the same
                // holds for boot below.
                if (string.IsNullOrEmpty(filename) ) {
                    return false;
                }

                return true;
            }
        }

        [XmlIgnore]
        public string DataExtractedPath {
            get {
                return Path.Combine(m_handle.WorkingFolder, "DATA");
            }
        }

        [XmlIgnore]
        public string TemplateFilename {
            get {
                if (HeaderInfo == null) {
                    return null;
                }

                return HeaderInfo.TemplateFileName;
            }
        }

        [XmlIgnore]
        public bool ContainsTemplate {
            get {
                string filename = TemplateFilename;
                if (string.IsNullOrEmpty(filename)) {
                    return false;
                }

                // As with code, a null TemplateIsExternal counts as embedded, and only an explicit
                // true makes ContainsTemplate false.
                if (HeaderInfo.TemplateIsExternal.HasValue  &&  HeaderInfo.TemplateIsExternal.Value) {
                    return false;
                }

                return true;
            }
        }

        [XmlIgnore]
        public string TemplateExtractedPath {
            get {
                return Path.Combine(m_handle.WorkingFolder, "TEMPLATE");
            }
        }

        [XmlIgnore]
        public string BootFilename {
            get {
                if (HeaderInfo == null) {
                    return null;
                }

                return HeaderInfo.BootFileName;
            }
        }

        [XmlIgnore]
        public bool ContainsBoot {
            get {
                string filename = BootFilename;
                if (string.IsNullOrEmpty(filename) ) {
                    return false;
                }

                return true;
            }
        }

        [XmlIgnore]
        public string BootExtractedPath {
            get {
                return Path.Combine(m_handle.WorkingFolder, "BOOT");
            }
        }

        [XmlIgnore]
        public string MainGroupSecurityCommand {
            get {
                return Stamp.Customer;
            }

            set {
                Stamp.Customer = value;
            }
        }

        /// <summary>
        /// A valid lock code is exactly three characters that upper-casing leaves unchanged. "AB1"
        /// passes because digits are unaffected, "Ab1" fails because it becomes "AB1", and null or
        /// any other length fails.
        /// </summary>
        [XmlIgnore]
        public bool IsMainGroupSecurityCommandValidLockCode {
            get {
                if (MainGroupSecurityCommand == null) {
                    return false;
                }

                if (MainGroupSecurityCommand.Length != 3) {
                    return false;
                }

                if ((MainGroupSecurityCommand.ToUpper() != MainGroupSecurityCommand) ) {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Permissive by default: a null or empty serial number, a missing header, or a null or
        /// empty bound list all count as targeted. Only a non-empty list that lacks the number
        /// rejects it. With bound numbers {"1001"}, "1002" returns false while "" returns true.
        /// </summary>
        public bool IsSerialNumberTargeted(string serialnumber) {
            if (serialnumber == null  ||  serialnumber == "") {
                return true;
            }

            if (HeaderInfo == null) {
                return true;
            }

            if (HeaderInfo.BoundSerialNumbers == null) {
                return true;
            }

            if (HeaderInfo.BoundSerialNumbers.Count == 0) {
                return true;
            }

            if (HeaderInfo.BoundSerialNumbers.Contains(serialnumber)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The exact inverse of IsSerialNumberTargeted, so it is true only when a non-empty bound
        /// list exists and does not contain the number.
        /// </summary>
        public bool IsSerialNumberDenied(string serialnumber) {
            if (IsSerialNumberTargeted(serialnumber)) {
                return false;
            }

            return true;
        }

        [XmlIgnore]
        public bool IsMultiECU {
            get {
                if (AuxillaryDevices == null) {
                    return false;
                }

                if (AuxillaryDevices.Count == 0) {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns null when the file does not exist or does not open as a BoxFile. Each identifier
        /// step returns early only when its name parses, so a package with an unparsable template
        /// name still falls through to the code name.
        /// </summary>
        public static string GetTargetModel(string pathname) {
            string model = null;

            if (!File.Exists(pathname)) {
                return model;
            }

            BoxFile pack = PackedFile.Open(pathname, false) as BoxFile;
            if (pack == null) {
                return model;
            }

            DeviceTemplateFileIdentifier templateid = null;
            if (pack.ContainsTemplate) {
                templateid = DeviceTemplateFileIdentifier.TryMakeTemplateId(pack.TemplateFilename);
                if (templateid != null) {
                    model = templateid.Model;
                    return model;
                }
            }

            DeviceSoftwareFileIdentifier codeid = null;
            if (pack.ContainsCode) {
                codeid = DeviceSoftwareFileIdentifier.TryCreate(pack.CodeFilename);
                if (codeid != null) {
                    model = codeid.Model;
                    return model;
                }
            }

            // Last resort: takes the three characters starting at the last '9' anywhere in the
            // full path, directories included. For "pkg\a912.box" this yields "912". When fewer
            // than three characters remain from that '9', as in "a9x", the result stays null.
            int i = pathname.LastIndexOf('9');
            if (i < 0) {
                return model;
            }

            if ((i + 3) > (pathname.Length)) {
                return model;
            }

            model = pathname.Substring(i, 3);
            return model;
        }
    }
}
