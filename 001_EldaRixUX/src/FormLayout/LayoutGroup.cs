/*
 * Defines a WPF items control that groups form layout items under an optional header, with
 * dependency properties for orientation, expansion and styling. Its buildlayout method walks the
 * group's items recursively, giving each LayoutItem a group number and a column index and adding
 * it to a shared sorted list. Nested groups receive this group's number as their parent, and the
 * shared maxgroup counter grows as deeper groups are reached. The fields m_group and m_maxcolumn
 * hold the results of the last buildlayout call, so a parent reads a child's m_maxcolumn only
 * after recursing into it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using EldaRix.Collections;

namespace EldaRix.UX.FormLayout
{
    public class LayoutGroup : ItemsControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Each property except AlternateStyle uses AffectsMeasure, so a change forces a new
        /// measure pass. AlternateStyle uses AffectsRender and only triggers a redraw. Defaults are
        /// Vertical, a null header, expanded, header visible, toggle allowed and alternate styling
        /// off.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(LayoutGroup), new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(LayoutGroup), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));
        /// <summary>
        /// IsExpandedChanged runs on every change of IsExpanded, whether the group expands or
        /// collapses.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(LayoutGroup), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(IsExpandedChanged)));
        public static readonly DependencyProperty IsHeaderVisibleProperty = DependencyProperty.Register("IsHeaderVisible", typeof(bool), typeof(LayoutGroup), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty CanToggleExpandedProperty = DependencyProperty.Register("CanToggleExpanded", typeof(bool), typeof(LayoutGroup), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty AlternateStyleProperty = DependencyProperty.Register("AlternateStyle", typeof(bool), typeof(LayoutGroup), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        protected int m_maxcolumn;
        protected int m_group;

        [Category("Appearance")]
        [Description("Orientation of items in the group.")]
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the content for the control's header.  This is a dependency property.
        /// </summary>
        [Category("Content")]
        [Description("Header of the group.")]
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        [Description("True if the group is currently expanded.")]
        [Category("Appearance")]
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Responds to changed in the IsExpanded property.
        /// Will ensure the header is visible.
        /// </summary>
        protected static void IsExpandedChanged(DependencyObject dob, DependencyPropertyChangedEventArgs e)
        {
            (dob as LayoutGroup).BringIntoView();
        }

        [Description("True if the header is visible.")]
        [Category("Appearance")]
        public bool IsHeaderVisible
        {
            get { return (bool)GetValue(IsHeaderVisibleProperty); }
            set { SetValue(IsHeaderVisibleProperty, value); }
        }

        /// <summary>
        /// If true the group can expand/collapse via a toggle.
        /// If false it is always expanded.
        /// </summary>
        [Category("Appearance")]
        [Description("True if the group can toggle between expanding/collapsed.")]
        public bool CanToggleExpanded
        {
            get { return (bool)GetValue(CanToggleExpandedProperty); }
            set { SetValue(CanToggleExpandedProperty, value); }
        }

        [Category("Appearance")]
        [Description("If true the alternate styling is used.")]
        public bool AlternateStyle
        {
            get { return (bool)GetValue(AlternateStyleProperty); }
            set { SetValue(AlternateStyleProperty, value); }
        }

        public LayoutGroup()
        {
            // Turns off tab focus for the group itself; its items keep their own IsTabStop
            // settings.
            IsTabStop = false;
        }


        protected void buildlayout(int parentgroup, ref int maxgroup, ref SortedLinkedList<LayoutItem> allitems)
        {
            // Resets on every build so that a stale width from an earlier pass is not carried
            // over.
            m_maxcolumn = 0;

            m_group = parentgroup;

            // Only a group with a visible header starts a new group level. A headerless group
            // shares its parent's number, so its items line up with the parent's items.
            if (IsHeaderVisible)
                m_group++;

            // Adds one rather than assigning, so maxgroup equals m_group only when parentgroup did
            // not already exceed maxgroup.
            if (m_group > maxgroup)
                maxgroup++;
            int column = 0;
            LayoutGroup child;
            LayoutItem item;
            foreach (object obj in Items)
            {
                object uie = obj;

                // Unwraps a generated container to the first visual child that is a LayoutItem or
                // LayoutGroup. If the container has no such child, uie stays the presenter and
                // matches neither branch below, but the column still advances.
                if (uie is ContentPresenter)
                {
                    ContentPresenter cp = uie as ContentPresenter;
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(cp); i++)
                    {
                        DependencyObject d = VisualTreeHelper.GetChild(cp, i);
                        if (d is LayoutItem || d is LayoutGroup)
                        {
                            uie = d;
                            break;
                        }
                    }
                }
                if (uie is LayoutItem)
                {
                    item = uie as LayoutItem;
                    // Clears any label width left from an earlier pass before the item is placed
                    // again.
                    item.LabelAlignedSize = 0;
                    item.SetLayoutCoordinates(m_group, column);
                    allitems.Add(item);
                }
                if (uie is LayoutGroup)
                {
                    child = (LayoutGroup)uie;
                    child.buildlayout(m_group, ref maxgroup, ref allitems);
                    // A child's width counts toward this group only when the child has no visible
                    // header, because only then do its items share this group's number.
                    if (!child.IsHeaderVisible && child.m_maxcolumn > m_maxcolumn)
                        m_maxcolumn = child.m_maxcolumn;
                }

                // In a vertical group, each item gets the next column: with three items, they get
                // columns 0, 1 and 2, and m_maxcolumn ends at 3. In a horizontal group, every item
                // stays at column 0 and m_maxcolumn stays 0.
                if (Orientation == Orientation.Vertical)
                    column++;

                if (column > m_maxcolumn)
                    m_maxcolumn = column;
            }
            return;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Raises PropertyChanged only when at least one handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

    }

}
