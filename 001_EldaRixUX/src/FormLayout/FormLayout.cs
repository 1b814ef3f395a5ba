/*
 * Measures a form of LayoutItem children so that left-hand labels line up within each group and
 * column. The constructor subscribes to the ContentHasFocus routed event, so the LayoutItem that
 * reports focus is stored in FocusedItem and announced by name. Each measure pass runs the base
 * measure and buildlayout, then measures every UIElement in Items. It then walks the sorted list
 * in runs that share LayoutGroup and LayoutColumn. When a run ends, each of its nodes gets the
 * run's widest label width through LabelAlignedSize and is measured again.
 */
using EldaRix.UX;
using System.Windows;
using System.Windows.Controls;

namespace EldaRix.UX.FormLayout
{
    public class FormLayout : LayoutGroup
    {
        /// <summary>
        /// Stays null until a ContentHasFocus event arrives; a source that is not a LayoutItem sets
        /// it back to null.
        /// </summary>
        public LayoutItem FocusedItem
        {
            get;
            protected set;
        }

        public FormLayout()
        {
            this.AddHandler(LayoutItem.ContentHasFocusEvent,new RoutedEventHandler(LayoutItemContentHasFocus));
        }

        protected void LayoutItemContentHasFocus(object sender, RoutedEventArgs e)
        {
            FocusedItem = e.Source as LayoutItem;
            OnPropertyChanged("FocusedItem");
            // Leaving Handled false lets the event keep travelling along its route, so handlers
            // further up still receive it.
            e.Handled = false;
        }

        protected void domeasure(Size constraint)
        {
            base.MeasureOverride(constraint);
            // The walk below treats consecutive nodes with the same LayoutGroup and LayoutColumn
            // as one run, so it depends on the order in which buildlayout leaves the list.
            EldaRix.Collections.SortedLinkedList<LayoutItem> lli = new EldaRix.Collections.SortedLinkedList<LayoutItem>(true);
            int o=0;
            buildlayout(0, ref o, ref lli);
            // first measure all elements normally
            int i;
            for (i = 0; i < Items.Count; i++)
            {
                if (Items[i] is UIElement)
                {
                    UIElement ui = Items[i] as UIElement;
                    ui.Measure(constraint);
                }
            }
            System.Collections.Generic.LinkedListNode<LayoutItem> node = lli.First;
            // we need to match all the label positions together 
            // so that all labels are left aligned
            // first all the left labels
            // this is complicated because of the concept of groups
            double maxwidth = 0, maxlabelwidth = 0;
            int group = 0, col = 0;
            System.Collections.Generic.LinkedListNode<LayoutItem> startnode = null;
            while (node != null)
            {
                if (node.Value.LabelPosition == LabelPosition.Left) // label position left
                {
                    if (startnode == null)
                    {
                        group = node.Value.LayoutGroup;
                        col = node.Value.LayoutColumn;
                        startnode = node;
                    }
                    // Example: A (label 40) and B (label 60) in group 1, column 0, then C in group
                    // 2. On reaching C, A and B both get LabelAlignedSize 60 and are re-measured,
                    // and a new run starts at C.
                    if (node.Value.LayoutGroup != group || node.Value.LayoutColumn != col || node == lli.Last)
                    {
                        // there has been a change
                        System.Collections.Generic.LinkedListNode<LayoutItem> endnode = node;
                        // When the run ends because the list ended, not because the group changed,
                        // the last node belongs to the run. Its widths join the maxima, and
                        // endnode is cleared so the backward loop runs to the end of the list.
                        if (node.Value.LayoutGroup == group && node.Value.LayoutColumn == col)
                        {
                            double elementwidth = node.Value.DesiredSize.Width; // we account for the fact that the last element may be the widest
                            double labelwidth = node.Value.LabelDesiredWidth;
                            if (elementwidth > maxwidth)
                                maxwidth = elementwidth;
                            if (labelwidth > maxlabelwidth)
                                maxlabelwidth = labelwidth;
                            endnode = null;
                        }
                        // here we need to re measure everything backwards from here
                        System.Collections.Generic.LinkedListNode<LayoutItem> backnode = startnode;
                        while(backnode != endnode)
                        {
                            backnode.Value.LabelAlignedSize = maxlabelwidth;
                            backnode.Value.Measure(constraint);
                            backnode = backnode.Next;
                        }
                        startnode = node;
                        maxwidth = 0;
                        maxlabelwidth = 0;
                        group = node.Value.LayoutGroup;
                        col = node.Value.LayoutColumn;
                    }
                    double width = node.Value.DesiredSize.Width;
                    double lwidth = node.Value.LabelDesiredWidth;
                    if (width > maxwidth)
                        maxwidth = width;
                    if (lwidth > maxlabelwidth)
                        maxlabelwidth = lwidth;
                }

                node = node.Next;
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            domeasure(constraint);
            return base.MeasureOverride(constraint);
        }
    }
}
