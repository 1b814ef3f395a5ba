using System;

using EldaRix.Data;

namespace EldaRix.EC3.DataModel
{
    /// <summary>
    /// Range and display settings for one unit, held in the defining unit, in raw values and in the
    /// graph's converted system.
    /// </summary>
    public class ECUDataCellScale
    {
        /// <summary>
        /// Gets or sets the defining unit symbol (e.g. "kPa")
        /// </summary>
        public string UnitSymbol { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating that this is used only
        /// for for dummy axes from multidimensional CALs
        /// </summary>
        public bool IsVirtual { get; set; }

        /// <summary>
        /// Gets or sets a minimum control bound in the defining unit
        /// </summary>
        public double Minimum { get; set; }

        /// <summary>
        /// Gets or sets a maximum control bound in the defining unit
        /// </summary>
        public double Maximum { get; set; }

        /// <summary>
        /// Gets or sets the minumim control bound in the raw values
        /// </summary>
        public long DecimalMinimum { get; set; }

        /// <summary>
        /// Gets or sets a maximum control bound in the raw values
        /// </summary>
        public long DecimalMaximum { get; set; }

        /// <summary>
        /// Gets or sets the minimum control in the converted number system
        /// </summary>
        public double GraphMinimum { get; set; }

        /// <summary>
        /// Gets a maxium control bound in the converted number system
        /// </summary>
        public double GraphMaximum { get; set; }

        /// <summary>
        /// Gets the number of decimal places to be displayed after the
        /// converted number system value
        /// </summary>
        public int DecimalPlaces { get; set; }

        /// <summary>
        /// Gets a string representation of the minium value formatted
        /// according the associated unit decimal places.
        /// </summary>
        public string MinimumText
        {
            // All four range texts round to the same DecimalPlaces, so a scale of 1 shows 0 to 100
            // as "0.0" and "100.0".
            get { return StringUtility.FormatDouble(Minimum, DecimalPlaces); }
        }
 
        /// <summary>
        /// Gets a string representation of the maximum value formatted
        /// according to the associated unit decimal places.
        /// </summary>
        public string MaximumText
        {
            get { return StringUtility.FormatDouble(Maximum, DecimalPlaces); }
        }

        public string GraphMinimumText
        {
            get { return StringUtility.FormatDouble(GraphMinimum, DecimalPlaces); }
        }

        public string GraphMaximumText
        {
            get { return StringUtility.FormatDouble(GraphMaximum, DecimalPlaces); }
        }

        /// <summary>
        /// Gets the range as a convenient display string (including unit symbol)
        /// </summary>
        public string RangeTextWithUnit
        {
            get
            {
                // Virtual scales show just the unit symbol, since their ranges are left at the
                // type limits.
                if (IsVirtual)
                    return UnitSymbol;
                return String.Format("{0} - {1} {2}", MinimumText, MaximumText, UnitSymbol);
            }
        }

        /// <summary>
        /// Gets the range as a convenient display string (including unit symbol)
        /// for use on graphs
        /// </summary>
        public string GraphRangeTextWithUnit
        {
            get { return String.Format("{0} - {1} {2}", GraphMinimumText, GraphMaximumText, UnitSymbol); }
        }
    

        /// <summary>
        /// Creates an empty scale
        /// </summary>
        public ECUDataCellScale()
        {
            // An empty scale is virtual and spans the full long and double ranges, so nothing is
            // clamped until real bounds are set.
            IsVirtual = true;
            DecimalMinimum = Int64.MinValue;
            DecimalMaximum = Int64.MaxValue;
            Maximum = GraphMaximum = Double.MaxValue;
            Minimum = GraphMinimum = Double.MinValue;
        }

        /// <summary>
        /// Maps Minimum to 0 and Maximum to 1; with 0 to 200, a value of 50 gives 0.25. Values
        /// outside the range fall below 0 or above 1.
        /// </summary>
        public double NormalizeValue(double value)
        {
            // A zero-width range returns 0 rather than dividing by zero.
            if (Maximum == Minimum)
                return 0.0;
            // On the default empty scale the span overflows to infinity, so every finite value
            // normalises to 0.
            return (value - Minimum) / (Maximum - Minimum);
        }

        public double GraphNormalizeValue(double value)
        {
            if (GraphMaximum == GraphMinimum)
                return 0.0;
            return (value - GraphMinimum) / (GraphMaximum - GraphMinimum);
        }
    }
}
