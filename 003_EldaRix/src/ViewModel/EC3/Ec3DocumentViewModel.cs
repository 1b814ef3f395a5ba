using System;
using EldaRix.EC3;

namespace EldaRix.ViewModel.EC3
{
    /// <summary>
    /// VM for an ec3 document.
    /// </summary>
    public class Ec3DocumentViewModel : Ec3BaseViewModel
    {
        protected Ec3Document m_model;


        /// <summary>
        /// the user interface of the document
        /// </summary>
        protected Ec3UserInterfaceViewModel m_userinterface;
        /// <summary>
        /// The setter raises a change notification so bound views refresh when make() assigns a new
        /// interface view model.
        /// </summary>
        public Ec3UserInterfaceViewModel UserInterface
        {
            get
            {
                return m_userinterface;
            }
            protected set
            {
                m_userinterface = value;
                NotifyPropertyChanged("UserInterface");
            }
        }


        /// <summary>
        /// the datastructure of the document
        /// </summary>
        protected Ec3DataStructureViewModel m_datastructure;
        public Ec3DataStructureViewModel DataStructure
        {
            get
            {
                return m_datastructure;
            }
            protected set
            {
                m_datastructure = value;
                NotifyPropertyChanged("DataStructure");
            }
        }


        /// <summary>
        /// construct view model with parent source object
        /// </summary>
        public Ec3DocumentViewModel(Ec3BaseViewModel parent, Ec3Document source, IItemViewModelFilter filter)
            : base(parent, filter)
        {
            if (source == null)
            {
                throw (new Exception("Ec3DocumentViewModel() - with no source."));
            }
            // The same document object is kept both as the generic Data value and as the typed
            // model used by make().
            Data.Value = m_model = source;

            // m_model must be set first, because make() reads its UserInterface and DataStructure.
            make();
        }


        /// <summary>
        /// visitor method to client construct
        /// </summary>
        protected override void make()
        {
            // instantiate view models
            UserInterface = new Ec3UserInterfaceViewModel(this, m_model.UserInterface, m_filter);
            // Both children are built before filter() runs, so the filter sees the complete set.
            DataStructure = new Ec3DataStructureViewModel(this, m_model.DataStructure, m_filter);

            // take stock of display mode, assign accordingly
            filter();
        }
    }

    /// <summary>
    /// VM for an ec3 user interface
    /// </summary>
    public class Ec3UserInterfaceViewModel : Ec3BaseViewModel
    {
        protected Ec3UserInterface m_model;


        /// <summary>
        /// the tree of the user interface
        /// </summary>
        protected Ec3RootTreeNodeViewModel m_tree;
        public Ec3RootTreeNodeViewModel Tree
        {
            get
            {
                return m_tree;
            }
            protected set
            {
                m_tree = value;
                NotifyPropertyChanged("Tree");
            }
        }


        /// <summary>
        /// construct view model with parent source UI
        /// </summary>
        public Ec3UserInterfaceViewModel(Ec3BaseViewModel parent, Ec3UserInterface source, IItemViewModelFilter filter)
            : base(parent, filter)
        {
            if (source == null)
            {
                throw (new Exception("Ec3UserInterfaceViewModel() - with no source."));
            }
            Data.Value = m_model = source;

            make();
        }


        /// <summary>
        /// visitor method to client construct
        /// </summary>
        protected override void make()
        {
            // make the view model tree
            maketree();

            // take stock of display mode, assign accordingly
            filter();
        }


        /// <summary>
        /// makes the view model tree for the UI
        /// </summary>
        protected void maketree()
        {
            // A user interface with no item tree leaves Tree null; consumers must allow for that.
            if (m_model.UserItemTree == null)
            {
                return;
            }

            Tree = new Ec3RootTreeNodeViewModel(this, m_model.UserItemTree, m_filter);
        }
    }



