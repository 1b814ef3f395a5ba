/*
 * Chooses a data template for each dashboard item by view-model type. Realtime value items and
 * realtime value list items get named templates looked up from the container's resources. Any
 * other item, or a container that is not a FrameworkElement, falls back to the base selector.
 */
using System.Windows.Controls;
using System.Windows;

namespace EldaRix.UX.DashboardView
{
    public class DashboardItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item is DashboardRealtimeValueItemViewModel)
            {
                return element.FindResource("DashboardItemTemplate_StandardRealtimePanel") as DataTemplate;
            }

            if (element != null && item is DashboardRealtimeValueListItemViewModel)
            {
                return element.FindResource("DashboardItemTemplate_StandardRealtimeListPanel") as DataTemplate;
            }

            return base.SelectTemplate(item, container);
        }

        public DashboardItemTemplateSelector()
        {
        }
    }
}
