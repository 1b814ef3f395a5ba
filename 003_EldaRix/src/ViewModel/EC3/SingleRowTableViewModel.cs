/*
 * Passes the model to UserItemViewModel and declares no members of its own.
 */
using EldaRix.EC3;
using EldaRix.EC3.DataModel;
using System.Linq.Expressions;

namespace EldaRix.ViewModel.EC3
{
	public class SingleRowTableViewModel : UserItemViewModel
	{
		public SingleRowTableViewModel(UserItemModel model) : base(model)
		{
		}
	}
}
