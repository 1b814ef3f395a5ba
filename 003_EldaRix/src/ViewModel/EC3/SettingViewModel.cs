/*
 * Runs the base update, which refreshes the cell values, and then raises the Update event with the
 * same time.
 */
using EldaRix.EC3.DataModel;
using System;
using System.Linq.Expressions;

namespace EldaRix.ViewModel.EC3
{
	public class SettingViewModel : SingleCellUserItemViewModel
	{
		public SettingViewModel(UserItemModel model) : base(model)
		{
		}
		public override void OnUpdate(DateTime updatetime)
		{
			base.OnUpdate(updatetime);
			base.NotifyUpdate(updatetime);
		}
	}
}
