/*
 * Builds a tree of folders and leaf nodes, where each leaf refers by key to one document object: a
 * user item, list, worksheet, command function, default data set or script. A node's ItemType, its
 * ItemRef key and its resolved m_target are kept in step by the typed Target setters, which all go
 * through settarget and subscribe to the target's KeyChanged so that a rename updates ItemRef.
 * After deserialization PostRead walks the children depth-first, setting Parent links, and then
 * resolves each non-folder ItemRef against the root's collections, throwing when it cannot.
 * Folders can be found or created by a delimited title path, pruned when empty, and turned back
 * into a path string.
 */
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using EldaRix.UI;
using EldaRix.Collections;


namespace EldaRix.EC3
{
    [XmlRoot("Ec3TreeNode")]
    public class Ec3TreeNode : Ec3DocumentElement
    {
        [XmlIgnore]
        public Ec3TreeNode Parent { get; set; }
        [XmlAttribute("type")]
        public Ec3TreeNodeItemType ItemType;
        [XmlAttribute("itemref")]
        public String ItemRef;
        [XmlElement("Identity")]
        public Ec3Identity Identity;
        [XmlElement("Membership")]
        public Ec3KeywordList KeywordList;
        [XmlArray("Nodes")]
        [XmlArrayItem("Node")]
        public SerializableLinkedList<Ec3TreeNode> Nodes;
        /// <summary>
        /// Not written to XML because it is not public; resolvetarget rebuilds it from ItemType and
        /// ItemRef.
        /// </summary>
        protected IStringKeyedObject m_target;

        // These methods control the ItemType, ItemRef and m_target relationships to preserve consistency.

        private void settarget(Ec3TreeNodeItemType itemtype, IStringKeyedObject newtarget)
        {
            // A null target is rejected before any field changes, so ItemType and ItemRef never
            // point at nothing.
            if (newtarget == null)
            {
                throw new System.Exception("Ec3TreeNode - Attempt to set target of tree node as null.");
            }

            ItemType = itemtype;
            ItemRef = newtarget.Key;
            m_target = newtarget;
            // The subscription keeps ItemRef equal to the target's key after the target is
            // renamed.
            m_target.KeyChanged += m_target_KeyChanged;
        }

        void m_target_KeyChanged(string oldvalue)
        {
            ItemRef = m_target.Key;
        }

        [XmlIgnore]
        public Ec3UserItem TargetUserItem
        {
            get
            {
                // Each typed getter returns null when the node's type differs, even if m_target is
                // set.
                if (ItemType != Ec3TreeNodeItemType.Item) return null;
                return m_target as Ec3UserItem;
            }
            set
            {
                settarget(Ec3TreeNodeItemType.Item, value);
            }
        }

        [XmlIgnore]
        public Ec3UserItemList TargetUserItemList
        {
            get
            {
                if (ItemType != Ec3TreeNodeItemType.List) return null;
                return m_target as Ec3UserItemList;
            }
            set
            {
                settarget(Ec3TreeNodeItemType.List, value);
            }
        }

        [XmlIgnore]
        public Ec3WorksheetTable TargetWorksheetTable
        {
            get
            {
                if (ItemType != Ec3TreeNodeItemType.Worksheet) return null;
                return m_target as Ec3WorksheetTable;
            }
            set
            {
                settarget(Ec3TreeNodeItemType.Worksheet, value);
            }
        }

        [XmlIgnore]
        public Ec3CommandFunction TargetCommandFunction
        {
            get
            {
                if (ItemType != Ec3TreeNodeItemType.Command) return null;
                return m_target as Ec3CommandFunction;
            }
            set
            {
                settarget(Ec3TreeNodeItemType.Command, value);
            }
        }

        [XmlIgnore]
        public Ec3DefaultDataSet TargetDefaultDataSet
        {
            get
            {
                if (ItemType != Ec3TreeNodeItemType.Setup) return null;
                return m_target as Ec3DefaultDataSet;
            }
            set
            {
                settarget(Ec3TreeNodeItemType.Setup, value);
            }
        }

        [XmlIgnore]
        public Ec3Script TargetScript
        {
            get
            {
                if (ItemType != Ec3TreeNodeItemType.Script) return null;
                return m_target as Ec3Script;
            }
            set
            {
                settarget(Ec3TreeNodeItemType.Script, value);
            }
        }

        protected Ec3TreeNode()
        {
        }

        /// <summary>
        /// Folder constructor: the title lives in Identity and the child list starts empty.
        /// </summary>
        public Ec3TreeNode(Ec3Document root, string title)
            : base(root)
        {
            this.ItemType = Ec3TreeNodeItemType.Folder;
            this.Identity = new Ec3Identity(root, title);
            Nodes = new EldaRix.Collections.SerializableLinkedList<Ec3TreeNode>();
        }

        /// <summary>
        /// Leaf constructor resolves at once, so the referenced object must already exist in the
        /// root's collections; Nodes stays null.
        /// </summary>
        public Ec3TreeNode(Ec3Document root, Ec3TreeNodeItemType type, string itemref)
            : base(root)
        {
            this.ItemType = type;
            this.ItemRef = itemref;
            resolvetarget();
        }


        /// <summary>
        /// Children get their Parent and root first; this node's own target is resolved last.
        /// </summary>
        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;
            if (Nodes != null)
            {
                foreach (Ec3TreeNode n in Nodes)
                {
                    n.Parent = this;
                    n.PostRead(root);
                }
            }
            resolvetarget();
        }

