/*
 * Passes the model to UserItemViewModel and declares no members of its own.
 */
using EldaRix.EC3;
using EldaRix.EC3.DataModel;
using System.Linq.Expressions;

namespace EldaRix.ViewModel.EC3
{
	public class MultiRowTableViewModel : UserItemViewModel
	{
		public MultiRowTableViewModel(UserItemModel model) : base(model)
		{
		}
	}
}
