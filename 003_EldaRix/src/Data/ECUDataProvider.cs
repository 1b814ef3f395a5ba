using EldaRix.EC3;

namespace EldaRix.Data
{
    /// <summary>
    /// Abstract parent class for all data providers that pass data around in the
    /// ECU datapipe system.
    /// </summary>
    public abstract class ECUDataProvider
    {
        /// <summary>
        /// Number of conseutive columns in this data set.
        /// </summary>
        public abstract int Width { get; }
        /// <summary>
        /// Number of consecutive rows in this data set.
        /// </summary>
        public abstract int Height { get; }
        /// <summary>
        /// Number of consecutive sheets in this data set.
        /// </summary>
        public abstract int Depth { get; }
        /// <summary>
        /// Returns the data cell at the speicfied index.
        /// </summary>
        /// <param name="x">0-based column index</param>
        /// <param name="y">0-based row index</param>
        /// <param name="z">0-based sheet index</param>
        public abstract DataCell this[int x, int y, int z] { get; }
        /// <summary>
        /// Provides the ability to set and query the data format of the
        /// data in this data set.
        /// </summary>
        public abstract Ec3DataFormat DataFormat { get; set; }
        /// <summary>
        /// Returns the number of decimal places reported by the packed scale
        /// of the packed data. If there is no scale or the scale doesn't report
        /// decimal places, this will return zero.
        /// </summary>
        public abstract int DecimalPlaces { get; set; }
        /// <summary>
        /// Gets the computed standard unit or sets an override value.
        /// </summary>
        public abstract UnitDictionary.StandardUnits StandardUnit { get; set; }

        /// <summary>
        /// Gets the computed unit symbol or sets an override value.
        /// </summary>
        public abstract string UnitSymbol { get; set; }
    }
}
