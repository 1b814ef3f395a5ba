/*
 * Holds one registered folder (its path, position, accepted file types and an optional alias) and
 * answers path questions about it. Callers can build a model-specific subpath, search the folder
 * tree for a file name, test whether a path lies under the folder, strip the folder prefix to get
 * a relative path, and list the folder's top-level files by a type mask. IsFileInFolder gates
 * GetRelativePathToFolder, so both share one prefix rule. FolderUri is used exactly as given,
 * never resolved or normalised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EldaRix.Identifiers;

namespace EldaRix.App.Files
{
    public class ApplicationFileFolder
    {
        public string FolderUri
        {
            get;
            protected set;
        }

        public bool IncludeSubFolders;
        public ApplicationFileType FileTypes;
        public ApplicationFolderOrganisation Organisation;
        public string Alias;

        public ApplicationFolderPosition LocationType
        {
            get;
            protected set;
        }

        /// <summary>
        /// A non-null Alias takes precedence; otherwise the raw FolderUri is shown.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Alias != null)
                {
                    return Alias;
                }

                return FolderUri;
            }
        }

        

        /// <summary>
        /// Short form: subfolders off, all file types, and Organisation left at its enum default
        /// value.
        /// </summary>
        public ApplicationFileFolder(string path, ApplicationFolderPosition locationtype )
        {
            FolderUri = path;
            LocationType = locationtype;
            IncludeSubFolders = false;
            FileTypes = ApplicationFileType.Any;

        }

        public ApplicationFileFolder(string path,
             ApplicationFolderPosition locationtype,
            bool includesubfolders,
            ApplicationFileType filetypes,
            ApplicationFolderOrganisation organisation)
        {
            FolderUri = path;
            LocationType = locationtype;
            IncludeSubFolders = includesubfolders;
            FileTypes = filetypes;
            Organisation = organisation;
        }

        /// <summary>
        /// Appends the identifier's Model as a subfolder, so FolderUri "C:\Data" and Model "X1"
        /// give "C:\Data\X1". A null identifier or an empty Model leaves the folder path unchanged.
        /// </summary>
        public string GetModelSpecialisedPath(DeviceClassIdentifier id)
        {
            // The object cast forces a reference null test, bypassing any == operator the
            // identifier type may overload.
            if ((object)id == null)
            {
                return FolderUri;
            }
            if (string.IsNullOrEmpty(id.Model))
            {
                return FolderUri;
            }


            string newpath = Path.Combine(FolderUri, id.Model);

            return newpath;
        }

        public string SearchForFile(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }

            try
            {
                // Searches the folder and every subfolder, so a file name or wildcard pattern can
                // match at any depth, and the first returned entry wins.
                string[] matches = Directory.GetFiles(FolderUri, filename, SearchOption.AllDirectories);

                if (matches.Length < 1)
                {
                    return null;
                }

                return matches[0];

            }
            catch
            {
                // Any failure, such as a missing folder or denied access, is reported as not
                // found.
                return null;
            }
        }

        public bool IsFileInFolder(string pathname)
        {
            if (string.IsNullOrEmpty(pathname))
            {
                return false;
            }
            // A path no longer than the folder cannot lie inside it. This guard also keeps
            // pathname[FolderUri.Length] in range below.
            if (pathname.Length <= FolderUri.Length)
            {
                return false;
            }
            // This is a case-insensitive prefix test on the raw strings, with no normalisation; the
            // prefix must end at a separator.
            if (string.Compare(pathname.Substring(0, FolderUri.Length), FolderUri, true) == 0
                && (FolderUri.EndsWith("\\") || FolderUri.EndsWith("/")
                    || pathname[FolderUri.Length] == '\\' || pathname[FolderUri.Length] == '/'))
            {
                // Under folder "C:\Data", "c:\data\a.box" passes, while "C:\DataX\a.box" fails
                // because the character after the prefix is 'X'.
                return true;
            }

            return false;
        }

        public string GetRelativePathToFolder(string inputpathname)
        {
            if (!IsFileInFolder(inputpathname))
            {
                return null;
            }

            // Cutting by FolderUri.Length removes exactly the prefix that IsFileInFolder matched,
            // whatever its letter case.
            string newpath = inputpathname.Remove(0, FolderUri.Length);
            // The separator left over after the prefix is stripped off, so "C:\Data\a\b.box" under
            // "C:\Data" gives "a\b.box" (and "/data/a/b.box" under "/data" gives "a/b.box").
            newpath = newpath.TrimStart(new char[] { '\\', Path.DirectorySeparatorChar });
            return newpath;
        }

        public string[] GetFiles(ApplicationFileType type)
        {
            // Only the folder's own top-level files are listed, and exceptions from the directory
            // listing reach the caller.
            string[] paths = Directory.GetFiles(FolderUri);
            if (paths == null)
            {
                return null;
            }

            LinkedList<string> collectedPaths = new LinkedList<string>();
            for (int i = 0; i < paths.Length; i++)
            {
                ApplicationFileType filetype = GarriNex.Core.Files.GetFileTypeFromPath(paths[i]);

                if (filetype != ApplicationFileType.None)
                {
                    // A file is kept when its single type bit lies inside the requested mask, or when
                    // the mask includes Any, so a mask combining several types selects all of those types.
                    if ((type & ApplicationFileType.Any) == ApplicationFileType.Any || (filetype | type) == type)
                    {
                        // With type BoxFile|IntelHex, a BoxFile leaves type unchanged when ORed in
                        // and is kept, while a Chipfile adds a bit and is dropped.
                        collectedPaths.AddLast(paths[i]);
                    }
                }
            }

            return collectedPaths.ToArray<string>();
        }


    }
}
