/*
 * The tree node is not stored, and make() adds nothing, so only the parent, the filter and the
 * enabled DisplayMode remain.
 */
using EldaRix.EC3;
using EldaRix.EC3.DataModel;
using System.Linq.Expressions;

namespace EldaRix.ViewModel.EC3
{
	public class UserItemFolderViewModel : Ec3BaseViewModel
	{
		public UserItemFolderViewModel(Ec3TreeNode model, Ec3BaseViewModel parent, IItemViewModelFilter filter) : base(parent, filter)
		{
		}
		protected override void make()
		{
		}
	}
}
