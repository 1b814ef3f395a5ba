/*
 * Adds nothing; it inherits the update notification of SettingViewModel.
 */
using EldaRix.EC3.DataModel;
using System.Linq.Expressions;

namespace EldaRix.ViewModel.EC3
{
	public class NumericSettingViewModel : SettingViewModel
	{
		public NumericSettingViewModel(UserItemModel model) : base(model)
		{
		}
	}
}
