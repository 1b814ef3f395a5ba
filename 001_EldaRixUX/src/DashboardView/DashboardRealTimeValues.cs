/*
 * Declares two view model types that add no members of their own; each constructor passes its item
 * model, parent dashboard view model and data server unchanged to DashboardItemViewModel, so all
 * their behaviour comes from that base class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EldaRix.VirtualECUManagement;
using EldaRix.UX;

namespace EldaRix.UX.DashboardView
{
    public class DashboardRealtimeValueItemViewModel : DashboardItemViewModel
    {
        public DashboardRealtimeValueItemViewModel(DashboardItemModel model, DashboardViewModel parent, IVirtualECUServer dataserver)
            : base(model, parent, dataserver)
        {
        }       
    }

    public class DashboardRealtimeValueListItemViewModel : DashboardItemViewModel
    {
        public DashboardRealtimeValueListItemViewModel(DashboardItemModel model, DashboardViewModel parent, IVirtualECUServer dataserver)
            : base(model, parent, dataserver)
        {}

    }
}
