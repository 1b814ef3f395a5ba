using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace EldaRix
{
    /// <summary>
    /// A static class of folder utilities
    /// </summary>
    public static class FolderUtility
    {
        /// <summary>
        /// Collate a list of files in a folder adding the matching files to the end of the list
        /// </summary>
        /// <param name="pathname">the full path to the folder to collate</param>
        /// <param name="searchpattern">a pattern to match (i.e. *.txt)</param>
        /// <param name="includesubfolders">determines whether or not to include subfolders or not</param>
        /// <param name="files">List to add files to</param>
        /// <returns></returns>
        public static bool CollateFilesInFolder(string pathname, string searchpattern, bool includesubfolders, LinkedList<String> files)
        {
            if (files == null) return false;
            try
            {
                // GetFiles returns the whole result before anything is added. A missing folder, a
                // bad pattern or an unreadable subfolder throws and leaves the list unchanged.
                String[] contents = Directory.GetFiles(pathname, searchpattern, includesubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                for (int i = 0; i < contents.Length; i++)
                {
                    // Duplicates are skipped with a case-sensitive match. Contains walks the whole
                    // list, so cost grows with list size times result size.
                    if (!files.Contains(contents[i]))
                        files.AddLast(contents[i]);
                }
                // An empty folder still returns true.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Collate a list of files in a folder adding the matching files to the end of the list
        /// </summary>
        /// <param name="pathname">the full path to the folder to collate</param>
        /// <param name="includesubfolders">determines whether or not to include subfolders or not</param>
        /// <param name="files">List to add files to</param>
        /// <returns></returns>
        public static bool CollateFilesInFolder(string pathname, bool includesubfolders, LinkedList<String> files)
        {
            return CollateFilesInFolder(pathname, "*", includesubfolders, files);
        }

        /// <summary>
        /// Returns true if the file information is passed is locked for writing
        /// </summary>
        /// <param name="path">full path of the file to determine if locked or not</param>
        /// <returns>true or false as appropriate</returns>
        public static bool IsFileLocked(String path)
        {
            FileInfo file = new FileInfo(path);
            return IsFileLocked(file);
        }

        /// <summary>
        /// Returns true if the file information is passed is locked for writing
        /// </summary>
        /// <param name="file">FileInfo object to determine if locked or not</param>
        /// <returns>true or false as appropriate</returns>
        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // FileShare.None fails if any other handle is open, for reading or writing, so a
                // file that is only being read also reports as locked.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                // FileNotFoundException derives from IOException, so a missing file also reports
                // true. Other exceptions, such as access denied, propagate to the caller.
                return true;
            }
            finally
            {
                // Close the probe handle at once so the check itself does not leave the file
                // locked.
                if (stream != null)
                    stream.Close();
            }
            return false;
        }
    }
}
