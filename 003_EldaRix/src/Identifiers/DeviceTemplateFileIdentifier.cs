using System;
using System.IO;
using System.Xml.Serialization;

namespace EldaRix.Identifiers
{
    /// <summary>
    /// The DeviceTemplateFileIdentifier is used to hold data the name of a template file used to
    /// configure a device.  When you hold the template filename in a structure such as this one,
    /// instead of using the filename as a string, you can access metadata about the file in addition
    /// to the file path/name itself.
    /// 
    /// DeviceTemplateFileIdentifier is derived from DeviceFileIdentifier, as they share commonalities.
    /// 
    /// The DeviceTemplateFileIdentifier class is used by the device template library, and by the RENTEVAN Navigator
    /// program, to load and sore template file names when doing template selections and downloading
    /// templates, to accelerate file searching and sorting needed to find the best match for a device,
    /// and if a device needs to be reset or one of its templates updated automatically.
    /// 
    /// The static method IsValidTemplateFile is used on a file name string to verify if the filename is
    /// of the correct format to specify a file.  This is useful if trying to decide if a given file should
    /// be selected as a template file on a file open/save dialog.
    /// 
    /// RENTEVAN Version of device template file identifier.
    /// </summary>
    public class DeviceTemplateFileIdentifier : DeviceAssociatedFileIdentifier
    {
        /// <summary>
        /// The type of template file, taken from the file extension.
        /// </summary>

        [XmlAttribute("type")]
        public DeviceTemplateType Type;

        /// <summary>
        /// Revision of a template file, normally extracted from the filename.
        /// </summary>

        [XmlAttribute("revision")]
        public uint Revision;
        /// <summary>
        /// Not written to the XML index, so an identifier read back from an index has only the
        /// numeric Revision and this stays null.
        /// </summary>
        [XmlIgnore]
        public String RevisionString;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DeviceTemplateFileIdentifier() : base()
        {
        }

        /// <summary>
        /// Initialise the device template file identifier from a valid filename.
        /// The file date and time (create modified or access, whichever later) is acquired
        /// by file access at the start of the method.
        /// </summary>
        /// <param name="filepath">Valid file path.</param>
        public DeviceTemplateFileIdentifier(string filepath) : base(filepath)
        {
            // Validation must come first: construct reads characters 5 to 7 by index and parses
            // two digits, and relies on this check to guarantee the length and the digit
            // positions.
            if (!IsValidTemplateFile(filepath))
                throw new Exception("Attempt to intialise a DeviceTemplateFileIdentifier with an invalid path or non-template file.");
            construct(filepath);
            return;
        }

        /// <summary>
        /// Constructor, initialises template file identifier from uri and date, date normally derived from filesystem
        /// access of the most recently modified, created or accessed time.
        /// </summary>
        /// <param name="fileuri"></param>
        /// <param name="filedate"></param>
        public DeviceTemplateFileIdentifier(Uri fileuri, DateTime filedate) : base(fileuri, filedate)
        {
            if (!IsValidTemplateFile(fileuri))
                throw new Exception("Attempt to intialise a DeviceTemplateFileIdentifier with an invalid Uri.");
            construct(fileuri.ToString());
            return;
        }

