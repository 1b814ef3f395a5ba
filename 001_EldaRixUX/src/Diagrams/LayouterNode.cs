/*
 * Forms a containment tree: each node holds child nodes, the links it owns, and its pins listed
 * per edge. Nodes without links can carry a hint to sit beside a sibling. The hint is dropped when
 * a node gains a link and set again when its last link is deleted, tracked by LinkAttachedCount.
 * The delete methods undo link and pin registrations in an order that keeps these lists
 * consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EldaRix.UX.Diagrams
{
    public class LayouterNode : LayouterElement
    {
        #region Public Members

        /// <summary>
        /// Direct children only; deeper nodes sit in their own parent's list.
        /// </summary>
        public LinkedList<LayouterNode> Nodes { get; protected set; }

        /// <summary>
        /// Links owned by this container; each is also listed on its end pins.
        /// </summary>
        public LinkedList<LayouterLink> Links { get; protected set; }

        public LinkedList<LayouterPin> TopPins { get; protected set; }
        public LinkedList<LayouterPin> LeftPins { get; protected set; }
        public LinkedList<LayouterPin> BottomPins { get; protected set; }
        public LinkedList<LayouterPin> RightPins { get; protected set; }

        public LayouterNodeEdge PositionRelativeToEdge { get; protected set; }
        /// <summary>
        /// Sibling this node is placed beside during first layout; that sibling lists this node in
        /// its PositionSpacedNodes.
        /// </summary>
        public LayouterNode PositionRelativeTo { get; protected set; }
        public LinkedList<LayouterNode> PositionSpacedNodes { get; protected set; }

        /// <summary>
        /// Number of non-looped link ends on this node's pins; a link between two pins of one node
        /// counts twice.
        /// </summary>
        public int LinkAttachedCount { get; protected set; }

        #endregion Public Members

        public LayouterNode(LayouterNode parent)
            : base(parent)
        {
            this.Nodes = new LinkedList<LayouterNode>();
            this.Links = new LinkedList<LayouterLink>();
            this.TopPins = new LinkedList<LayouterPin>();
            this.LeftPins = new LinkedList<LayouterPin>();
            this.BottomPins = new LinkedList<LayouterPin>();
            this.RightPins = new LinkedList<LayouterPin>();
            this.PositionSpacedNodes = new LinkedList<LayouterNode>();
        }

        #region Invalidation

        /// <summary>
        /// Clears this node, then its children recursively, its pins on each edge, and the links it
        /// owns.
        /// </summary>
        public override void Invalidate()
        {
            base.Invalidate();

            LinkedListNode<LayouterNode> ntemp;

            for(ntemp = this.Nodes.First; ntemp != null; ntemp = ntemp.Next)
            {
                ntemp.Value.Invalidate();
            }

            LinkedListNode<LayouterPin> ptemp = this.LeftPins.First;

            while (ptemp != null)
            {
                ptemp.Value.Invalidate();
                ptemp = ptemp.Next;
            }

            ptemp = this.TopPins.First;

            while (ptemp != null)
            {
                ptemp.Value.Invalidate();
                ptemp = ptemp.Next;
            }

            ptemp = this.RightPins.First;

            while (ptemp != null)
            {
                ptemp.Value.Invalidate();
                ptemp = ptemp.Next;
            }

            ptemp = this.BottomPins.First;

            while (ptemp != null)
            {
                ptemp.Value.Invalidate();
                ptemp = ptemp.Next;
            }

            LinkedListNode<LayouterLink> ltemp;

            for(ltemp = this.Links.First; ltemp != null; ltemp = ltemp.Next)
            {
                ltemp.Value.Invalidate();
            }
        }

        #endregion Invalidation

        #region Modification API

        public LayouterNode NewNode()
        {
            LayouterNode node = new LayouterNode(this);
            this.Nodes.AddLast(node);
            return node;
        }

        /// <summary>
        /// Works only for a direct child; the new child is registered in both directions so layout
        /// can find it from the existing node.
        /// </summary>
        public LayouterNode NewNodeNextTo(LayouterNode existing, LayouterNodeEdge edge)
        {
            if (existing == null) { return null; }
            if (!this.Nodes.Contains(existing)) { return null; }

            var child = this.NewNode();
            child.PositionRelativeTo = existing;
            child.PositionRelativeToEdge = edge;
            existing.PositionSpacedNodes.AddLast(child);

            return child;
        }

        public LayouterPin NewPin(LayouterNodeEdge edge)
        {
            var pin = new LayouterPin(this, edge);

            switch (edge)
            {
                case LayouterNodeEdge.Left:
                    this.LeftPins.AddLast(pin);
                    break;
                case LayouterNodeEdge.Top:
                    this.TopPins.AddLast(pin);
                    break;
                case LayouterNodeEdge.Right:
                    this.RightPins.AddLast(pin);
                    break;
                case LayouterNodeEdge.Bottom:
                    this.BottomPins.AddLast(pin);
                    break;
            }

            return pin;
        }

        /// <summary>
        /// Registers the link with this container and its end pins, updates attachment counts, and
        /// drops position hints on both end nodes, because linked nodes are placed through their
        /// links instead.
        /// </summary>
        public LayouterLink NewLink(LayouterPin pina, LayouterPin pinb, bool canflowatob, bool canflowbtoa)
        {
            if (pina == null || pinb == null) { return null; }
            if (pina.InScope(this) == false || pinb.InScope(this) == false) { return null; }

            var link = new LayouterLink(this, pina, pinb, canflowatob, canflowbtoa);

            this.Links.AddLast(link);

            pina.Links.AddLast(link);
            // A looped link has one pin, which must list it only once.
            if (!link.IsLooped) pinb.Links.AddLast(link);

            if (!link.IsLooped) { link.NodeA.LinkAttachedCount++; link.NodeB.LinkAttachedCount++; }

            if (link.NodeA.PositionRelativeTo != null)
            {
                link.NodeA.PositionRelativeTo.PositionSpacedNodes.Remove(link.NodeA);
                link.NodeA.PositionRelativeTo = null;
            }

            if (link.NodeB.PositionRelativeTo != null)
            {
                link.NodeB.PositionRelativeTo.PositionSpacedNodes.Remove(link.NodeB);
                link.NodeB.PositionRelativeTo = null;
            }

            return link;
        }

        public LayouterPin NewNodeWithPin(LayouterNodeEdge edge)
        {
            var node = this.NewNode();
            return node.NewPin(edge);
        }

        public LayouterLink NewNodeWithPinLinkedToExisting(LayouterPin existingpin, LayouterNodeEdge edge, bool canflowatob, bool canflowbtoa)
        {
            if (existingpin == null) { return null; }
            if (!existingpin.InScope(this)) { return null; }

            var node = this.NewNode();
            var pin = node.NewPin(edge);
            var link = this.NewLink(existingpin, pin, canflowatob, canflowbtoa);

            return link;
        }

        /// <summary>
        /// Only links owned by this container are deleted; otherwise false is returned and nothing
        /// changes.
        /// </summary>
        public bool DeleteLink(LayouterLink link)
        {
            if (link == null) { return false; }
            if (!this.Links.Contains(link)) { return false; }

            if (!link.IsLooped) { link.NodeA.LinkAttachedCount--; link.NodeB.LinkAttachedCount--; }

            link.PinA.Links.Remove(link);
            link.PinB.Links.Remove(link);

            // A node left with no links is hinted to sit beside the other end node, on the edge
            // where the other pin lies. Example: if A's only link went to B's right pin, A is
            // placed to the right of B.
            if (link.NodeA != link.NodeB && link.NodeA.LinkAttachedCount == 0)
            {
                link.NodeA.PositionRelativeTo = link.NodeB;
                link.NodeA.PositionRelativeToEdge = link.PinB.Edge;
                link.NodeB.PositionSpacedNodes.AddLast(link.NodeA);
            }

            if (link.NodeA != link.NodeB && link.NodeB.LinkAttachedCount == 0)
            {
                link.NodeB.PositionRelativeTo = link.NodeA;
                link.NodeB.PositionRelativeToEdge = link.PinA.Edge;
                link.NodeA.PositionSpacedNodes.AddLast(link.NodeB);
            }

            this.Links.Remove(link);

            return true;
        }

        /// <summary>
        /// Deletes every link on a pin of a direct child, then removes the pin from its edge list.
        /// </summary>
        public bool DeleteChildNodePin(LayouterPin pin)
        {
            if (pin == null) { return false; }
            if (pin.Parent.Parent != this) { return false; }

            var link = pin.Links.First;

            while (link != null)
            {
                // The next entry is taken first because DeleteLink removes the current link from
                // this pin's list.
                var next = link.Next;

                // The link may be owned by this container or by the child node itself when it
                // joins the child's own pins, so each owner is tried in turn.
                if (!this.DeleteLink(link.Value)) { pin.Parent.DeleteLink(link.Value); }
                link = next;
            }

            switch (pin.Edge)
            {
                case LayouterNodeEdge.Left:
                    pin.Parent.LeftPins.Remove(pin);
                    break;
                case LayouterNodeEdge.Top:
                    pin.Parent.TopPins.Remove(pin);
                    break;
                case LayouterNodeEdge.Right:
                    pin.Parent.RightPins.Remove(pin);
                    break;
                case LayouterNodeEdge.Bottom:
                    pin.Parent.BottomPins.Remove(pin);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Removes a direct child after deleting all its pins and their links; returns false for
        /// null or a non-child.
        /// </summary>
        public bool DeleteChildNode(LayouterNode node)
        {
            if (node == null) { return false; }
            if (!this.Nodes.Contains(node)) { return false; }

            var pin = node.LeftPins.First;
            LinkedListNode<LayouterPin> next;

            while (pin != null)
            {
                next = pin.Next;

                this.DeleteChildNodePin(pin.Value);

                pin = next;
            }

            pin = node.TopPins.First;

            while (pin != null)
            {
                next = pin.Next;

                this.DeleteChildNodePin(pin.Value);

                pin = next;
            }

            pin = node.RightPins.First;

            while (pin != null)
            {
                next = pin.Next;

                this.DeleteChildNodePin(pin.Value);

                pin = next;
            }

            pin = node.BottomPins.First;

            while (pin != null)
            {
                next = pin.Next;

                this.DeleteChildNodePin(pin.Value);

                pin = next;
            }

            // Pins are deleted first because deleting their links can set hints between this node
            // and nodes left unlinked. This step then hands nodes placed beside this one over to
            // its own anchor, and a node that was that anchor is left without one.
            if (node.PositionSpacedNodes.Count > 0)
            {
                if (node.PositionRelativeTo != null)
                {
                    var positioned = node.PositionSpacedNodes.First;

                    while (positioned != null)
                    {
                        positioned.Value.PositionRelativeTo = positioned.Value == node.PositionRelativeTo ? null : node.PositionRelativeTo;
                        if (positioned.Value.PositionRelativeTo != null) { node.PositionRelativeTo.PositionSpacedNodes.AddLast(positioned.Value); }

                        positioned = positioned.Next;
                    }
                }
            }

            // The node is taken out of its anchor's list so layout will not reach it any more.
            if (node.PositionRelativeTo != null)
            {
                node.PositionRelativeTo.PositionSpacedNodes.Remove(node);
            }


            this.Nodes.Remove(node);

            return true;
        }

        /// <summary>
        /// Finds the direct child whose ViewElement is this exact object, by reference, and sets
        /// its size; returns false when none matches.
        /// </summary>
        public bool SetChildNodeSizeWithView(object view, Size s)
        {
            var node = this.getnodewithview(view);
            if (node == null) { return false; }

            node.SetSize(s);

            return true;
        }

        protected LayouterNode getnodewithview(object view)
        {
            // Only direct children are searched, and the first match wins.
            var nodes = from e in Nodes.Cast<LayouterNode>() where e.ViewElement == view select e;

            if (nodes == null) { return null; }

            if (nodes.Count() < 1) { return null; }

            return nodes.First();
        }

        #endregion Modification API
    }
}
