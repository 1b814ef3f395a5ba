/*
 * Holds the size and position of one diagram element: a node, pin or link. A location is stored as
 * a chosen handle and its point, from which a cached top-left corner is derived. Any other handle
 * is computed from that corner and the size. Setting the size re-applies the stored handle, so the
 * chosen handle stays put while the element grows or shrinks.
 */
using System;
using System.Linq;
using System.Windows;

namespace EldaRix.UX.Diagrams
{
    public class LayouterElement
    {
        #region Public Members

        /// <summary>
        /// The owning node: for a pin its node, for a link the container that created it, for a
        /// child node its container.
        /// </summary>
        public LayouterNode Parent;

        public object ViewElement { get; protected set; }
        public object LayoutInfo { get; set; }

        /// <summary>
        /// A null size means the element is unmeasured; no location can be set until a size is
        /// given.
        /// </summary>
        public Size? Size { get; protected set; }

        /// <summary>
        /// Records which handle m_handleposition refers to, so SetSize and Move can keep that same
        /// point anchored.
        /// </summary>
        public LayouterElementHandlePosition HandlePosition { get; protected set; }

        public bool HasSize
        {
            get
            {
                if (this.Size == null)
                {
                    return false;
                }
                else return true;
            }
        }

        /// <summary>
        /// A location counts only when both a size and an anchored handle exist.
        /// </summary>
        public bool HasLocation
        {
            get
            {
                if (this.Size == null) { return false; }
                if (this.m_handleposition == null) { return false; }

                return true;
            }
        }

        #endregion Public Members

        #region Protected Members

        /// <summary>
        /// The anchored handle's point as last given to SetLocation; null means no location.
        /// </summary>
        protected Point? m_handleposition;
        /// <summary>
        /// Top-left corner derived from the handle and size. It is read only while m_handleposition
        /// is set, so a stale value left by Invalidate is never used.
        /// </summary>
        protected Point? m_topleftposition;

        #endregion Protected Members

        #region Public API

        public LayouterElement(LayouterNode parent)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// True for the element itself, its parent or its grandparent. For a pin this means its own
        /// node or the container of that node, which is the range of pins a container's link may
        /// join.
        /// </summary>
        public bool InScope(LayouterNode node)
        {
            if (node == null) { return false; }

            if (node == this) { return true; }

            if (this.Parent == node) { return true; }

            if (this.Parent.Parent == node) { return true; }

            return false;
        }

        /// <summary>
        /// Clears size and location; InvalidateLocation below keeps the size.
        /// </summary>
        public virtual void Invalidate()
        {
            this.Size = null;
            this.HandlePosition = LayouterElementHandlePosition.None;
            this.m_handleposition = null;
        }

        public void InvalidateLocation()
        {
            this.HandlePosition = LayouterElementHandlePosition.None;
            this.m_handleposition = null;
        }

        /// <summary>
        /// Both dimensions must be above zero; for example a width of 0 throws.
        /// </summary>
        public void SetSize(Size s)
        {
            if (s.Width <= 0 || s.Height <= 0)
            {
                throw new Exception("Attempt to set LayouterElement at invalid size.");
            }

            this.Size = s;

            // Example: a 100x40 element anchored by Centre at (0,0) resized to 200x40 keeps its
            // centre at (0,0), and its top-left moves from (-50,-20) to (-100,-20).
            if (this.HasLocation)
            {
                this.SetLocation(this.HandlePosition, this.m_handleposition.Value);
            }
        }