    /// <summary>
    /// Base VM for a tree node
    /// </summary>
    public abstract class Ec3TreeNodeViewModel : Ec3BaseViewModel
    {
        protected Ec3TreeNode m_model;
        // helper to return something to do with the identity regardless of direct or indirect source
        protected Ec3Identity m_identity
        {
            get
            {
                if(m_model.Identity != null)
                {
                    return m_model.Identity;
                }

                if(m_model.TargetUserItem != null)
                {
                    return m_model.TargetUserItem.Identity;
                }

                // A node with neither identity has no title, so Title reads and writes through
                // this property throw.
                throw (new Exception("Ec3TreeNodeViewModel() - node has no identity."));
            }
        }

        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3TreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source, IItemViewModelFilter filter)
            : base(parent, filter)
        {
            if (source == null)
            {
                throw (new Exception("Ec3TreeNodeViewModel() - with no source."));
            }
            this.m_model = source;
            // Title is read and written live through the identity rather than copied, so edits go
            // straight into the model.
            Title.Getter = () =>
            {
                return m_identity.Title;
            };
            Title.Setter = (str) =>
            {
                m_identity.Title = str;
            };

            // Assigns m_model again; this repeats the assignment above with the same source.
            Data.Value = m_model = source;
        }


        /// <summary>
        /// visitor method to client construct
        /// </summary>
        protected override void make()
        {
            // make subordinate nodes of the right type
            foreach (Ec3TreeNode subnode in m_model.Nodes)
            {
                Ec3TreeNodeViewModel nodevm = null;
                // Only Folder and Item nodes get view models; any other node type is skipped along
                // with its subtree.
                switch (subnode.ItemType)
                {
                    case Ec3TreeNodeItemType.Folder:
                        nodevm = new Ec3FolderTreeNodeViewModel(this, subnode, m_filter); 
                        break;

                    case Ec3TreeNodeItemType.Item:
                        // Item nodes are assumed to have a target user item; one without a target
                        // would throw here.
                        switch(subnode.TargetUserItem.UserItemType)
                        {
                            case Ec3UserItemType.Channel:
                                // Text and numeric variants of the same kind get different view
                                // model types so the view can pick a suitable editor.
                                if (subnode.TargetUserItem.IsTextBased)
                                {
                                    nodevm = new Ec3TextChannelTreeNodeViewModel(this, subnode, m_filter);
                                }
                                else
                                {
                                    nodevm = new Ec3NumericChannelTreeNodeViewModel(this, subnode, m_filter);
                                }
                                break;

                            case Ec3UserItemType.Setting:
                                if (subnode.TargetUserItem.IsTextBased)
                                {
                                    nodevm = new Ec3TextSettingTreeNodeViewModel(this, subnode, m_filter);
                                }
                                else
                                {
                                    nodevm = new Ec3NumericSettingTreeNodeViewModel(this, subnode, m_filter);
                                }
                                break;

                            case Ec3UserItemType.Table2d:
                                nodevm = new Ec3SingleRowTableTreeNodeViewModel(this, subnode, m_filter);
                                break;

                            case Ec3UserItemType.Table3d:
                            // 3D and 4D tables share one multi-row view model; only 2D tables are
                            // single-row.
                            case Ec3UserItemType.Table4d:
                                nodevm = new Ec3MultiRowTableTreeNodeViewModel(this, subnode, m_filter);
                                break;
                        }
                        break;
                }

                // assuming we found one at all
                if (nodevm != null)
                {
                    // Each child is filtered before the decision, so a hidden node and its whole
                    // subtree are never added to Children.
                    nodevm.filter();
                    if (nodevm.DisplayMode.Value != ItemViewModel.FilterAction.Hide)
                    {
                        this.Children.Add(nodevm);
                    }
                }
            }
        }
    }

    /// <summary>
    /// VM for a structural root tree node
    /// </summary>
    public class Ec3RootTreeNodeViewModel : Ec3TreeNodeViewModel
    {
        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3RootTreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source,
            IItemViewModelFilter filter)
            : base(parent, source, filter)
        {
            // The root builds its children recursively from here; each folder does the same in its
            // own constructor.
            make();
        }


        protected override void make()
        {
            base.make();
        }
    }

    /// <summary>
    /// VM for a structural folder tree node
    /// </summary>
    public class Ec3FolderTreeNodeViewModel : Ec3TreeNodeViewModel
    {
        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3FolderTreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source, 
            IItemViewModelFilter filter)
            : base(parent, source, filter)
        {
            make();
        }


        protected override void make()
        {
            base.make();
        }
    }


    /// <summary>
    /// VM for a structural user item tree node
    /// </summary>
    public abstract class Ec3UserItemTreeNodeViewModel : Ec3TreeNodeViewModel
    {
        /// <summary>
        /// the user item that this tree node actually targets
        /// </summary>
        public Ec3UserItem UserItem
        {
            get
            {
                return m_model.TargetUserItem;
            }
        }


        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3UserItemTreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source, 
            IItemViewModelFilter filter)
            : base(parent, source, filter)
        {
            // Leaf items call an empty make(), so channel, setting and table nodes never gain
            // children even if the model has sub-nodes.
            make();
        }

        protected override void make()
        {
        }
    }

    /// <summary>
    /// VM for a structural user interface channel tree node
    /// </summary>
    public abstract class Ec3ChannelTreeNodeViewModel : Ec3UserItemTreeNodeViewModel
    {
        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3ChannelTreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source,
            IItemViewModelFilter filter)
            : base(parent, source, filter)
        {
        }
    }

    /// <summary>
    /// VM for a structural user interface numeric channel tree node (formerly BITS)
    /// </summary>
    public class Ec3NumericChannelTreeNodeViewModel : Ec3ChannelTreeNodeViewModel
    {
        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3NumericChannelTreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source,
            IItemViewModelFilter filter)
            : base(parent, source, filter)
        {
        }
    }

    /// <summary>
    /// VM for a structural user interface text channel tree node (formerly TTLE)
    /// </summary>
    public class Ec3TextChannelTreeNodeViewModel : Ec3ChannelTreeNodeViewModel
    {
        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3TextChannelTreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source,
            IItemViewModelFilter filter)
            : base(parent, source, filter)
        {
        }
    }

    /// <summary>
    /// VM for a structural user interface settings (option) tree node
    /// </summary>
    public abstract class Ec3SettingTreeNodeViewModel : Ec3UserItemTreeNodeViewModel
    {
        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3SettingTreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source,
            IItemViewModelFilter filter)
            : base(parent, source, filter)
        {
        }
    }

    /// <summary>
    /// VM for a structural user interface numeric setting tree node
    /// </summary>
    public class Ec3NumericSettingTreeNodeViewModel : Ec3SettingTreeNodeViewModel
    {
        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3NumericSettingTreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source,
            IItemViewModelFilter filter)
            : base(parent, source, filter)
        {
        }
    }

    /// <summary>
    /// VM for a structural user interface text setting tree node (TEXT)
    /// </summary>
    public class Ec3TextSettingTreeNodeViewModel : Ec3SettingTreeNodeViewModel
    {
        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3TextSettingTreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source,
            IItemViewModelFilter filter)
            : base(parent, source, filter)
        {
        }
    }

    /// <summary>
    /// VM for a structural user interface table (MAP) tree node
    /// </summary>
    public class Ec3TableTreeNodeViewModel : Ec3UserItemTreeNodeViewModel
    {
        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3TableTreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source,
            IItemViewModelFilter filter)
            : base(parent, source, filter)
        {
        }
    }

    /// <summary>
    /// VM for a structural user interface single-row table (2D MAP) tree node
    /// </summary>
    public class Ec3SingleRowTableTreeNodeViewModel : Ec3TableTreeNodeViewModel
    {
        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3SingleRowTableTreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source,
            IItemViewModelFilter filter)
            : base(parent, source, filter)
        {
        }
    }

    /// <summary>
    /// VM for a structural user interface multi-row table (3or4d MAP) tree node
    /// </summary>
    public class Ec3MultiRowTableTreeNodeViewModel : Ec3TableTreeNodeViewModel
    {
        /// <summary>
        /// construct view model with parent source tree node
        /// </summary>
        public Ec3MultiRowTableTreeNodeViewModel(Ec3BaseViewModel parent, Ec3TreeNode source,
            IItemViewModelFilter filter)
            : base(parent, source, filter)
        {
        }
    }


    /// <summary>
    /// VM for an ec3 data structure
    /// </summary>
    public class Ec3DataStructureViewModel : Ec3BaseViewModel
    {
        protected Ec3DataStructure m_model;

        /// <summary>
        /// construct view model with parent source object
        /// </summary>
        public Ec3DataStructureViewModel(Ec3BaseViewModel parent, Ec3DataStructure source, IItemViewModelFilter filter)
            : base(parent, filter)
        {
            if (source == null)
            {
                throw (new Exception("Ec3DataStructureViewModel() - with no source."));
            }
            // Kept for Data binding; make() currently builds nothing beneath the data structure.
            Data.Value = m_model = source;

            make();
        }


        /// <summary>
        /// visitor method to client construct
        /// </summary>
        protected override void make()
        {
        }
    }
}
