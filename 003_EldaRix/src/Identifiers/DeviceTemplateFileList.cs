using EldaRix.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace EldaRix.Identifiers
{
    /// <summary>
    /// Contains identifiers for available device template files.
    /// 
    /// With the single static method, BuildDatabase, will compile a list of based on available
    /// latest template files available in the directory specified.
    /// The creation also caters for an index file to avoid rebuilding the database every time.
    /// 
    /// Additional methods in an instance of this class will allow the user to find the best
    /// available template file for a device or get a flag list of match ratings for each of the
    /// included template files.
    /// </summary>
    [XmlRoot("deviceTemplateIndex")]
    public class DeviceTemplateFileList
    {
        /// <summary>
        /// The list of template files available.
        /// </summary>
        [XmlArray("templates")]
        [XmlArrayItem(ElementName = "template")]
        public SerializableLinkedList<DeviceTemplateFileIdentifier> Templates;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DeviceTemplateFileList()
        {
            Templates = new SerializableLinkedList<DeviceTemplateFileIdentifier>();
        }

        /// <summary>
        /// Build a template file database in the linked list structure for the given folder path.
        /// Valid template types are ECF, EC2 or EC3.
        /// An optional index file can be specified:
        /// This is the name of an index file which crysalls out the contents of the linked list
        /// to a file in xml form.  The next time BuildDatabase is called, this index file is
        /// read in as the start point, and validation of the files is performed:  Any files
        /// which are not in the linked list are added to it, any which no longer exist are
        /// removed.
        /// Files which have the same name but a different modify time are removed from the
        /// list and added again with their new dates.
        /// The index file, once either constructed, or updated, is written back instread
        /// of the existing index file.
        /// If the index file name is not set, a new database is always constructed and no
        /// existing index file is read.
        /// If the index file is set, the new database is constructed, appended and refreshed in the index
        /// file.
        /// </summary>
        /// <param name="templatefolder"></param>
        /// <param name="indexfilename"></param>
        /// <param name="includesubfolders"></param>
        /// <returns>Returns a database of typed template file identifiers, or null on a read failure.</returns>
        public static DeviceTemplateFileList BuildDatabase(string templatefolder
                , string indexfilename
                , bool includesubfolders)
        {
            // validate start folder
            if (templatefolder == null || templatefolder == "")
                return null;
            if (!Directory.Exists(templatefolder))
                return null;

            // handle index file
            string indexfile;
            // The index file always sits inside the template folder.
            if (indexfilename != null && indexfilename != "")
                indexfile = Path.Combine(templatefolder, indexfilename);
            else indexfile = null;

            LinkedListNode<DeviceTemplateFileIdentifier> te;
            // check index file and read it in if it exists
            DeviceTemplateFileList list = null;
            if (indexfile != null)
                if (File.Exists(indexfile))
                {
                    // An unreadable or corrupt index is ignored and leads to a fresh database
                    // built from the folder alone.
                    try
                    {
                        // read in the template file list from the index file
                        list = XmlFiler<DeviceTemplateFileList>.Read(indexfile);
                    }
                    catch { }
 
                    if (list != null)   // validate that read in template still exits
                    {
                        // if we read an index file, make sure that all files still exist,
                        // and remove any files which don't or which have new dates.
                        for (te = list.Templates.First; te != null;)
                        {
                            // Next must be taken before Remove, because a removed node's Next is
                            // null and the loop would stop early.
                            var next = te.Next;  // do this here so that if removal takes place, next still valid
                            bool remove = false;
                            // An entry whose file is gone or whose write time differs is dropped
                            // here, so the scan below adds it again with its current date.
                            if (File.Exists(te.Value.Path) == false) remove = true;
                            else
                                if (File.GetLastWriteTime(te.Value.Path) != te.Value.Date) remove = true;

                            if (remove == true)
                                list.Templates.Remove(te);

                            te = next;  // link to the next entry saved before any removal
                        }
                    }

                }
 
            // if no index file read in, start with a fresh database
            if (list == null)
                list = new DeviceTemplateFileList();

            // find any files in the folder before the database 
            string[] found = Directory.GetFiles(templatefolder, "*", (includesubfolders ==true) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            for (int depth = 0; depth < found.Length; depth++)
                {
                    if (DeviceTemplateFileIdentifier.IsValidTemplateFile(found[depth]) == false)
                        continue;   // move past non template files

                    // The stored Path must equal the string returned by GetFiles exactly, since
                    // the comparison is case-sensitive; otherwise the same file would be added
                    // twice.
                    if (list.GetTemplateIdFromFile(found[depth], File.GetLastWriteTime(found[depth])) != null)
                        continue; // file already in the database

                    // get a type valid for the file and create it in the linked list
                    DeviceTemplateFileIdentifier newtemp = new DeviceTemplateFileIdentifier(found[depth]);
                    list.Templates.AddLast(newtemp);
            }

            if (indexfile != null)
            {
                try
                {
                    // if we have an index file, and we've managed to construct the database, save
                    // the result to the index file, for ease of next loading
                    File.Delete(indexfile);
                }
                catch { }
                XmlFiler<DeviceTemplateFileList>.Write(indexfile, list);
            }

            // return the constructed list even if we have no index file
            return list;
        }

        /// <summary>
        /// Read in an index file only, instead of building a new database or updating an
        /// existing index from a folder of template files.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static DeviceTemplateFileList ReadIndexFile(string path)
        {
            if (!File.Exists(path)) return null;
            DeviceTemplateFileList list = null;
            try
            {
                list = XmlFiler<DeviceTemplateFileList>.Read(path);
            }
            catch { }

            return list;

        }

        /// <summary>
        /// Search the linked list for a template file corresponding to a particular file
        /// path and modify time.
        /// If no match for the given information is found, null is returned.
        /// Otherwise the matching ID structure if returned.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public DeviceTemplateFileIdentifier GetTemplateIdFromFile(string path, DateTime date)
        {
            // A linear scan: the first entry with an equal path decides the result, even if a
            // later entry has the same path and a matching date.
            for (LinkedListNode<DeviceTemplateFileIdentifier> te = Templates.First; te != null; te = te.Next)
            {
                // The path comparison is case-sensitive.
                if (te.Value.Path == path)
                {
                    if (te.Value.Date == date) return te.Value; // return it when verified
                    else return null; // return null on fieldname match but data mismatch
                }
            }

            return null;

        }

        /// <summary>
        /// Use the DeviceClassIdentifier to find the best template file in the
        /// linked list, by scanning all the template file IDs in this list and
        /// keeping the closest match for the device.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DeviceTemplateFileIdentifier GetBestTemplateForDeviceId(DeviceClassIdentifier id)
        {
            if (id == null) return null;

            DeviceTemplateFileIdentifier besttemplate = null;
            // find the best template by comparing the current candidate with the best we know about,
            // starting with the first template in the list.
            for (var te = Templates.First; te != null; te = te.Next)
            {
                // The first template seeds the best choice. Because a later one replaces it only
                // when FileBIsBest, ties keep the earlier entry in list order.
                if (besttemplate == null) besttemplate = te.Value;
                else
                {
                    // With one template in the list it is returned without any comparison, so the
                    // result may not suit the device at all; an empty list gives null.
                    DeviceFileComparison result = id.GetClosestMatchingTemplateFile(besttemplate, te.Value);
                    if (result == DeviceFileComparison.FileBIsBest) // take the better one
                        besttemplate = te.Value;

                }


            }
            return besttemplate;
        }

        /// <summary>
        /// Find the highest versioned file for a specific model.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public DeviceTemplateFileIdentifier GetHighestVersionTemplateFileForECU(String model)
        {
            LinkedListNode<DeviceTemplateFileIdentifier> te;

            DeviceTemplateFileIdentifier besttemplate = null;
            for (te=Templates.First;te != null;te=te.Next)
            {
                // match if model is 4 chars and matches the variant (model+variant) or matches the model
                if ((model.Length >= 4) && (String.Compare(model, te.Value.HardwareId, true) == 0)) { }
                // else match if model is only 3 chars
                else if ((model.Length < 4) && (String.Compare(model, te.Value.Model, true) == 0)) { }
                // else not a match so test next one
                else continue;
                
                // matches model and is a later firmware level for that model
                if (besttemplate == null)
                {
                    besttemplate = te.Value;
                }
                else 
                {
                    // Firmware level wins first and revision breaks ties; a full tie keeps the
                    // entry found earlier.
                    if (te.Value.FirmwareLevel > besttemplate.FirmwareLevel)
                        besttemplate = te.Value;
                    else if ((te.Value.FirmwareLevel == besttemplate.FirmwareLevel) && (te.Value.Revision > besttemplate.Revision))
                        besttemplate = te.Value;
                }

            }
            return besttemplate;

        }

        /// <summary>
        /// Find the first template file which matches a given filename
        /// </summary>
        /// <param name="filename">The name of the file to find, with the extension but without the path</param>
        /// <returns></returns>
        public DeviceTemplateFileIdentifier GetFirstTemplateWithFilename(string filename)
        {
            for (var te = Templates.First; te != null; te = te.Next)
            {
                string name = Path.GetFileName(te.Value.Path);
                // Only the file name is compared, ignoring case, so identical names in different
                // subfolders return the first one in list order.
                if (String.Compare(filename, name, true) == 0)
                    return te.Value;
                
            }
            return null;

        }
    }
}
