/*
 * Picks a diagram item's data template by the type of its view model, looking up a fixed resource
 * key for nodes, links or pins from the container. Any other item, or a container that is not a
 * FrameworkElement, falls back to the base selector; FindResource throws when a key cannot be
 * found.
 */
using System.Windows;
using System.Windows.Controls;

namespace EldaRix.UX.Diagrams
{
    public class DiagramItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement frameworkElement = container as FrameworkElement;
            if (frameworkElement != null && item is DiagramNodeViewModel)
            {
                return frameworkElement.FindResource("DiagramItemTemplate_BaseNode") as DataTemplate;
            }
            else if (frameworkElement != null && item is DiagramLinkViewModel)
            {
                return frameworkElement.FindResource("DiagramItemTemplate_BaseLink") as DataTemplate;
            }
            else if (frameworkElement != null && item is DiagramPinViewModel)
            {
                return frameworkElement.FindResource("DiagramItemTemplate_BasePin") as DataTemplate;
            }
            return base.SelectTemplate(item, container);
        }
    }
}
