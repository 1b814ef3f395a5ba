using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace EldaRix.Test
{
    /// <summary>
    /// Maps file types to folders, with DefaultFolder used for any type without its own entry.
    /// </summary>
    public class TestFolders
    {
        private Dictionary<TestFileType, String> m_foldermap;

        /// <summary>
        /// Get or set the default file folder where procedure and circuit files
        /// reside.
        /// </summary>
        public String DefaultFolder { get; set; }

        /// <summary>
        /// Create a new TestFolders instance, assigning the default folder to the
        /// value supplied.
        /// </summary>
        /// <param name="defaultfolder">The default folder location to assign.</param>
        public TestFolders(String defaultfolder)
        {
            if (String.IsNullOrEmpty(defaultfolder))
            {
                throw new ArgumentNullException("Must supply a default folder.");
            }

            this.DefaultFolder = defaultfolder;

            m_foldermap = new Dictionary<TestFileType, string>();
        }

        /// <summary>
        /// Override the default folder for a specific file type.
        /// 
        /// Folders assigned to specific file types will take precedence over the
        /// default folder when searching for files.
        /// </summary>
        /// <param name="type">The file type for which to assign a new location.</param>
        /// <param name="folder">Full or relative path to the folder for the given file type..</param>
        public void SetFolder(TestFileType type, String folder)
        {
            if (!m_foldermap.ContainsKey(type))
            {
                m_foldermap.Add(type, folder);
            }
            else
            {
                m_foldermap[type] = folder;
            }
        }

        /// <summary>
        /// Get the folder name that a particular kind of file would reside
        /// within.
        /// </summary>
        /// <param name="type">The type of file for which to find the folder.</param>
        /// <returns>The folder name; or the DefaultFolder property when no
        /// overriding folder was assigned.</returns>
        public String GetFolder(TestFileType type)
        {
            if (!m_foldermap.ContainsKey(type))
            {
                return this.DefaultFolder;
            }
            return  m_foldermap[type];
        }

        /// <summary>
        /// Produce a path for a non-fully qualified file reference of a
        /// particular type.
        /// 
        /// When no local folder has been assigned for the requested file
        /// type, the returned path will be to the default folder, and
        /// will not effect a check for the actual existence of the file.
        /// </summary>
        /// <param name="type">The file type being referenced.</param>
        /// <param name="filename">A relative path to a file.</param>
        /// <returns>If the filename is rooted, then the pathname is unchanged.
        /// 
        /// If not rooted, the filename will be combined with first existing path in the following
        /// order:
        /// 
        ///     Folder assigned for the file type.
        ///    
        ///     DefaultFolder.
        /// </returns>
        public String GetPath(TestFileType type, String filename)
        {
            // If the filename supplied is fully qualified, just
            // return it straight away.
            if (Path.IsPathRooted(filename))
            {
                // Rooted paths are returned as given, even if the file does not exist.
                return filename;
            }

            // If a type-specific folder has been assigned, check
            // for the existence of the file within it and if found
            // return that path.
            if (m_foldermap.ContainsKey(type))
            {
                // The type folder is used only if the file is already there; otherwise the result
                // falls back to DefaultFolder.
                String path2 = Path.Combine(m_foldermap[type], filename);
                if (File.Exists(path2))
                {
                    return path2;
                }
            }

            // Otherwise, create a path from the assigned DefaultFolder
            // property and the supplied filename and return that.
            String defaultpath = Path.Combine(DefaultFolder, filename);
            // This fallback path is not checked for existence, so callers must handle a missing
            // file.
            return defaultpath;
        }

        /// <summary>
        /// Resolve the folder name that should be used when saving log files.
        /// </summary>
        /// <returns>The default folder when no override has been assigned for
        /// the kind of file being saved, or the override folder when one exists.</returns>
        public String MakeLogFileOutputFolder()
        {
            String logFileFolder = this.DefaultFolder;
            // Only an override folder is created on demand; DefaultFolder is returned without
            // being created.
            if (m_foldermap.ContainsKey(TestFileType.LogFileOutput))
            {
                logFileFolder = m_foldermap[TestFileType.LogFileOutput];
                if (!Directory.Exists(logFileFolder))
                {
                    Directory.CreateDirectory(logFileFolder);
                }
            }
            return logFileFolder;
        }

        /// <summary>
        /// Create a full pathname for a non-fully qualified output log filename.
        /// </summary>
        /// <param name="filename">Non-fully qualified filename to save.</param>
        /// <returns>Fully qualified pathname for the supplied filename.</returns>
        public String MakeLogFileOutputPath(String filename)
        {
            String logFileFolder = MakeLogFileOutputFolder();
            return Path.Combine(logFileFolder, filename);
        }

        /// <summary>
        /// Given a filename provided by the user, locate the existing file
        /// according to the windows shell rules.
        /// </summary>
        /// <param name="fileName">The filename to locate.</param>
        /// <returns>Fully qualified pathname for the existing file;
        /// or null if it cannot be found.</returns>
        public static String GetWindowsFullPath(String fileName)
        {
            // A relative name that exists is resolved against the current working directory before
            // PATH is searched.
            if (File.Exists(fileName)) return Path.GetFullPath(fileName);

            String pathSave = Environment.GetEnvironmentVariable("PATH");
            // PATH entries are tried in order and the first match wins. Matches found through PATH
            // are returned as combined, not made absolute.
            foreach (var path in pathSave.Split(';'))
            {
                var pathName = Path.Combine(path, fileName);
                if (File.Exists(pathName)) return pathName;
            }

            return null; 
        }
    }

}
