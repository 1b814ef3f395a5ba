/*
 * Keeps an ordered list of ApplicationFileFolder entries and maps file types to folders,
 * extensions and file dialog filter strings of the "Title|pattern" form. AddSourceFolder appends
 * to the list. The lookup methods filter it by overlapping type bits and an exact position, and
 * GetDefaultApplicationFolder takes the first match or falls back to the current project folder or
 * the base user folder. The search and relative-path helpers query the User default before the
 * Program default. The static extension fields drive both the dialog filters and extension-to-type
 * mapping, and GetPositionOfFile classifies a path or URI as Online, Network or User.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EldaRix.Identifiers;
using System.Linq;
using System.Text;

namespace EldaRix.App.Files
{
    public class FileManager
    {
        /// <summary>
        /// Stored upper-case with a leading dot, the form GetFileTypeFromExtension compares its
        /// upper-cased input against; addfilefilter lower-cases them for dialog patterns.
        /// </summary>
        public static string BoxFileExtension = ".BOX";
        public static string IntelHexFileExtension = ".H86";
        public static string IntelHexSlaveFileExtension = ".S86";
        public static string Ec2TemplateFileExtension = ".EC2";
        public static string Ec3TemplateFileExtension = ".EC3";
        public static string ChipfileFileExtension = ".ECC";
        public static string ProjectFileExtension = ".PJX";
        public static string LoggedDataFileExtension = ".REC";
        public static string ZipFileExtension = ".ZIP";
        public static string ZippedBoxFileExtension = ".ZBX";

        /// <summary>
        /// Kept in insertion order, which decides which folder GetDefaultApplicationFolder picks
        /// when several match.
        /// </summary>
        protected LinkedList<ApplicationFileFolder> m_sourcefolders;

        public LinkedList<ApplicationFileFolder> GetApplicationFolderList(ApplicationFileType filetypes, ApplicationFolderPosition position)
        {
            // A folder matches when its type mask shares at least one bit with filetypes and its
            // position equals the requested one. The result is a new list, so callers can change
            // it without touching m_sourcefolders.
            IEnumerable<ApplicationFileFolder> appfolders = m_sourcefolders.Cast<ApplicationFileFolder>().Where<ApplicationFileFolder>(e => ((e.FileTypes & filetypes) != 0) && (e.LocationType == position));

            return new LinkedList<ApplicationFileFolder>(appfolders);
        }

        public ApplicationFileFolder GetDefaultApplicationFolder(ApplicationFileType filetypes, ApplicationFolderPosition position)
        {
            IEnumerable<ApplicationFileFolder> appfolders = m_sourcefolders.Cast<ApplicationFileFolder>().Where<ApplicationFileFolder>(e => ((e.FileTypes & filetypes) != 0) && (e.LocationType == position));


            bool matchfound = false;
            if ((appfolders != null) && (appfolders.Count() > 0))
            {
                matchfound = true;
            }

            // With no registered match, the fallback is a new User-position folder that prefers
            // the current project folder over the base user folder, so this method does not return
            // null.
            if (!matchfound)
            {
                if (GarriNex.Core.Projects.CurrentProjectFolder != null)
                {
                    return new ApplicationFileFolder(GarriNex.Core.Projects.CurrentProjectFolder, ApplicationFolderPosition.User);
                }
                else
                {
                    return new ApplicationFileFolder(GarriNex.Core.Settings.BaseUserFolder, ApplicationFolderPosition.User);
                }
            }

            // Several matches resolve to the earliest one added through AddSourceFolder.
            return appfolders.First();
        }

        public FileManager()
        {
            m_sourcefolders = new LinkedList<ApplicationFileFolder>();
        }
        public void AddSourceFolder(string folderpath,
             ApplicationFolderPosition locationtype,
            ApplicationFileType filetypes,
            bool includesubfolders,
            ApplicationFolderOrganisation organisation)
        {
            ApplicationFileFolder newfolder = new ApplicationFileFolder(folderpath, locationtype, includesubfolders, filetypes, organisation);

            m_sourcefolders.AddLast(newfolder);
        }

        /// <summary>
        /// Appends one "Title|*.ext" pair to filter and one "*.ext" pattern to allfilter, creating
        /// either builder on first use. Both are passed by ref because the caller starts with null
        /// builders and must see the new instances.
        /// </summary>
        protected void addfilefilter(string titlekey, string extension, ref StringBuilder filter, ref StringBuilder allfilter)
        {
            // Extensions are lower-cased and given a leading dot, so "BOX" and ".BOX" both become
            // "*.box".
            extension = extension.ToLower();
            if (!extension.StartsWith("."))
            {
                extension = string.Format(".{0}", extension);
            }


            if (filter != null)
            {
                filter.Append('|');
            }
            else
            {
                filter = new StringBuilder();
            }
            filter.Append(GarriNex.GetText(titlekey));
            filter.AppendFormat("|*{0}", extension);


            if (allfilter != null)
            {
                allfilter.Append(';');
            }
            else
            {
                allfilter = new StringBuilder();
            }
            allfilter.AppendFormat("*{0}", extension);

        }
        /// <summary>
        /// Each requested type bit adds its own entry in the fixed order below, whatever order the
        /// flags were combined in.
        /// </summary>
        public string GetFileDialogFilter(ApplicationFileType allowedtypes)
        {
            int addedfilters = 0;

            StringBuilder filter = null;
            StringBuilder allfilter = null;


            if ((allowedtypes & ApplicationFileType.BoxFile) == ApplicationFileType.BoxFile) { addfilefilter("Str_FileFilters_BOX", FileManager.BoxFileExtension, ref filter, ref allfilter); addedfilters++; }
            if ((allowedtypes & ApplicationFileType.IntelHex) == ApplicationFileType.IntelHex) { addfilefilter("Str_FileFilters_H86", FileManager.IntelHexFileExtension, ref filter, ref allfilter); addedfilters++; }
            if ((allowedtypes & ApplicationFileType.IntelHexSlave) == ApplicationFileType.IntelHexSlave) { addfilefilter("Str_FileFilters_S86", FileManager.IntelHexSlaveFileExtension, ref filter, ref allfilter); addedfilters++; }
            if ((allowedtypes & ApplicationFileType.Ec2Template) == ApplicationFileType.Ec2Template) { addfilefilter("Str_FileFilters_EC2", FileManager.Ec2TemplateFileExtension, ref filter, ref allfilter); addedfilters++; }
            if ((allowedtypes & ApplicationFileType.Ec3Template) == ApplicationFileType.Ec3Template) { addfilefilter("Str_FileFilters_EC3", FileManager.Ec3TemplateFileExtension, ref filter, ref allfilter); addedfilters++; }
            if ((allowedtypes & ApplicationFileType.Chipfile) == ApplicationFileType.Chipfile) { addfilefilter("Str_FileFilters_ECC", FileManager.ChipfileFileExtension, ref filter, ref allfilter); addedfilters++; }

            if ((allowedtypes & ApplicationFileType.Project) == ApplicationFileType.Project) { addfilefilter("Str_FileFilters_PROJECT", FileManager.ProjectFileExtension, ref filter, ref allfilter); addedfilters++; }
            if ((allowedtypes & ApplicationFileType.LoggedData) == ApplicationFileType.LoggedData) { addfilefilter("Str_FileFilters_REC", FileManager.LoggedDataFileExtension, ref filter, ref allfilter); addedfilters++; }
            
            if ((allowedtypes & ApplicationFileType.ZipFile) == ApplicationFileType.ZipFile) { addfilefilter("Str_FileFilters_ZIP", FileManager.ZipFileExtension, ref filter, ref allfilter); addedfilters++; }
            if ((allowedtypes & ApplicationFileType.ZippedBoxFile) == ApplicationFileType.ZippedBoxFile) { addfilefilter("Str_FileFilters_ZIPBOX", FileManager.ZippedBoxFileExtension, ref filter, ref allfilter); addedfilters++; }



            // With two or more entries, a combined entry is prepended. For BoxFile|IntelHex the
            // result is the All title, "|*.box;*.h86|", the BOX title, "|*.box|", the H86 title
            // and "|*.h86", with each title taken from GarriNex.GetText.
            if ((allfilter != null)  && (filter != null) && (addedfilters > 1))
            {
                // The four inserts at index 0 run in reverse, giving the final order title, '|',
                // pattern list, '|', then the existing entries.
                filter.Insert(0, '|');
                filter.Insert(0, allfilter.ToString());
                filter.Insert(0, '|');
                filter.Insert(0, GarriNex.GetText("Str_FileFilters_All"));
            }

            // The catch-all "*.*" entry is appended only when some specific type already produced
            // an entry. Otherwise filter stays null and null is returned.
            if (((allowedtypes & ApplicationFileType.Any ) == ApplicationFileType.Any) && (filter != null))
            {
                if (filter.Length > 0)
                {
                    filter.Append('|');
                }
                filter.Append(GarriNex.GetText("Str_FileFilters_Any"));
                filter.Append("|*.*");
            }

            if (filter == null)
            {
                return null;
            }

            return filter.ToString();
        }

        /// <summary>
        /// Matching is exact against the static extension fields after upper-casing, so ".box" and
        /// ".Box" both give BoxFile. A name without its dot, or an unknown extension, gives None.
        /// </summary>
        public ApplicationFileType GetFileTypeFromExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return ApplicationFileType.None;
            }
            string strcase = extension.ToUpper();


            if (strcase == BoxFileExtension)
            {
                return ApplicationFileType.BoxFile;
            }

            if (strcase == IntelHexFileExtension)
            {
                return ApplicationFileType.IntelHex;
            }

            if (strcase == IntelHexSlaveFileExtension)
            {
                return ApplicationFileType.IntelHexSlave;
            }

            if (strcase == Ec2TemplateFileExtension)
            {
                return ApplicationFileType.Ec2Template;
            }

            if (strcase == Ec3TemplateFileExtension)
            {
                return ApplicationFileType.Ec3Template;
            }

            if (strcase == ChipfileFileExtension)
            {
                return ApplicationFileType.Chipfile;
            }

            if (strcase == LoggedDataFileExtension)
            {
                return ApplicationFileType.LoggedData;
            }

            if (strcase == ProjectFileExtension)
            {
                return ApplicationFileType.Project;
            }

            if (strcase == ZipFileExtension)
            {
                return ApplicationFileType.ZipFile;
            }

            if (strcase == ZippedBoxFileExtension)
            {
                return ApplicationFileType.ZippedBoxFile;
            }



            return ApplicationFileType.None;

        }

        public ApplicationFileType GetFileTypeFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return ApplicationFileType.None;
            }


            // Path.GetExtension keeps the dot and takes only the last extension, so "a.tar.zip" is
            // classified as ZipFile.
            string extension = Path.GetExtension(path);

            return GetFileTypeFromExtension(extension);
        }

        /// <summary>
        /// Tries the default User folder first, then the default Program folder, and returns the
        /// first hit of a recursive SearchForFile. A position with no registered folder falls back
        /// to the project or base user folder, so both steps can search the same place.
        /// </summary>
        public string GetFirstMatchingLocalFileInDefaultFolders(ApplicationFileType filetypes, string filename)
        {
            ApplicationFileFolder appfolder = GetDefaultApplicationFolder(filetypes, ApplicationFolderPosition.User);

            string path;

            if (appfolder != null)
            {
                path = appfolder.SearchForFile(filename);
                if (path != null)
                {
                    return path;
                }
            }

            appfolder = GetDefaultApplicationFolder(filetypes, ApplicationFolderPosition.Program);
            if (appfolder!= null)
            {
                path = appfolder.SearchForFile(filename);
                if (path != null)
                {
                    return path;
                }
            }


            return null;
        }

        /// <summary>
        /// Uses the same User-then-Program order and returns the path relative to the first default
        /// folder that contains inputpathname, or null when neither does.
        /// </summary>
        public string GetRelativePathToDefaultLocalFolders(string inputpathname, ApplicationFileType filetypes)
        {
            ApplicationFileFolder appfolder = GetDefaultApplicationFolder(filetypes, ApplicationFolderPosition.User);

            string path;

            if (appfolder != null)
            {
                path = appfolder.GetRelativePathToFolder(inputpathname);
                if (path != null)
                {
                    return path;
                }
            }

            appfolder = GetDefaultApplicationFolder(filetypes, ApplicationFolderPosition.Program);
            if (appfolder != null)
            {
                path = appfolder.GetRelativePathToFolder(inputpathname);
                if (path != null)
                {
                    return path;
                }
            }


            return null;
        }

        /// <summary>
        /// Both outputs are set first, with position as User and localpath as the input, and only
        /// the cases below change them. The return value tells whether the input could be
        /// classified.
        /// </summary>
        public static bool GetPositionOfFile(string pathorurl, out ApplicationFolderPosition position, out string localpath)
        {
            position = ApplicationFolderPosition.User;
            localpath = pathorurl;

            if (string.IsNullOrEmpty(pathorurl))
            {
                return false;
            }

            // is it a uri?
            Uri newuri;
            // Only absolute URIs are inspected here. Relative paths, and drive paths that form
            // non-UNC file URIs, continue to the drive check.
            if (Uri.TryCreate(pathorurl, UriKind.RelativeOrAbsolute, out newuri) && newuri.IsAbsoluteUri)
            {
                // Any non-file scheme, such as http, is treated as Online, and localpath becomes
                // the URI's path part, e.g. "/files/a.box".
                if (newuri.Scheme != Uri.UriSchemeFile)
                {
                    position = ApplicationFolderPosition.Online;
                    localpath = newuri.LocalPath;
                    return true;
                }

                // A UNC file URI is classed as Network, with localpath left as the original
                // string.
                if (newuri.IsUnc)
                {
                    position = ApplicationFolderPosition.Network;
                    return true;
                }
            }

            // could be on a network...
            try
            {
                // The root of the path's directory identifies the drive, and only a network drive
                // changes the position. Local drives keep User and still return true.
                FileInfo finfo = new FileInfo(pathorurl);
                DriveInfo dinfo = new DriveInfo(finfo.Directory.Root.FullName);
                if (dinfo.DriveType == DriveType.Network)
                {
                    position = ApplicationFolderPosition.Network;
                }

                return true;
            }
            catch
            {
                // Any exception from building the file or drive information returns false, leaving
                // the User defaults in place.
                return false;
            }
        }
    }
}
