/*
 * Computes a first placement for a tree of layouter nodes, giving each unplaced direct child of
 * the root its own start centred at the origin. A node is centred at a point and its pins are
 * spread evenly along its four edges. Each link leaving a pin is butted against that pin, and an
 * unplaced node at the link's far end is placed against the link. Nodes that were only asked to
 * sit beside this one are then set off by MinimumSpacing. Placement recurses depth first, and
 * every node, pin and link reached must already have a size, because setting a location without
 * one throws.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace EldaRix.UX.Diagrams
{
    public abstract class DiagramLayouter
    {
        #region Public Members

        /// <summary>
        /// DoFirstLayout walks the direct children of this container, and ResetLayout clears the
        /// whole tree below it.
        /// </summary>
        public LayouterNode RootNode { get; protected set; }
        /// <summary>
        /// Gap kept between a node and a node positioned beside it: the width is used for left and
        /// right neighbours, the height for top and bottom ones. It starts at 50 by 50 and, being a
        /// public field, can be changed before a layout.
        /// </summary>
        public Size MinimumSpacing;

        public DiagramLayouter(LayouterNode root)
        {
            // A layouter cannot exist without a root, so every later member may use RootNode
            // without a null check.
            if (root == null)
            {
                throw new Exception("DiagramLayouter() - with no node to layout.");
            }

            this.RootNode = root;

            this.MinimumSpacing = new Size(50, 50);
        }

        /// <summary>
        /// Invalidate clears sizes as well as locations for the root and everything under it, so
        /// sizes must be set again before the next DoFirstLayout, whose SetLocation calls would
        /// otherwise throw.
        /// </summary>
        public void ResetLayout()
        {
            this.RootNode.Invalidate();
        }

        public virtual void DoFirstLayout()
        {
            if (this.RootNode.Nodes.Count == 0 ) { return; }

            // Children already reached through links or position hints from an earlier child are
            // skipped. Unconnected groups each start centred at (0,0), so they begin at the same
            // point.
            for(var node = this.RootNode.Nodes.First; node != null; node = node.Next)
            {
                if (!node.Value.HasLocation)
                {
                    this.dofirstlayoutnoderecursive(node.Value, 0, 0);
                }
            }
        }

        #endregion Public Members

        #region Protected Members

        /// <summary>
        /// Places one node centred at (cx, cy), then its pins, then its links and linked nodes,
        /// then its position-spaced nodes, recursing into every node it places.
        /// </summary>
        protected void dofirstlayoutnoderecursive(LayouterNode node, double cx, double cy)
        {
            if (node == null) { return; }
            // This early return is what ends the recursion when links form a cycle; callers that
            // want a node placed again must clear its location first.
            if (node.HasLocation) { return; }

            // Example: a 100x40 node centred at (0,0) gets its top-left corner at (-50,-20).
            node.SetLocation(LayouterElementHandlePosition.Centre, new Point(cx, cy));

            var topleft = node.GetLocation(LayouterElementHandlePosition.TopLeftCorner).Value;

            var tly = topleft.Y;
            var tlx = topleft.X;

            // Left and top pins are measured from the top-left corner; right pins use x shifted by
            // the width and bottom pins use y shifted by the height, so each edge gets its own
            // fixed coordinate.
            firstlayoutpins(node, LayouterNodeEdge.Left, tlx, tly);
            firstlayoutpins(node, LayouterNodeEdge.Top, tlx, tly);
            firstlayoutpins(node, LayouterNodeEdge.Right, tlx + node.Size.Value.Width, tly);
            firstlayoutpins(node, LayouterNodeEdge.Bottom, tlx, tly + node.Size.Value.Height);

            // This must follow the pin layout because each link is placed from its pin's centre.
            this.firstlayoutlinkandlinkednodes(node, LayouterNodeEdge.Left);
            this.firstlayoutlinkandlinkednodes(node, LayouterNodeEdge.Top);
            this.firstlayoutlinkandlinkednodes(node, LayouterNodeEdge.Right);
            this.firstlayoutlinkandlinkednodes(node, LayouterNodeEdge.Bottom);

            // Only nodes whose PositionRelativeTo is this node are in this list, and each is
            // placed on the side named by its PositionRelativeToEdge.
            var posnode = node.PositionSpacedNodes.First;

            while (posnode != null)
            {
                if (!posnode.Value.HasLocation)
                {
                    LayouterElementHandlePosition localhandle = LayouterElementHandlePosition.None;
                    Point? offset = null;

                    switch (posnode.Value.PositionRelativeToEdge)
                    {
                        case LayouterNodeEdge.Left:
                            var lefthandle = node.GetLocation(LayouterElementHandlePosition.LeftEdgeMidPoint).Value;
                            // Example: for a 100x40 node centred at (0,0) the left midpoint is
                            // (-50,0); with 50 spacing the neighbour's right midpoint goes to
                            // (-100,0), so a 60x20 neighbour gets centre (-130,0).
                            offset = new Point(lefthandle.X - this.MinimumSpacing.Width, lefthandle.Y);
                            localhandle = LayouterElementHandlePosition.RightEdgeMidPoint;
                            break;
                        case LayouterNodeEdge.Top:
                            var tophandle = node.GetLocation(LayouterElementHandlePosition.TopEdgeMidPoint).Value;
                            offset = new Point(tophandle.X, tophandle.Y - this.MinimumSpacing.Height);
                            localhandle = LayouterElementHandlePosition.BottomEdgeMidPoint;
                            break;
                        case LayouterNodeEdge.Bottom:
                            var bottomhandle = node.GetLocation(LayouterElementHandlePosition.BottomEdgeMidPoint).Value;
                            offset = new Point(bottomhandle.X, bottomhandle.Y + this.MinimumSpacing.Height);
                            localhandle = LayouterElementHandlePosition.TopEdgeMidPoint;
                            break;
                        case LayouterNodeEdge.Right:
                            var righthandle = node.GetLocation(LayouterElementHandlePosition.RightEdgeMidPoint).Value;
                            offset = new Point(righthandle.X + this.MinimumSpacing.Width, righthandle.Y);
                            localhandle = LayouterElementHandlePosition.LeftEdgeMidPoint;
                            break;
                    }

                    // The neighbour is anchored by its facing edge so the gap is measured edge to
                    // edge whatever its size. An unmatched edge value leaves offset null, and the
                    // Value access here then throws.
                    posnode.Value.SetLocation(localhandle, offset.Value);

                    var centre = posnode.Value.GetLocation(LayouterElementHandlePosition.Centre).Value;

                    // The centre is read first and the location then cleared, because the
                    // recursive call returns at once for a node that already has a location.
                    posnode.Value.InvalidateLocation();
                    this.dofirstlayoutnoderecursive(posnode.Value, centre.X, centre.Y);
                }

                posnode = posnode.Next;
            }
        }

        /// <summary>
        /// Spreads the pins of one edge evenly along it, starting from the corner point (x, y) and
        /// stepping along the edge.
        /// </summary>
        protected void firstlayoutpins(LayouterNode node, LayouterNodeEdge edge, double x, double y)
        {
            var spacing = 0d;
            var next = 0d;
            LinkedListNode<LayouterPin> walk = null;

            switch (edge)
            {
                case LayouterNodeEdge.Left:
                    // Example: a 90-high node with two left pins gives spacing 90/3 = 30, so the
                    // pins are centred at y + 30 and y + 60. An edge with no pins gives a null
                    // walk, and nothing is placed.
                    spacing = node.Size.Value.Height / (node.LeftPins.Count + 1);
                    walk = node.LeftPins.First;
                    break;
                case LayouterNodeEdge.Top:
                    spacing = node.Size.Value.Width / (node.TopPins.Count + 1);
                    walk = node.TopPins.First;
                    break;
                case LayouterNodeEdge.Right:
                    spacing = node.Size.Value.Height / (node.RightPins.Count + 1);
                    walk = node.RightPins.First;
                    break;
                case LayouterNodeEdge.Bottom:
                    spacing = node.Size.Value.Width / (node.BottomPins.Count + 1);
                    walk = node.BottomPins.First;
                    break;
            }

            next = spacing;

            while (walk != null)
            {
                Point p;

                // Top and bottom pins step along x; left and right pins step along y.
                if ((edge == LayouterNodeEdge.Top) || (edge == LayouterNodeEdge.Bottom))
                {
                    p = new Point(x + next, y);
                }
                else
                {
                    p = new Point(x, y + next);
                }

                walk.Value.SetLocation(LayouterElementHandlePosition.Centre, p);

                next += spacing;
                
                walk = walk.Next;
            }
        }

        /// <summary>
        /// Places every link attached to this node's pins on one edge. Any unplaced node at a
        /// link's far end is then placed against that link and laid out recursively.
        /// </summary>
        protected void firstlayoutlinkandlinkednodes(LayouterNode node, LayouterNodeEdge edge)
        {
            LinkedListNode<LayouterPin> pins = null;
            LayouterElementHandlePosition handle = LayouterElementHandlePosition.None;

            switch (edge)
            {
                case LayouterNodeEdge.Left:
                    pins = node.LeftPins.First;
                    // The link is anchored by its side facing the node, so it extends outward from
                    // the pin: a left pin anchors the link's right midpoint.
                    handle = LayouterElementHandlePosition.RightEdgeMidPoint;
                    break;
                case LayouterNodeEdge.Top:
                    pins = node.TopPins.First;
                    handle = LayouterElementHandlePosition.BottomEdgeMidPoint;
                    break;
                case LayouterNodeEdge.Right:
                    pins = node.RightPins.First;
                    handle = LayouterElementHandlePosition.LeftEdgeMidPoint;
                    break;
                case LayouterNodeEdge.Bottom:
                    pins = node.BottomPins.First;
                    handle = LayouterElementHandlePosition.TopEdgeMidPoint;
                    break;
            }

            if (pins == null) { return; }

            while (pins != null)
            {
                if (pins.Value.IsLinked)
                {
                    var pinlocation = pins.Value.GetLocation(LayouterElementHandlePosition.Centre);

                    var link = pins.Value.Links.First;

                    while (link != null)
                    {
                        // A link is placed again each time a pin at either end is walked. When the
                        // far node is laid out recursively, its own walk re-places the link from
                        // its pin.
                        link.Value.SetLocation(handle, pinlocation.Value);

                        // A looped link starts and ends at the same pin, so there is no other node
                        // to place.
                        if (!link.Value.IsLooped)
                        {
                            var linkedpin = link.Value.GetOtherPin(pins.Value);
                            var linkednode = link.Value.GetOtherNode(pins.Value);

                            if ((linkednode != null) && (!linkednode.HasLocation))
                            {
                                var linkednodehandle = LayouterElementHandlePosition.None;
                                var linkneighbourhandle = LayouterElementHandlePosition.None;

                                // The far node is attached by the midpoint of the edge its pin
                                // lies on, using the midpoint of the link's opposite side.
                                // Example: a far pin on the Left edge puts that node's left
                                // midpoint at the link's right midpoint.
                                switch (linkedpin.Edge)
                                {
                                    case LayouterNodeEdge.Left:
                                        linkednodehandle = LayouterElementHandlePosition.LeftEdgeMidPoint;
                                        linkneighbourhandle = LayouterElementHandlePosition.RightEdgeMidPoint;
                                        break;
                                    case LayouterNodeEdge.Top:
                                        linkednodehandle = LayouterElementHandlePosition.TopEdgeMidPoint;
                                        linkneighbourhandle = LayouterElementHandlePosition.BottomEdgeMidPoint;
                                        break;
                                    case LayouterNodeEdge.Right:
                                        linkednodehandle = LayouterElementHandlePosition.RightEdgeMidPoint;
                                        linkneighbourhandle = LayouterElementHandlePosition.LeftEdgeMidPoint;
                                        break;
                                    case LayouterNodeEdge.Bottom:
                                        linkednodehandle = LayouterElementHandlePosition.BottomEdgeMidPoint;
                                        linkneighbourhandle = LayouterElementHandlePosition.TopEdgeMidPoint;
                                        break;
                                }

                                linkednode.SetLocation(linkednodehandle, link.Value.GetLocation(linkneighbourhandle).Value);

                                var linkedcentre = linkednode.GetLocation(LayouterElementHandlePosition.Centre);

                                // As for position-spaced nodes, the centre is kept and the
                                // location cleared so the recursive call does not return early.
                                linkednode.InvalidateLocation();
                                this.dofirstlayoutnoderecursive(linkednode, linkedcentre.Value.X, linkedcentre.Value.Y);
                            }
                        }

                        link = link.Next;
                    }
                }

                pins = pins.Next;
            }
        }

        #endregion Protected Memebers
    }
}
