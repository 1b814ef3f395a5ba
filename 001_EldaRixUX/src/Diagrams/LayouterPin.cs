/*
 * Marks one connection point on a given edge of its parent node, and lists the links attached to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EldaRix.UX.Diagrams
{
    public class LayouterPin : LayouterElement
    {
        #region Public Members

        public LayouterNodeEdge Edge { get; protected set; }

        /// <summary>
        /// A looped link appears here once; NewLink and DeleteLink keep this list in step.
        /// </summary>
        public LinkedList<LayouterLink> Links { get; protected set; }

        public bool IsLinked
        {
            get
            {
                if (this.Links.Count <= 0) { return false; }

                return true;
            }
        }

        #endregion Public Members

        public LayouterPin(LayouterNode parent, LayouterNodeEdge edge)
            : base(parent)
        {
            this.Edge = edge;
            this.Links = new LinkedList<LayouterLink>();
        }
    }
}
