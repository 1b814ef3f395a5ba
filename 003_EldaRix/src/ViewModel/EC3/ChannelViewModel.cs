/*
 * Runs the base update and then raises the Update event with the same time.
 */
using EldaRix.EC3.DataModel;
using System;

namespace EldaRix.ViewModel.EC3
{
	public class ChannelViewModel : SingleCellUserItemViewModel
	{
		public ChannelViewModel(UserItemModel model) : base(model)
		{
		}
		public override  void OnUpdate(DateTime updatetime)
		{
			base.OnUpdate(updatetime);
			base.NotifyUpdate(updatetime);
		}
	}
}
