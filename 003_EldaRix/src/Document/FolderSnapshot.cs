/*
 * Captures a directory tree on disk as an XML-serializable snapshot: the public constructor walks
 * the folder recursively, recording each file through FileSnapshot and each subdirectory as a
 * nested FolderSnapshot. Parent links are excluded from the XML, so after deserializing a tree the
 * caller must call PostRead() on the root to link every folder and file back to its parent, which
 * FileSnapshot.Uri relies on. AllFiles flattens the whole tree into one list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using EldaRix.Collections;

namespace EldaRix.Document
{
    [XmlRootAttribute("Folder")]
    public class FolderSnapshot
    {
        [XmlAttribute("path")]
        public String Path { get; set; }
        [XmlArray("SubFolders")][XmlArrayItem("Folder")]
        public SerializableLinkedList<FolderSnapshot> SubFolders { get; set; }
        [XmlArray("Files")][XmlArrayItem("File")]
        public SerializableLinkedList<FileSnapshot> Files { get; set; }
        [XmlIgnore]
        public FolderSnapshot Parent { get; protected set; }

        /// <summary>
        /// Parameterless constructor for XmlSerializer; Path and both lists stay unset until the
        /// serializer fills them.
        /// </summary>
        protected FolderSnapshot()
        {

        }
        /// <summary>
        /// Scans at once and recursively; a missing path, or any exception while reading a nested
        /// file or folder, aborts the whole construction.
        /// </summary>
        public FolderSnapshot(String pathname)
        {
            if (!Directory.Exists(pathname))
            {
                throw new Exception("FolderSnapshot() - Folder path does not exist.");
            }

            // Stored exactly as given, so children built from Directory.GetDirectories carry full
            // paths that include this one.
            Path       = pathname;
            SubFolders = new SerializableLinkedList<FolderSnapshot>();
            Files      = new SerializableLinkedList<FileSnapshot>();

            string[] dirnames  = Directory.GetDirectories(pathname);
            string[] fileNames = Directory.GetFiles(pathname);

            FileSnapshot newfile;
            foreach (string filename in fileNames)
            {
                newfile = new FileSnapshot(filename);
                Files.AddLast(newfile);
            }

            FolderSnapshot newfolder;
            foreach (string dirname in dirnames)
            {
                newfolder = new FolderSnapshot(dirname);
                SubFolders.AddLast(newfolder);
            }
        }

        [XmlIgnore]
        public LinkedList<FileSnapshot> AllFiles
        {
            get
            {
                LinkedList<FileSnapshot> allfiles = new LinkedList<FileSnapshot>();
                getallfiles(allfiles);
                return allfiles;
            }
        }

        /// <summary>
        /// Depth-first: this folder's files first, then each subfolder's files in list order, all
        /// appended to the one shared list.
        /// </summary>
        protected void getallfiles(LinkedList<FileSnapshot> files)
        {
            for (LinkedListNode<FileSnapshot> cur = Files.First; cur != null; cur = cur.Next)
            {
                files.AddLast(cur.Value);
            }

            for (LinkedListNode<FolderSnapshot> cur = SubFolders.First; cur != null; cur = cur.Next)
            {
                cur.Value.getallfiles(files);
            }
        }

        /// <summary>
        /// Sets this folder's parent, then passes itself as parent to each direct file and
        /// subfolder, which recurse in turn.
        /// </summary>
        public void PostRead(FolderSnapshot parent)
        {
            Parent = parent;
            for (LinkedListNode<FileSnapshot> cur = Files.First; cur != null; cur = cur.Next)
            {
                cur.Value.PostRead(this);
            }
            for (LinkedListNode<FolderSnapshot> cur = SubFolders.First; cur != null; cur = cur.Next)
            {
                cur.Value.PostRead(this);
            }
        }
        /// <summary>
        /// Entry point for the root of a deserialized tree, whose Parent stays null.
        /// </summary>
        public void PostRead()
        {
            PostRead(null);
        }
    }
}
