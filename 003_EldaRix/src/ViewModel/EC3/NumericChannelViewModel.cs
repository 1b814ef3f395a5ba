/*
 * Adds nothing; it inherits the update notification of ChannelViewModel.
 */
using EldaRix.EC3.DataModel;
using System.Linq.Expressions;

namespace EldaRix.ViewModel.EC3
{
	public class NumericChannelViewModel : ChannelViewModel
	{
		public NumericChannelViewModel(UserItemModel model) : base(model)
		{
		}
	}
}
