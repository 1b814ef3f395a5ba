/*
 * Connects two pins, with a flag for each flow direction. Its end nodes are read through the pins'
 * parents, and its size and location come from the base element class. Its queries let the
 * layouter find the far end from either pin.
 */
using System;
using System.Windows;

namespace EldaRix.UX.Diagrams
{
    public class LayouterLink : LayouterElement
    {
        #region Public Members

        public LayouterPin PinA { get; protected set; }
        public LayouterPin PinB { get; protected set; }

        public LayouterNode NodeA 
        {
            get
            {
                if (this.PinA == null) { return null; }
                else return this.PinA.Parent;
            }
        }

        public LayouterNode NodeB
        {
            get
            {
                if (this.PinB == null) { return null; }
                else return this.PinB.Parent;
            }
        }

        public bool CanFlowAtoB { get; protected set; }
        public bool CanFlowBtoA { get; protected set; }

        /// <summary>
        /// A loop uses the same pin object at both ends; two different pins on one node do not
        /// count.
        /// </summary>
        public bool IsLooped
        {
            get
            {
                if (this.PinA == this.PinB) { return true; }
                return false;
            }
        }

        /// <summary>
        /// True when either end pin sits on the container that owns the link rather than on one of
        /// its children.
        /// </summary>
        public bool IsParentalLink
        {
            get
            {
                if ((this.NodeA == this.Parent) || (this.NodeB == this.Parent)) { return true; }
                return false;
            }
        }

        #endregion Public Members

        #region Public API

        /// <summary>
        /// Returns null for a pin that is neither end; for a looped link both ends are the same
        /// pin, so that pin comes back.
        /// </summary>
        public LayouterPin GetOtherPin(LayouterPin sourcepin)
        {
            if (sourcepin == null) { return null; }

            if (sourcepin != this.PinA && sourcepin != this.PinB) { return null; }

            if (sourcepin == this.PinA) { return this.PinB; }

            return this.PinA;
        }

        public LayouterNode GetOtherNode(LayouterPin sourcepin)
        {
            if (sourcepin == null) { return null; }

            if (sourcepin != this.PinA && sourcepin != this.PinB) { return null; }

            if (sourcepin == this.PinA) { return this.NodeB; }

            return this.NodeA;
        }

        #endregion Public API

        public LayouterLink(LayouterNode parent, LayouterPin pina, LayouterPin pinb, bool atob, bool btoa)
            : base(parent)
        {
            if (parent == null) { throw new Exception("LayouterLink() - Must have a parent node."); }
            if (pina == null || pinb == null) { throw new Exception("LayouterLink() - Must have source and target pins."); }
            // Each pin must belong to the parent container itself or to one of its direct
            // children, as tested by InScope.
            if (pina.InScope(parent) == false || pinb.InScope(parent) == false) { throw new Exception("LayouterLink() - Both source and target pins must be owned by this links parent node or one of it's immediate children."); }

            this.PinA = pina;
            this.PinB = pinb;
            this.CanFlowAtoB = atob;
            this.CanFlowBtoA = btoa;
        }
    }
}
