/*
 * Holds the display options for ECU data: a data format, a standard unit, and optional overrides
 * for decimal places and for the graph bounds in the defining unit. A constructor that omits the
 * format sets Auto, and one that omits the unit sets StandardUnits.None.
 */
using EldaRix.Data;

namespace EldaRix.EC3.DataModel
{

    public class ECUDataFormatter
    {
        public Ec3DataFormat Format { get; protected set; }

        public UnitDictionary.StandardUnits StandardUnit { get; protected set; }

        /// <summary>
        /// The nullable overrides stay null, meaning unset, until a caller assigns them.
        /// </summary>
        public int? DecimalPlaces { get; set; }

        public double? CustomDefiningUnitGraphMinimum { get; set; }

        public double? CustomDefiningUnitGraphMaximum { get; set; }


        public ECUDataFormatter(Ec3DataFormat format, UnitDictionary.StandardUnits units)
        {
            Format = format;
            StandardUnit = units;
        }

        public ECUDataFormatter(Ec3DataFormat format)
        {
            Format = format;
            StandardUnit = UnitDictionary.StandardUnits.None;
        }

        public ECUDataFormatter()
        {
            Format = Ec3DataFormat.Auto;
            StandardUnit = UnitDictionary.StandardUnits.None;
        }
    }

}
