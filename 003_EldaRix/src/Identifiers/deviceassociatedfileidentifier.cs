/*
 * Describes a file tied to a device class, adding a file type, path, date and packed flag to the
 * inherited class fields, all stored as XML attributes. An instance comes from a local path, whose
 * extension and last write time are read from disk, or from a URI with a date supplied by the
 * caller. Two instances can be compared by path alone or by path and date.
 */
using System;
using System.IO;
using System.Xml.Serialization;


namespace EldaRix.Identifiers
{
    [XmlRoot("deviceAssociatedFileIdentifier")]
    public class DeviceAssociatedFileIdentifier : DeviceClassIdentifier
    {
        [XmlAttribute("fileType")]
        public string FileType;

        [XmlAttribute("path")]
        public string Path;

        [XmlAttribute("date")]
        public DateTime Date;

        [XmlAttribute("packed")]
        public bool Packed;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor; the date starts as the current time
        /// until deserialization overwrites it.
        /// </summary>
        public DeviceAssociatedFileIdentifier()
        {
            this.Packed = false;
            this.Date = DateTime.Now;
        }

        public DeviceAssociatedFileIdentifier(string filepath) : base()
        {
            // GetExtension keeps the leading dot, so "a.hex" gives ".HEX".
            this.FileType = System.IO.Path.GetExtension(filepath).ToUpper();
            this.Path = filepath;
            this.Packed = false;
            Date = System.IO.File.GetLastWriteTime(filepath);
        }

        public DeviceAssociatedFileIdentifier(Uri uri, DateTime filedate) : base()
        {
            this.FileType = System.IO.Path.GetExtension(uri.ToString()).ToUpper();
            this.Path = uri.ToString();
            this.Packed = false;
            this.Date = filedate;
        }

        public bool IsSameFile(DeviceAssociatedFileIdentifier fileid)
        {
            if (fileid == null)
            {
                return false;
            }

            // Paths are compared ignoring case, and two null paths compare equal.
            if (string.Compare(fileid.Path, this.Path, true) != 0)
            {
                return false;
            }

            if (this.Date != fileid.Date)
            {
                return false;
            }

            return true;
        }

        public bool IsSameFileIgnoreDate(DeviceAssociatedFileIdentifier fileid)
        {
            if (fileid == null)
            {
                return false;
            }

            if (string.Compare(fileid.Path, this.Path, true) != 0)
            {
                return false;
            }

            return true;
        }
    }
}