        /// <summary>
        /// Set the location of this element relative to some handle position (taken from the layouter element handle positions) at some specific location (x,y)
        /// </summary>
        public void SetLocation(LayouterElementHandlePosition handle, Point location)
        {
            if ((this.Size == null) || (handle == LayouterElementHandlePosition.None)) 
            {
                throw new Exception("Attempt to set the location of a LayouterElement with uninitialized size and/or no handle specified.");
            }

            this.HandlePosition = handle;
            this.m_handleposition = location;

            var w = this.Size.Value.Width;
            var h = this.Size.Value.Height;

            var halfw = w / 2;
            var halfh = h / 2;

            var hx = m_handleposition.Value.X;
            var hy = m_handleposition.Value.Y;

            // Each case inverts the matching case in GetLocation. Example: a 100x40 element with
            // its RightEdgeMidPoint at (50,0) gets its top-left at (-50,-20).
            switch (handle)
            {
                case LayouterElementHandlePosition.Centre:
                    this.m_topleftposition = new Point(hx - halfw, hy - halfh);
                    break;
                case LayouterElementHandlePosition.TopLeftCorner:
                    this.m_topleftposition = this.m_handleposition;
                    break;
                case LayouterElementHandlePosition.TopRightCorner:
                    this.m_topleftposition = new Point(hx - w, hy);
                    break;
                case LayouterElementHandlePosition.BottomLeftCorner:
                    this.m_topleftposition = new Point(hx, hy - h);
                    break;
                case LayouterElementHandlePosition.BottomRightCorner:
                    this.m_topleftposition = new Point(hx - w, hy - h);
                    break;
                case LayouterElementHandlePosition.LeftEdgeMidPoint:
                    this.m_topleftposition = new Point(hx, hy - halfh);
                    break;
                case LayouterElementHandlePosition.TopEdgeMidPoint:
                    this.m_topleftposition = new Point(hx - halfw, hy);
                    break;
                case LayouterElementHandlePosition.RightEdgeMidPoint:
                    this.m_topleftposition = new Point(hx - w, hy - halfh);
                    break;
                case LayouterElementHandlePosition.BottomEdgeMidPoint:
                    this.m_topleftposition = new Point(hx - halfw, hy - h);
                    break;
            }
        }

        /// <summary>
        /// Returns null when there is no location, and derives any handle from the cached top-left
        /// corner.
        /// </summary>
        public Point? GetLocation(LayouterElementHandlePosition handle)
        {
            if (this.m_handleposition == null) { return null; }

            var w = this.Size.Value.Width;
            var h = this.Size.Value.Height;

            var halfw = w / 2;
            var halfh = h / 2;

            var tlx = m_topleftposition.Value.X;
            var tly = m_topleftposition.Value.Y;

            switch (handle)
            {
                case LayouterElementHandlePosition.Centre:
                    return new Point(tlx + halfw, tly + halfh);
                case LayouterElementHandlePosition.TopLeftCorner:
                    return this.m_topleftposition;
                case LayouterElementHandlePosition.TopRightCorner:
                    return new Point(tlx + w, tly);
                case LayouterElementHandlePosition.BottomLeftCorner:
                    return new Point(tlx, tly + h);
                case LayouterElementHandlePosition.BottomRightCorner:
                    return new Point(tlx + w, tly + h);
                case LayouterElementHandlePosition.LeftEdgeMidPoint:
                    return new Point(tlx, tly + halfh);
                case LayouterElementHandlePosition.TopEdgeMidPoint:
                    return new Point(tlx + halfw, tly);
                case LayouterElementHandlePosition.RightEdgeMidPoint:
                    return new Point(tlx + w, tly + halfh);
                case LayouterElementHandlePosition.BottomEdgeMidPoint:
                    return new Point(tlx + halfw, tly + h);
            }

            // Reached for the None handle, which names no point.
            return null;
        }

        /// <summary>
        /// Shifts the anchored handle by the offset; example: Centre at (10,10) moved by (5,-5)
        /// becomes (15,5).
        /// </summary>
        public void Move(Point offset)
        {
            if (this.HasLocation == false)
            {
                throw new Exception("Attempt to move the location of a LayouterElement with no initial location.");
            }

            var np = new Point(m_handleposition.Value.X + offset.X, m_handleposition.Value.Y + offset.Y);

            this.SetLocation(this.HandlePosition, np);
        }

        /// <summary>
        /// Adds the offset to each dimension, so a negative offset shrinks the element; reaching
        /// zero or below throws through SetSize.
        /// </summary>
        public void Resize(Size offset)
        {
            var ns = new Size(this.Size.Value.Width + offset.Width, this.Size.Value.Height + offset.Height);

            this.SetSize(ns);
        }

        #endregion Public API
    }
}
