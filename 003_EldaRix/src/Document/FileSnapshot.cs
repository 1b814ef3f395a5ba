using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace EldaRix.Document
{
    /// <summary>
    /// One file's name, last write time and read-only flag. Only the bare name is stored; the full
    /// location is rebuilt through Parent.
    /// </summary>
    [XmlRootAttribute("File")]
    public class FileSnapshot
    {
        [XmlAttribute("filename")]
        public String Filename { get; set; }

        [XmlAttribute("modified")]
        public DateTime LastModified { get; set; }

        [XmlAttribute("readonly")]
        public bool IsReadonly { get; set; }

        [XmlIgnore]
        public FolderSnapshot Parent { get; protected set; }

        /// <summary>
        /// Prefixes the Path of the parent folder, separated by '/'. Each folder's Path already holds
        /// its full path as given to the constructor, so no further ancestors are added. This is
        /// only meaningful after PostRead has set Parent.
        /// </summary>
        [XmlIgnore]
        public Uri Uri
        {
            get
            {
                StringBuilder path = new StringBuilder(Filename);
                FolderSnapshot parent = Parent;
                if (parent != null)
                {
                    path.Insert(0, '/');
                    path.Insert(0, parent.Path);
                    parent = parent.Parent;
                }

                // The Uri constructor throws if the assembled string is not an absolute URI.
                return new Uri(path.ToString());
            }
        }
        protected FileSnapshot()
        {
        }
        public FileSnapshot(String pathname)
        {
            if (!File.Exists(pathname))
            {
                throw new Exception("FileSnapshot() - file does not exist.");
            }

            Filename     = Path.GetFileName(pathname);
            // Local time, not UTC.
            LastModified = File.GetLastWriteTime(pathname);

            // set readonly
            FileAttributes attribs = File.GetAttributes(pathname);
            IsReadonly = false;
            if ((attribs & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                IsReadonly = true;
            }
        }

        public void PostRead(FolderSnapshot parent)
        {
            Parent = parent;
        }
    }
}
