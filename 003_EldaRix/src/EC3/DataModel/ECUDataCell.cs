using System;

using EldaRix.VirtualECUManagement;

namespace EldaRix.EC3.DataModel
{

    /// <summary>
    /// Contains all data resulting from a conversion via a defining
    /// unit for a Table node at a specific cell location.
    /// </summary>
    public class ECUDataCell
    {
        public ECUDataNode Owner { get; protected set; }

        /// <summary>
        /// Final text accounting for rounding and other magic ops
        /// </summary>
        public string Text { get; protected set; }

        /// <summary>
        /// Final value accounting for any required magic ops.
        /// </summary>
        public double Value { get; protected set; }

        /// <summary>
        /// Flag indicating computation of value or test
        /// </summary>
        public ECUDataCellStatus Status { get; set; }

        public Ec3StateMapping State { get; set; }

        public uint? HighlightColour { get; set; }

        public uint? SecondaryColour { get; set; }

        public string Description { get; set; }

        public object Tag { get; set; }

        public ECURawDataCell RawData { get; protected set; }

        /// <summary>
        /// Informs the truncation of a new control value.
        /// </summary>
        public int DecimalPlaces { get; set; }


        public ECUDataCell(ECUDataNode owner, ECURawDataCell rawdata, double value, string text)
        {
            // A missing owner or raw cell throws, so later code can use both without checking.
            if (owner == null || rawdata == null)
                throw new Exception("ECUDataCell() - Owner and rawdata must be provided.");
            Owner = owner;
            RawData = rawdata;
            Value = value;
            Text = text;
        }

    }
}
