using System;

namespace EldaRix
{
    /// <summary>
    /// Common base of the device, data and document classes.
    /// </summary>
    public abstract class RENTEVANObject
    {
        public RENTEVANObject()
        {
        }

        /// <summary>
        /// Returns the object to its state after construction.
        /// </summary>
        public virtual void Reset()
        {
        }
    }

    public delegate void CommonVoidDelegate();
}