        protected void resolvetarget()
        {
            if (ItemType == Ec3TreeNodeItemType.Folder) return;
            // Every non-folder node must carry a key to resolve.
            if (ItemRef == null || ItemRef == "")
            {
                throw new System.Exception("Ec3TreeNode.resolvetarget() - Null item reference post read.");
            }

            switch (ItemType)
            {
                case Ec3TreeNodeItemType.Item:
                    TargetUserItem = m_root.UserInterface.UserItems[ItemRef];
                    break;
                case Ec3TreeNodeItemType.Command:
                    TargetCommandFunction = m_root.CommandInterface.Functions[ItemRef];
                    break;
                case Ec3TreeNodeItemType.List:
                    TargetUserItemList = m_root.UserInterface.UserItemLists[ItemRef];
                    break;
                case Ec3TreeNodeItemType.Script:
                    TargetScript = m_root.ScriptInterface.Scripts[ItemRef];
                    break;
                case Ec3TreeNodeItemType.Setup:
                    TargetDefaultDataSet = m_root.DefaultDataInterface.Sets[ItemRef];
                    break;
                case Ec3TreeNodeItemType.Worksheet:
                    TargetWorksheetTable = m_root.UserInterface.Worksheets[ItemRef];
                    break;
            }

            // Reached with a null m_target when ItemType matches no case above; a null lookup
            // result has already been rejected inside settarget.
            if (m_target == null)
            {
                throw new System.Exception("Ec3TreeNode().resolvetarget() - Target not resolved.");
            }
        }

        /// <summary>
        /// Example: path "A/B" with '/' finds the child folder titled "A", then its child folder
        /// "B"; with create set, missing folders are appended at the end of their parent's list. An
        /// empty path returns this node only when it is a folder, and "A//B" searches for a folder
        /// with an empty title.
        /// </summary>
        public Ec3TreeNode GetFolder(string path, char pathdelimiter, bool create)
        {
            if (path == null || path == "")
            {
                if (ItemType == Ec3TreeNodeItemType.Folder) return this;
                return null;
            }

            string[] parts = path.Split(pathdelimiter);

            Ec3TreeNode node;
            Ec3TreeNode parent = this;
            for (int i = 0; i < parts.Length; i++)
            {
                // A folder read from XML without a Nodes element has a null list and ends the
                // search.
                if (parent.Nodes == null) return null;
                var x = from Ec3TreeNode e in parent.Nodes
                        where e.ItemType == Ec3TreeNodeItemType.Folder
                            && e.Identity.Title == parts[i]
                        select e;

                if (x.Count() == 0)
                {
                    if (!create)
                    {
                        return null;
                    }
                    else
                    {
                        node = new Ec3TreeNode(m_root, parts[i]);
                        node.Parent = parent;
                        parent.Nodes.AddLast(node);
                    }
                }
                else
                {
                    // When several folders share a title, the first in list order is used.
                    node = x.First();
                }
                parent = node;
            }
            return parent;
        }

        /// <summary>
        /// The search includes this node itself; a null item gives an empty list.
        /// </summary>
        public LinkedList<Ec3TreeNode> GetAllSubNodesLinkingToUserItem(Ec3UserItem item)
        {
            LinkedList<Ec3TreeNode> linkednodes = new LinkedList<Ec3TreeNode>();
            if (item == null) return linkednodes;
            addsubnodeslinkingtouseritem(item, linkednodes);
            return linkednodes;
        }

        protected void addsubnodeslinkingtouseritem(Ec3UserItem item, LinkedList<Ec3TreeNode> linkednodes)
        {
            // A matching node is added and its children are not searched.
            if (TargetUserItem == item)
            {
                linkednodes.AddLast(this);
                return;
            }

            if (Nodes == null) return;

            for (LinkedListNode<Ec3TreeNode> n = Nodes.First; n != null; n = n.Next)
            {
                n.Value.addsubnodeslinkingtouseritem(item, linkednodes);
            }
        }

        /// <summary>
        /// Children are pruned before their count is checked, so a folder that holds only empty
        /// folders is removed as well.
        /// </summary>
        public void RemoveEmptyFolders()
        {
            LinkedListNode<Ec3TreeNode> n = Nodes.First;
            LinkedListNode<Ec3TreeNode> next;
            while (n != null)
            {
                // Next is taken before any removal so the walk can go on after n is unlinked.
                next = n.Next;
                if (n.Value.ItemType == Ec3TreeNodeItemType.Folder)
                {
                    n.Value.RemoveEmptyFolders();
                    if (n.Value.Nodes.Count == 0)
                    {
                        Nodes.Remove(n.Value);
                    }
                }
                n = next;
            }
        }

        /// <summary>
        /// Example: nodes titled "Root", "A" and "B" with '/' give "Root/A/B". The walk stops at
        /// the first ancestor without an Identity, and the delimiter is only inserted when the
        /// parent also has one.
        /// </summary>
        public string GetPath(char delim)
        {
            StringBuilder s = new StringBuilder();
            Ec3TreeNode n = this;
            while (n != null && n.Identity != null)
            {
                s.Insert(0, n.Identity.Title);
                n = n.Parent;
                if (n != null && n.Identity != null)
                {
                    s.Insert(0, delim);
                }
            }
            return s.ToString();
        }
    }
}
