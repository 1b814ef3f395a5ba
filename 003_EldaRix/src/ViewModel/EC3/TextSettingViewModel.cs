/*
 * Adds nothing; it inherits SettingViewModel's update notification.
 */
using EldaRix.EC3.DataModel;
using System.Linq.Expressions;

namespace EldaRix.ViewModel.EC3
{
	public class TextSettingViewModel : SettingViewModel
	{
		public TextSettingViewModel(UserItemModel model) : base(model)
		{
		}
	}
}
