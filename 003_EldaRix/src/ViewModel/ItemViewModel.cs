/*
 * Tree-node view model carrying the common item properties, with three derived flags recomputed
 * when their source changes: HasGroupName from GroupName, and IsVisible and IsEnabled from
 * DisplayMode. FilterAction orders the display states from Remove to Enable. Children are added
 * either as a new titled child or by attaching an existing item that has no parent.
 */
using System;

namespace EldaRix.ViewModel
{
	public class ItemViewModel : ViewModelBase
	{
		public ViewModelProperty<bool> IsExpanded
		{
			get;
			protected set;
		}
		public ViewModelProperty<bool> IsSelected
		{
			get;
			protected set;
		}
		public ViewModelProperty<bool> IsUserModified
		{
			get;
			protected set;
		}
		public ViewModelProperty<string> Key
		{
			get;
			protected set;
		}
		public ViewModelProperty<string> Title
		{
			get;
			protected set;
		}
		public ViewModelProperty<string> AbbreviatedTitle
		{
			get;
			protected set;
		}
		public ViewModelProperty<string> Description
		{
			get;
			protected set;
		}
		public ViewModelProperty<string> GroupName
		{
			get;
			protected set;
		}
		public ViewModelProperty<string> ToolTip
		{
			get;
			protected set;
		}
		public ViewModelProperty<object> Data
		{
			get;
			protected set;
		}
		public ViewModelProperty<ItemViewModel.FilterAction> DisplayMode
		{
			get;
			protected set;
		}
		public ViewModelProperty<bool> HasGroupName
		{
			get;
			protected set;
		}
		protected bool m_hasgroupname
		{
			get
			{
				// False until GroupName has been set to a non-empty string.
				return this.GroupName.IsInitialized && !string.IsNullOrEmpty(this.GroupName.Value);
			}
		}
		public ViewModelProperty<bool> IsVisible
		{
			get;
			protected set;
		}
		protected bool m_isvisible
		{
			get
			{
				// Disable and Enable are visible; Remove and Hide are not, and neither is a
				// DisplayMode never set.
				return this.DisplayMode.IsInitialized && (this.DisplayMode.Value == ItemViewModel.FilterAction.Disable || this.DisplayMode.Value == ItemViewModel.FilterAction.Enable);
			}
		}
		public ViewModelProperty<bool> IsEnabled
		{
			get;
			protected set;
		}
		protected bool m_isenabled
		{
			get
			{
				// Only Enable counts as enabled, so a visible item can still be disabled.
				return this.DisplayMode.IsInitialized && this.DisplayMode.Value == ItemViewModel.FilterAction.Enable;
			}
		}
		public ItemViewModel()
		{
			this.defineproperties();
		}
		/// <summary>
		/// The parent is passed to the base constructor.
		/// </summary>
		protected ItemViewModel(ItemViewModel parent) : base(parent)
		{
			this.defineproperties();
		}
		private void defineproperties()
		{
			this.IsExpanded = base.AddProperty<bool>(() => this.IsExpanded, false);
			this.IsSelected = base.AddProperty<bool>(() => this.IsSelected, false);
			this.IsUserModified = base.AddProperty<bool>(() => this.IsUserModified, false);
			this.Key = base.AddProperty<string>(() => this.Key, null);
			this.Title = base.AddProperty<string>(() => this.Title, null);
			this.AbbreviatedTitle = base.AddProperty<string>(() => this.AbbreviatedTitle, null);
			this.Description = base.AddProperty<string>(() => this.Description, null);
			this.GroupName = base.AddProperty<string>(() => this.GroupName, null);
			this.Data = base.AddProperty<object>(() => this.Data, null);
			// Derived properties read their value from an m_ getter and are given no setter.
			this.HasGroupName = base.AddProperty<bool>(() => this.HasGroupName, () => this.m_hasgroupname, null);
			// The default Remove leaves a new item invisible and disabled until DisplayMode
			// changes; Ec3BaseViewModel sets it to Enable.
			this.DisplayMode = base.AddProperty<ItemViewModel.FilterAction>(() => this.DisplayMode, ItemViewModel.FilterAction.Remove);
			this.IsVisible = base.AddProperty<bool>(() => this.IsVisible, () => this.m_isvisible, null);
			this.IsEnabled = base.AddProperty<bool>(() => this.IsEnabled, () => this.m_isenabled, null);
			// Links are made after both ends exist, because AddDependant ignores null and an
			// earlier call would link nothing.
			this.GroupName.AddDependant(this.HasGroupName);
			this.DisplayMode.AddDependant(this.IsVisible);
			this.DisplayMode.AddDependant(this.IsEnabled);
		}
		/// <summary>
		/// The child receives this as parent through the constructor, is titled, and is appended to
		/// Children.
		/// </summary>
		public ItemViewModel AddChild(string title)
		{
			ItemViewModel itemViewModel = new ItemViewModel(this);
			itemViewModel.Title.Value = title;
			base.Children.Add(itemViewModel);
			return itemViewModel;
		}
		/// <summary>
		/// Checks run in order and throw on a null argument, on a child already in this parent's
		/// list, or on a child with any parent; otherwise the child is appended and its Parent set.
		/// </summary>
		public static void AddChild(ItemViewModel parent, ItemViewModel child)
		{
			if (parent == null || child == null)
			{
				throw new Exception("TreeViewItemViewModel.AddChild() - Null parent or child.");
			}
			if (parent.Children.Contains(child))
			{
				throw new Exception("TreeViewItemViewModel.AddChild() - Child is already child of parent.");
			}
			if (child.Parent != null)
			{
				throw new Exception("TreeViewItemViewModel.AddChild() - Child already has parent.");
			}
			parent.Children.Add(child);
			child.Parent = parent;
		}
		/// <summary>
		/// Display states from least to most shown.
		/// </summary>
		public enum FilterAction
		{
			Remove,
			Hide,
			Disable,
			Enable
		}
	}
}
