/*
 * Base for EC3 view models, holding an optional filter that decides DisplayMode. Items start
 * enabled; filter() replaces this with the filter's result and leaves it unchanged when there is
 * no filter. Subclasses create their properties in make().
 */
using EldaRix.EC3;
using EldaRix.EC3.DataModel;
using System.Linq.Expressions;

namespace EldaRix.ViewModel.EC3
{
	public abstract class Ec3BaseViewModel : ItemViewModel
	{
		protected IItemViewModelFilter m_filter;
		/// <summary>
		/// Null when there is no filter.
		/// </summary>
		protected string m_identitykey
		{
			get
			{
				if (this.m_filter == null)
				{
					return null;
				}
				return this.m_filter.IdentityKey;
			}
		}
		public Ec3BaseViewModel(Ec3BaseViewModel parent, IItemViewModelFilter filter)
		{
			base.Parent = parent;
			this.m_filter = filter;
			base.DisplayMode.Value = ItemViewModel.FilterAction.Enable;
		}
		protected void filter()
		{
			if (this.m_filter != null)
			{
				base.DisplayMode.Value = this.m_filter.Filter(this);
			}
		}
		protected abstract void make();
	}
}