        /// <summary>
        /// Constructor from file path/name.
        /// </summary>
        /// <param name="filepath"></param>
        protected void construct(string filepath)
        {
           // FileType is set by the base constructor and compared here in upper case, so the
           // extension matches whatever its case in the file name.
           Type = DeviceTemplateType.Unknown;
            Packed = false;
            string filename = System.IO.Path.GetFileNameWithoutExtension(filepath);
            filename = filename.ToUpper();
            if (FileType == ".ECF") Type = DeviceTemplateType.ECF;
            if (FileType == ".EC2") Type = DeviceTemplateType.EC2;
            if (FileType == ".EC3") Type = DeviceTemplateType.EC3;

            if (Type == DeviceTemplateType.Unknown)
                throw new Exception("Unknown template type when initialising a DeviceTemplateFileIdentifier.");

            // handle logic for various extension types

            switch (Type)
            {
                case DeviceTemplateType.ECF:
                    {
                        // Worked example for "940BC05D": model "940", variant 'B', release 'C',
                        // minor 5 * 10 = 50, revision 'D' - 'A' = 3.
                        string modelid = filename.Substring(0, 3);  // extract model number
                        char variant = filename.Substring(3, 1).ToCharArray()[0]; // extract the variant letter
                        char firmwarerelease = filename.Substring(4, 1).ToCharArray()[0]; // extract the firmware release letter
                        uint firmwarenumber = (Convert.ToUInt32(filename.Substring(5, 2)) * 10) ; // extract the firmware level in decimal to one decimal place
                        RevisionString = filename.Substring(7, 1);  // extract the revision letter
                        // 'A' maps to 0 and 'Z' to 25; the validity check allows only A to Z here,
                        // so the value stays in that range.
                        Revision = (uint)(RevisionString.ToCharArray()[0] - 'A');  // convert the revision letter to an absolute number

                        Model = modelid;
                        Variant = variant;
                        FirmwareMajor = firmwarerelease;
                        FirmwareMinor = firmwarenumber;
                    }
                    break;

                case DeviceTemplateType.EC2:
                    {
                        string modelid = filename.Substring(0, 3);  // extract model number
                        char variant = filename.Substring(3, 1).ToCharArray()[0]; // extract the variant letter
                        char firmwarerelease = filename.Substring(4, 1).ToCharArray()[0]; // extract the firmware release letter
                        uint firmwarenumber = (Convert.ToUInt32(filename.Substring(5, 2)) * 10); // extract the firmware level in decimal to one decimal place
                        RevisionString = filename.Substring(7, 1);  // extract the revision letter
                        Revision = (uint)(RevisionString.ToCharArray()[0] - 'A');  // convert the revision letter to an absolute number

                        Model = modelid;
                        Variant = variant;
                        FirmwareMajor = firmwarerelease;
                        FirmwareMinor = firmwarenumber;
                    }

                    break;

                case DeviceTemplateType.EC3:
                    break;

                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// Create a device template file identifier based on component parts
        /// This is used for testing and edge cases.
        /// </summary>
        /// <param name="family"></param>
        /// <param name="model"></param>
        /// <param name="variant"></param>
        /// <param name="firmwaremajor"></param>
        /// <param name="firmwareminor"></param>
        /// <param name="audience"></param>
        /// <param name="revision"></param>
        public DeviceTemplateFileIdentifier(
                        string family,
                        string model,
                        char variant,
                        char firmwaremajor,
                        uint firmwareminor,
                        string audience,
                        uint revision)
        {
            Family = family;
            Model = model;
            Variant = variant;
            FirmwareMajor = firmwaremajor;
            FirmwareMinor = firmwareminor;
            Audience = audience;
            Revision = revision;
        }

        /// <summary>
        /// Check that a file name has the extension and name format of a template file.
        /// </summary>
        protected static bool isvalidtemplatefile(string filepath)
        {
            string initext = System.IO.Path.GetExtension(filepath);
            initext = initext.ToUpper();
            // check the extension
            if (initext != ".ECF" && initext != ".EC2" && initext != ".EC3")
                return false;

            // extract path and file name, upper-case the text
            string filename = System.IO.Path.GetFileNameWithoutExtension(filepath);
            filename = filename.ToUpper();

            // Only characters 5 to 7 and the minimum length are checked; the model, variant and
            // release characters at 0 to 4 may be anything.
            if (initext == ".ECF" || initext == ".EC2")
            {
                // file names should at least have the correct length
                if (filename.Length < 8) return false;

                // firmware release letter must have two numeric digits
                if ((filename[5] >= '0') &&
                    (filename[5] <= '9') &&
                    (filename[6] >= '0') &&
                    (filename[6] <= '9')) { } // numeric, ok
                else return false;  // not numeric, reject

                // revision letter must be in the range A to Z, not other chars
                if ((filename[7] >= 'A') && (filename[7] <= 'Z')) { } // alpha, ok
                else return false;  // not alpha, reject

                // no other tests possible at this time.

            }

            // The name without extension must contain exactly one dot, and the part after it must
            // be a plain non-negative integer written without a sign or leading zeros. For example
            // ".12" passes, while ".012" and "+12" fail because they do not survive the round trip
            // through ToString.
            if (initext == ".EC3")
            {
                // EC3 files are of the format
                // xxx_yyyy.nn z Encrypt Eng Spec_VhhFW.nnn
                // The template name is only supplied in the file and not the zip archive.
                // So, the file name alone has to be validated in format the same as the
                // firmware zip archive
                string[] testing = filename.Split('.');  // find the firmware revision number
                if (testing == null) return false;
                if (testing.Length != 2) return false;

                // firmware release number must be a valid integer with no leading zeros
                // and contain no non-numeric characters (they are rejected by conversion)
                int rev;
                if (!Int32.TryParse(testing[1], out rev)) return false;
                if (rev < 0) return false; // make sure it can't be negative
                string text = rev.ToString();
                // This round trip also rejects "-0", which parses to 0 but prints as "0".
                if (text != testing[1]) return false;  // if strings don't match, format and string differ
            }

            return true; // all passed, must be valid
        }

        /// <summary>
        /// Check that a file name specifies a valid template file of any type by name.
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static bool IsValidTemplateFile(string filepath)
        {
            if (filepath == null) return false;
            if (filepath == "") return false;
            // This overload requires the file to exist on disk. The Uri overload below checks the
            // name format only.
            if (!File.Exists(filepath)) return false;
            return isvalidtemplatefile(filepath);
        }

        /// <summary>
        /// Check that a uri specifies a valid template file of any type by name.
        /// </summary>
        /// <param name="fileuri"></param>
        /// <returns></returns>
        public static bool IsValidTemplateFile(Uri fileuri)
        {
            if (fileuri == null) return false;
            // Uri.ToString may give a form whose path and extension differ from a local path, for
            // example with escaped characters.
            return isvalidtemplatefile(fileuri.ToString());
        }

        /// <summary>
        /// Try to make a templatefile identifier, but if we don't know how to process it, allow
        /// the constructor to handle the exception and return null.  This allows can be used
        /// by external code to test if a certain file is a valid template.
        /// </summary>
        /// <param name="pathname"></param>
        /// <returns></returns>
        public static DeviceTemplateFileIdentifier TryMakeTemplateId(string pathname)
        {
            // All exceptions are swallowed, including file access failures in the base
            // constructor, so null does not tell a bad name from an unreadable file.
            try
            {
                return new DeviceTemplateFileIdentifier(pathname);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Return just the filename of the template file.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return System.IO.Path.GetFileName(Path);
        }

        /// <summary>
        /// Create an EC3 equivalent filename based on the ECF or EC2 filename.
        /// The revision of the ECF/EC2 file will be ignored.
        /// </summary>
        /// <returns></returns>
        public string ToEC3Filename()
        {
            // Example: Model "940", Variant 'b', FirmwareMajor 'c', FirmwareMinor 50, Audience
            // "eng", Revision 3 gives "940BC50-ENG.3". No extension is added, and Model must not
            // be null.
            string filename = null;
            filename += Model.ToUpper();  // model number
            filename += Char.ToUpper(Variant);   // variant character
            filename += Char.ToUpper(FirmwareMajor);   // firm ware release character
            filename += FirmwareMinor.ToString();  // firmware level
            // A null or empty Audience leaves out the "-" suffix entirely.
            if (Audience != null)  // if its a specialist firmware
                if (Audience != "")
                    {
                        filename += "-";
                        filename += Audience.ToUpper();
                    }
            filename += ".";
            filename += Revision.ToString();  // revision number

            return filename;
        }

        /// <summary>
        /// Perform the match with the given flags in mind and return the rating according to
        /// how that match was scored, for this kind of device description.
        /// </summary>
        /// <param name="matchflags"></param>
        /// <returns>Returns a DeviceFileMatchRating.</returns>
        public DeviceFileMatchRating GetMatchRating(DeviceFileMatch matchflags)
        {
            // The rating climbs from Mismatch to Perfect as each test passes; without SameModel
            // the result is always Mismatch.
            DeviceFileMatchRating result = DeviceFileMatchRating.Mismatch;

            if (DeviceClassIdentifier.MatchesFlag(matchflags, DeviceFileMatch.SameModel))
            {
                result = DeviceFileMatchRating.VeryBad;
                // only where the type is an EC3 template does the variant have to match
                if (Type == DeviceTemplateType.EC3 &&   // EC3 file must match variants
                    !DeviceClassIdentifier.MatchesFlag(matchflags, DeviceFileMatch.SameVariant) &&
                    (DeviceClassIdentifier.MatchesFlag(matchflags, DeviceFileMatch.EarlierVariant) ||
                     DeviceClassIdentifier.MatchesFlag(matchflags, DeviceFileMatch.LaterVariant)))
                {
                    // variants must match for an EC3, and they don't
                    return result;   // returned results will have been bad already
                }
                else result = DeviceFileMatchRating.Bad;
                // Any much earlier or much later firmware caps the rating at Bad.
                if (!DeviceClassIdentifier.MatchesFlag(matchflags, DeviceFileMatch.MuchEarlierFirmware) &&
                    !DeviceClassIdentifier.MatchesFlag(matchflags, DeviceFileMatch.MuchLaterFirmware))
                {
                    result = DeviceFileMatchRating.NotIdeal;
                    if (DeviceClassIdentifier.MatchesFlag(matchflags, DeviceFileMatch.SameFirmware) ||
                        DeviceClassIdentifier.MatchesFlag(matchflags, DeviceFileMatch.RelatedEarlierFirmare) ||
                        DeviceClassIdentifier.MatchesFlag(matchflags, DeviceFileMatch.RelatedLaterFirmware))
                    {
                        result = DeviceFileMatchRating.Perfect;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Determine if this file is for the same device as the one specified in the given
        /// device ID.  The file revision and name and path are disregarded - only the hardware
        /// ID and the firmware level group are used to determine a match.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool MatchesDevice(DeviceClassIdentifier id)
        {
            if (id == null) return false;
            // The hardware ID is compared without regard to case; the firmware level group must be
            // exactly equal.
            if (String.Compare(id.HardwareId, HardwareId, true) == 0 &&
                id.FirmwareLevelGroup == FirmwareLevelGroup)
                        return true;
            return false;

        }

        /// <summary>
        /// Perform an equivalence operation.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsEqual(DeviceTemplateFileIdentifier other)
        {
            if (other == null) return false;
            if (Type != other.Type) return false;
            // The path is compared case-insensitively, but Date must match exactly, so a rewritten
            // file is a different identifier.
            if (String.Compare(Path, other.Path,true) != 0) return false;
            if (Revision != other.Revision) return false;
            if (Date != other.Date) return false;
            if (Packed != other.Packed) return false;
            return true;
        }
    }
}
