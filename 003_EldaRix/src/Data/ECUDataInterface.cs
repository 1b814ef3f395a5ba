using System.Collections.Generic;
using EldaRix.EC3;

namespace EldaRix.Data
{
    /// <summary>
    /// Used as a base class to describe IODataInterface objects.
    /// </summary>
    public abstract class ECUDataInterface : ECUDataProvider
    {
        /// <summary>
        /// Gets the child data objects, these are interrogated for data on
        /// demand.
        /// </summary>
        public LinkedList<ECUDataProvider> Sources { get; protected set; }
        /// <summary>
        /// The optional aggregate data object that unifies many children into
        /// one block of dynamic data.
        /// </summary>
        public ECUDataProvider Operator { get; protected set; }
        /// <summary>
        /// An area that is dummied out of output, to reduce the size of the 
        /// output when this data is saved or exported.
        /// </summary>
        public int ArrayX1 { get; protected set; }
        /// <summary>
        /// An area that is dummied out of output, to reduce the size of the 
        /// output when this data is saved or exported.
        /// </summary>
        public int ArrayY1 { get; protected set; }
        /// <summary>
        /// An area that is dummied out of output, to reduce the size of the 
        /// output when this data is saved or exported.
        /// </summary>
        public int ArrayZ1 { get; protected set; }
        /// <summary>
        /// An area that is dummied out of output, to reduce the size of the 
        /// output when this data is saved or exported.
        /// </summary>
        public int ArrayX2 { get; protected set; }
        /// <summary>
        /// An area that is dummied out of output, to reduce the size of the 
        /// output when this data is saved or exported.
        /// </summary>
        public int ArrayY2 { get; protected set; }
        /// <summary>
        /// An area that is dummied out of output, to reduce the size of the 
        /// output when this data is saved or exported.
        /// </summary>
        public int ArrayZ2 { get; protected set; }
    }
}
