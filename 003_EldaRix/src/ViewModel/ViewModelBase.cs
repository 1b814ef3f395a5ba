/*
 * Base class for a tree of view models. It raises PropertyChanged, keeps registered properties,
 * and maintains a per-node flag that is true when any registered property in that node's subtree
 * is modified. OnPropertyModifyChanged pushes a change of one property's modified state up through
 * Parent links, setting flags upward or clearing them only where nothing below is still modified.
 * ReInitialize, Reset and Refresh recurse over registered properties and Children, and
 * GetModifiedCategories relies on the flags to skip unmodified subtrees. Parent links are kept in
 * step with Children by the attach and remove methods, and views are stored as an opaque
 * duplicate-free list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;

namespace EldaRix.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public delegate Boolean GetModifiedDelegate();

        public event PropertyChangedEventHandler PropertyChanged;
        protected delegate void propertychangedelegate(String name);

        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected virtual void NotifyPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Set by AttachChild or InsertChild and cleared by RemoveChild or RemoveAllChildren;
        /// IsRoot is simply Parent being null.
        /// </summary>
        public ViewModelBase Parent { get; protected set; }
        public ObservableCollection<ViewModelBase> Children { get; protected set; }
        public LinkedList<Object> Views { get; protected set; }
        public Object FirstView
        {
            get
            {
                if (Views.Count < 1)
                {
                    return null;
                }
                return Views.First.Value;
            }
        }

        /// <summary>
        /// Static, so one value is shared by every view model.
        /// </summary>
        public static String GlobalIdentityFilterKey
        {
            get;
            set;
        }

        public Boolean HasChildren
        {
            get
            {
                if (Children.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public Boolean IsRoot
        {
            get
            {
                if (Parent != null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Only the two AddProperty overloads that take a getter and a setter append here.
        /// Properties made from an initial value or with no arguments are left out of ReInitialize,
        /// Reset, Refresh, the modified check and category collection.
        /// </summary>
        protected LinkedList<IViewModelProperty> m_registeredproperties;
        protected Boolean m_isanydescendantpropertymodified;
        public virtual Boolean IsAnyDescendantPropertyModified
        {
            get
            {
                return m_isanydescendantpropertymodified;
            }
            protected set
            {
                m_isanydescendantpropertymodified = value;
                // Raised on every assignment, even when the value does not change.
                NotifyPropertyChanged("IsAnyDescendantPropertyModified");
                return;
            }
        }

        public EldaRix.Clipboard.UndoHistory UndoHistory { get; protected set; }

        public ViewModelBase()
        {
            construct();
        }
        /// <summary>
        /// Sets Parent only; the parent's Children is not updated, so AttachChild is still needed
        /// to put this node into the tree.
        /// </summary>
        public ViewModelBase(ViewModelBase parent)
        {
            construct();
            this.Parent = parent;
        }

        private void construct()
        {
            m_registeredproperties = new LinkedList<IViewModelProperty>();
            m_isanydescendantpropertymodified = false;
            this.Parent = null;
            this.Children = new ObservableCollection<ViewModelBase>();
            this.Views = new LinkedList<Object>();
            this.UndoHistory = new EldaRix.Clipboard.UndoHistory();
        }

        public void NotifyPropertyChanged<T>(ViewModelProperty<T> property)
        {
            if (property != null)
            {
                // The Id expression body must be a member access, such as () => Foo, which gives
                // the name "Foo"; any other shape leaves e null.
                MemberExpression e = property.Id.Body as MemberExpression;
                NotifyPropertyChanged(e.Member.Name);
            }
        }

        public ViewModelProperty<T> AddProperty<T>(Expression<Func<ViewModelProperty<T>>> id, ViewModelProperty<T>.GetDelegate<T> getter, ViewModelProperty<T>.SetDelegate<T> setter, ViewModelProperty<T>.ValidateDelegate<T> validator)
        {
            ViewModelProperty<T> p = new ViewModelProperty<T>(this, id, getter, setter, validator);
            m_registeredproperties.AddLast(p);
            return p;
        }

        public ViewModelProperty<T> AddProperty<T>(Expression<Func<ViewModelProperty<T>>> id, ViewModelProperty<T>.GetDelegate<T> getter, ViewModelProperty<T>.SetDelegate<T> setter)
        {
            ViewModelProperty<T> p = new ViewModelProperty<T>(this, id, getter, setter);
            m_registeredproperties.AddLast(p);
            return p;
        }

        public ViewModelProperty<T> AddProperty<T>(Expression<Func<ViewModelProperty<T>>> id, T initialvalue)
        {
            ViewModelProperty<T> p = new ViewModelProperty<T>(this, id, initialvalue);
            return p;
        }

        public ViewModelProperty<T> AddProperty<T>(Expression<Func<ViewModelProperty<T>>> id)
        {
            ViewModelProperty<T> p = new ViewModelProperty<T>(this, id);
            return p;
        }

        /// <summary>
        /// Reads property.IsModified as it stands now. If this node's flag already matches, nothing
        /// changes. Setting walks up and stops at the first ancestor already flagged, since
        /// everything above it is flagged too. Clearing stops at the first node that still has a
        /// modified property or a flagged child. Example: a cleared property with a modified
        /// sibling one level down stops at that parent, leaving ancestors flagged.
        /// </summary>
        public void OnPropertyModifyChanged<T>(ViewModelProperty<T> property)
        {
            Boolean setmod = property.IsModified;
            if (this.IsAnyDescendantPropertyModified == setmod)
            {
                return;
            }
            for (ViewModelBase p = this; p != null; p = p.Parent)
            {
                if (setmod)
                {
                    if (p.IsAnyDescendantPropertyModified)
                    {
                        break;
                    }
                    p.IsAnyDescendantPropertyModified = true;
                }
                else
                {
                    if (p.IsAnyDescendantPropertyModified == false)
                    {
                        break;
                    }
                    if (p.checkclearmodified() == false)
                    {
                        break;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Returns true only when it actually cleared this node's flag, which lets the upward walk
        /// continue.
        /// </summary>
        protected Boolean checkclearmodified()
        {
            if (this.IsAnyDescendantPropertyModified == false)
            {
                return false;
            }
            for (LinkedListNode<IViewModelProperty> n = m_registeredproperties.First; n != null; n = n.Next)
            {
                if (n.Value.GetIsModified())
                {
                    return false;
                }
            }
            for (Int32 i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i].IsAnyDescendantPropertyModified)
                {
                    return false;
                }
            }
            this.IsAnyDescendantPropertyModified = false;
            return true;
        }

        /// <summary>
        /// Clears the undo history and the flag of each node in the subtree; this node's flag is
        /// cleared before its children are visited.
        /// </summary>
        public void ReInitialize()
        {
            for (LinkedListNode<IViewModelProperty> n = m_registeredproperties.First; n != null; n = n.Next)
            {
                n.Value.ReInitialize();
            }
            this.UndoHistory.Clear();
            this.IsAnyDescendantPropertyModified = false;
            for (Int32 i = 0; i < this.Children.Count; i++)
            {
                this.Children[i].ReInitialize();
            }
            return;
        }

        /// <summary>
        /// Unlike ReInitialize, neither this nor Refresh touches UndoHistory or the modified flag
        /// directly.
        /// </summary>
        public void Reset()
        {
            for (LinkedListNode<IViewModelProperty> n = m_registeredproperties.First; n != null; n = n.Next)
            {
                n.Value.Reset();
            }
            for (Int32 i = 0; i < Children.Count; i++)
            {
                this.Children[i].Reset();
            }
            return;
        }

        public void Refresh()
        {
            for (LinkedListNode<IViewModelProperty> n = m_registeredproperties.First; n != null; n = n.Next)
            {
                n.Value.Refresh();
            }
            for (Int32 i = 0; i < Children.Count; i++)
            {
                this.Children[i].Refresh();
            }
            return;
        }

        /// <summary>
        /// Null or self throws; an existing child is a no-op. Parent is overwritten without
        /// removing the child from any previous parent's Children.
        /// </summary>
        public void AttachChild(ViewModelBase child)
        {
            if ((child == null) || (child == this))
            {
                throw new Exception("ViewModelBase.AttachChild() - No child or attaching to self.");
            }
            if (Children.Contains(child))
            {
                return;
            }
            Children.Add(child);
            child.Parent = this;
            return;
        }

        public void InsertChild(ViewModelBase insertafter, ViewModelBase child)
        {
            if (insertafter == null)
            {
                this.AttachChild(child);
                return;
            }
            if ((child == null) || (child == this))
            {
                throw new Exception("ViewModelBase.InsertChild() - No child or attaching to self.");
            }
            if (Children.Contains(child))
            {
                return;
            }
            // If insertafter is not a child, IndexOf gives −1 and the child is inserted at index
            // 0.
            Int32 index = Children.IndexOf(insertafter);
            Children.Insert(index + 1, child);
            child.Parent = this;
            return;
        }

        /// <summary>
        /// Clears the existing collection in place, so holders of it see the change. Old
        /// children lose their Parent.
        /// </summary>
        public void AttachOnlyChild(ViewModelBase child)
        {
            RemoveAllChildren();
            AttachChild(child);
        }

        public void RemoveChild(ViewModelBase child)
        {
            if ((child == null) || (child == this))
            {
                throw new Exception("ViewModelBase.RemoveChild() - Attempt to delete null or self reference.");
            }
            if (Children.Contains(child) == false)
            {
                return;
            }
            child.Parent = null;
            Children.Remove(child);
            return;
        }

        public void RemoveAllChildren()
        {
            for (Int32 i = 0; i < Children.Count; i++)
            {
                Children[i].Parent = null;
            }
            Children.Clear();
            return;
        }

        public void AttachView(Object view)
        {
            if (view == null)
            {
                return;
            }
            if (Views.Contains(view))
            {
                return;
            }
            Views.AddLast(view);
            return;
        }

        public void DetachView(Object view)
        {
            if (view == null)
            {
                return;
            }
            if (Views.Contains(view) == false)
            {
                return;
            }
            Views.Remove(view);
            return;
        }

        public ViewModelPropertyCategory GetModifiedCategories()
        {
            ViewModelPropertyCategory c = ViewModelPropertyCategory.None;
            getmodifiedcategories(ref c);
            return c;
        }

        /// <summary>
        /// Subtrees whose flag is false are skipped without looking at their properties, so a flag
        /// left stale by an unregistered property hides its categories.
        /// </summary>
        protected void getmodifiedcategories(ref ViewModelPropertyCategory categories)
        {
            if (IsAnyDescendantPropertyModified == false)
            {
                return;
            }
            for (LinkedListNode<IViewModelProperty> n = m_registeredproperties.First; n != null; n = n.Next)
            {
                if (n.Value.GetIsModified())
                {
                    categories |= n.Value.GetCategories();
                }
            }
            for (Int32 i = 0; i < Children.Count; i++)
            {
                Children[i].getmodifiedcategories(ref categories);
            }
        }
    }
}
