/*
 * Manages packages stored as cabinet files: opening extracts the cabinet into a fresh temporary
 * working folder, and saving writes directory.xml there and packs the whole folder back into a
 * cabinet. PackedFileHandle owns that folder and deletes it on Close or finalisation. Open reads
 * directory.xml as a base PackedFile to get its type attribute, then reads it again as the
 * matching subclass and attaches the handle and source path. During extraction, the decompressor's
 * copy and close notifications decide which files are written, restore their timestamps and
 * attributes, and pass each through ValmeVex.DecryptFile; PackedFileStamp records the machine and
 * time of each save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using EldaRix.Document;
using EldaRix.Compression.Cabinet;

namespace EldaRix.Compression
{
    /// <summary>
    /// Describes one file moving in or out of a package; PackedName is matched case-insensitively
    /// against cabinet names by gettransferentryfromcabname.
    /// </summary>
    public class PackedFileEntry
    {
        public bool MemoryFileExternal;
        public MemoryStream MemoryFile;
        public string PackedName;
        public string DiskPath;

        public PackedFileEntry()
        {
            MemoryFileExternal = false;
        }
    }
    
    /// <summary>
    /// Records who saved a package, where and when; each new instance fills itself from the current
    /// environment through SyncToEnviroment.
    /// </summary>
    [XmlRoot("stamp")]
    public class PackedFileStamp
    {
        /// <summary>
        /// Only this field holds the timestamp; the date and time strings below are views onto it,
        /// so the serialised form carries it as two elements.
        /// </summary>
        [XmlIgnore] public DateTime DateTimeWritten;
        [XmlElement("date")] 
        public string DateWrittenString
        {
            get { return DateTimeWritten.ToString("dd-MM-yyyy"); }
            // The date setter joins the new date with the time currently held and parses both
            // together, while the time setter does the reverse, so the two elements can be applied
            // in either order. When parsing fails, TryParseExact leaves DateTimeWritten at
            // DateTime.MinValue.
            set
            {
                string format = value + " " + TimeWrittenString;
                DateTime.TryParseExact(format, "dd-MM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTimeWritten);
                return;
            }
        }
        [XmlElement("time")] 
        public string TimeWrittenString
        {
            get { return DateTimeWritten.ToString("HH:mm:ss"); }
            set
            {
                string date, time;
                // The value SingleSplit returns in its first out parameter is used as the time;
                // the second is ignored.
                StringUtility.SingleSplit(value, " ", out date, out time);
                string format = DateWrittenString + " " + date;
                DateTime.TryParseExact(format, "dd-MM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTimeWritten);
                return;
            }
        }
        
        [XmlElement("pc")] public string ComputerName;
        [XmlElement("user")] public string UserName;
        public string ProcessorName;
        [XmlElement("os")] public string Windows;
        [XmlElement("platform")] public PlatformID Platform;
        [XmlElement("platformMajor")] public Int32 PlatformMajorVersion;
        [XmlElement("platformMinor")] public Int32 PlatformMinorVersion;
        public string PlatformServicePack;

        [XmlElement("generator")] public string Application;
        [XmlElement("generatorVariant")] public string Variant;
        [XmlElement("generatorVersion")] public string Version;

        [XmlElement("customer")] public string Customer;

        public PackedFileStamp()
        {
            // Application, variant and version start null; SaveAll fills in application and
            // version afterwards.
            SyncToEnviroment(null, null, null);
        }
        public void SyncToEnviroment(string application, string variant, string version)
        {
            this.Application = application;
            this.Variant = variant;
            this.Version = version;

            // The timestamp is local time, and every field below is read from the machine running
            // this code at the moment of the call.
            this.DateTimeWritten = DateTime.Now;
            OperatingSystem os = Environment.OSVersion;
            this.Windows = os.ToString();
            this.Platform = os.Platform;
            this.PlatformMajorVersion = os.Version.Major;
            this.PlatformMinorVersion = os.Version.Minor;
            this.PlatformServicePack = os.ServicePack;
            this.ComputerName = Environment.MachineName;
            this.UserName = Environment.UserName;
            this.ProcessorName = SystemInfo.ProcessorName;
            return;
        }
    }
    
    /// <summary>
    /// Owns a uniquely named folder under the system temp path; deleting that folder is tied to
    /// Close and to the finaliser.
    /// </summary>
    public class PackedFileHandle
    {
        protected string m_workingfolder;
        public string WorkingFolder { get { return m_workingfolder; } }
        public string DirectoryFile { get { return m_workingfolder + Path.DirectorySeparatorChar + "directory.xml"; } }

        /// <summary>
        /// Picks a random name and retries while a folder of that name already exists, then creates
        /// it; any failure surfaces as an exception, which New and OpenDirectory turn into a false
        /// or null result.
        /// </summary>
        public PackedFileHandle()
        {
            int i = 0;
            // loop to generate a unique name
            do
            {
                if (i > 5) throw new Exception("PackedFileHandle() - Tried to create working folder for packed file and couldn't generate unique name?");
                m_workingfolder = Path.GetTempPath() + @"lanvato-pkf-" + Path.GetRandomFileName();
            } while (Directory.Exists(m_workingfolder));
            Directory.CreateDirectory(m_workingfolder);
            return;
        }

        /// <summary>
        /// Runs Close if the owner never did, so an abandoned handle still removes its temp folder
        /// when it is collected.
        /// </summary>
        ~PackedFileHandle()
        {
            this.Close(); // Cleanup
            return;
        }
        
        /// <summary>
        /// Deletes the folder and everything in it, ignoring any error, then clears the path so
        /// later calls return at once.
        /// </summary>
        public void Close()
        {
            if ((m_workingfolder == null) || (m_workingfolder == "")) return;
            if (Path.IsPathRooted(Path.GetTempPath()) == false) return;
            try
            {
                Directory.Delete(this.m_workingfolder, true);
            }
            catch
            {

            }
            this.m_workingfolder = null;
            return;
        }

        public override string ToString()
        {
            return this.m_workingfolder;
        }
    }

    /// <summary>
    /// Base of every package type; its public fields and TypeId are what is written to and read
    /// from directory.xml, while the working folder holds the package's other files.
    /// </summary>
    [XmlRoot("compositeFile")]
    public class PackedFile : IFileDescriber
    {
        [XmlAttribute("type")] public virtual string TypeId { get; set; }
        [XmlElement("stamp")] public PackedFileStamp Stamp;
        [XmlElement("description")] public string Description;
        [XmlIgnore] public string LastPath { get; protected set; }
        /// <summary>
        /// TransferOutList is searched by the copy notification to decide which cabinet files to
        /// extract when not extracting everything.
        /// </summary>
        protected LinkedList<PackedFileEntry> TransferInList;
        protected LinkedList<PackedFileEntry> TransferOutList;

        /// <summary>
        /// Null while no working folder is attached; IsOpen and WorkingFolder both derive from it.
        /// </summary>
        protected PackedFileHandle m_handle;
        public bool IsOpen { get { if (m_handle == null) return false; return true; } }
        public string WorkingFolder
        {
            get
            {
                if (m_handle == null) return null;
                return m_handle.WorkingFolder;
            }
        }

        /// <summary>
        /// When true, the copy notification extracts every file in the cabinet; when false, only
        /// directory.xml and files listed in TransferOutList.
        /// </summary>
        protected bool m_extactall;

        public PackedFile()
        {
            this.m_extactall = false;
            TransferInList = new LinkedList<PackedFileEntry>();
            TransferOutList = new LinkedList<PackedFileEntry>();
        }

        /// <summary>
        /// Deletes the working folder; afterwards IsOpen is false, while fields already read from
        /// directory.xml, such as Description, stay in memory.
        /// </summary>
        public void Close()
        {
            if (m_handle != null) m_handle.Close();
            this.m_handle = null;
            return;
        }

        /// <summary>
        /// Returns the first entry whose PackedName equals cabname ignoring case, or null for a
        /// null list, a null name or no match.
        /// </summary>
        protected static PackedFileEntry gettransferentryfromcabname(LinkedList<PackedFileEntry> list, string cabname)
        {
            if (list == null) return null;
            if (cabname == null) return null;
            for (var entry = list.First; entry != null; entry = entry.Next)
            {
                if (String.Compare(cabname, entry.Value.PackedName, true) != 0) continue;
                return entry.Value;
            }
            return null;
        }
        protected PackedFileEntry gettransferoutentryfromcabname(string cabname)
        {
            return gettransferentryfromcabname(TransferOutList, cabname);
        }

        /// <summary>
        /// Checks that the path is a cabinet, creates a working folder and extracts into it through
        /// a temporary PackedFile whose notification handlers use that folder and the extractall
        /// flag. Returns null when the file is not a cabinet or no folder could be created; when
        /// extraction fails, the handle is closed before it is returned.
        /// </summary>
        public static PackedFileHandle OpenDirectory(string cabfullpath, bool extractall)
        {
            CabDecompressor cabinit;
            FdiCabinetInfo cabinfo = new FdiCabinetInfo();
            PackedFileHandle output;
            PackedFile obj;


            cabinit = new CabDecompressor();
            if (cabinit.IsCabinetFile(cabfullpath, cabinfo) == false) return null;
            try
            {
                output = new PackedFileHandle();
            }
            catch
            {
                return null;
            }
            obj = new PackedFile() { m_handle = output, m_extactall = extractall };
            if (obj.unpack(cabfullpath) != true)
            {
                output.Close();
            }
            return output;
        }

        /// <summary>
        /// Discards any folder already attached and starts an empty package in a new working
        /// folder; returns false only when the folder could not be created.
        /// </summary>
        public virtual bool New()
        {
            this.Close(); // Close any existing opened file
            try
            {
                m_handle = new PackedFileHandle();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads directory.xml as a plain PackedFile just to get its type attribute; returns null
        /// for a null handle or when the read yields null.
        /// </summary>
        public static string GetPackedFileType(PackedFileHandle handle)
        {
            if (handle == null) return null;
            PackedFile obj = XmlFiler<PackedFile>.Read(handle.DirectoryFile);
            if (obj == null) return null;
            return obj.TypeId;
        }

        /// <summary>
        /// Chooses the class to deserialise from the type attribute: BOX, REC and TSX map to their
        /// own subclasses, and any other value, null included, maps to PackedFile. The extracted
        /// handle and the cabinet path are attached to the result; when the read yields null, null
        /// is returned.
        /// </summary>
        public static PackedFile Open(string cabpathname, bool extractall)
        {
            PackedFileHandle handle = OpenDirectory(cabpathname, extractall);
            if (handle == null) return null;
            string type = GetPackedFileType(handle);
            switch (type)
            {
                case "BOX":
                    BoxFile box = XmlFiler<BoxFile>.Read(handle.DirectoryFile);
                    if (box != null)
                    {
                        box.m_handle = handle;
                        box.LastPath = cabpathname;
                    }
                    return box;
                case "REC":
                    EldaRix.Logging.RecordedDataSet recording = XmlFiler<EldaRix.Logging.RecordedDataSet>.Read(handle.DirectoryFile);
                    if (recording != null)
                    {
                        recording.m_handle = handle;
                        recording.LastPath = cabpathname;
                    }
                    return recording;
                case "TSX":
                    TestPackageFile package = XmlFiler<TestPackageFile>.Read(handle.DirectoryFile);
                    if (package != null)
                    {
                        package.m_handle = handle;
                        package.LastPath = cabpathname;
                    }
                    return package;
                default:
                    PackedFile obj = XmlFiler<PackedFile>.Read(handle.DirectoryFile);
                    if (obj != null)
                    {
                        obj.m_handle = handle;
                        obj.LastPath = cabpathname;
                    }
                    return obj;
            }
        }

        /// <summary>
        /// Deserialises directory.xml directly as T without checking the type attribute; with
        /// extractall set, a subclass's postOpenAll runs after the handle is attached, and a false
        /// result makes the whole call return null.
        /// </summary>
        public static T Open<T>(string cabpathname, bool extractall) where T : PackedFile
        {
            PackedFileHandle handle = OpenDirectory(cabpathname, extractall);
            if (handle == null) return default(T);
            T obj = XmlFiler<T>.Read(handle.DirectoryFile);
            if (obj != null)
            {
                obj.m_handle = handle;
                obj.LastPath = cabpathname;
            }
            if ((extractall == true) && (obj != null))
            {
                if (obj.postOpenAll() != true) return default(T);
            }
            return obj;
        }

        /// <summary>
        /// Hook for subclasses, called by Open&lt;T&gt; only when every file was extracted; the
        /// base class accepts the result as it is.
        /// </summary>
        protected virtual bool postOpenAll()
        {
            return true;
        }
        
        /// <summary>
        /// Registers the copy and close handlers on a new decompressor and extracts the cabinet;
        /// these handlers decide for each file whether, and where, it is written.
        /// </summary>
        protected bool unpack(string cabinetpathname)
        {
            CabDecompressor cabinit;
            FdiCabinetInfo cabinfo;

            cabinit = new CabDecompressor();
            cabinit.NotifyCloseFile += new NotifyEventHandler(decomp_NotifyCloseFile);
            cabinit.NotifyCopyFile += new NotifyEventHandler(decomp_NotifyCopyFile);
            cabinfo = new FdiCabinetInfo();
            if (cabinit.IsCabinetFile(cabinetpathname, cabinfo) == false) return false;
            return cabinit.ExtractFiles(cabinetpathname);
        }

        /// <summary>
        /// Called for each file by the decompressor. Result becomes a write handle to the file's
        /// path in the working folder, or 0 when the file is skipped or its name resolves outside
        /// that folder.
        /// </summary>
        protected void decomp_NotifyCopyFile(object sender, NotifyEventArgs e)
        {
            int ferr = 0;
            string outfilepathname = null;
            IntPtr filehandle;
            PackedFileEntry entry;

            entry = gettransferoutentryfromcabname(e.args.CabinetPathName);
            // directory.xml is always extracted, since Open reads it to learn the package type.
            if ((entry == null) && (e.args.str1 != "directory.xml") && (this.m_extactall == false))
            {
                e.Result = 0;
                return;
            }
            outfilepathname = getworkingfilepathname(e.args.str1);
            if (outfilepathname == null)
            {
                e.Result = 0;
                return;
            }
            // FileMode.Create overwrites any file of the same name already in the working folder.
            filehandle = EldaRix.Compression.Cabinet.CabIO.FileOpen(outfilepathname, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite, System.IO.FileMode.Create, ref ferr);
            e.Result = (int)filehandle;
            return;
        }
        /// <summary>
        /// Called once a file's data is written: closes the handle from the copy step, then stamps
        /// the file with the cabinet's DOS date and time, falling back to the current time when
        /// conversion throws, sets its attributes and passes it to ValmeVex.DecryptFile.
        /// </summary>
        public void decomp_NotifyCloseFile(object sender, NotifyEventArgs e)
        {
            string outfilepathname = getworkingfilepathname(e.args.str1);
            int ferr = 0;

            CabIO.FileClose(e.args.FileHandle, ref ferr, null);
            if (outfilepathname == null)
            {
                e.Result = 1;
                return;
            }
            DateTime outtime;
            try
            {
                outtime = FCntl.DateTimeFromDosDateTime(e.args.FileDate, e.args.FileTime);
            }
            catch
            {
                outtime = DateTime.Now;
            }
            File.SetCreationTime(outfilepathname, outtime);
            File.SetLastWriteTime(outfilepathname, outtime);

            FileAttributes attrsout = FCntl.FileAttributesFromFAttrs(e.args.FileAttributes);
            
            attrsout &= (~ FileAttributes.ReadOnly);
            attrsout = FileAttributes.Normal;
            File.SetAttributes(outfilepathname, attrsout);

            ValmeVex.DecryptFile(outfilepathname);
            
            e.Result = 1;
            return;    
        }
        /// <summary>
        /// Resolves name against the working folder and returns null unless the full path still
        /// starts with that folder plus a separator; for example, a name of ..\x.txt resolves into
        /// the folder's parent and is rejected, as are an empty name and any path that throws.
        /// </summary>
        private string getworkingfilepathname(string name)
        {
            if (String.IsNullOrEmpty(name)) return null;
            try
            {
                // The trailing separator is appended so that a sibling folder whose name merely
                // begins with the working folder's name does not pass the prefix test.
                string basefolder = Path.GetFullPath(m_handle.WorkingFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                string fullpath = Path.GetFullPath(Path.Combine(m_handle.WorkingFolder, name));
                if (fullpath.StartsWith(basefolder, StringComparison.OrdinalIgnoreCase) == false) return null;
                return fullpath;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Opens the package without extracting everything and deletes its folder again at once;
        /// the description survives because it is kept in the deserialised object.
        /// </summary>
        public string GetDescription(string filepath)
        {
            PackedFile obj = PackedFile.Open(filepath, false);
            if (obj == null) return null;
            obj.Close();
            return obj.Description;
        }
        /// <summary>
        /// Descriptions cannot be changed through this interface: both members report false and
        /// change nothing.
        /// </summary>
        public bool CanSetDescription(string filepath)
        {
            return false;
        }
        public bool SetDescription(string filepath, string description)
        {
            return false;
        }

        /// <summary>
        /// Resolves filename against the working folder; returns default(T) when no folder is
        /// attached or the file does not exist.
        /// </summary>
        public T ReadXmlFile<T>(string filename)
        {
            if (this.IsOpen == false) return default(T);
            string fullpath = Path.Combine(m_handle.WorkingFolder, filename);
            if (File.Exists(fullpath) == false) return default(T);

            T obj = XmlFiler<T>.Read(fullpath);
            return obj;
        }

        /// <summary>
        /// Writes data as XML into the working folder, to be packed on the next SaveAll; returns
        /// false for null data or a closed package.
        /// </summary>
        public bool WriteXmlFile<T>(T data, string filename)
        {
            if (data == null) return false;
            if (this.IsOpen == false) return false;

            string fullpath = Path.Combine(m_handle.WorkingFolder, filename);
            return XmlFiler<T>.Write(fullpath, data);
        }

        public bool ImportFile(string pathname)
        {
            return ImportFile(pathname, null);
        }

        /// <summary>
        /// Copies an outside file into the working folder under its own name, or under newfilename
        /// when given. File.Copy here does not overwrite, so a name already in the folder makes the
        /// call return false.
        /// </summary>
        public bool ImportFile(string pathname, string newfilename)
        {
            if (String.IsNullOrEmpty(pathname)) return false;
            if (File.Exists(pathname) == false) return false;
            if (this.IsOpen == false) return false;
            string targetfilename = Path.GetFileName(pathname);
            if (String.IsNullOrEmpty(newfilename) == false) targetfilename = newfilename;
            try
            {
                File.Copy(pathname, Path.Combine(this.WorkingFolder, targetfilename));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies a file out of the working folder to destinationpathname, overwriting any file
        /// already there; returns false when either name is empty, the package is closed, the
        /// source is missing or the copy throws.
        /// </summary>
        public bool ExportFile(string packagefilename, string destinationpathname)
        {
            if (String.IsNullOrEmpty(destinationpathname) || String.IsNullOrEmpty(packagefilename))
            {
                return false;
            }
            if (this.IsOpen == false) return false;
            string sourcepathname = Path.Combine(this.WorkingFolder, packagefilename);
            if (File.Exists(sourcepathname) == false) return false;
            try
            {
                File.Copy(sourcepathname, destinationpathname, true);
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Replaces the stamp with one for the current machine and time, setting only Application
        /// and Version so Variant stays null. It then writes the package as directory.xml into the
        /// working folder and packs every file there into a cabinet at pathname. The result only
        /// reports whether a file exists at pathname afterwards.
        /// </summary>
        public static bool SaveAll<T>(T package, string pathname, string app, string appversion) where T : PackedFile
        {
            if (package == null) return false;
            if (package.IsOpen == false) return false;
            package.Stamp = new PackedFileStamp();
            package.Stamp.Application = app;
            package.Stamp.Version = appversion;
            string directorypath = Path.Combine(package.WorkingFolder, "directory.xml");
            // Serialising as T keeps the subclass's fields in directory.xml, which Open<T> reads
            // back as the same type.
            if (XmlFiler<T>.Write(directorypath, package) != true) return false;
            CabCompressor compressor;
            compressor = new CabCompressor(pathname);
            // Encrypts the working folder in place for packing, then decrypts it again so that
            // the package's open files stay readable after saving.
            ValmeVex.EncryptFilesInFolder(package.WorkingFolder);
            compressor.AddAllFilesInFolder(package.WorkingFolder);
            compressor.FlushCabinet();
            foreach (string file in Directory.GetFiles(package.WorkingFolder)) ValmeVex.DecryptFile(file);
            return File.Exists(pathname);
        }
    }
}
