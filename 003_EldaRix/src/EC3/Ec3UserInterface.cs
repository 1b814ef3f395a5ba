/*
 * Holds the document's user-facing collections, namely the item tree and keyed lists of user,
 * calculated, flag and constant items, item lists and worksheets, and finds or creates user items
 * on top of data items. After XML loading, PostRead restores the document link and the tree, then
 * synchronizes each of four keyed lists before calling PostRead on its members. The creation
 * methods return null on bad input. CreateDataChannel chains a new channel data item in an address
 * space to a new channel user item. Address lookups return only user items marked browsable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;
using EldaRix.IO;

namespace EldaRix.EC3
{
    [XmlRootAttribute("Ec3UserInterface")]
    public class Ec3UserInterface:Ec3DocumentElement
    {
        [XmlElement("UserItemTree")]
        public Ec3TreeNode UserItemTree;

        [XmlArray("UserItems")]
        [XmlArrayItem("UserItem")]
        public KeyedList<Ec3UserItem> UserItems;

        [XmlArray("CalculatedItems")]
        [XmlArrayItem("CalculatedItem")]
        public KeyedList<Ec3VirtualItem> CalculatedItems;

        [XmlArray("Flags")]
        [XmlArrayItem("Flag")]
        public KeyedList<Ec3VirtualItem> Flags;

        [XmlArray("ConstantItems")]
        [XmlArrayItem("ConstantItem")]
        public KeyedList<Ec3ConstantItem> ConstantItems;

        [XmlArray("UserItemLists")]
        [XmlArrayItem("UserItemList")]
        public KeyedList<Ec3UserItemList> UserItemLists;

        [XmlArray("Worksheets")]
        [XmlArrayItem("Worksheet")]
        public KeyedList<Ec3WorksheetTable> Worksheets;

        /// <summary>
        /// Leaves every collection null; XmlSerializer fills the ones present in the XML.
        /// </summary>
        protected Ec3UserInterface()
        {

        }

        public Ec3UserInterface(Ec3Document root):base(root)
        {
            UserItemTree = new Ec3TreeNode(root, null);
            UserItems = new KeyedList<Ec3UserItem>();
            CalculatedItems = new KeyedList<Ec3VirtualItem>();
            Flags = new KeyedList<Ec3VirtualItem>();
            ConstantItems = new KeyedList<Ec3ConstantItem>();
        }

        public override void PostRead(Ec3Document root)
        {
            m_root = root;
            UserItemTree.PostRead(root);

            UserItems.Synchronize();
            foreach (Ec3UserItem ui in UserItems) ui.PostRead(root);

            CalculatedItems.Synchronize();
            foreach (Ec3VirtualItem vi in CalculatedItems) vi.PostRead(root);

            Flags.Synchronize();
            foreach (Ec3VirtualItem vi in Flags) vi.PostRead(root);

            ConstantItems.Synchronize();
            foreach (Ec3ConstantItem ci in ConstantItems) ci.PostRead(root);
        }      

        /// <summary>
        /// Returns null for a null or empty key, a null data item or a key already present, so an
        /// existing item is never replaced. Otherwise the new item is appended under its key.
        /// </summary>
        public Ec3UserItem CreateUserItem(string key, Ec3UserItemType type, string title, Ec3DataItem maindata)
        {
            if (key == null || key == "") return null;
            if ( maindata == null) return null;
            if (UserItems.ContainsKey(key)) return null;
            Ec3UserItem item = new Ec3UserItem(m_root, key, type, title, maindata);
            UserItems.AddLast(key, item, true);
            return item;
        }

        public Ec3UserItem GetUserItem(string key)
        {
            if (!UserItems.ContainsKey(key)) return null;
            return UserItems[key];
        }

        /// <summary>
        /// Returns null for an unknown key; otherwise the binding refers to the stored user item.
        /// </summary>
        public Ec3Binding CreateBindingToUserItem(string key)
        {
            if (!UserItems.ContainsKey(key)) return null;
            return new Ec3Binding(m_root, UserItems[key]);
        }

        /// <summary>
        /// Maps bytes and signed to an integer type, creates a Channel data item in aspace, then
        /// creates a Channel user item over it. Any failing step returns null; for example, 8
        /// unsigned bytes or 5 bytes of either sign give None and stop early.
        /// </summary>
        public Ec3UserItem CreateDataChannel(string dataitemkey, string useritemkey, Ec3AddressSpace aspace, UInt16 address, byte bytes, bool signed, string title, string abbreviatedtitle)
        {           
            if (aspace == null) return null;
            Ec3DataItemDataType type = Ec3DataItem.GetIntegerTypeForCell(signed, bytes);
            if (type == Ec3DataItemDataType.None) return null;
            Ec3DataItem dataitem = aspace.CreateDataItem(dataitemkey, address, type, Ec3DataItemAccessType.Channel, false);
            if (dataitem == null) return null;
            Ec3UserItem ui = CreateUserItem(useritemkey, Ec3UserItemType.Channel, title, dataitem);
            if (ui == null) return null;
            if (abbreviatedtitle != null) ui.Identity.AbbreviatedTitle = abbreviatedtitle;
            return ui;
        }

        /// <summary>
        /// Matches by reference to the data item and skips items not marked browsable. The query
        /// runs once for Count and again for First.
        /// </summary>
        public Ec3UserItem GetFirstUserItemWithMainDataItem(Ec3DataItem di)
        {
            if (di == null) return null;
            IEnumerable<Ec3UserItem> items = from e in UserItems where e.DataItem==di && e.Browsable==true select e;
            if (items.Count() == 0) return null;
            return items.First<Ec3UserItem>();
        }

        /// <summary>
        /// Unlike the single lookup, no match gives an empty list, while a null data item still
        /// gives null.
        /// </summary>
        public LinkedList<Ec3UserItem> GetAllUserItemsWithMainDataItem(Ec3DataItem di)
        {
            if (di == null) return null;
            IEnumerable<Ec3UserItem> items = from e in UserItems where e.DataItem == di && e.Browsable == true select e;
            if (items.Count() == 0) return new LinkedList<Ec3UserItem>();            
            return new LinkedList<Ec3UserItem>(items);            
        }

        /// <summary>
        /// These four overloads resolve the address to the first data item through the data
        /// structure, then return the first browsable user item using it. The RAM forms fix the
        /// class to RAM.
        /// </summary>
        public Ec3UserItem GetFirstRealItemWithAddress(DataClass cls, UInt16 segment, UInt16 address)
        {
            Ec3DataItem item = Root.DataStructure.GetFirstDataItemAtAddress(cls, segment, address);
            if (item == null) return null;
            return GetFirstUserItemWithMainDataItem(item);
        }

        public Ec3UserItem GetFirstRealItemWithAddress(DataClass cls, UInt32 absaddress)
        {
            Ec3DataItem item = Root.DataStructure.GetFirstDataItemAtAddress(cls, absaddress);
            if (item == null) return null;
            return GetFirstUserItemWithMainDataItem(item);
        }

        public Ec3UserItem GetFirstRealRamItemWithAddress(UInt32 absaddress)
        {
            Ec3DataItem item = Root.DataStructure.GetFirstDataItemAtAddress(DataClass.RAM, absaddress);
            if (item == null) return null;
            return GetFirstUserItemWithMainDataItem(item);
        }

        public Ec3UserItem GetFirstRealRamItemWithAddress(UInt16 segment, UInt16 address)
        {
            Ec3DataItem item = Root.DataStructure.GetFirstDataItemAtAddress(DataClass.RAM, segment, address);
            if (item == null) return null;
            return GetFirstUserItemWithMainDataItem(item);
        }

        /// <summary>
        /// Scans every user item that has a data item and keeps the browsable ones whose address
        /// space class, segment and address equal the arguments. No match gives an empty list.
        /// </summary>
        public LinkedList<Ec3UserItem> GetAllRealUserItemsAtAddress(DataClass cls, UInt16 segment, UInt16 address)
        {
            IEnumerable<Ec3UserItem> items = from e in (from e in UserItems.Cast<Ec3UserItem>() where e.DataItem != null select e)
                                         where e.DataItem.AddressSpace.Class == cls && e.DataItem.AddressSpace.Segment == segment && e.DataItem.Address == address && e.Browsable == true
                                         select e;
            if (items == null) return new LinkedList<Ec3UserItem>();
            return new LinkedList<Ec3UserItem>(items);
        }

        /// <summary>
        /// When there are two or more matches, the ones whose byte count differs from size are
        /// removed, while more than one is left; if none has that size, the last one is kept.
        /// </summary>
        public LinkedList<Ec3UserItem> GetAllRealUserItemsAtAddress(DataClass cls, UInt16 segment, UInt16 address, int size)
        {
            LinkedList<Ec3UserItem> items = GetAllRealUserItemsAtAddress(cls, segment, address);

            if (items.Count < 2)return items; // If it is one item or zero items then return it/them.
            
            LinkedListNode<Ec3UserItem> link = items.First;
            LinkedListNode<Ec3UserItem> nextlink;
            while (link != null)
            {
                // Next is saved before Remove, which detaches the current node.
                nextlink = link.Next;
                // Re-checked on every step so that the last survivor is never removed. With sizes
                // 2, 4, 2 and size 4, the first and third are removed; with sizes 2 and 2 and size
                // 4, only the first is removed.
                if (items.Count > 1)
                {
                    if (link.Value.NumberBytes != size) items.Remove(link);
                }
                link = nextlink;
            }
            return items;
        }
    }
}
