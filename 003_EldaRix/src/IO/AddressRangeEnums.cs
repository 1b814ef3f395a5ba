using System;

namespace EldaRix.IO
{
    // This defines the class of the address range which affects how it can be used.
    /// <summary>
    /// The class of the address range determining the use of the range
    /// </summary>
    public enum DataClass : byte
    {
        /// <summary>
        /// Free Access RAM - No restriction
        /// </summary>
        RAM,
        /// <summary>
        /// Erase on Code Change RAM - Initialized only on code erasure, safe for upgrades
        /// </summary>
        Chipfile,
        /// <summary>
        /// Secondary RAM
        /// </summary>
        SecondaryRAM,
        /// <summary>
        /// Erase on Data Change RAM - Initialized only on data erasure, safe for downgrades
        /// </summary>
        SecondaryChipfile,
        /// <summary>
        /// Logger memory
        /// </summary>
        Logger,
        /// <summary>
        /// Protected memory
        /// </summary>
        Protected,
        /// <summary>
        /// Hardware descriptor memory
        /// </summary>
        HardwareDescriptor,
        /// <summary>
        /// Intra-cycle times memory
        /// </summary>
        IntraCycleTimes,
        /// <summary>
        /// Erasable intra-cycle memory
        /// </summary>
        EraseIntraCycles,
        /// <summary>
        /// EEPROM - Only accessible after a requested activation
        /// </summary>
        EEPROM,
        /// <summary>
        /// The size of the enumeration
        /// </summary>
        NumberOf
    };


    /// <summary>
    /// Flags for use in address range processing algorithms
    /// </summary>
    public enum AddressRangeFlags
    {
        /// <summary>
        /// No extra processing
        /// </summary>
        None = 0,
        /// <summary>
        /// Allocate backing data memory
        /// </summary>
        AllocateData = 0x0001,
        /// <summary>
        /// Optimise overlaps
        /// </summary>
        Optimise = 0x0002,
        /// <summary>
        /// Sort by address offset
        /// </summary>
        Sort = 0x0004,
        /// <summary>
        /// Force word (16-bit) alignment at the expense of size
        /// </summary>
        ForceWordAligned = 0x0008,
        /// <summary>
        /// Merge only redundant pages - pages with no overlap or only true overlaps
        /// </summary>
        MergeRedundantOnly = 0x0010,
        /// <summary>
        /// Check for pages
        /// </summary>
        SplitPages = 0x0020
    };


    /// <summary>
    /// The comparative relationship between two address ranges
    /// </summary>
    public enum ComparedRange
    {
        /// <summary>
        /// Belongs to a different device or address
        /// </summary>
        IsIllegal,
        /// <summary>
        /// Belongs to a different device
        /// </summary>
        HasDifferentDevice,
        /// <summary>
        /// Has a different class
        /// </summary>
        HasDifferentClass,
        /// <summary>
        /// Completely overlaps in the same class
        /// </summary>
        IsSame,
        /// <summary>
        /// Is at a lower address
        /// </summary>
        IsBeforeThis,
        /// <summary>
        /// Is at a higher address
        /// </summary>
        IsAfterThis,
        /// <summary>
        /// Overlaps the start of the the range
        /// </summary>
        HasStartOverlap,
        /// <summary>
        /// Overlaps the end of the range
        /// </summary>
        HasEndOverlap,
        /// <summary>
        /// Is contiguous with the start of the range
        /// </summary>
        IsContigousWithStart,
        /// <summary>
        /// Follows the range contiguously
        /// </summary>
        IsContigousWithEnd,
        /// <summary>
        /// Made up of multiple addresses within the range
        /// </summary>
        Contains,
        /// <summary>
        /// Contained by the range
        /// </summary>
        IsContained
    };
}
