/*
 * Runs the base update, which reinitializes titles and flags, and then raises Update with the same
 * time.
 */
using EldaRix.EC3;
using EldaRix.EC3.DataModel;
using System;
using System.Linq.Expressions;

namespace EldaRix.ViewModel.EC3
{
	public class TableViewModel : UserItemViewModel
	{
		public TableViewModel(UserItemModel model) : base(model)
		{
		}
		public override  void OnUpdate(DateTime updatetime)
		{
			base.OnUpdate(updatetime);
			base.NotifyUpdate(updatetime);
		}
	}
}
