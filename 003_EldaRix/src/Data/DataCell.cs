using System;
using EldaRix.EC3;

namespace EldaRix.Data
{
    /// <summary>
    /// A cell of data, which consists of text (including multi-line), a
    /// tag object (used to identify this cell within an array), and the
    /// state of the cell (background data status for colouring)
    /// </summary>
    public class DataCell
    {
       /// <summary>
        /// A text string with the contents of this data cell.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Data cell status.
        /// </summary>
        public DataCellStatus Status { get; set; }
        /// <summary>
        /// Nullable so an unset value stays distinct from zero, false or black; a cell may fill any
        /// mix of these alongside Text.
        /// </summary>
        public Ec3Identity StateIdentity { get; set; }
        public string UnitSymbol { get; set; }
        public long? Decimal { get; set; }
        public double? Scaled { get; set; }
        public bool? Boolean { get; set; }
        public uint? HighlightColour { get; set; }
        public uint? SecondaryColour { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Caller-owned marker for finding this cell within an array; it is not read by the classes
        /// shown here.
        /// </summary>
        public object Tag { get; set; }
    }
}
