/*
 * Adds nothing; it inherits ChannelViewModel's update notification.
 */
using EldaRix.EC3.DataModel;
using System.Linq.Expressions;

namespace EldaRix.ViewModel.EC3
{
	public class TextChannelViewModel : ChannelViewModel
	{
		public TextChannelViewModel(UserItemModel model) : base(model)
		{
		}
	}
}
