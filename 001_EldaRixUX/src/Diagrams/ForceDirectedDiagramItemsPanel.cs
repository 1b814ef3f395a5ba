/*
 * WPF Canvas that places DiagramItem children. Each measure pass sorts the children by view-model
 * type into node, link and pin lists and measures them in that order with the panel's constraint.
 * Arrange then reads the pin list and stacks every child from top to bottom. The two gap settings
 * are dependency properties with a default of 50.
 */
#define LOG
using EldaRix.Collections;
using System.Windows;
using System.Windows.Controls;

namespace EldaRix.UX.Diagrams
{
    public class ForceDirectedDiagramItemsPanel : Canvas
    {
        #region - properties -
        /// <summary>
        /// Registered with a default of 50.0; the Category and Description attributes on the
        /// wrapper show in designer property grids.
        /// </summary>
        public static readonly DependencyProperty MinHorizontalGapProperty =
            DependencyProperty.Register("MinHorizontalGap", typeof(double), typeof(ForceDirectedDiagramItemsPanel), new UIPropertyMetadata(50.0));

        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("The minimum horizontal gap between nodes.")]
        public double MinHorizontalGap
        {
            get { return (double)GetValue(MinHorizontalGapProperty); }
            set { SetValue(MinHorizontalGapProperty, value); }
        }

        public static readonly DependencyProperty MinVerticalGapProperty =
            DependencyProperty.Register("MinVerticalGap", typeof(double), typeof(ForceDirectedDiagramItemsPanel), new UIPropertyMetadata(50.0));

        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("The minimum vertical gap between nodes.")]
        public double MinVerticalGap
        {
            get { return (double)GetValue(MinVerticalGapProperty); }
            set { SetValue(MinVerticalGapProperty, value); }
        }
        #endregion

        #region - member data -
        /// <summary>
        /// Rebuilt on every measure. These lists are walked through First and Next like linked
        /// lists and are also searched by key.
        /// </summary>
        protected KeyedList<DiagramItem> m_nodes;
        protected KeyedList<DiagramItem> m_links;
        protected KeyedList<DiagramItem> m_pins;
        /// <summary>
        /// View model of the node that hosts the displayed nodes, taken from the node items.
        /// </summary>
        protected DiagramNodeViewModel m_diagramnode;
        #endregion

        #region - methods -
        protected void createkeyedlists()
        {
            m_nodes = new KeyedList<DiagramItem>();
            m_links = new KeyedList<DiagramItem>();
            m_pins = new KeyedList<DiagramItem>();
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                // Children that are not DiagramItems, or that have no ViewModel, are left out of
                // all three lists.
                DiagramItem diagram = InternalChildren[i] as DiagramItem;
                if (diagram != null && diagram.ViewModel != null)
                {
                    if (diagram.ViewModel is DiagramNodeViewModel)
                    {
                        m_nodes.Add(diagram);
                        // Each node item overwrites this, so the last one's parent wins. With no
                        // node items it keeps the value from an earlier pass.
                        m_diagramnode = diagram.ViewModel.NodeParent;
                    }
                    if (diagram.ViewModel is DiagramLinkViewModel)
                        m_links.Add(diagram);
                    if (diagram.ViewModel is DiagramPinViewModel)
                        m_pins.Add(diagram);

                }
            }
        }

        protected void measurealldiagramitems(Size constraint)
        {
            // Only listed items are measured here. Any other child keeps its previous DesiredSize,
            // which is zero if it was never measured, and ArrangeOverride still uses it.
            System.Collections.Generic.LinkedListNode<DiagramItem> next = m_nodes.First;
            while (next != null)
            {
                next.Value.Measure(constraint);
                next = next.Next;
            }

            next = m_links.First;
            while (next != null)
            {
                next.Value.Measure(constraint);
                next = next.Next;
            }

            next = m_pins.First;
            while (next != null)
            {
                next.Value.Measure(constraint);
                next = next.Next;
            }
        }

        protected void initialnodelayout()
        {
            System.Collections.Generic.LinkedListNode<DiagramItem> nextitem;
            nextitem = m_nodes.First;
            while (nextitem != null)
            {

                nextitem = nextitem.Next;
            }
        }

        protected void initialpinlayout()
        {
            System.Collections.Generic.LinkedListNode<DiagramItem> nextitem;
            DiagramPinViewModel pinitem;
            DiagramItem diagramnodeitem;
            nextitem = m_pins.First;
            while (nextitem != null)
            {
                // m_pins holds only items whose view model is a DiagramPinViewModel, so this cast
                // yields a pin view model.
                pinitem = nextitem.Value.ViewModel as DiagramPinViewModel;
                // Selects pins owned by the hosting node that sit on an edge, and finds the node
                // item keyed like the pin's owner.
                if ((pinitem.NodeParent == m_diagramnode) && (pinitem.PinModel.CurrentEdge != DiagramEdge.None))
                {
                    diagramnodeitem = m_nodes.Get(pinitem.NodeParent.Key);
                }
                nextitem = nextitem.Next;
            }
            
        }
        #endregion

        #region - overrides -
        /// <summary>
        /// The lists must be rebuilt before measuring, because ArrangeOverride reads them through
        /// initialpinlayout. The constraint is returned as the desired size, with any infinite
        /// dimension reported as zero, as Canvas does.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            createkeyedlists();
            measurealldiagramitems(constraint);
            Size desired = constraint;
            if (double.IsInfinity(desired.Width))
                desired.Width = 0.0;
            if (double.IsInfinity(desired.Height))
                desired.Height = 0.0;
            return desired;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            initialpinlayout();
            double y = 0.0;

            // Every child in InternalChildren is placed, not only the listed ones, at x 0 with its
            // desired size, and each next child starts 10 below the previous one; heights 40, 20
            // and 30 give tops 0, 50 and 80.
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                var rect = new Rect(0, y, InternalChildren[i].DesiredSize.Width, InternalChildren[i].DesiredSize.Height);
                InternalChildren[i].Arrange(rect);
                y += InternalChildren[i].DesiredSize.Height;
                y += 10.0;
            }


            // The full arrange size is claimed, whatever the children's total height.
            return arrangeSize;
        }

        #endregion

    }
}
