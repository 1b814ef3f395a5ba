/*
 * Holds one virtual ECU's in-memory model built from an Ec3Document template: user items
 * (channels, settings, tables), data items, calculated items, flags and constant items, each kind
 * kept in its own linked list. The Add methods first look for an entry with the same definition
 * and, where used, copy index, and only accept definitions whose Root is the current Template; the
 * Get lookups filter on that too. Loading and saving pass through RequestToLoad and RequestToSave
 * on the items, while the batch hooks are virtual and do nothing here. Titles and descriptions
 * come from an optional NameServer.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Linq;

using EldaRix.IO;
using EldaRix.Data;
using EldaRix.EC3.DataModel;
using EldaRix.EC3;

namespace EldaRix.VirtualECUManagement
{
    /// <summary>
    /// Derived classes supply Type and the access path names, and override the virtual load and
    /// save hooks to do real work.
    /// </summary>
    public abstract class VirtualECU
    {
        public abstract VirtualECUType Type { get; }
        public abstract String AccessPathName { get; }
        public abstract String AbbreviatedAccessPathName { get; }

        /// <summary>
        /// create() starts this at None; IsConnected is true only for Connected or Live.
        /// </summary>
        public VirtualECUStatus Status { get; protected set; }
        /// <summary>
        /// SetTemplate can replace this without removing existing items. Lookups that compare Root
        /// with Template then stop finding the older items, though GetFirstCopyDataItem and
        /// ClearAllData still reach them.
        /// </summary>
        public Ec3Document Template { get; protected set; }
        public string TemplateFilename 
        { 
            get 
            {
                if (Template == null) return null;
                // Returns only the file name part, e.g. a Pathname of folder\engine.ec3 gives
                // engine.ec3.
                return Path.GetFileName(Template.Pathname);
            }
        }
        public bool IsReadOnly { get; protected set; }
        public bool IsConnected 
        { 
            get 
            {
                if ((Status == VirtualECUStatus.Connected) || (Status == VirtualECUStatus.Live)) return true;
                return false;
            }
        }
        public bool IsShown { get; protected set; }
        public bool HasTemplate 
        { 
            get 
            {
                if (Template == null) return false;
                return true;
            }
        }

        public String WorkingFolder { get; protected set; }
        /// <summary>
        /// Changed through SetCache and ClearCache; IsCacheLoaded only tests it for non-null.
        /// </summary>
        public BinaryFile Cache { get; protected set; }
        public bool IsCacheLoaded
        {
            get
            {
                if (Cache != null) return true;
                return false;
            }
        }

        /// <summary>
        /// Optional; when null, Title, AbbreviatedTitle and Description return null instead of
        /// asking a server.
        /// </summary>
        public IVirtualECUNameServer NameServer { get; set; }
        public string Title
        {
            get
            {
                if (NameServer == null) return null;
                // The flag selects the abbreviated form, as AbbreviatedTitle passes true for the
                // same call.
                return NameServer.GetVirtualECUTitle(this, false);
            }
        }
        public string AbbreviatedTitle
        {
            get
            {
                if (NameServer == null) return null;
                return NameServer.GetVirtualECUTitle(this, true);
            }
        }
        public String Description
        {
            get
            {
                if (NameServer == null) return null;
                return NameServer.GetVirtualECUDescription(this);
            }
        }

        /// <summary>
        /// Public field, created empty in create() and not filled by this class;
        /// VirtualECUChildBase stores its Root and Parent but does not add itself here.
        /// </summary>
        public LinkedList<VirtualECUChildBase> Children;
        public LinkedList<UserItemModel> UserItems { get; protected set; }
        protected LinkedList<DataItem> m_dataitems;
        /// <summary>
        /// Keyed by DataItem.Key and holding only copy-index-0 data items, so GetFirstCopyDataItem
        /// avoids scanning m_dataitems.
        /// </summary>
        protected Dictionary<string, DataItem> m_firstdataitemmap;
        protected LinkedList<CalculatedItem> m_calculateditems;
        protected LinkedList<Flag> m_flags;
        protected LinkedList<ConstantItem> m_constantitems;
        protected string m_languagekey;

        /// <summary>
        /// Lets derived classes be built without a template; HasTemplate is then false and every
        /// Add method returns null until SetTemplate succeeds.
        /// </summary>
        protected VirtualECU()
        {
            create();
        }
        public VirtualECU(Ec3Document template)
        {
            // Unlike the protected constructor, this path insists on a template before anything
            // else is set up.
            if (template == null) throw new Exception("VirtualECU() - All Virtual ECUs must be associated with a template.");
            
            Template = template;
            create();
        }
        /// <summary>
        /// Shared by both constructors: it resets the flags and Status, makes an empty Children
        /// list and calls DeleteAllContent, so every item collection is non-null before any Add or
        /// Get runs.
        /// </summary>
        protected void create()
        {
            IsReadOnly = false;
            IsShown = true;

            Status = VirtualECUStatus.None;

            Children = new LinkedList<VirtualECUChildBase>();

            DeleteAllContent();
        }

        public void SetCache(BinaryFile cache)
        {
            Cache = cache;
        }

        public void ClearCache()
        {
            Cache = null;
        }

        /// <summary>
        /// Base rule: any non-empty key is visible. Derived classes can hide keys by overriding
        /// this, and IsUserItemInvisible follows that override.
        /// </summary>
        public virtual bool IsUserItemVisible(string key)
        {
            if (String.IsNullOrEmpty(key)) return false;
            return true;
        }
        public bool IsUserItemInvisible(string key)
        {
            if (IsUserItemVisible(key) == false) return true;
            return false;
        }

        /// <summary>
        /// A null template is refused and the current one is kept; otherwise the template is
        /// replaced without touching items already added.
        /// </summary>
        public virtual bool SetTemplate(Ec3Document template)
        {
            if (template == null) return false;

            Template = template;
            return true;
        }

        public String LanguageKey
        {
            get
            {
                return m_languagekey;
            }
            set
            {
                m_languagekey = value;
            }
        }
        /// <summary>
        /// Replaces each item collection with a new empty one rather than clearing data inside the
        /// items; Children, Cache and Template are left as they are.
        /// </summary>
        public void DeleteAllContent()
        {
            UserItems = new LinkedList<UserItemModel>();
            m_dataitems = new LinkedList<DataItem>();
            m_firstdataitemmap = new Dictionary<string, DataItem>();
            m_calculateditems = new LinkedList<CalculatedItem>();
            m_flags = new LinkedList<Flag>();
            m_constantitems = new LinkedList<ConstantItem>();
        }

        /// <summary>
        /// Channels exist only at copy index 0. An existing channel model is returned as is;
        /// otherwise one is added only if the template defines the key as a channel.
        /// </summary>
        public UserItemModel AddChannelModel(string key)
        {
            if ((String.IsNullOrEmpty(key) == true) || (HasTemplate == false)) return null;

            // get channel if it has already been added..
            UserItemModel channel = GetChannel(key);
            if (channel != null) return channel;

            // get channel def..
            Ec3UserItem definition = Template.UserInterface.GetUserItem(key);
            if (definition == null) return null;
            if (definition.IsChannel == false) return null;

            // add..
            return AddUserItem(definition, 0);
        }


        /// <summary>
        /// With newcopy false, an already added copy-0 setting or table is returned. Otherwise the
        /// new copy index is the count of models already added under this key, e.g. copies 0 and 1
        /// present gives index 2.
        /// </summary>
        public UserItemModel AddSettingOrTable(string key, bool newcopy)
        {
            if ((String.IsNullOrEmpty(key) == true) || (HasTemplate == false)) return null;

            // get user item if it has already been added..
            UserItemModel useritem;
            if (newcopy == false)
            {
                useritem = GetSettingOrTable(key, 0);
                if (useritem != null) return useritem;
            }

            // get definition..
            Ec3UserItem definition = Template.UserInterface.GetUserItem(key);
            if (definition == null) return null;
            // Channels are refused here, so they cannot be duplicated through this path.
            if ((definition.IsSetting == false) && (definition.IsTable == false)) return null;

            // get the number of copies already loaded and add a new copy index..
            int copyindex = getnumberofcopiesofuseritem(definition);

            // add..
            return AddUserItem(definition, copyindex);
        }

        /// <summary>
        /// Counts user items with this key whose definition belongs to the current template; the
        /// count is 0 when none match.
        /// </summary>
        public int getnumberofcopiesofuseritem(Ec3UserItem definition)
        {
            var v = from UserItemModel e in UserItems
                    where e.Key == definition.Key && e.Definition.Root == Template 
                    select e;
            if (v == null) return 0;
            
            return v.Count();
        }

        public UserItemModel AddUserItem(string itemkey, int copyindex)
        {
            if (HasTemplate == false) return null;
            Ec3UserItem definition = Template.UserInterface.GetUserItem(itemkey);
            if (definition == null) return null;
            return AddUserItem(definition, copyindex);
        }

        /// <summary>
        /// Linear scan of UserItems matching key, current template and copy index; returns the
        /// first match, or null when there is no template or no match.
        /// </summary>
        public UserItemModel GetUserItem(string itemkey, int copyindex)
        {
            if (HasTemplate == false) return null;
            var v = from UserItemModel e in UserItems
                    where (e.Key == itemkey) && (e.Definition.Root == Template) && (e.CopyIndex == copyindex)
                    select e;
            if (v == null) return null;
            if (v.Count() == 0) return null;
            return v.First();
        }

        /// <summary>
        /// Central creation path for user items. It rejects definitions from another template and
        /// throws for a channel above copy index 0. An existing match is returned; otherwise a new
        /// model is appended and RequestToLoad is called on it at once, with its result ignored.
        /// </summary>
        public UserItemModel AddUserItem(Ec3UserItem definition, int copyindex)
        {
            if ((HasTemplate == false) || (definition == null)) return null;
            if (definition.Root != Template) return null;
            if (definition.IsChannel == true)
            {
                if (copyindex > 0) throw new Exception("VirtualECU.AddUserItem() - cannot have multiple copies of channels.");
            }

            // Return already existing userItem if any..
            UserItemModel userItem = GetUserItem(definition.Key, copyindex);
            if (userItem != null) return userItem;

            // Create new userItem
            userItem = new UserItemModel(this, definition, copyindex);

            UserItems.AddLast(userItem);

            // Request to load contents..
            userItem.RequestToLoad();

            return userItem;
        }

        /// <summary>
        /// Filters GetUserItem by kind, so a channel under the same key gives null.
        /// </summary>
        public UserItemModel GetSettingOrTable(string key, int copyindex)
        {
            if (String.IsNullOrEmpty(key)) return null;

            UserItemModel useritem = GetUserItem(key, copyindex);
            if (useritem == null) return null;
            if ((useritem.Definition.IsSetting == false) && (useritem.Definition.IsTable == false)) return null;
            return useritem;
        }

        /// <summary>
        /// Always looks at copy index 0, the only index a channel can have.
        /// </summary>
        public UserItemModel GetChannel(string key)
        {
            if (String.IsNullOrEmpty(key)) return null;

            UserItemModel channel = GetUserItem(key, 0);
            if (channel == null) return null;
            if (channel.Definition.IsChannel == false) return null;
            return channel;
        }

        /// <summary>
        /// A definition that cannot be a channel source is refused only when ischannel is
        /// requested. When an item with the same definition and copy index exists, it is returned
        /// and the ischannel argument is not passed to it.
        /// </summary>
        public DataItem AddDataItem(Ec3DataItem definition, int copyindex, bool ischannel)
        {
            if ((HasTemplate == false) || (definition == null)) return null;

            if (definition.Root != Template) return null;
            if (!definition.CanBeChannelSource)
            {
                if (ischannel == true) return null;
            }

            // Return already existing dataItem if any..
            DataItem dataItem = GetDataItem(definition, copyindex);
            if (dataItem != null) return dataItem;

            // Create new dataItem
            dataItem = new DataItem(this, definition, copyindex, ischannel);

            m_dataitems.AddLast(dataItem);

            // Only first copies enter the map, and the indexer overwrites any earlier entry with
            // the same Key.
            if (copyindex == 0)
            {
                m_firstdataitemmap[dataItem.Key] = dataItem;
            }

            return dataItem;
        }

        /// <summary>
        /// Matches by data item key together with its address space key, so equal keys in two
        /// address spaces stay apart; the first match wins.
        /// </summary>
        public DataItem GetDataItem(string addressspacekey, string dataitemkey, int copyindex)
        {
            var v = from DataItem e in m_dataitems
                    where (e.Definition.Key == dataitemkey) && (e.Definition.AddressSpace.Key == addressspacekey) && (e.CopyIndex == copyindex) && (e.Definition.Root == Template)
                    select e;
            if (v == null) return null;
            if (v.Count() == 0) return null;
            return v.First();
        }


        /// <summary>
        /// Matches on the definition object itself rather than on its keys.
        /// </summary>
        public DataItem GetDataItem(Ec3DataItem definition, int copyindex)
        {
            if (definition == null) return null;
            var v = from DataItem e in m_dataitems
                    where (e.Definition == definition) && (e.CopyIndex == copyindex) && (e.Definition.Root == Template)
                    select e;
            if (v == null) return null;
            if (v.Count() == 0) return null;
            return v.First();
        }

        /// <summary>
        /// Plain dictionary lookup with no Root check. A null key throws from ContainsKey.
        /// </summary>
        public DataItem GetFirstCopyDataItem(string key)
        {
            if (m_firstdataitemmap.ContainsKey(key) == false) return null;
            return m_firstdataitemmap[key];
        }

        /// <summary>
        /// Same find-or-create pattern as AddDataItem, without the channel-source rule.
        /// </summary>
        public CalculatedItem AddCalculatedItem(Ec3VirtualItem definition, int copyindex)
        {
            if ((HasTemplate == false) || (definition == null)) return null;

            if (definition.Root != Template) return null;

            // Return already existing calculItem if any..
            CalculatedItem calculatedItem = GetCalculatedItem(definition, copyindex);
            if (calculatedItem != null) return calculatedItem;

            // Create new calculatedItem
            calculatedItem = new CalculatedItem(this, definition, copyindex);

            m_calculateditems.AddLast(calculatedItem);

            return calculatedItem;
        }

        public CalculatedItem GetCalculatedItem(Ec3VirtualItem definition, int copyindex)
        {
            if (definition == null) return null;
            var v = from CalculatedItem e in m_calculateditems
                    where (e.Definition == definition) && (e.CopyIndex == copyindex) && (e.Definition.Root == Template)
                    select e;
            if (v == null) return null;
            if (v.Count() == 0) return null;
            return v.First();
        }

        /// <summary>
        /// Same find-or-create pattern, keyed on definition and copy index.
        /// </summary>
        public Flag AddFlag(Ec3VirtualItem definition, int copyindex)
        {
            if ((HasTemplate == false) || (definition == null)) return null;

            if (definition.Root != Template) return null;

            // Return already existing flag if any..
            Flag flag = GetFlag(definition, copyindex);
            if (flag != null) return flag;

            // Create new flag
            flag = new Flag(this, definition, copyindex);

            m_flags.AddLast(flag);

            return flag;
        }

        public Flag GetFlag(Ec3VirtualItem definition, int copyindex)
        {
            if (definition == null) return null;
            var v = from Flag e in m_flags
                    where (e.Definition == definition) && (e.CopyIndex == copyindex) && (e.Definition.Root == Template)
                    select e;
            if (v == null) return null;
            if (v.Count() == 0) return null;
            return v.First();
        }

        /// <summary>
        /// Constant items have no copy index, so at most one exists per definition.
        /// </summary>
        public ConstantItem AddConstantItem(Ec3ConstantItem definition)
        {
            if ((HasTemplate == false) || (definition == null)) return null;

            if (definition.Root != Template) return null;

            // Return already existing const item if any..
            ConstantItem constitem = GetConstantItem(definition);
            if (constitem != null) return constitem;

            // Create new constitem
            constitem = new ConstantItem(this, definition);

            m_constantitems.AddLast(constitem);

            return constitem;
        }

        public ConstantItem GetConstantItem(Ec3ConstantItem definition)
        {
            if (definition == null) return null;
            
            var v = from ConstantItem e in m_constantitems
                    where (e.Definition == definition) && (e.Definition.Root == Template)
                    select e;
            if (v == null) return null;
            if (v.Count() == 0) return null;
            return v.First();
        }

        /// <summary>
        /// Each user item, data item, calculated item and flag clears its data but stays in its
        /// list; constant items are not visited.
        /// </summary>
        public void ClearAllData()
        {
            for (LinkedListNode<UserItemModel> enode = UserItems.First; enode != null; enode = enode.Next)
            {
                enode.Value.ClearData();
            }

            for (LinkedListNode<DataItem> enode = m_dataitems.First; enode != null; enode = enode.Next)
            {
                enode.Value.ClearData();
            }

            for (LinkedListNode<CalculatedItem> enode = m_calculateditems.First; enode != null; enode = enode.Next)
            {
                enode.Value.ClearData();
            }

            for (LinkedListNode<Flag> enode = m_flags.First; enode != null; enode = enode.Next)
            {
                enode.Value.ClearData();
            }
        }

        /// <summary>
        /// Base versions of BeginLoadRequests, LoadData, CompleteLoadData, BeginSaveRequests,
        /// SaveData and the Blob request overloads do nothing or return false.
        /// </summary>
        public virtual void BeginLoadRequests()
        {
        }

        /// <summary>
        /// Refuses null and items owned by another virtual ECU, then leaves the request to the
        /// item.
        /// </summary>
        public bool RequestToLoad(DataItem dataitem)
        {
            if (dataitem == null) return false;
            if (dataitem.Owner != this) return false;
            return dataitem.RequestToLoad();
        }

        public bool RequestToLoad(UserItemModel useritem)
        {
            if (useritem == null) return false;
            if (useritem.Owner != this) return false;
            return useritem.RequestToLoad();
        }

        /// <summary>
        /// Tries a setting or table at the given copy index first, then falls back to the channel
        /// under the key, which is copy 0 whatever copyindex was given.
        /// </summary>
        public bool RequestToLoad(String key, int copyindex)
        {
            UserItemModel useritem = GetSettingOrTable(key, copyindex);
            if (useritem == null)
            {
                useritem = GetChannel(key);
                if (useritem == null) return false;
            }
            return RequestToLoad(useritem);
        }

        public bool RequestToLoad(String key)
        {
            return RequestToLoad(key, 0);
        }

        public virtual bool RequestToLoad(Blob data, AddressRange address, bool ischannel)
        {
            return false;
        }

        /// <summary>
        /// Returns false when nothing has been added. Otherwise every item is asked even after a
        /// failure, and &amp;= makes the result true only if all succeeded, e.g. true, false, true
        /// gives false.
        /// </summary>
        public bool ReRequestToLoad()
        {
            bool succes = true;

            // Is anything loaded yet?..
            if (UserItems.Count == 0) return false;

            // Then, request all userItems to load..
            for (LinkedListNode<UserItemModel> enode = UserItems.First; enode != null; enode = enode.Next)
            {
                succes &= enode.Value.RequestToLoad();
            }
            return succes;
        }

        public virtual bool LoadData()
        {
            return false;
        }

        public virtual void CompleteLoadData()
        {
        }

        public virtual void BeginSaveRequests()
        {
        }

        public bool RequestToSave(DataItem dataitem)
        {
            if (dataitem == null) return false;
            if (dataitem.Owner != this) return false;
            return dataitem.RequestToSave();
        }

        public bool RequestToSave(UserItemModel useritem)
        {
            if (useritem == null) return false;
            if (useritem.Owner != this) return false;
            return useritem.RequestToSave();
        }

        /// <summary>
        /// Unlike the load variant there is no channel fallback, so a channel key returns false.
        /// </summary>
        public bool RequestToSave(String key, int copyindex)
        {
            UserItemModel useritem = GetSettingOrTable(key, copyindex);
            if (useritem == null) return false;
            return RequestToSave(useritem);
        }

        public bool RequestToSave(String key)
        {
            return RequestToSave(key, 0);
        }

        public virtual bool RequestToSave(Blob data, AddressRange address)
        {
            return false;
        }

        /// <summary>
        /// Same rules as ReRequestToLoad: false when empty, every item asked, true only if all
        /// succeed.
        /// </summary>
        public bool ReRequestToSave()
        {
            bool succes = true;

            // Is anything loaded yet?..
            if (UserItems.Count == 0) return false;

            // Then, request all userItems to save..
            for (LinkedListNode<UserItemModel> enode = UserItems.First; enode != null; enode = enode.Next)
            {
                succes &= enode.Value.RequestToSave();
            }
            return succes;
        }

        public virtual bool SaveData()
        {
            return false;
        }

        /// <summary>
        /// One DateTime.Now value goes to every data item, so all of them get the same timestamp in
        /// this pass.
        /// </summary>
        public void ForceUpdateDataItems()
        {
            DateTime now = DateTime.Now;
            for (LinkedListNode<DataItem> enode = m_dataitems.First; enode != null; enode = enode.Next)
            {
                enode.Value.OnUpdate(now);
            }

        }
    }
}
