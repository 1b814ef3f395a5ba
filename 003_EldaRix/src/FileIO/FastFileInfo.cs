using System;
using System.Collections.Generic;
using System.IO;

namespace EldaRix.FileIO
{
    /// <summary>
    /// Name, path and write time of a file, taken once from the directory listing so that
    /// scanning large record folders does not query each file again.
    /// </summary>
    public class FastFileInfo
    {
        public string Name { get; protected set; }
        public string FullName { get; protected set; }
        public DateTime LastWriteTime { get; protected set; }

        protected FastFileInfo(FileInfo info)
        {
            Name = info.Name;
            FullName = info.FullName;
            LastWriteTime = info.LastWriteTime;
        }

        /// <summary>
        /// Lists the files of folder that match pattern, lazily. A folder that does not exist
        /// lists nothing (record folders such as "Aborted" are often absent).
        /// </summary>
        public static IEnumerable<FastFileInfo> EnumerateFiles(string folder, string pattern, SearchOption option)
        {
            DirectoryInfo dir = new DirectoryInfo(folder);
            if (!dir.Exists)
            {
                yield break;
            }
            foreach (FileInfo info in dir.EnumerateFiles(pattern, option))
            {
                yield return new FastFileInfo(info);
            }
        }
    }
}
