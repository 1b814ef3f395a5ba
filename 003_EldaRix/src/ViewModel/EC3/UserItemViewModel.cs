/*
 * Binds a view model to a non-null user item model. The constructor stores the model and calls
 * make(), which adds the initialized, connected and formatter properties and then registers this
 * object with the model. OnUpdate rebuilds the title, abbreviated title and description from the
 * model identity, or from per-item overrides, and copies the model's initialized and connected
 * flags. Subclasses extend OnUpdate and call NotifyUpdate to raise the Update event.
 */
using EldaRix.EC3;
using EldaRix.EC3.DataModel;
using System;
using System.Linq.Expressions;

namespace EldaRix.ViewModel.EC3
{
	public abstract class UserItemViewModel : Ec3BaseViewModel, IECUDataNode
	{
		public UserItemModel Model
		{
			get;
			protected set;
		}
		public ViewModelProperty<bool> IsInitialized
		{
			get;
			protected set;
		}
		public ViewModelProperty<bool> IsConnected
		{
			get;
			protected set;
		}
		public ViewModelProperty<ECUDataFormatter> Formatter
		{
			get;
			protected set;
		}
		/// <summary>
		/// Static, so it applies to every instance; when true and there is no override, the
		/// description gains the template file name, as in "Speed (a.xml)".
		/// </summary>
		public static bool IncludeTemplateInDescription;
		protected string m_titleoverride;
		/// <summary>
		/// Setting null restores the model title at once; any other value replaces Title at once,
		/// without waiting for an update.
		/// </summary>
		public string TitleOverride
		{
			get
			{
				return this.m_titleoverride;
			}
			set
			{
				this.m_titleoverride = value;
				if (this.m_titleoverride == null)
				{
					base.Title.Value = this.Model.Identity.Title;
					return;
				}
				base.Title.Value = this.m_titleoverride;
			}
		}
		protected string m_abbreviatedtitleoverride;
		public string AbbreviatedTitleOverride
		{
			get
			{
				return this.m_abbreviatedtitleoverride;
			}
			set
			{
				this.m_abbreviatedtitleoverride = value;
				if (this.m_abbreviatedtitleoverride == null)
				{
					base.AbbreviatedTitle.Value = this.Model.Identity.AbbreviatedTitle;
					return;
				}
				base.AbbreviatedTitle.Value = this.m_abbreviatedtitleoverride;
			}
		}
		protected string m_descriptionoverride;
		public string DescriptionOverride
		{
			get
			{
				return this.m_descriptionoverride;
			}
			set
			{
				this.m_descriptionoverride = value;
				if (this.m_descriptionoverride == null)
				{
					base.Description.Value = this.Model.Identity.Description;
					return;
				}
				base.Description.Value = this.m_descriptionoverride;
			}
		}
		/// <summary>
		/// Raised only through NotifyUpdate.
		/// </summary>
		public event ECUDataUpdateDelegate Update;
		/// <summary>
		/// No parent and no filter, so DisplayMode stays Enable and filter() leaves it.
		/// </summary>
		public UserItemViewModel(UserItemModel model) : base(null, null)
		{
			if (model == null)
			{
				throw new Exception("UserItemViewModel() - with null model.");
			}
			this.Model = model;
			// make() is virtual and runs before subclass constructor bodies, so properties that
			// subclasses create in their constructors do not exist yet at this point.
			this.make();
		}
		public UserItemViewModel(UserItemModel model, Ec3BaseViewModel parent, IItemViewModelFilter filter) : base(parent, filter)
		{
			if (model == null)
			{
				throw new Exception("UserItemViewModel() - with null model.");
			}
			this.Model = model;
			this.make();
		}
		/// <summary>
		/// The properties are created before AddBinding, so they already exist when the model
		/// receives the binding.
		/// </summary>
		protected override void make()
		{
			this.IsInitialized = base.AddProperty<bool>(() => this.IsInitialized, false);
			this.IsConnected = base.AddProperty<bool>(() => this.IsConnected, false);
			this.Formatter = base.AddProperty<ECUDataFormatter>(() => this.Formatter, null);
			this.Model.AddBinding(this);
		}
		/// <summary>
		/// Does nothing when no handler is attached.
		/// </summary>
		protected void NotifyUpdate(DateTime updatetime)
		{
			if (this.Update != null)
			{
				this.Update(this, updatetime);
			}
		}
		/// <summary>
		/// The time is not used here; the override of Initialize runs, and overriding classes call
		/// this first.
		/// </summary>
		public virtual void OnUpdate(DateTime updatetime)
		{
			this.Initialize();
		}
		public virtual void Initialize()
		{
			if (this.TitleOverride == null)
			{
				base.Title.Value = this.Model.Identity.Title;
			}
			else
			{
				base.Title.Value = this.TitleOverride;
			}
			if (this.AbbreviatedTitleOverride == null)
			{
				base.AbbreviatedTitle.Value = this.Model.Identity.AbbreviatedTitle;
			}
			else
			{
				base.AbbreviatedTitle.Value = this.AbbreviatedTitleOverride;
			}
			if (this.DescriptionOverride == null)
			{
				if (!UserItemViewModel.IncludeTemplateInDescription)
				{
					base.Description.Value = this.Model.Identity.Description;
				}
				else
				{
					// GetFileName drops the directory, so a root path "defs/a.xml" contributes
					// "a.xml".
					base.Description.Value = string.Format("{0} ({1})", this.Model.Identity.Description, System.IO.Path.GetFileName(this.Model.Definition.Root.Pathname));
				}
			}
			else
			{
				base.Description.Value = this.DescriptionOverride;
			}
			this.IsInitialized.Value = this.Model.IsInitialized;
			this.IsConnected.Value = this.Model.IsConnected;
		}
	}
}
