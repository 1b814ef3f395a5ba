using System;
using System.Linq;
using EldaRix.ViewModel;
using EldaRix.ViewModel.EC3;
using EldaRix.VirtualECUManagement;

namespace EldaRix.UX.DashboardView
{
	/// <summary>
	/// Base for items placed on a dashboard. The constructor requires a model, a parent and a data
	/// server, and the position values read from and write to the shared model.
	/// </summary>
	public abstract class DashboardItemViewModel : ViewModelBase
	{
		/// <summary>
		/// The @DashboardItemModel.
		/// </summary>
		protected DashboardItemModel m_model;

		/// <summary>
		/// The EC3-Server.
		/// </summary>
		protected IVirtualECUServer m_dataserver;

		/// <summary>
		/// The parent dashboard view model.
		/// </summary>
		public DashboardViewModel ParentDashboard
		{
			get
			{
				// This returns null if Parent has been set to something other than a
				// DashboardViewModel. The constructor always sets it to one.
				return Parent as DashboardViewModel;
			}
		}

		/// <summary>
		/// The "X" value for the top-left of the dashboard item.
		/// </summary>
		public ViewModelProperty<double> X1 { get; protected set; }

		/// <summary>
		/// The "Y" value for the top-left of the dashboard item.
		/// </summary>
		public ViewModelProperty<double> Y1 { get; protected set; }

		/// <summary>
		/// The "X" value for the bottom-right of the dashboard item.
		/// </summary>
		public ViewModelProperty<double> X2 { get; protected set; }

		/// <summary>
		/// The "Y" value for the bottom-right of the dashboard item.
		/// </summary>
		public ViewModelProperty<double> Y2 { get; protected set; }

		/// <summary>
		/// Indicates whether the item is selected or not.
		/// </summary>
		public ViewModelProperty<bool> IsSelected { get; protected set; }

		/// <summary>
		/// Indicates whether the item is highlighted or not.
		/// </summary>
		public ViewModelProperty<bool> IsHighlighted { get; protected set; }

		/// <summary>
		/// The title to give the EC3 Report Custom Presentation Marker for this item.
		/// </summary>
		public ViewModelProperty<string> HeaderTitle { get; protected set; }

		/// <summary>
		/// Sets the title to provide to the headers, provided from configuration file (HeaderTextOverride) or automatically from the header.
		/// </summary>
		protected string m_headertitle
		{
			get
			{
				// A non-null override wins, including an empty string, so an empty override gives
				// a blank title rather than falling back to the user item.
				if (m_model.HeaderTextOverride != null)
					return m_model.HeaderTextOverride;

				// There is no title when there are no children or when the first child is not a
				// UserItemViewModel.
				if (FirstOrOnlyUserItem == null)
					return null;

				return FirstOrOnlyUserItem.Title.Value;
			}
		}

		/// <summary>
		/// The abbreviatedtitle to give the EC3 Report Custom Presentation Marker for this item.
		/// </summary>
		public ViewModelProperty<string> HeaderAbbreviatedTitle { get; protected set; }

		/// <summary>
		/// Sets the abbreviated title to provide to the headers, provided from configuration file (AbbreviatedHeaderTextOverride) or automatically from the header.
		/// </summary>
		protected string m_headerabbreviatedtitle
		{
			get
			{
				// This follows the same rule as the full title. A non-null override, even an empty
				// one, takes priority over the user item's abbreviated title.
				if (m_model.AbbreviatedHeaderTextOverride != null)
					return m_model.AbbreviatedHeaderTextOverride;

				if (FirstOrOnlyUserItem == null)
					return null;

				return FirstOrOnlyUserItem.AbbreviatedTitle.Value;
			}
		}

		/// <summary>
		/// Gets the User Item User Item where there is only one user item child or where one is the first user item child.
		/// </summary>
		public UserItemViewModel FirstOrOnlyUserItem
		{
			get
			{
				// Only the first child is consulted. Later user items never provide the header
				// title.
				if (Children.Count == 0)
					return null;

				return Children[0] as UserItemViewModel;
			}
		}

		/// <summary>
		/// Constructs this item from the dashboard model.
		/// </summary>
		/// <param name="model">The dashboard item model.</param>
		/// <param name="parent">The parent DashboardViewModel.</param>
		/// <param name="dataserver">The data server.</param>
		public DashboardItemViewModel(DashboardItemModel model, DashboardViewModel parent, IVirtualECUServer dataserver)
		{
			// validate
			if (model == null || parent == null || dataserver == null)
			{
				// The check is done before anything is assigned, so a failed construction never
				// leaves a half-built item bound to a model.
				throw new Exception("DashboardItemViewModel() - with null model, parent or data-server.");
			}

			// set up item elements
			m_model = model;
			m_dataserver = dataserver;

			// set the parent
			Parent = parent;

			#region create the elements to be shown in the dashboard

			// create the elements
			X1 = AddProperty(() => X1,
				() => m_model.X1,
				a => m_model.X1 = a);
			// Each coordinate reads and writes the model directly, so edits made here go straight
			// into the dashboard model.
			Y1 = AddProperty(() => Y1,
				() => m_model.Y1,
				a => m_model.Y1 = a);
			X2 = AddProperty(() => X2,
				() => m_model.X2,
				a => m_model.X2 = a);
			Y2 = AddProperty(() => Y2,
				() => m_model.Y2,
				a => m_model.Y2 = a);
			// Selection and highlight are view state only. They start false and are not stored in
			// the model.
			IsSelected = AddProperty(() => IsSelected, false);
			IsSelected.NotifyModifiedChanged = false; // don't want it affecting modified states of the parent
			IsHighlighted = AddProperty(() => IsHighlighted, false);
			IsHighlighted.NotifyModifiedChanged = false; // don't want it affecting modified states of the parent
			// The title is computed on each read from the override or the first child. It has no
			// setter, so it is never written back to the model.
			HeaderTitle = AddProperty(() => HeaderTitle, () => m_headertitle);

			HeaderAbbreviatedTitle = AddProperty(() => HeaderAbbreviatedTitle, () => m_headerabbreviatedtitle);

			#endregion create the elements to be shown in the dashboard
		}

		#region control item state management

		/// <summary>
		/// Clears the control state of the item.
		/// </summary>
		public void ClearState()
		{
			// Both flags are cleared, so an item is never left selected or highlighted after this
			// call.
			IsSelected.Value = false;
			IsHighlighted.Value = false;
		}

		/// <summary>
		/// Sets the state of the item to highlighted.
		/// </summary>
		public void HighlightItem()
		{
			// Highlight and selection are kept mutually exclusive, so setting one clears the
			// other.
			IsSelected.Value = false;
			IsHighlighted.Value = true;
		}

		/// <summary>
		/// Sets the state of the item to selected.
		/// </summary>
		public void SelectItem()
		{
			IsSelected.Value = true;
			IsHighlighted.Value = false;
		}

		#endregion control item state management
	}
}
