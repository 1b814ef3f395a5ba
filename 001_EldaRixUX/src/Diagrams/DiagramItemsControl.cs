/*
 * Wraps each diagram item that is not already a DiagramItem in a new DiagramItem that holds this
 * control. Each container then gets the control's ItemTemplate, and for element view models its
 * key, its Canvas attached position properties and its selection and highlight flags are bound to
 * the view model. The Canvas properties only take effect when the items panel is a Canvas.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EldaRix.UX.Diagrams
{
    public class DiagramItemsControl : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DiagramItem(this);
        }

        /// <summary>
        /// An item that is already a DiagramItem is used directly as its own container, and no new
        /// one is created.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if ((item as DiagramItem) == null)
            {
                return false;
            }
            return true;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            DiagramItem diagramitem = element as DiagramItem;
            base.PrepareContainerForItemOverride(element, item);

            diagramitem.ContentTemplate = ItemTemplate;

            // Items that are not DiagramElementViewModel get only the content template, with no
            // key, position or state bindings.
            if ( item is DiagramElementViewModel )
            {
                diagramitem.ViewModel = item as DiagramElementViewModel;
                diagramitem.Key = diagramitem.ViewModel.Key;

                DiagramElementViewModel element_VM = item as DiagramElementViewModel;

                // Each binding reads the Value member of a view-model property. X1 and Y1 feed
                // Left and Top, while X2 and Y2 feed Right and Bottom; on a Canvas, Left and Top
                // take precedence when both pairs are set.
                Binding binding = new Binding("X1.Value");
                binding.Source = element_VM;
                diagramitem.SetBinding(Canvas.LeftProperty, binding);

                binding = new Binding("Y1.Value");
                binding.Source = element_VM;
                diagramitem.SetBinding(Canvas.TopProperty, binding);

                binding = new Binding("X2.Value");
                binding.Source = element_VM;
                diagramitem.SetBinding(Canvas.RightProperty, binding);

                binding = new Binding("Y2.Value");
                binding.Source = element_VM;
                diagramitem.SetBinding(Canvas.BottomProperty, binding);

                binding = new Binding("IsSelected.Value");
                binding.Source = element_VM;
                diagramitem.SetBinding(DiagramItem.IsSelectedProperty, binding);

                binding = new Binding("IsHighlighted.Value");
                binding.Source = element_VM;
                diagramitem.SetBinding(DiagramItem.IsHighlightedProperty, binding);
            }
        }
    }
}
