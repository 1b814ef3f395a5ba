/*
 * File-backed virtual ECUs. An abstract base ties an ECU to a filesystem path. A binary-file ECU
 * reads the whole file into Cache and serves every blob load and save from that in-memory copy
 * until SaveData writes it back. A project data box file owns main and auxiliary child ECUs, and
 * those children report the owning file's path as their own. Children find their file through
 * Parent, so they need a VirtualProjectDataBoxFile parent for their path properties to work.
 */
using System;
using System.IO;

using EldaRix.IO;

namespace EldaRix.VirtualECUManagement
{   
    //Pathname based virtual ECU class
    public abstract class VirtualECUFileBase : VirtualECU
    {        
        #region Props
        
        public string Pathname { get; protected set; }
    
        public override string AccessPathName { get { return Pathname; } }
        /// <summary>
        /// Only the last path component is returned, e.g. "C:\maps\car.bin" gives "car.bin".
        /// </summary>
        public override string AbbreviatedAccessPathName { get { return Path.GetFileName(Pathname); } }
        #endregion

        #region Path match method
        public bool MatchesPath(string path)
        {
            // Both paths are made absolute and have trailing backslashes removed, then compared
            // ignoring case, so "C:\Data\" and "c:\data" match; Path.GetFullPath throws on a null
            // or malformed path.
            string paththis = Path.GetFullPath(path).TrimEnd(new char[] { '\\' });
            string pathto = Path.GetFullPath(Pathname).TrimEnd(new char[] { '\\' });            
            if (String.Compare(paththis, pathto, true) == 0)
                return true;
            return false;
        }
        #endregion

        #region Constructors
        protected VirtualECUFileBase()
        {

        }

        public VirtualECUFileBase(EC3.Ec3Document template):base(template)
        {

        }
        #endregion
    }

    #region Non-Hierarchy child virtual ECUs - binary file    
    public class VirtualECUDataFile : VirtualECUFileBase
    {
        public override VirtualECUType Type { get { return VirtualECUType.BinaryFile; } }
              
        #region Constructor(s)
        public VirtualECUDataFile(EC3.Ec3Document template, string pathname)
            : base(template)
        {
            // Pathname must be set before LoadData because LoadData opens it; a failed open
            // throws, so a constructed instance has a non-null Cache.
            Pathname = pathname;
            if (!LoadData())
                throw new Exception("VirtualECUDataFile() - failed to load file.");
        }
        #endregion

        #region Load
        public override bool LoadData()
        {
            // Cache is replaced by a fresh read of the file, so edits held only in the previous
            // cache are lost unless SaveData ran first.
            Cache = Data.BinaryFile.Open(Pathname);
            if (Cache == null)
                return false;
            return true;
        }
        #endregion

        #region Save
        public override bool SaveData()
        {
            // The whole cache is written back over the same path; nothing is written when no cache
            // is loaded.
            if (!IsCacheLoaded)
                return false;
            return Cache.Write(Pathname);
        }
        #endregion

        #region Requests
        public override bool RequestToLoad(Data.Blob data, AddressRange address,bool ischannel)
        {
            if (!IsConnected)
                return false;

            // A stored file has no live channels, so channel requests are refused.
            if (ischannel)
                return false;

            // Data is copied straight out of the in-memory cache at offset 0; no separate transfer
            // step follows.
            return Cache.LoadBlob(data, address, 0);
        }

        public override bool RequestToSave(Data.Blob data, AddressRange address)
        {
            if (!IsConnected)
                return false;
            // Only the in-memory cache changes here; the file on disk is updated when SaveData
            // runs.
            return Cache.SaveBlob(data, address, 0);
        }
        #endregion
    }
    #endregion

    
    #region Heirarchical Project DataBox Files
    //A project data box file is represented by a 'file'
    //which contains a 'main' ECU entity + 'auxiliary' ECUs'                
    public class VirtualProjectDataBoxFile : VirtualECUFileBase
    {
        #region Props
        public VirtualProjectDataBoxMainECU MainECUContent { get; protected set; }
        
        public override VirtualECUType Type { get { return VirtualECUType.ProjectDataBoxFile; } }
        #endregion

        #region Constructor(s)        
        public VirtualProjectDataBoxFile(string pathname)
        {
        }                
        #endregion
    }

    public abstract class VirtualProjectDataBoxFileChildBase : VirtualECUChildBase
    {
        /// <summary>
        /// Owner is null when Parent is not a VirtualProjectDataBoxFile, and then both path
        /// properties below throw NullReferenceException.
        /// </summary>
        public VirtualProjectDataBoxFile Owner { get { return Parent as VirtualProjectDataBoxFile; } }
        public override string AccessPathName { get { return Owner.AccessPathName; } }
        public override string AbbreviatedAccessPathName { get { return Owner.AbbreviatedAccessPathName; } }        

        #region Constructor(s)
        public VirtualProjectDataBoxFileChildBase(EC3.Ec3Document template, VirtualProjectDataBoxFile owner)
            : base(template, owner, owner)
        {}
        #endregion
    }

    public class VirtualProjectDataBoxMainECU : VirtualProjectDataBoxFileChildBase
    {
        public override VirtualECUType Type { get { return VirtualECUType.ProjectDataBoxMainECU; } }        
        #region Constructor(s)
        public VirtualProjectDataBoxMainECU(EC3.Ec3Document template, VirtualProjectDataBoxFile owner)
            : base(template, owner)
        { }
        #endregion
    }

    public class VirtualProjectDataBoxAuxECU : VirtualProjectDataBoxFileChildBase
    {
        public override VirtualECUType Type { get { return VirtualECUType.ProjectDataBoxAuxECU; } }        
        #region Constructor(s)
        public VirtualProjectDataBoxAuxECU(EC3.Ec3Document template, VirtualProjectDataBoxFile owner)
            : base(template, owner)
        { }
        #endregion
    }
    #endregion
    
}
