/*
 * Holds a fixed catalogue of engineering units and converts values between units of the same
 * physical category. Each unit enum value is an index into three parallel string tables (singular
 * name, plural name and symbol) and into a category map, so text lookup, display and compatibility
 * checks all depend on those arrays staying in enum order. Convert first checks that both units
 * share a category. For most categories it then scales the input into one base unit and from there
 * into the output unit, while categories with only two units use a single direct factor. Two
 * static settings, the air-fuel ratio and the ambient pressure, feed the lambda and gauge-pressure
 * conversions and are shared by every instance, so constructing or resetting any instance rewrites
 * them for all callers.
 */
using System;

namespace EldaRix.Data
{
    /// <summary>
    /// Static tables and a static Convert sit beside instance methods that read and write the same
    /// static settings; the only per-instance state is the four Filtered arrays, which Reset
    /// clears.
    /// </summary>
    public class UnitDictionary
    {
        #region Standard Enumerations... 

        /// <summary>
        /// Each value is the position of its lower-case title in Categories, and GetCategoryIndex
        /// relies on that pairing. Convert refuses to convert within None or Index.
        /// </summary>
        public enum StandardUnitCategories
        {
            /// <summary>
            /// Returned by GetCategoryIndex when no title matches, and the category that
            /// UnitCategoryMap gives to StandardUnits.None.
            /// </summary>
            None = 0,
            /// <summary>
            /// Holds only the Index unit, so a value in this category cannot be converted to
            /// anything else.
            /// </summary>
            Index = 1,
            Percentage = 2,
            /// <summary>
            /// Lambda and AirFuelRatio are the two units here, and Convert links them through the
            /// static AirFuelRatio setting.
            /// </summary>
            AirFuelRatio = 3,
            Length = 4,
            Mass = 5,
            Time = 6,
            Current = 7,
            Temperature = 8,
            Angle = 9,
            AmountOfBinaryData = 10,
            Area = 11,
            Volume = 12,
            Velocity = 13,
            Acceleration = 14,
            Density = 15,
            FlowRateByVolume = 16,
            FlowRateByMass = 17,
            Frequency = 18,
            /// <summary>
            /// Kept apart from Frequency so that rotation rates and rotation periods convert
            /// through degrees per second rather than hertz.
            /// </summary>
            RotationalFrequency = 19,
            RotationalAcceleration = 20,
            Force = 21,
            Pressure = 22,
            Energy = 23,
            Power = 24,
            Voltage = 25,
            Resistance = 26,
            Capacitance = 27,
            FuelConsumption = 28,
            VoltageChange = 29,
            /// <summary>
            /// Contains only the advance and retard units, which Convert relates by a sign change.
            /// </summary>
            IgnitionTiming = 30,
            SoundIntensity = 31,
            /// <summary>
            /// A count sentinel, not a category. It equals 32, one per title in Categories
            /// including None, and GetCategoryIndex uses it as its loop bound. A new category must
            /// go before it and get a title at the same position in Categories.
            /// </summary>
            NumberOf = 32
        }

        /// <summary>
        /// Each value indexes UnitsSingular, UnitsPlural, UnitSymbols and UnitCategoryMap. A unit
        /// added or moved here must therefore be added at the same position in all four arrays. The
        /// groups follow the same order as StandardUnitCategories, so the category map can be
        /// written as runs of repeated entries.
        /// </summary>
        public enum StandardUnits
        {
            None = 0,   // don't use
            Index = 1,  // an arbitrary thing that is numbered...length with no measurement attached
            Percent = 2,
            DecimalPercent = 3,
            /// <summary>
            /// Converts to AirFuelRatio by multiplying by the shared ratio setting, so its meaning
            /// depends on SetAirFuelRatio.
            /// </summary>
            Lambda = 4,
            AirFuelRatio = 5,
            Metre = 6,
            Centimetre = 7,
            Millimetre = 8,
            /// <summary>
            /// Volume converts through the cubic metre, so a litre enters Convert as a thousandth
            /// of that base.
            /// </summary>
            Kilometre = 9,
            Mile = 10,
            NauticalMile = 11,
            Inch = 12,
            Foot = 13,
            Yard = 14,
            Kilogram = 15,
            Gram = 16,
            Milligram = 17,
            Microgram = 18,
            Ounce = 19,
            Pound = 20,
            Stone = 21,
            MetricTon = 22,
            UKTon = 23,
            USTon = 24,
            Second = 25,
            Millisecond = 26,
            Microsecond = 27,
            Nanosecond = 28,
            Minute = 29,
            Hour = 30,
            Day = 31,
            Week = 32,
            Year = 33,
            Amp = 34,
            Milliamp = 35,
            Celsius = 36,
            Fahrenheit = 37,
            Kelvin = 38,
            Rankine = 39,
            Revolution = 40,
            Degree = 41,
            Radian = 42,
            Bit = 43,
            Nibble = 44,
            Byte = 45,
            Kilobyte = 46,
            Megabyte = 47,
            Gigabyte = 48,
            SquareMetre = 49,
            SquareCentimetre = 50,
            SquareMillimetre = 51,
            SquareKilometre = 52,
            SquareMile = 53,
            SquareNauticalMile = 54,
            SquareInch = 55,
            SquareFoot = 56,
            SquareYard = 57,
            Litre = 58,
            Millilitre = 59,
            CubicCentimetre = 60,
            CubicMillimetre = 61,
            CubicMetre = 62,
            CubicInch = 63,
            CubicFoot = 64,
            UKGallon = 65,
            USGallon = 66,
            MilePerHour = 67,
            KilometrePerHour = 68,
            MetrePerSecond = 69,
            Knot = 70,
            MetrePerMinute = 71,
            MetrePerHour = 72,
            FootPerMinute = 73,
            MetrePerSquareSecond = 74,
            /// <summary>
            /// Acceleration holds only this unit and MetrePerSquareSecond, so Convert relates them
            /// with the single factor 9.80665.
            /// </summary>
            G = 75,
            KilogramPerCubicMetre = 76,
            KilogramPerLitre = 77,
            GramPerCubicCentimetre = 78,
            LitrePerSecond = 79,
            MillilitrePerSecond = 80,
            MillilitrePerMillisecond = 81,
            UKGallonPerHour = 82,
            USGallonPerHour = 83,
            CubicCentimetrePerMinute = 84,
            KilogramPerSecond = 85,
            GramPerSecond = 86,
            KilogramPerMinute = 87,
            PoundPerSecond = 88,
            Hertz = 89,
            /// <summary>
            /// Period units share the Frequency category so that Convert can relate them to Hertz
            /// by a reciprocal.
            /// </summary>
            PeriodOfFrequencySecond = 90,
            PeriodOfFrequencyMillisecond = 91,
            RevolutionPerMinute = 92,
            RevolutionPerSecond = 93,
            RevolutionPerMillisecond = 94,
            DegreePerMinute = 95,
            DegreePerSecond = 96,
            DegreePerMillisecond = 97,
            /// <summary>
            /// Rotation periods share RotationalFrequency with the rev and degree rates, and
            /// Convert treats one period as one full turn of 360 degrees.
            /// </summary>
            PeriodOfRotationSecond = 98,
            PeriodOfRotationMillisecond = 99,
            RevolutionPerSquareSecond = 100,
            DegreePerSquareSecond = 101,
            RadianPerSquareSecond = 102,
            Newton = 103,
            Pond = 104,
            Kilopond = 105,
            PoundForce = 106,
            Dyne = 107,
            Pascal = 108,
            Micropascal = 109,
            Millipascal = 110,
            Hectopascal = 111,
            Kilopascal = 112,
            Megapascal = 113,
            Bar = 114,
            Microbar = 115,
            Millibar = 116,
            Hectobar = 117,
            Kilobar = 118,
            PoundForcePerSquareInch = 119,
            PoundForcePerSquareFoot = 120,
            Atmosphere = 121,
            MillimetreOfMercury = 122,
            CentimetreOfMercury = 123,
            InchOfMercury = 124,
            MillimetreOfWater = 125,
            CentimetreOfWater = 126,
            InchOfWater = 127,
            NewtonPerSquareMetre = 128,
            NewtonPerSquareMillimetre = 129,
            Torr = 130,
            KilopondPerSquareMillimetre = 131,
            DynePerSquareCentimetre = 132,
            /// <summary>
            /// The gauge units from here to DynePerSquareCentimetreGauge repeat the absolute units
            /// from Pascal to DynePerSquareCentimetre in the same order, each 25 values later.
            /// Convert gives each gauge unit the same factor as its absolute twin, plus the ambient
            /// pressure.
            /// </summary>
            PascalGauge = 133,
            MicropascalGauge = 134,
            MillipascalGauge = 135,
            HectopascalGauge = 136,
            /// <summary>
            /// Advance and retard measure the same angle in opposite directions, and Convert
            /// converts between them by negating the value.
            /// </summary>
            KilopascalGauge = 137,
            MegapascalGauge = 138,
            BarGauge = 139,
            MicrobarGauge = 140,
            MillibarGauge = 141,
            HectobarGauge = 142,
            KilobarGauge = 143,
            PoundForcePerSquareInchGauge = 144,
            PoundForcePerSquareFootGauge = 145,
            AtmosphereGauge = 146,
            MillimetreOfMercuryGauge = 147,
            CentimetreOfMercuryGauge = 148,
            InchOfMercuryGauge = 149,
            MillimetreOfWaterGauge = 150,
            CentimetreOfWaterGauge = 151,
            InchOfWaterGauge = 152,
            NewtonPerSquareMetreGauge = 153,
            NewtonPerSquareMillimetreGauge = 154,
            TorrGauge = 155,
            KilopondPerSquareMillimetreGauge = 156,
            DynePerSquareCentimetreGauge = 157,
            Joule = 158,
            Kilojoule = 159,
            Megajoule = 160,
            Calorie = 161,
            Kilocalorie = 162,
            NewtonMetre = 163,
            Watt = 164,
            Kilowatt = 165,
            HorsePower = 166,
            MetricHorsePower = 167,
            Volt = 168,
            Millivolt = 169,
            Ohm = 170,
            Kiloohm = 171,
            Megaohm = 172,
            Farad = 173,
            Millifarad = 174,
            Microfarad = 175,
            Nanofarad = 176,
            Picofarad = 177,
            MilePerUKGallon = 178,
            MilePerUSGallon = 179,
            LitrePer100Kilometre = 180,
            LitrePerKilometre = 181,
            VoltPerSecond = 182,
            VoltPerMillisecond = 183,
            MillivoltPerSecond = 184,
            MillivoltPerMillisecond = 185,
            DegreeOfAdvance = 186,
            DegreeOfRetard = 187,
            Decibel = 188,
            /// <summary>
            /// A count sentinel equal to 189 that bounds every table lookup. The three string
            /// arrays and UnitCategoryMap are indexed by every value below it, so each array needs
            /// one entry per unit.
            /// </summary>
            NumberOf = 189
        }

        /// <summary>
        /// Status values returned by Convert. Convert writes outvalue on every path, and on
        /// BadUnit, NotRelated or BadCategory it still holds the unconverted input, so callers must
        /// check the status before using the number.
        /// </summary>
        public enum UnitConversionResult
        {
            Success,
            BadUnit,            // the unit provided does not exist or isn't a valid unit
            BadCategory,        // there was a problem assigning category
            /// <summary>
            /// Returned when UnitCategoryMap places the two units in different categories, for
            /// example Metre and Second.
            /// </summary>
            NotRelated,
            Infinite
        }

        #endregion

        #region resources
        /// <summary>
        /// Titles are indexed by StandardUnitCategories. GetCategoryIndex lower-cases its argument
        /// before an exact comparison, so these entries must stay lower case to be found. Several
        /// titles differ from the enum names: Current is "electric current" and Voltage is
        /// "electric voltage".
        /// </summary>
        public static string[] Categories =
        {
            "",
            "index",
            "percentage",
            "air-fuel ratio",
            "length",
            "mass",
            "time",
            "electric current",
            "temperature",
            "angle",
            "amount of binary data",
            "area",
            "volume",
            "velocity",
            "acceleration",
            "density",
            "flow-rate by volume",
            "flow-rate by mass",
            "frequency",
            "rotational frequency",
            "rotational acceleration",
            "force",
            "pressure",
            "energy",
            "power",
            "electric voltage",
            "electric resistance",
            "electric capacitance",
            "fuel consumption",
            "voltage change",
            "ignition timing",
            "sound intensity"
        };

        /// <summary>
        /// Singular display names in StandardUnits order. GetUnitFromSymbol also matches input
        /// against these without regard to case, and a name hit returns at once, ahead of any
        /// case-insensitive symbol candidate.
        /// </summary>
        public static string[] UnitsSingular =
            {
		    "",
		    "site", "percent", "decimal percent", "lambda", "air-fuel ratio",
		    "metre", "centimetre", "millimetre", "kilometre", "mile", "nautical mile", "inch", "foot", "yard",
		    "kilogram", "gram", "milligram", "microgram", "ounce", "pound", "stone", "metric ton", "ton(uk)", "ton(us)",
		    "second", "millisecond", "microsecond", "nanosecond", "minute", "hour", "day", "week", "year",
		    "amp", "milliamp", 
		    "degree celsius", "degree fahrenheit", "kelvin", "degree rankine",
		    "revolution", "degree", "radian", 
		    "bit", "nibble", "byte", "kilobyte", "megabyte", "gigabyte",
		    "square metre", "square centimetre", "square millimetre", "square kilometre", "square mile", "square nautical mile", "square inch", "square foot", "square yard",
		    "litre", "millilitre", "cubic centimetre", "cubic millimetre", "cubic metre", "cubic inch", "cubic foot", "gallon(uk)", "gallon(us)",
		    "mile per hour", "kilometre per hour", "metre per second", "knot", "metre per minute", "metre per hour", "foot per minute", 
		    "metre per square second", "G",
		    "kilogram per cubic metre", "kilogram per litre", "gram per cubic centimetre", 
		    "litre per second", "millilitre per second", "millilitre per millisecond", "gallon(uk) per hour", "gallon(us) per hour", "cubic centimetre per minute",
		    "kilogram per second", "gram per second", "kilogram per minute", "pound per second",
		    "hertz", "second (period of frequency)", "millisecond (period of frequency)",
		    "revolution per minute", "revolution per second", "revolution per millisecond", 
		    "degree per minute", "degree per second", "degree per millisecond", 
		    "second (period of rotation)", "millisecond (period of rotation)",
		    "revolution per square second", "degree per square second", "radian per square second",
		    "newton", "pond", "kilopond", "pound-force", "dyne",
		    "pascal", "micropascal", "millipascal", "hectopascal", "kilopascal", "megapascal",
		    "bar", "microbar", "millibar", "hectobar", "kilobar",
		    "pound-force per square inch", "pound-force per square foot", "atmosphere", "millimetre of mercury", "centimetre of mercury", "inch of mercury", "millimetre of water", "centimetre of water", "inch of water",
		    "newton per square metre", "newton per square millimetre", "torr",  "kilopond per square millimetre", "dyne per square centimetre",
            "pascal (gauge)", "micropascal (gauge)", "millipascal (gauge)", "hectopascal (gauge)", "kilopascal (gauge)", "megapascal (gauge)",
            "bar (gauge)", "microbar (gauge)", "millibar (gauge)", "hectobar (gauge)", "kilobar (gauge)",
            "pound-force per square inch (gauge)", "pound-force per square foot (gauge)", "atmosphere (gauge)", "millimetre of mercury (gauge)", "centimetre of mercury (gauge)", "inch of mercury (gauge)", "millimetre of water (gauge)", "centimetre of water (gauge)", "inch of water (gauge)",
            "newton per square metre (gauge)", "newton per square millimetre (gauge)", "torr (gauge)",  "kilopond per square millimetre (gauge)", "dyne per square centimetre (gauge)",
		    "joule", "kilojoule", "megajoule", "calorie", "kilocalorie", "newton metre",
		    "watt", "kilowatt", "horsepower", "metric horsepower",
		    "volt", "millivolt", "ohm", "kiloohm", "megaohm", "farad", "millifarad", "microfarad", "nanofarad", "picofarad",
		    "mile per gallon(uk)", "mile per gallon(us)", "litre per 100 kilometres", "litre per kilometre",
		    "volt per second", "volt per millisecond", "millivolt per second", "millivolt per millisecond",
		    "degree of advance before TDC", "degree of retard after TDC",
		    "decibel",
	    };

	    /// <summary>
	    /// Plural display names in the same order. Several entries equal their singular form, such
	    /// as "hertz", "bar" and "kelvin". This does not affect lookup, because both arrays resolve
	    /// to the same index.
	    /// </summary>
	    public static string[] UnitsPlural = 
	    {
		    "",
		    "site", "percent", "decimal percent", "lambda", "air-fuel ratio",
		    "metres", "centimetres", "millimetres", "kilometres", "miles", "nautical miles", "inches", "feet", "yards",
		    "kilograms", "grams", "milligrams", "micrograms", "ounces", "pounds", "stones", "metric tons", "tons(uk)", "tons(us)",
		    "seconds", "milliseconds", "microseconds", "nanoseconds", "minutes", "hours", "days", "weeks", "years",
		    "amps", "milliamps", 
		    "degrees celsius", "degrees fahrenheit", "kelvin", "degrees rankine",
		    "revolutions", "degrees", "radians", 
		    "bits", "nibbles", "bytes", "kilobytes", "megabytes", "gigabytes",
		    "square metres", "square centimetres", "square millimetres", "square kilometres", "square miles", "square nautical miles",  "square inches", "square feet", "square yards",
		    "litres", "millilitres", "cubic centimetres", "cubic millimetres", "cubic metres", "cubic inches", "cubic feet", "gallons(uk)", "gallons(us)",
		    "miles per hour", "kilometres per hour", "metres per second", "knots", "metres per minute", "metres per hour", "feet per minute", 
		    "metres per square second", "G",
		    "kilograms per cubic metre", "kilograms per litre", "grams per cubic centimetre", 
		    "litres per second", "millilitres per second", "millilitres per millisecond", "gallons(uk) per hour", "gallons(us) per hour", "cubiccentimetres per minute",
		    "kilograms per second", "grams per second", "kilograms per minute", "pounds per second",
		    "hertz", "seconds (period of frequency)", "milliseconds (period of frequency)",
		    "revolutions per minute", "revolutions per second", "revolutions per millisecond", 
		    "degrees per minute", "degrees per second", "degrees per millisecond", 
		    "seconds (period of rotation)", "milliseconds (period of rotation)",
		    "revolutions per square second", "degrees per square second", "radians per square second",
		    "newtons", "ponds", "kiloponds", "pound-force", "dynes",
		    "pascals", "micropascals", "millipascals", "hectopascals", "kilopascals", "megapascals",
		    "bar", "microbar", "millibar", "hectobar", "kilobar",
		    "pound-force per square inch", "pound-force per square foot", "atmospheres", "millimetres of mercury", "centimetres of mercury", "inches of mercury", "millimetres of water", "centimetres of water", "inches of water",
		    "newtons per square metre", "newtons per square millimetre", "torr",  "kiloponds per square millimetre", "dynes per square centimetre",
            "pascals (gauge)", "micropascals (gauge)", "millipascals (gauge)", "hectopascals (gauge)", "kilopascals (gauge)", "megapascals (gauge)",
            "bar (gauge)", "microbar (gauge)", "millibar (gauge)", "hectobar (gauge)", "kilobar (gauge)",
            "pound-force per square inch (gauge)", "pound-force per square foot (gauge)", "atmospheres (gauge)", "millimetres of mercury (gauge)", "centimetres of mercury (gauge)", "inches of mercury (gauge)", "millimetres of water (gauge)", "centimetres of water (gauge)", "inches of water (gauge)",
            "newtons per square metre (gauge)", "newtons per square millimetre (gauge)", "torr (gauge)",  "kiloponds per square millimetre (gauge)", "dynes per square centimetre (gauge)",
		    "joules", "kilojoules", "megajoules", "calories", "kilocalories", "newton metres",
		    "watts", "kilowatts", "horsepower", "metric horsepower",
		    "volts", "millivolts", "ohms", "kiloohms", "megaohms", "farads", "millifarads", "microfarads", "nanofarads", "picofarads",
		    "miles per gallon(uk)", "miles per gallon(us)", "litres per 100 kilometres", "litres per kilometre",
		    "volts per second", "volts per millisecond", "millivolts per second", "millivolts per millisecond",
		    "degrees of advance before TDC", "degrees of retard after TDC",
		    "decibels",
	    };

	    /// <summary>
	    /// Display symbols in StandardUnits order, using characters such as °, ², ³, µ, λ and Ω.
	    /// SymbolConvertToAscii and SymbolConvertToUnicode translate between these and plain ASCII
	    /// spellings, so that typed symbols such as "m2" can still be matched.
	    /// </summary>
	    public static string[] UnitSymbols = 
	    {
		    "",
		    "site", "%", "%/100", "λ", "AFR", 
            "m", "cm", "mm", "km", "mile", "n mile", "in", "ft", "yd",  
            "kg", "g", "mg", "µg", "oz", "lb", "st", "t", "t(uk)", "t(us)",
		    "s", "ms", "µs", "ns", "min", "h", "d", "wk", "a",
		    "A", "mA", 
		    "°C", "°F", "K", "°R",
		    "rev", "°", "rad", 
		    "bit", "nibble", "byte", "KB", "MB", "GB",
		    "m²", "cm²", "mm²", "km²", "mile²", "n mile²", "in²", "ft²", "yd²",
		    "l", "ml", "cc", "mm³", "m³", "cu in", "cu ft", "gal(uk)", "gal(us)",
		    "mph", "kph", "m/s", "kn", "m/min", "m/h", "ft/min", 
		    "m/s²", "G",
		    "kg/m³", "kg/l", "g/cm³", 
		    "l/s", "ml/s", "ml/ms", "gal(uk)/h", "gal(us)/h", "cc/min",
		    "kg/s", "g/s", "kg/min", "lb/s",
		    "Hz", "s(1/Hz)", "ms(1/Hz)",
		    "rpm", "rev/s", "rev/ms", 
		    "°/min", "°/s", "°/ms", 
		    "s(1/rev)", "ms(1/rev)",
		    "rev/s²", "°/s²", "rad/s²",
		    "N", "p", "kp", "lbf", "dyn",
		    "Pa", "µPa", "mPa", "hPa", "kPa", "MPa",
		    "bar", "µbar", "mbar", "hbar", "kbar",
		    "psi", "psf", "atm", "mmMg", "cmMg", "inMg", "mmH2O", "cmH2O", "inH2O",
		    "N/m²", "N/mm²", "torr",  "kp/mm²", "dyn/cm²",
            "Pa(gauge)", "µPa(gauge)", "mPa(gauge)", "hPa(gauge)", "kPa(gauge)", "MPa(gauge)",
            "bar(gauge)", "µbar(gauge)", "mbar(gauge)", "hbar(gauge)", "kbar(gauge)",
            "psi(gauge)", "psf(gauge)", "atm(gauge)", "mmMg(gauge)", "cmMg(gauge)", "inMg(gauge)", "mmH2O(gauge)", "cmH2O(gauge)", "inH2O(gauge)",
            "N/m²(gauge)", "N/mm²(gauge)", "torr(gauge)",  "kp/mm²(gauge)", "dyn/cm²(gauge)",
		    "J", "kJ", "MJ", "cal", "kcal", "Nm",
		    "W", "kW", "hp", "PS",
		    "V", "mV", "Ω", "kΩ", "MΩ", "F", "mF", "µF", "nF", "pF",
		    "mpg(uk)", "mpg(us)", "l/100km", "l/km",
		    "V/s", "V/ms", "mV/s", "mV/ms", 
		    "° before TDC", "° after TDC", 
		    "dB"
	    };

        /// <summary>
        /// Gives the category of each unit, indexed by StandardUnits. Convert and
        /// AreUnitsCompatible compare two entries to decide whether units are related, so a row
        /// with one entry too many or too few would shift every later unit into the wrong category.
        /// The runs follow the unit groups, for example nine Length entries for Metre through Yard.
        /// </summary>
        public static StandardUnitCategories[] UnitCategoryMap =
	    {
		    // StandardUnit enum this array is mapped to
		    StandardUnitCategories.None,
		    StandardUnitCategories.Index,
		    StandardUnitCategories.Percentage, StandardUnitCategories.Percentage, StandardUnitCategories.AirFuelRatio,StandardUnitCategories.AirFuelRatio,
            StandardUnitCategories.Length,StandardUnitCategories.Length,StandardUnitCategories.Length,StandardUnitCategories.Length,StandardUnitCategories.Length,
            StandardUnitCategories.Length, StandardUnitCategories.Length, StandardUnitCategories.Length, StandardUnitCategories.Length,
		    StandardUnitCategories.Mass, StandardUnitCategories.Mass, StandardUnitCategories.Mass,StandardUnitCategories.Mass,StandardUnitCategories.Mass,
            StandardUnitCategories.Mass,StandardUnitCategories.Mass, StandardUnitCategories.Mass,StandardUnitCategories.Mass,StandardUnitCategories.Mass,
		    StandardUnitCategories.Time,StandardUnitCategories.Time,StandardUnitCategories.Time,StandardUnitCategories.Time,StandardUnitCategories.Time,StandardUnitCategories.Time,
            StandardUnitCategories.Time,StandardUnitCategories.Time,StandardUnitCategories.Time,
		    StandardUnitCategories.Current,
		    StandardUnitCategories.Current,
		    StandardUnitCategories.Temperature,StandardUnitCategories.Temperature,StandardUnitCategories.Temperature,StandardUnitCategories.Temperature,		    
		    StandardUnitCategories.Angle,StandardUnitCategories.Angle,StandardUnitCategories.Angle,
		    StandardUnitCategories.AmountOfBinaryData,StandardUnitCategories.AmountOfBinaryData,StandardUnitCategories.AmountOfBinaryData,StandardUnitCategories.AmountOfBinaryData,StandardUnitCategories.AmountOfBinaryData,StandardUnitCategories.AmountOfBinaryData,
		    StandardUnitCategories.Area,StandardUnitCategories.Area,StandardUnitCategories.Area,StandardUnitCategories.Area,StandardUnitCategories.Area,StandardUnitCategories.Area,StandardUnitCategories.Area,StandardUnitCategories.Area,   StandardUnitCategories.Area,
		    StandardUnitCategories.Volume,StandardUnitCategories.Volume,StandardUnitCategories.Volume,StandardUnitCategories.Volume,StandardUnitCategories.Volume,StandardUnitCategories.Volume,StandardUnitCategories.Volume,StandardUnitCategories.Volume, StandardUnitCategories.Volume,
		    StandardUnitCategories.Velocity,StandardUnitCategories.Velocity,StandardUnitCategories.Velocity,StandardUnitCategories.Velocity,StandardUnitCategories.Velocity,StandardUnitCategories.Velocity,   StandardUnitCategories.Velocity, 
		    StandardUnitCategories.Acceleration,StandardUnitCategories.Acceleration,
		    StandardUnitCategories.Density,StandardUnitCategories.Density,StandardUnitCategories.Density,
		    StandardUnitCategories.FlowRateByVolume,StandardUnitCategories.FlowRateByVolume,StandardUnitCategories.FlowRateByVolume,StandardUnitCategories.FlowRateByVolume,StandardUnitCategories.FlowRateByVolume,StandardUnitCategories.FlowRateByVolume,
		    StandardUnitCategories.FlowRateByMass,StandardUnitCategories.FlowRateByMass,StandardUnitCategories.FlowRateByMass,StandardUnitCategories.FlowRateByMass,
		    StandardUnitCategories.Frequency,StandardUnitCategories.Frequency,StandardUnitCategories.Frequency,
		    StandardUnitCategories.RotationalFrequency,StandardUnitCategories.RotationalFrequency,StandardUnitCategories.RotationalFrequency,StandardUnitCategories.RotationalFrequency,StandardUnitCategories.RotationalFrequency,StandardUnitCategories.RotationalFrequency,StandardUnitCategories.RotationalFrequency,StandardUnitCategories.RotationalFrequency,
		    StandardUnitCategories.RotationalAcceleration,StandardUnitCategories.RotationalAcceleration,StandardUnitCategories.RotationalAcceleration,
		    StandardUnitCategories.Force,StandardUnitCategories.Force,StandardUnitCategories.Force,StandardUnitCategories.Force,StandardUnitCategories.Force,
		    StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,
		    StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,
		    StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,   StandardUnitCategories.Pressure,   StandardUnitCategories.Pressure,   StandardUnitCategories.Pressure,
		    StandardUnitCategories.Pressure, StandardUnitCategories.Pressure,  StandardUnitCategories.Pressure, StandardUnitCategories.Pressure,StandardUnitCategories.Pressure, 
            StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,
		    StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,
		    StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,   StandardUnitCategories.Pressure,   StandardUnitCategories.Pressure,   StandardUnitCategories.Pressure,
		    StandardUnitCategories.Pressure, StandardUnitCategories.Pressure,  StandardUnitCategories.Pressure, StandardUnitCategories.Pressure,StandardUnitCategories.Pressure,
		    StandardUnitCategories.Energy,StandardUnitCategories.Energy,StandardUnitCategories.Energy,StandardUnitCategories.Energy,StandardUnitCategories.Energy,StandardUnitCategories.Energy,
		    StandardUnitCategories.Power,StandardUnitCategories.Power, StandardUnitCategories.Power,StandardUnitCategories.Power,
		    StandardUnitCategories.Voltage,StandardUnitCategories.Voltage,
		    StandardUnitCategories.Resistance,StandardUnitCategories.Resistance,StandardUnitCategories.Resistance,
		    StandardUnitCategories.Capacitance,StandardUnitCategories.Capacitance,StandardUnitCategories.Capacitance,StandardUnitCategories.Capacitance,StandardUnitCategories.Capacitance,
		    StandardUnitCategories.FuelConsumption,StandardUnitCategories.FuelConsumption,StandardUnitCategories.FuelConsumption,StandardUnitCategories.FuelConsumption,
		    StandardUnitCategories.VoltageChange, StandardUnitCategories.VoltageChange, StandardUnitCategories.VoltageChange,StandardUnitCategories.VoltageChange,
		    StandardUnitCategories.IgnitionTiming, StandardUnitCategories.IgnitionTiming,
            StandardUnitCategories.SoundIntensity
	    };
        #endregion

        #region Standard Fields

        /// <summary>
        /// Static, so one value serves every instance and the static Convert. Convert uses it as
        /// the factor between Lambda and AirFuelRatio, so that AFR equals lambda times this value.
        /// Reset sets it to 14.7, and SetAirFuelRatio changes it.
        /// </summary>
        protected static double AirFuelRatio;
        /// <summary>
        /// The ambient pressure in pascals. Convert adds it to every gauge input and subtracts it
        /// from every gauge output. It is static and shared in the same way as AirFuelRatio.
        /// </summary>
        protected static double AmbientAirPressureInPascals;

        #endregion

        protected string[] FilteredCategories;
        protected string[] FilteredSingularTitles;
        protected string[] FilteredPluralTitles;
        protected string[] FilteredSymbols;

        /// <summary>
        /// Calls Reset, which overwrites the static settings. Creating a new instance therefore
        /// undoes any earlier SetAirFuelRatio or SetAmbientAirPressure call made through another
        /// instance.
        /// </summary>
        public UnitDictionary()
        { 
            Reset(); 
        }

        /// <summary>
        /// Restores the defaults: an air-fuel ratio of 14.7 and an ambient pressure of 101325 Pa.
        /// The pressure matches the factor Convert uses for Atmosphere, so 0 atm gauge converts to
        /// exactly 1 atm absolute.
        /// </summary>
        public void Reset()
        {
            AirFuelRatio = 14.7f;
            AmbientAirPressureInPascals = 101325; //1ATM

            // The Filtered arrays are per instance, unlike the settings above, so clearing them
            // affects only this object.
            FilteredCategories = null;
            FilteredSingularTitles = null;
            FilteredPluralTitles = null;
            FilteredSymbols = null;
        }

        /// <summary>
        /// Zero is ignored because Convert divides by this ratio when converting AirFuelRatio to
        /// Lambda; a zero ratio would make those results infinite or NaN. Negative and other values
        /// are stored as given.
        /// </summary>
        public void SetAirFuelRatio(double v)
        {
            if (v == 0)
            {
                return;
            }

            AirFuelRatio = v;
        }

        /// <summary>
        /// Takes a value in pascals with no range check. The value shifts every gauge conversion
        /// made afterwards by any caller. For example, after setting 100000, 1 bar gauge converts
        /// to 1 × 100000 + 100000 = 200000 Pa.
        /// </summary>
        public void SetAmbientAirPressure(double v)
        {
            AmbientAirPressureInPascals = v;
        }

        /// <summary>
        /// Lower-cases the title, scans Categories for an exact match and returns the matching enum
        /// value, or None if nothing matches. The title must use the spellings in Categories:
        /// "Electric Current" gives Current, but "current" gives None. A null title throws on
        /// ToLower.
        /// </summary>
        public StandardUnitCategories GetCategoryIndex(string title)
        {
            title = title.ToLower();

            for (int i = 0; i < (int)StandardUnitCategories.NumberOf; i++)
            {
                if (Categories[i] == title)
                {
                    return (StandardUnitCategories)i;
                }
            }

            return StandardUnitCategories.None;
        }

        /// <summary>
        /// Two units are compatible when UnitCategoryMap puts them in the same category. This is
        /// the same test Convert applies before returning NotRelated. Celsius and Kelvin, or Bar
        /// and BarGauge, give true; Metre and Second give false.
        /// </summary>
        public static bool AreUnitsCompatible(StandardUnits unit1, StandardUnits unit2)
        {
            // The range check comes first, because the map lookup below would otherwise index past
            // the end of the array.
            if (unit1 >= StandardUnits.NumberOf || unit2 >= StandardUnits.NumberOf)
            {
                return false;
            }

            if (UnitCategoryMap[(int)unit1] != UnitCategoryMap[(int)unit2])
            {
                return false;
            }

            return true;
        }

        // The primary search term is the symbol.  However, we search twice:
        //     Once for requested symbol and Once for requested symbol with 
        // degree symbol converted to ascii.
        // If we don't find a unit with the symbol, search terms for singular and
        // plural unit names.
        public static StandardUnits GetUnitFromSymbol(string symbol)
        {
            StandardUnits retval;
            int x;
            string compare;

            // The converted spelling is computed once and tried as a fallback for every unit. This
            // lets ASCII input such as "^C" or "m2" match the stored "°C" or "m²".
            compare = SymbolConvertToUnicode(symbol);

            // Stays None when no test matches any unit.
            retval = StandardUnits.None;

            // One pass over every unit index, applying four tests per unit in a fixed order. The
            // first three return at once, while the last test only records a candidate and lets
            // the scan continue.
            for (x = 0; x < (int)StandardUnits.NumberOf; x++)
            {
                // An exact, case-sensitive symbol hit wins immediately. This is how "mPa" resolves
                // to Millipascal even though "MPa" differs only in case.
                if (UnitSymbols[x] == symbol)
                {
                    return (StandardUnits)x;
                }

                // Case-insensitive name hits also return at once, so "Metres" resolves to Metre
                // and "KILOGRAM" to Kilogram.
                if (string.Compare(symbol, UnitsSingular[x], true) == 0)
                {
                    return (StandardUnits)x;
                }

                if (string.Compare(symbol, UnitsPlural[x], true) == 0)
                {
                    return (StandardUnits)x;
                }

                // Case-insensitive symbol hits and hits on the converted spelling only set retval,
                // and the scan continues. When several units match this way, the one with the
                // highest index wins, unless an exact symbol or a name matches at a later index
                // and returns first. For "mpa", Millipascal (110) and Megapascal (113) both match,
                // and Megapascal is returned.
                if (string.Compare(symbol, UnitSymbols[x], true) == 0)
                {
                    retval = (StandardUnits)x;
                }
                else if (string.Compare(compare, UnitSymbols[x], true) == 0)
                {
                    retval = (StandardUnits)x;
                }
            }

            return retval;
        }

        // used by GetUnitFromSymbol
        public static string SymbolConvertToUnicode(string ascii)
        {
            // Maps plain ASCII spellings to the table's characters: ^ to °, 2 to ², 3 to ³ and u
            // to µ. So "^C" becomes "°C", "m2" becomes "m²" and "uF" becomes "µF". Every
            // occurrence is replaced, including letters inside longer words. A null argument
            // throws on Replace.
            string result = ascii.Replace('^', '°');
            result = result.Replace('2', '²');
            result = result.Replace('3', '³');
            result = result.Replace('u', 'µ');

            // Only a bare "L" becomes λ, which matches what SymbolConvertToAscii produces for λ. A
            // capital L inside a longer symbol is left alone.
            if (result == "L")
            {
                result = "λ" ;
            }

            if (result.IndexOf("H2O")<0)
            {
                result = result.Replace('O', 'Ω');
            }

            return result;
        }

        /// <summary>
        /// Reverses SymbolConvertToUnicode to give a plain ASCII form: "°C" becomes "^C", "m²"
        /// becomes "m2", "kΩ" becomes "kO" and "λ" becomes "L". Passing these results back through
        /// SymbolConvertToUnicode restores the original symbols, which is what lets
        /// GetUnitFromSymbol find them.
        /// </summary>
        public static string SymbolConvertToAscii(string unicode)
        {
            string result = unicode.Replace('°', '^');
            result = result.Replace('²', '2');
            result = result.Replace('³', '3');
            result = result.Replace('µ', 'u');
            result = result.Replace('λ', 'L');
            result = result.Replace('Ω', 'O');
            return result;
        }

        /// <summary>
        /// Returns the display symbol by index. Values at or above NumberOf give an empty string
        /// instead of throwing. The method only reads static data, although it is an instance
        /// method.
        /// </summary>
        public string GetUnitSymbol(StandardUnits unit)
        {
            if (unit >= StandardUnits.NumberOf)
            {
                return "";
            }

            return UnitSymbols[(int)unit];
        }

        /// <summary>
        /// Uses the same indexing and range rule as GetUnitSymbol against UnitsSingular; for
        /// example, Foot gives "foot".
        /// </summary>
        public string GetUnitSingularTitle(StandardUnits unit)
        {
            if (unit >= StandardUnits.NumberOf)
            {
                return "";
            }

            return UnitsSingular[(int)unit];
        }

        /// <summary>
        /// The plural counterpart: Foot gives "feet", while Hertz gives "hertz" in both forms.
        /// </summary>
        public string GetUnitPluralTitle(StandardUnits unit)
        {
            if (unit >= StandardUnits.NumberOf)
            {
                return "";
            }

            return UnitsPlural[(int)unit];
        }

        /// <summary>
        /// Converts invalue from inunit to outunit. The checks run in a fixed order: equal units
        /// return the input unchanged, then the range is checked, then the categories. Most
        /// categories then use two switches. The first brings the value to a base unit, and the
        /// second takes it out to the target unit, with outvalue preset to the base value in
        /// between. Categories with only two units use one factor, and the input unit alone chooses
        /// the direction.
        /// </summary>
        public static UnitConversionResult Convert(
            StandardUnits inunit, double invalue,
            StandardUnits outunit, out double outvalue)
        {
            StandardUnitCategories incat, outcat;
            double baseunit;

            // Preset so that every early return still leaves outvalue defined. On the error
            // statuses it carries the unconverted input.
            outvalue = invalue;

            // This runs before the range test, so two equal values return Success and the
            // untouched input whatever their range.
            if (inunit == outunit)
            {
                return UnitConversionResult.Success;
            }

            // The range check must come before the lookups below, which index UnitCategoryMap
            // directly.
            if (inunit >= StandardUnits.NumberOf || outunit >= StandardUnits.NumberOf)
            {
                return UnitConversionResult.BadUnit;
            }

            incat = UnitCategoryMap[(int)inunit];
            outcat = UnitCategoryMap[(int)outunit];

            if (incat != outcat)
            {
                // this can't be successful conversion becaus they are not in the same category
                return UnitConversionResult.NotRelated;
            }

            // Keeps the None and Index categories out of the switch, since neither has a
            // conversion case.
            if (incat <= StandardUnitCategories.Index || incat >= StandardUnitCategories.NumberOf)
            {
                return UnitConversionResult.BadCategory;
            }

            // Each case returns its own status. Only the fuel-consumption shortcuts leave the
            // switch by break and reach the final return.
            switch (incat)
            {
                // With only two units, the input alone decides the direction. Percent in means
                // DecimalPercent out, so 12.5 becomes 0.125, and DecimalPercent 0.125 becomes
                // 12.5.
                case StandardUnitCategories.Percentage:
                    if (inunit == StandardUnits.Percent)
                    {
                        // out is a fraction (0.01 is percent i.e 1% is 0.01)
                        outvalue = invalue / 100;
                    }
                    else
                    {
                        // out is as percent
                        outvalue = invalue * 100;
                    }
                    return UnitConversionResult.Success;
                // Uses the shared static AirFuelRatio. With the default, lambda 0.9 becomes 0.9 ×
                // 14.7 = 13.23, and AFR 14.7 becomes lambda 1.0. Calling SetAirFuelRatio changes
                // every later result.
                case StandardUnitCategories.AirFuelRatio:
                    if (inunit == StandardUnits.Lambda)
                    {
                        outvalue = invalue * AirFuelRatio;
                    }
                    else
                    {
                        outvalue = invalue / AirFuelRatio;
                    }
                    return UnitConversionResult.Success;
                // The base unit is the metre. 12 inches gives 12 / 39.37009 = 0.3048 m, and 0.3048
                // × 3.2808 = 0.99999 feet, so the rounded imperial factors show up in the last
                // digits.
                case StandardUnitCategories.Length:
                    // Starting from invalue means an input unit with no case below passes through
                    // as if it were already in the base unit. The same holds in every two-switch
                    // category below.
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.Metre:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.Centimetre:
                            baseunit = invalue / 100;
                            break;
                        case StandardUnits.Millimetre:
                            baseunit = invalue / 1000;
                            break;
                        case StandardUnits.Kilometre:
                            baseunit = invalue * 1000;
                            break;
                        case StandardUnits.Mile:
                            baseunit = invalue * 1609.34f;
                            break;
                        case StandardUnits.NauticalMile:
                            baseunit = invalue * 1852.0f;
                            break;
                        case StandardUnits.Inch:
                            baseunit = invalue / 39.37009f;
                            break;
                        case StandardUnits.Foot:
                            baseunit = invalue / 3.2808f;
                            break;
                        case StandardUnits.Yard:
                            baseunit = invalue / 1.0936f;
                            break;	
                    }

                    // Preset before the output switch, so an output unit with no case receives the
                    // base value unchanged.
                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.Metre:
                            outvalue = baseunit * 1;
                            break;
                        case StandardUnits.Centimetre:
                            outvalue = baseunit * 100;
                            break;
                        case StandardUnits.Millimetre:
                            outvalue = baseunit * 1000;
                            break;
                        case StandardUnits.Kilometre:
                            outvalue = baseunit / 1000;
                            break;
                        case StandardUnits.Mile:
                            outvalue = baseunit / 1609.34f;
                            break;
                        case StandardUnits.NauticalMile:
                            outvalue = baseunit / 1852;
                            break;
                        case StandardUnits.Inch:
                            outvalue = baseunit * 39.37009f;
                            break;
                        case StandardUnits.Foot:
                            outvalue = baseunit * 3.2808f;
                            break;
                        case StandardUnits.Yard:
                            outvalue = baseunit * 1.0936f;
                            break;
                    }
                    return UnitConversionResult.Success;
                // The base unit is the kilogram. 2 pounds gives 2 / 2.2046 = 0.90719 kg, then ×
                // 1000 = 907.19 g. Ounce and pound divide by units per kilogram on the way in,
                // while stone and the tons multiply by kilograms per unit.
                case StandardUnitCategories.Mass:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.Kilogram:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.Gram:
                            baseunit = invalue / 1000;
                            break;
                        case StandardUnits.Milligram:
                            baseunit = invalue / 1E6;
                            break;
                        case StandardUnits.Microgram:
                            baseunit = invalue / 1E9;
                            break;
                        case StandardUnits.Ounce:
                            baseunit = invalue / 35.274f;
                            break;
                        case StandardUnits.Pound:
                            baseunit = invalue / 2.2046f;
                            break;
                        case StandardUnits.Stone:
                            baseunit = invalue * 6.35f;
                            break;
                        case StandardUnits.MetricTon:
                            baseunit = invalue * 1000;
                            break;
                        case StandardUnits.UKTon:		// Long Ton in CT
                            baseunit = invalue * 1016.05f;
                            break;
                        case StandardUnits.USTon:		// Short Ton
                            baseunit = invalue * 907.185f;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.Kilogram:
                            outvalue = baseunit * 1;
                            break;
                        case StandardUnits.Gram:
                            outvalue = baseunit * 1000;
                            break;
                        case StandardUnits.Milligram:
                            outvalue = baseunit * 1E6;
                            break;
                        case StandardUnits.Microgram:
                            outvalue = baseunit * 1E9;
                            break;
                        case StandardUnits.Ounce:
                            outvalue = baseunit * 35.274f;
                            break;
                        case StandardUnits.Pound:
                            outvalue = baseunit * 2.2046f;
                            break;
                        case StandardUnits.Stone:
                            outvalue = baseunit / 6.35f;
                            break;
                        case StandardUnits.MetricTon:
                            outvalue = baseunit / 1000;
                            break;
                        case StandardUnits.UKTon:		// Long Ton in CT
                            outvalue = baseunit / 1016.05f;
                            break;
                        case StandardUnits.USTon:		// Short Ton
                            outvalue = baseunit / 907.185f;
                            break;
                    }
                    return UnitConversionResult.Success;
                // The base unit is the second. The day, week and year factors are integer products
                // of seconds, and a year is taken as 365 days (31,536,000 s). 90 minutes gives 90
                // × 60 = 5400 s, then / 3600 = 1.5 hours.
                case StandardUnitCategories.Time:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.Second:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.Millisecond:
                            baseunit = invalue / 1000;
                            break;
                        case StandardUnits.Microsecond:
                            baseunit = invalue / 1E6;
                            break;
                        case StandardUnits.Nanosecond:
                            baseunit = invalue / 1E9;
                            break;
                        case StandardUnits.Minute:
                            baseunit = invalue * 60;
                            break;
                        case StandardUnits.Hour:
                            baseunit = invalue * 3600;
                            break;
                        case StandardUnits.Day:
                            baseunit = invalue * (24 * 3600);
                            break;
                        case StandardUnits.Week:
                            baseunit = invalue * (24 * 3600 * 7);
                            break;
                        case StandardUnits.Year:
                            baseunit = invalue * (365 * 24 * 3600);
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.Second:
                            outvalue = baseunit * 1;
                            break;
                        case StandardUnits.Millisecond:
                            outvalue = baseunit * 1000;
                            break;
                        case StandardUnits.Microsecond:
                            outvalue = baseunit * 1E6;
                            break;
                        case StandardUnits.Nanosecond:
                            outvalue = baseunit * 1E9;
                            break;
                        case StandardUnits.Minute:
                            outvalue = baseunit / 60;
                            break;
                        case StandardUnits.Hour:
                            outvalue = baseunit / 3600;
                            break;
                        case StandardUnits.Day:
                            outvalue = baseunit / (24 * 3600);
                            break;
                        case StandardUnits.Week:
                            outvalue = baseunit / (24 * 3600 * 7);
                            break;
                        case StandardUnits.Year:
                            outvalue = baseunit / (365 * 24 * 3600);
                            break;
                    }
                    return UnitConversionResult.Success;
                // Only two units: amps in gives milliamps (× 1000), and milliamps in gives amps (÷
                // 1000). For example, 0.25 A gives 250 mA.
                case StandardUnitCategories.Current:
                    if (inunit == StandardUnits.Amp)
                    {
                        outvalue = invalue * 1000;
                    }
                    else
                    {
                        outvalue = invalue / 1000;
                    }
                    return UnitConversionResult.Success;
                // The base unit is Celsius, so offsets are applied as well as scale factors. 212
                // °F gives 5 × (212 − 32) / 9 = 100 °C, then + 273.15 = 373.15 K. Rankine uses its
                // own offset, so 491.67 °R is 0 °C.
                case StandardUnitCategories.Temperature:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.Celsius:
                            baseunit = invalue;
                            break;
                        case StandardUnits.Fahrenheit:
                            baseunit = 5.0f * (invalue - 32) / 9;
                            break;
                        case StandardUnits.Kelvin:
                            baseunit = invalue - 273.15f;
                            break;
                        case StandardUnits.Rankine:
                            baseunit = 5.0f * (invalue - 491.670f) / 9;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.Celsius:
                            outvalue = baseunit;
                            break;
                        case StandardUnits.Fahrenheit:
                            outvalue = (9.0f / 5.0f * baseunit) + 32;
                            break;
                        case StandardUnits.Kelvin:
                            outvalue = baseunit + 273.15f;
                            break;
                        case StandardUnits.Rankine:
                            outvalue = (9.0f / 5.0f * baseunit) + 491.670f;
                            break;
                    }
                    return UnitConversionResult.Success;
                // The base unit is the degree, and 57.29578 is degrees per radian. 0.5 revolution
                // gives 0.5 × 360 = 180°, then / 57.29578 = 3.14159 rad.
                case StandardUnitCategories.Angle:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.Degree:
                            baseunit = invalue;
                            break;
                        case StandardUnits.Revolution:
                            baseunit = invalue * 360;
                            break;
                        case StandardUnits.Radian:
                            baseunit = invalue * 57.29578f;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.Degree:
                            outvalue = baseunit;
                            break;
                        case StandardUnits.Revolution:
                            outvalue = baseunit / 360;
                            break;
                        case StandardUnits.Radian:
                            outvalue = baseunit / 57.29578f;
                            break;
                    }
                    return UnitConversionResult.Success;
                // The base unit is the bit, with 1024 as the step for kilo, mega and giga. 2 KB
                // gives 2 × 8 × 1024 = 16384 bits, then / 8 = 2048 bytes.
                case StandardUnitCategories.AmountOfBinaryData:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.Bit:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.Nibble:
                            baseunit = invalue * 4;
                            break;
                        case StandardUnits.Byte:
                            baseunit = invalue * 8;
                            break;
                        case StandardUnits.Kilobyte:
                            baseunit = invalue * 8 * 1024;
                            break;
                        case StandardUnits.Megabyte:
                            baseunit = invalue * 8 * 1024 * 1024;
                            break;
                        case StandardUnits.Gigabyte:
                            // Evaluated left to right from the double invalue, so every product is
                            // a double, and the large gigabyte factor never passes through int
                            // arithmetic.
                            baseunit = invalue * 8 * 1024 * 1024 * 1024;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.Bit:
                            outvalue = baseunit / 1;
                            break;
                        case StandardUnits.Nibble:
                            outvalue = baseunit / 4;
                            break;
                        case StandardUnits.Byte:
                            outvalue = baseunit / 8;
                            break;
                        case StandardUnits.Kilobyte:
                            outvalue = baseunit / (8 * 1024);
                            break;
                        case StandardUnits.Megabyte:
                            outvalue = baseunit / (8 * 1024 * 1024);
                            break;
                        case StandardUnits.Gigabyte:
                            // The 8.0 makes the divisor a double. As an int product, 8 × 1024³ =
                            // 8,589,934,592 would not fit, whereas the kilobyte and megabyte
                            // divisors above do fit.
                            outvalue = baseunit / (8.0 * 1024 * 1024 * 1024);
                            break;
                    }
                    return UnitConversionResult.Success;
                // The base unit is the square metre. Metric factors are squared powers of ten, the
                // mile and inch factors square the length constants, and foot and yard use their
                // own square factors. 1 km² gives 1,000,000 m², then × 10.76 = 10,760,000 ft².
                case StandardUnitCategories.Area:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.SquareMetre:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.SquareCentimetre:
                            baseunit = invalue / 10000;
                            break;
                        case StandardUnits.SquareMillimetre:
                            baseunit = invalue / 1000000;
                            break;
                        case StandardUnits.SquareKilometre:
                            baseunit = invalue * 1000000;
                            break;
                        case StandardUnits.SquareMile:
                            baseunit = invalue * 1609.34f * 1609.34f;
                            break;
                        case StandardUnits.SquareNauticalMile:
                            baseunit = invalue * 1852 * 1852;
                            break;
                        case StandardUnits.SquareInch:
                            baseunit = invalue / (39.37009f * 39.37009f);
                            break;
                        case StandardUnits.SquareFoot:
                            baseunit = invalue / 10.76f;
                            break;
                        case StandardUnits.SquareYard:
                            baseunit = invalue / 1.196f;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.SquareMetre:
                            outvalue = baseunit * 1;
                            break;
                        case StandardUnits.SquareCentimetre:
                            outvalue = baseunit * 10000;
                            break;
                        case StandardUnits.SquareMillimetre:
                            outvalue = baseunit * 1000000;
                            break;
                        case StandardUnits.SquareKilometre:
                            outvalue = baseunit / 1000000;
                            break;
                        case StandardUnits.SquareMile:
                            outvalue = baseunit / (1609.34f * 1609.34f);
                            break;
                        case StandardUnits.SquareNauticalMile:
                            outvalue = baseunit / (1852.0f * 1852.0f);
                            break;
                        case StandardUnits.SquareInch:
                            outvalue = baseunit * (39.37009f * 39.37009f);
                            break;
                        case StandardUnits.SquareFoot:
                            outvalue = baseunit * 10.76f;
                            break;
                        case StandardUnits.SquareYard:
                            outvalue = baseunit * 1.196f;
                            break;
                    }
                    return UnitConversionResult.Success;
                // The base unit is the cubic metre; a litre is 1/1000 m³, and millilitre and cubic
                // centimetre share one factor. 1 US gallon gives 1 / 264.172 = 0.0037854 m³, then
                // × 1000 = 3.7854 litres.
                case StandardUnitCategories.Volume:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.CubicMetre:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.Litre:
                            baseunit = invalue / 1000;
                            break;
                        case StandardUnits.Millilitre:
                            baseunit = invalue / 1E6;
                            break;
                        case StandardUnits.CubicCentimetre:
                            baseunit = invalue / 1E6;
                            break;
                        case StandardUnits.CubicMillimetre:
                            baseunit = invalue / 1E9;
                            break;
                        case StandardUnits.CubicInch:
                            // Cubic inches per cubic metre, used as a divisor on the way in and a
                            // multiplier on the way out.
                            baseunit = invalue / 61023.6015625011f;
                            break;
                        case StandardUnits.CubicFoot:
                            baseunit = invalue / 35.315f;
                            break;
                        case StandardUnits.UKGallon:
                            baseunit = invalue / 219.969f;
                            break;
                        case StandardUnits.USGallon:
                            baseunit = invalue / 264.172f;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.CubicMetre:
                            outvalue = baseunit / 1;
                            break;
                        case StandardUnits.Litre:
                            outvalue = baseunit * 1000;
                            break;
                        case StandardUnits.Millilitre:
                            outvalue = baseunit * 1E6;
                            break;
                        case StandardUnits.CubicCentimetre:
                            outvalue = baseunit * 1E6;
                            break;
                        case StandardUnits.CubicMillimetre:
                            outvalue = baseunit * 1E9;
                            break;
                        case StandardUnits.CubicInch:
                            outvalue = baseunit * 61023.6015625011f;
                            break;
                        case StandardUnits.CubicFoot:
                            outvalue = baseunit * 35.315f;
                            break;
                        case StandardUnits.UKGallon:
                            outvalue = baseunit * 219.969f;
                            break;
                        case StandardUnits.USGallon:
                            outvalue = baseunit * 264.172f;
                            break;
                    }
                    return UnitConversionResult.Success;
                // The base unit is metres per second, and hourly units divide by 3600. 100 km/h
                // gives 100 × 1000 / 3600 = 27.778 m/s, then × 3600 / 1609.34 = 62.14 mph.
                case StandardUnitCategories.Velocity:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.MetrePerSecond:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.Knot:
                            baseunit = invalue * 1852 / (60 * 60);
                            break;
                        case StandardUnits.KilometrePerHour:
                            baseunit = invalue * 1000 / (60 * 60);
                            break;
                        case StandardUnits.MilePerHour:
                            baseunit = invalue * 1609.34f / (60 * 60);
                            break;
                        case StandardUnits.MetrePerMinute:
                            baseunit = invalue / 60;
                            break;
                        case StandardUnits.MetrePerHour:
                            baseunit = invalue / (60 * 60);
                            break;
                        case StandardUnits.FootPerMinute:
                            // Divides by feet per metre to get metres per minute, then by 60 to
                            // get metres per second.
                            baseunit = invalue / 3.2808f / 60;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.MetrePerSecond:
                            outvalue = baseunit / 1;
                            break;
                        case StandardUnits.KilometrePerHour:
                            outvalue = baseunit * (60 * 60) / 1000;
                            break;
                        case StandardUnits.Knot:
                            outvalue = baseunit * (60 * 60) / 1852;
                            break;
                        case StandardUnits.MilePerHour:
                            outvalue = baseunit * (60 * 60) / 1609.34f;
                            break;
                        case StandardUnits.MetrePerMinute:
                            outvalue = baseunit * 60;
                            break;
                        case StandardUnits.MetrePerHour:
                            outvalue = baseunit * (60 * 60);
                            break;
                        case StandardUnits.FootPerMinute:
                            outvalue = baseunit * 60 * 3.2808f;
                            break;
                    }
                    return UnitConversionResult.Success;

                // Only two units, with 9.80665 m/s² per G as the factor: 19.6133 m/s² gives 2 G,
                // and 1 G gives 9.80665 m/s².
                case StandardUnitCategories.Acceleration:
                    if (inunit == StandardUnits.MetrePerSquareSecond)
                    {
                        outvalue = invalue / 9.80665f;
                    }
                    else
                    {
                        outvalue = invalue * 9.80665f;
                    }
                    return UnitConversionResult.Success;

                // The base unit is kg/m³. Both kg/L and g/cm³ equal 1000 kg/m³, so converting
                // between them keeps the number: 1.2 g/cm³ gives 1200 kg/m³, then 1.2 kg/L.
                case StandardUnitCategories.Density:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.KilogramPerCubicMetre:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.KilogramPerLitre:
                            baseunit = invalue * 1000;
                            break;
                        case StandardUnits.GramPerCubicCentimetre:
                            baseunit = invalue * 1000;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.KilogramPerCubicMetre:
                            outvalue = baseunit / 1;
                            break;
                        case StandardUnits.KilogramPerLitre:
                            outvalue = baseunit / 1000.0f;
                            break;
                        case StandardUnits.GramPerCubicCentimetre:
                            outvalue = baseunit / 1000.0f;
                            break;
                    }
                    return UnitConversionResult.Success;

                // The base unit is litres per second, and millilitres per millisecond equals it,
                // so that unit needs no factor. 3600 UK gal/h gives 3600 / 3600 × 4.54609 =
                // 4.54609 L/s, then × 1000 = 4546.09 ml/s.
                case StandardUnitCategories.FlowRateByVolume:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.LitrePerSecond:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.MillilitrePerSecond:
                            baseunit = invalue / 1000;
                            break;
                        case StandardUnits.MillilitrePerMillisecond:
                            baseunit = invalue;
                            break;
                        case StandardUnits.UKGallonPerHour:
                            // Dividing by 3600 gives gallons per second, and multiplying by litres
                            // per gallon gives litres per second.
                            baseunit = invalue / (60.0f * 60.0f) * 4.54609f;
                            break;
                        case StandardUnits.USGallonPerHour:
                            baseunit = invalue / (60.0f * 60.0f) * 3.785409f;
                            break;
                        case StandardUnits.CubicCentimetrePerMinute:
                            // Dividing by 60 gives cubic centimetres per second, and since 1000
                            // cm³ make a litre, dividing by 1000 gives litres per second.
                            baseunit = (invalue / 60.0f) / 1000;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.LitrePerSecond:
                            outvalue = baseunit / 1;
                            break;
                        case StandardUnits.MillilitrePerSecond:
                            outvalue = baseunit * 1000;
                            break;
                        case StandardUnits.MillilitrePerMillisecond:
                            outvalue = baseunit;
                            break;
                        case StandardUnits.UKGallonPerHour:
                            outvalue = baseunit / 4.54609f * (60.0f * 60.0f);
                            break;
                        case StandardUnits.USGallonPerHour:
                            outvalue = baseunit / 3.785409f * (60.0f * 60.0f);
                            break;
                        case StandardUnits.CubicCentimetrePerMinute:
                            outvalue = (baseunit * 1000) * (60.0f);
                            break;
                    }

                    return UnitConversionResult.Success;
                // The base unit is kilograms per second. 1 lb/s gives 1 / 2.2046 = 0.45360 kg/s,
                // then × 60 = 27.216 kg/min.
                case StandardUnitCategories.FlowRateByMass:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.KilogramPerSecond:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.GramPerSecond:
                            baseunit = invalue / 1000;
                            break;
                        case StandardUnits.KilogramPerMinute:
                            baseunit = invalue / 60.0f;
                            break;
                        case StandardUnits.PoundPerSecond:
                            baseunit = invalue / 2.20460009f;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.KilogramPerSecond:
                            outvalue = baseunit / 1;
                            break;
                        case StandardUnits.GramPerSecond:
                            outvalue = baseunit * 1000;
                            break;
                        case StandardUnits.KilogramPerMinute:
                            outvalue = baseunit * 60.0f;
                            break;
                        case StandardUnits.PoundPerSecond:
                            outvalue = baseunit * 2.20460009f;
                            break;
                    }

                    return UnitConversionResult.Success;

                // Period-to-period pairs are plain scalings and are handled first. Every other
                // pair goes through hertz, where a period becomes its reciprocal: 20 ms gives 1 /
                // (20 / 1000) = 50 Hz.
                case StandardUnitCategories.Frequency:
                    if (inunit == StandardUnits.PeriodOfFrequencySecond
                    && outunit == StandardUnits.PeriodOfFrequencyMillisecond)
                    {
                        outvalue = invalue * 1000;
                    }
                    else if (inunit == StandardUnits.PeriodOfFrequencyMillisecond
                    && outunit == StandardUnits.PeriodOfFrequencySecond)
                    {
                        outvalue = invalue / 1000;
                    }
                    else
                    {
                        outvalue = 0;
                        baseunit = invalue;

                        switch (inunit)
                        {
                            case StandardUnits.Hertz:
                                baseunit = invalue / 1;
                                break;
                            case StandardUnits.PeriodOfFrequencySecond:
                                // A zero period divides by zero, which in double arithmetic gives
                                // infinity rather than an exception, and the method still returns
                                // Success.
                                baseunit = 1.0f / invalue;
                                break;
                            case StandardUnits.PeriodOfFrequencyMillisecond:
                                baseunit = 1.0f / (invalue / 1000.0f);
                                break;
                        }

                        outvalue = baseunit;

                        switch (outunit)
                        {
                            case StandardUnits.Hertz:
                                outvalue = baseunit / 1;
                                break;
                            // Period outputs take the reciprocal of invalue rather than baseunit.
                            // At this point inunit is always Hertz, because equal units returned
                            // early and period-to-period pairs took the branches above, so the two
                            // values are equal. 50 Hz gives 1 / 50 = 0.02 s, or 20 ms below.
                            case StandardUnits.PeriodOfFrequencySecond:
                                outvalue = 1.0f / invalue;
                                break;
                            case StandardUnits.PeriodOfFrequencyMillisecond:
                                outvalue = (1.0f / invalue) * 1000.0f;
                                break;
                        }
                    }
                    return UnitConversionResult.Success;

                // Follows the same pattern as Frequency, with degrees per second as the base and
                // 360 degrees per revolution. 3000 rpm gives 3000 / 60 × 360 = 18000 °/s. As a
                // period in milliseconds, that is 1 / (18000 / 360) × 1000 = 20 ms.
                case StandardUnitCategories.RotationalFrequency:
                    if (inunit == StandardUnits.PeriodOfRotationSecond
                    && outunit == StandardUnits.PeriodOfRotationMillisecond)
                    {
                        outvalue = invalue * 1000;
                    }
                    else if (inunit == StandardUnits.PeriodOfRotationMillisecond
                    && outunit == StandardUnits.PeriodOfRotationSecond)
                    {
                        outvalue = invalue / 1000;
                    }
                    else
                    {
                        outvalue = 0;
                        baseunit = invalue;

                        switch (inunit)
                        {
                            case StandardUnits.RevolutionPerMinute:
                                baseunit = (invalue / 60.0f) * 360;
                                break;
                            case StandardUnits.RevolutionPerSecond:
                                baseunit = invalue * 360;
                                break;
                            case StandardUnits.RevolutionPerMillisecond:
                                // Per-millisecond input is scaled to per second (× 1000) before
                                // the turns are converted to degrees.
                                baseunit = (invalue * 1000) * 360;
                                break;
                            case StandardUnits.DegreePerMinute:
                                baseunit = (invalue / 60.0f);
                                break;
                            case StandardUnits.DegreePerSecond:
                                baseunit = invalue;
                                break;
                            case StandardUnits.DegreePerMillisecond:
                                baseunit = (invalue * 1000.0f);
                                break;
                            case StandardUnits.PeriodOfRotationSecond:
                                // A period of T seconds means one 360-degree turn in T, so the
                                // rate is 360 / T degrees per second. A period of 0.5 s gives 720
                                // °/s.
                                baseunit = (1.0f / invalue) * 360;
                                break;
                            case StandardUnits.PeriodOfRotationMillisecond:
                                baseunit = (1.0f / (invalue / 1000.0f)) * 360;
                                break;
                        }

                        outvalue = baseunit;

                        switch (outunit)
                        {
                            case StandardUnits.RevolutionPerMinute:
                                outvalue = (baseunit / 360.0f) * 60.0f;
                                break;
                            case StandardUnits.RevolutionPerSecond:
                                outvalue = baseunit / 360.0f;
                                break;
                            case StandardUnits.RevolutionPerMillisecond:
                                outvalue = (baseunit / 360.0f) / 1000.0f;
                                break;
                            case StandardUnits.DegreePerMinute:
                                outvalue = baseunit * 60.0f;
                                break;
                            case StandardUnits.DegreePerSecond:
                                outvalue = baseunit;
                                break;
                            case StandardUnits.DegreePerMillisecond:
                                outvalue = (baseunit / 1000.0f);
                                break;
                            case StandardUnits.PeriodOfRotationSecond:
                                // Reverses the period input: 720 °/s gives 1 / 2 = 0.5 s. A zero
                                // rate divides by zero here and gives infinity, and Success is
                                // still returned.
                                outvalue = 1 / (baseunit / 360.0f);
                                break;
                            case StandardUnits.PeriodOfRotationMillisecond:
                                outvalue = 1 / (baseunit / 360.0f) * 1000.0f;
                                break;
                        }
                    }
                    return UnitConversionResult.Success;

                // The base unit is degrees per square second, reusing the Angle factors: 1 rev/s²
                // = 360 °/s² = 6.2832 rad/s².
                case StandardUnitCategories.RotationalAcceleration:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.DegreePerSquareSecond:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.RevolutionPerSquareSecond:
                            baseunit = invalue * 360.0f;
                            break;
                        case StandardUnits.RadianPerSquareSecond:
                            baseunit = invalue * 57.29578f;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.DegreePerSquareSecond:
                            outvalue = baseunit / 1;
                            break;
                        case StandardUnits.RevolutionPerSquareSecond:
                            outvalue = baseunit / 360.0f;
                            break;
                        case StandardUnits.RadianPerSquareSecond:
                            outvalue = baseunit / 57.29578f;
                            break;
                    }
                    return UnitConversionResult.Success;

                // The base unit is the newton. Pond and kilopond are gram-force and
                // kilogram-force, scaled by 9.80665. 1 kp gives 9.80665 N, then / 4.448221 =
                // 2.2046 lbf, and 1 N is 100000 dyn.
                case StandardUnitCategories.Force:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.Newton:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.Pond:
                            baseunit = invalue * 0.00980665f;
                            break;
                        case StandardUnits.Kilopond:
                            baseunit = invalue * 9.80665f;
                            break;
                        case StandardUnits.PoundForce:
                            baseunit = invalue * 4.448221f;
                            break;
                        case StandardUnits.Dyne:
                            baseunit = invalue / 100000.0f;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.Newton:
                            outvalue = baseunit / 1;
                            break;
                        case StandardUnits.Pond:
                            outvalue = baseunit / 0.00980665f;
                            break;
                        case StandardUnits.Kilopond:
                            outvalue = baseunit / 9.80665f;
                            break;
                        case StandardUnits.PoundForce:
                            outvalue = baseunit / 4.448221f;
                            break;
                        case StandardUnits.Dyne:
                            outvalue = (baseunit * 100000.0f);
                            break;
                    }
                    return UnitConversionResult.Success;

                // The base unit is the absolute pascal. Absolute inputs are only scaled. Gauge
                // inputs are scaled the same way and then have the shared ambient pressure added.
                // With the default 101325 Pa, 30 psi gauge becomes 30 × 6894.759 + 101325 =
                // 308167.8 Pa, or 3.0817 bar absolute.
                case StandardUnitCategories.Pressure:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.Pascal:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.Micropascal:
                            baseunit = invalue / 1E6;
                            break;
                        case StandardUnits.Millipascal:
                            baseunit = invalue / 1E3;
                            break;
                        case StandardUnits.Hectopascal:
                            baseunit = invalue * 100;
                            break;
                        case StandardUnits.Kilopascal:
                            baseunit = invalue * 1E3;
                            break;
                        case StandardUnits.Megapascal:
                            baseunit = invalue * 1E6;
                            break;
                        case StandardUnits.Bar:
                            baseunit = invalue * 100000;
                            break;
                        case StandardUnits.Microbar:
                            // A microbar is 0.1 Pa, so it divides by 10. A millibar is 100 Pa, the
                            // same as a hectopascal.
                            baseunit = invalue / 10;
                            break;
                        case StandardUnits.Millibar:
                            baseunit = invalue * 100;
                            break;
                        case StandardUnits.Hectobar:
                            baseunit = invalue * 1E7;
                            break;
                        case StandardUnits.Kilobar:
                            baseunit = invalue * 1E8;
                            break;
                        case StandardUnits.PoundForcePerSquareInch:
                            baseunit = invalue * 6894.759f;
                            break;
                        case StandardUnits.PoundForcePerSquareFoot:
                            baseunit = invalue * 47.880298f;
                            break;
                        case StandardUnits.Atmosphere:
                            baseunit = invalue * 101325;
                            break;
                        case StandardUnits.MillimetreOfMercury:
                            baseunit = invalue * 133.332f;
                            break;
                        case StandardUnits.CentimetreOfMercury:
                            baseunit = invalue * 1333.32f;
                            break;
                        case StandardUnits.InchOfMercury:
                            baseunit = invalue * 3386.6328f;
                            break;
                        case StandardUnits.MillimetreOfWater:
                            baseunit = invalue * 9.806378f;
                            break;
                        case StandardUnits.CentimetreOfWater:
                            baseunit = invalue * 98.063782f;
                            break;
                        case StandardUnits.InchOfWater:
                            baseunit = invalue * 249.082f;
                            break;
                        case StandardUnits.NewtonPerSquareMetre:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.NewtonPerSquareMillimetre:
                            baseunit = invalue * 1E6;
                            break;
                        // Torr uses the same factor as the millimetre of mercury, so the two
                        // convert one to one.
                        case StandardUnits.Torr:
                            baseunit = invalue * 133.332f;
                            break;
                        case StandardUnits.KilopondPerSquareMillimetre:
                            // One kilopond per square millimetre is 9.80665 N over 1E-6 m², which
                            // is 9.80665E6 Pa.
                            baseunit = invalue * 9.80665E6;
                            break;
                        case StandardUnits.DynePerSquareCentimetre:
                            // One dyne per square centimetre is 1E-5 N over 1E-4 m², which is 0.1
                            // Pa.
                            baseunit = invalue / 10;
                            break;

                        // GAUGE CONVERSION CONSIDERATIONS
                        case StandardUnits.PascalGauge:
                            // Adding the ambient pressure turns a reading relative to the
                            // surroundings into an absolute base value. A gauge reading of 0
                            // becomes exactly the ambient pressure.
                            baseunit = invalue + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.MicropascalGauge:
                            baseunit = (invalue / 1E6) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.MillipascalGauge:
                            baseunit = (invalue / 1E3) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.HectopascalGauge:
                            baseunit = (invalue * 100) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.KilopascalGauge:
                            baseunit = (invalue * 1E3) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.MegapascalGauge:
                            baseunit = (invalue * 1E6) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.BarGauge:
                            baseunit = (invalue * 100000) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.MicrobarGauge:
                            baseunit = (invalue / 10) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.MillibarGauge:
                            baseunit = (invalue * 100) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.HectobarGauge:
                            baseunit = (invalue * 1E7) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.KilobarGauge:
                            baseunit = (invalue * 1E8) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.PoundForcePerSquareInchGauge:
                            baseunit = (invalue * 6894.759f) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.PoundForcePerSquareFootGauge:
                            baseunit = (invalue * 47.880298f) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.AtmosphereGauge:
                            baseunit = (invalue * 101325) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.MillimetreOfMercuryGauge:
                            baseunit = (invalue * 133.332f) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.CentimetreOfMercuryGauge:
                            baseunit = (invalue * 1333.32f) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.InchOfMercuryGauge:
                            baseunit = (invalue * 3386.6328f) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.MillimetreOfWaterGauge:
                            baseunit = (invalue * 9.806378f) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.CentimetreOfWaterGauge:
                            baseunit = (invalue * 98.063782f) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.InchOfWaterGauge:
                            baseunit = (invalue * 249.082f) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.NewtonPerSquareMetreGauge:
                            baseunit = invalue + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.NewtonPerSquareMillimetreGauge:
                            baseunit = (invalue * 1E6) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.TorrGauge:
                            baseunit = (invalue * 133.332f) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.KilopondPerSquareMillimetreGauge:
                            baseunit = (invalue * 9.80665E6) + AmbientAirPressureInPascals;
                            break;
                        case StandardUnits.DynePerSquareCentimetreGauge:
                            baseunit = (invalue / 10) + AmbientAirPressureInPascals;
                            break;
                    }

                    outvalue = baseunit;

                    // Each absolute output applies the inverse of its matching input factor. Each
                    // gauge output does the same after the ambient subtraction.
                    switch (outunit)
                    {
                        case StandardUnits.Pascal:
                            outvalue = baseunit * 1;
                            break;
                        case StandardUnits.Micropascal:
                            outvalue = baseunit * 1E6;
                            break;
                        case StandardUnits.Millipascal:
                            outvalue = baseunit * 1E3;
                            break;
                        case StandardUnits.Hectopascal:
                            outvalue = baseunit / 100;
                            break;
                        case StandardUnits.Kilopascal:
                            outvalue = baseunit / 1E3;
                            break;
                        case StandardUnits.Megapascal:
                            outvalue = baseunit / 1E6;
                            break;
                        case StandardUnits.Bar:
                            outvalue = baseunit / 100000;
                            break;
                        case StandardUnits.Microbar:
                            outvalue = baseunit * 10;
                            break;
                        case StandardUnits.Millibar:
                            outvalue = baseunit / 100;
                            break;
                        case StandardUnits.Hectobar:
                            outvalue = baseunit / 1E7;
                            break;
                        case StandardUnits.Kilobar:
                            outvalue = baseunit / 1E8;
                            break;
                        case StandardUnits.PoundForcePerSquareInch:
                            outvalue = baseunit / 6894.759f;
                            break;
                        case StandardUnits.PoundForcePerSquareFoot:
                            outvalue = baseunit / 47.880298f;
                            break;
                        case StandardUnits.Atmosphere:
                            outvalue = baseunit / 101325;
                            break;
                        case StandardUnits.MillimetreOfMercury:
                            outvalue = baseunit / 133.332f;
                            break;
                        case StandardUnits.CentimetreOfMercury:
                            outvalue = baseunit / 1333.32f;
                            break;
                        case StandardUnits.InchOfMercury:
                            outvalue = baseunit / 3386.6328f;
                            break;
                        case StandardUnits.MillimetreOfWater:
                            outvalue = baseunit / 9.806378f;
                            break;
                        case StandardUnits.CentimetreOfWater:
                            outvalue = baseunit / 98.063782f;
                            break;
                        case StandardUnits.InchOfWater:
                            outvalue = baseunit / 249.082f;
                            break;
                        case StandardUnits.NewtonPerSquareMetre:
                            outvalue = baseunit / 1;
                            break;
                        case StandardUnits.NewtonPerSquareMillimetre:
                            outvalue = baseunit / 1E6;
                            break;
                        case StandardUnits.Torr:
                            outvalue = baseunit / 133.332f;
                            break;
                        case StandardUnits.KilopondPerSquareMillimetre:
                            outvalue = baseunit / 9.80665E6;
                            break;
                        case StandardUnits.DynePerSquareCentimetre:
                            outvalue = baseunit * 10;
                            break;
                        // Gauge outputs remove the same ambient value, so a gauge-to-gauge
                        // conversion cancels it: 2 bar gauge gives (200000 + 101325 − 101325) /
                        // 1000 = 200 kPa gauge. An absolute value below ambient pressure comes out
                        // negative.
                        case StandardUnits.PascalGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals);
                            break;
                        case StandardUnits.MicropascalGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) * 1E6;
                            break;
                        case StandardUnits.MillipascalGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) * 1E3;
                            break;
                        case StandardUnits.HectopascalGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 100;
                            break;
                        case StandardUnits.KilopascalGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 1E3;
                            break;
                        case StandardUnits.MegapascalGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 1E6;
                            break;
                        case StandardUnits.BarGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 100000;
                            break;
                        case StandardUnits.MicrobarGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) * 10;
                            break;
                        case StandardUnits.MillibarGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 100;
                            break;
                        case StandardUnits.HectobarGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 1E7;
                            break;
                        case StandardUnits.KilobarGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 1E8;
                            break;
                        case StandardUnits.PoundForcePerSquareInchGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 6894.759f;
                            break;
                        case StandardUnits.PoundForcePerSquareFootGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 47.880298f;
                            break;
                        case StandardUnits.AtmosphereGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 101325;
                            break;
                        case StandardUnits.MillimetreOfMercuryGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 133.332f;
                            break;
                        case StandardUnits.CentimetreOfMercuryGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 1333.32f;
                            break;
                        case StandardUnits.InchOfMercuryGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 3386.6328f;
                            break;
                        case StandardUnits.MillimetreOfWaterGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 9.806378f;
                            break;
                        case StandardUnits.CentimetreOfWaterGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 98.063782f;
                            break;
                        case StandardUnits.InchOfWaterGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 249.082f;
                            break;
                        case StandardUnits.NewtonPerSquareMetreGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals);
                            break;
                        case StandardUnits.NewtonPerSquareMillimetreGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 1E6;
                            break;
                        case StandardUnits.TorrGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 133.332f;
                            break;
                        case StandardUnits.KilopondPerSquareMillimetreGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) / 9.80665E6;
                            break;
                        case StandardUnits.DynePerSquareCentimetreGauge:
                            outvalue = (baseunit - AmbientAirPressureInPascals) * 10;
                            break;
                    }
                    return UnitConversionResult.Success;

                // The base unit is the joule. A newton metre is treated as a joule, and a calorie
                // is 4.1868 J. 1 kcal gives 4186.8 J, then / 1000 = 4.1868 kJ.
                case StandardUnitCategories.Energy:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.Joule:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.Kilojoule:
                            baseunit = invalue * 1000;
                            break;
                        case StandardUnits.Megajoule:
                            baseunit = invalue * 1E6;
                            break;
                        case StandardUnits.Calorie:
                            baseunit = invalue * 4.1868f;
                            break;
                        case StandardUnits.Kilocalorie:
                            baseunit = invalue * 4186.8f;
                            break;
                        case StandardUnits.NewtonMetre:
                            baseunit = invalue;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.Joule:
                            outvalue = baseunit;
                            break;
                        case StandardUnits.Kilojoule:
                            outvalue = baseunit / 1000;
                            break;
                        case StandardUnits.Megajoule:
                            outvalue = baseunit / 1E6;
                            break;
                        case StandardUnits.Calorie:
                            outvalue = baseunit / 4.1868f;
                            break;
                        case StandardUnits.Kilocalorie:
                            outvalue = baseunit / 4186.8f;
                            break;
                        case StandardUnits.NewtonMetre:
                            outvalue = baseunit;
                            break;
                    }
                    return UnitConversionResult.Success;

                // The base unit is the watt. 100 hp gives 100 × 745.7 = 74570 W, then / 735.499 =
                // 101.39 metric hp.
                case StandardUnitCategories.Power:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.Watt:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.Kilowatt:
                            baseunit = invalue * 1000;
                            break;
                        case StandardUnits.HorsePower:
                            baseunit = invalue * 745.7f;
                            break;
                        case StandardUnits.MetricHorsePower:
                            baseunit = invalue * 735.499f;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.Watt:
                            outvalue = baseunit / 1;
                            break;
                        case StandardUnits.Kilowatt:
                            outvalue = baseunit / 1000;
                            break;
                        case StandardUnits.HorsePower:
                            outvalue = baseunit / 745.7f;
                            break;
                        case StandardUnits.MetricHorsePower:
                            outvalue = baseunit / 735.499f;
                            break;
                    }
                    return UnitConversionResult.Success;

                // Only two units: volts in gives millivolts (× 1000), and millivolts in gives
                // volts (÷ 1000). For example, 0.5 V gives 500 mV.
                case StandardUnitCategories.Voltage:
                    if (inunit == StandardUnits.Volt)
                    {
                        outvalue = invalue * 1000;
                    }
                    else
                    {
                        outvalue = invalue / 1000;
                    }
                    return UnitConversionResult.Success;

                // The base unit is the ohm. 4.7 kΩ gives 4700 Ω, then / 1,000,000 = 0.0047 MΩ.
                case StandardUnitCategories.Resistance:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.Ohm:
                            baseunit = invalue;
                            break;
                        case StandardUnits.Kiloohm:
                            baseunit = invalue * 1000;
                            break;
                        case StandardUnits.Megaohm:
                            baseunit = invalue * 1000000;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.Ohm:
                            outvalue = baseunit;
                            break;
                        case StandardUnits.Kiloohm:
                            outvalue = baseunit / 1000;
                            break;
                        case StandardUnits.Megaohm:
                            outvalue = baseunit / 1000000;
                            break;
                    }
                    return UnitConversionResult.Success;

                // The base unit is the farad. 100 nF gives 100 / 1E9 = 1E-7 F, then × 1E6 = 0.1
                // µF.
                case StandardUnitCategories.Capacitance:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.Farad:
                            baseunit = invalue / 1;
                            break;
                        case StandardUnits.Millifarad:
                            baseunit = invalue / 1E3;
                            break;
                        case StandardUnits.Microfarad:
                            baseunit = invalue / 1E6;
                            break;
                        case StandardUnits.Nanofarad:
                            baseunit = invalue / 1E9;
                            break;
                        case StandardUnits.Picofarad:
                            baseunit = invalue / 1E12f;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.Farad:
                            outvalue = baseunit;
                            break;
                        case StandardUnits.Millifarad:
                            outvalue = baseunit * 1000;
                            break;
                        case StandardUnits.Microfarad:
                            outvalue = baseunit * 1E6;
                            break;
                        case StandardUnits.Nanofarad:
                            outvalue = baseunit * 1E9;
                            break;
                        case StandardUnits.Picofarad:
                            outvalue = baseunit * 1E12f;
                            break;
                    }
                    return UnitConversionResult.Success;

                // Pairs within one family convert directly. mpg(uk) to mpg(us) multiplies by
                // 0.83267, so 40 gives 33.31, and L/km to L/100km multiplies by 100. Mixed pairs
                // go through litres per kilometre, where miles-per-gallon values become
                // reciprocals.
                case StandardUnitCategories.FuelConsumption:
                    if ((inunit == StandardUnits.MilePerUKGallon || inunit == StandardUnits.MilePerUSGallon)
                    && (outunit == StandardUnits.MilePerUKGallon || outunit == StandardUnits.MilePerUSGallon))
                    {
                        if (inunit == StandardUnits.MilePerUKGallon)
                        {
                            outvalue = invalue * 0.83267f;    // 1.20095 inverted
                        }
                        else
                        {
                            outvalue = invalue / 0.83267f;
                        }

                        // This break leaves the category switch rather than a loop, so control
                        // reaches the final return Success with outvalue already set.
                        break;
                    }
                    if ((inunit == StandardUnits.LitrePerKilometre || inunit == StandardUnits.LitrePer100Kilometre)
                    && (outunit == StandardUnits.LitrePerKilometre || outunit == StandardUnits.LitrePer100Kilometre))
                    {
                        if (inunit == StandardUnits.LitrePerKilometre)
                        {
                            outvalue = invalue * 100;
                        }
                        else
                        {
                            outvalue = invalue / 100;
                        }

                        break;
                    }

                    // Miles per gallon is a reciprocal of litres per kilometre. 30 mpg(us) gives 1
                    // / 30 / 1.609339 × 3.785409 = 0.078405 L/km, and × 100 gives 7.84 L/100km. A
                    // zero input in either family divides by zero and yields infinity.
                    baseunit = invalue;

                    switch (inunit)
                    {
                        case StandardUnits.MilePerUKGallon:
                            baseunit = 1 / invalue / 1.609339f * 4.54609f;
                            break;
                        case StandardUnits.MilePerUSGallon:
                            baseunit = 1 / invalue / 1.609339f * 3.785409f;
                            break;
                        case StandardUnits.LitrePerKilometre:
                            baseunit = invalue;
                            break;
                        case StandardUnits.LitrePer100Kilometre:
                            baseunit = invalue / 100;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        // Applies the same reciprocal on the way out: 0.078405 L/km gives 1 /
                        // 0.078405 × 3.785409 / 1.609339 = 30 mpg(us).
                        case StandardUnits.MilePerUKGallon:
                            outvalue = 1 / baseunit * 4.54609f / 1.609339f;
                            break;
                        case StandardUnits.MilePerUSGallon:
                            outvalue = 1 / baseunit * 3.785409f / 1.609339f;
                            break;
                        case StandardUnits.LitrePerKilometre:
                            outvalue = baseunit;
                            break;
                        case StandardUnits.LitrePer100Kilometre:
                            outvalue = baseunit * 100;
                            break;
                    }
                    return UnitConversionResult.Success;
                // Millivolts per millisecond equals volts per second, so that unit needs no
                // factor. 5 mV/s gives 5 / 1000 = 0.005 V/s, then / 1000 = 0.000005 V/ms.
                case StandardUnitCategories.VoltageChange:
                    baseunit = invalue;

                    switch (inunit)
                    {
                        // base unit is Volt Per Second
                        case StandardUnits.VoltPerSecond:
                            baseunit = invalue;
                            break;
                        case StandardUnits.VoltPerMillisecond:
                            baseunit = invalue * 1000;
                            break;
                        case StandardUnits.MillivoltPerSecond:
                            baseunit = invalue / 1000;
                            break;
                        case StandardUnits.MillivoltPerMillisecond:
                            baseunit = invalue / 1;
                            break;
                    }

                    outvalue = baseunit;

                    switch (outunit)
                    {
                        case StandardUnits.VoltPerSecond:
                            outvalue = baseunit;
                            break;
                        case StandardUnits.VoltPerMillisecond:
                            outvalue = baseunit / 1000;
                            break;
                        case StandardUnits.MillivoltPerSecond:
                            outvalue = baseunit * 1000;
                            break;
                        case StandardUnits.MillivoltPerMillisecond:
                            outvalue = baseunit / 1;
                            break;
                    }
                    return UnitConversionResult.Success;

                // With only advance and retard in this category, conversion flips the sign: 10° of
                // advance gives −10° of retard, and the reverse.
                case StandardUnitCategories.IgnitionTiming:
                    outvalue = invalue * -1;
                    return UnitConversionResult.Success;

                case StandardUnitCategories.SoundIntensity:
                    outvalue = invalue;
                    return UnitConversionResult.Success;
            }

            // Reached only by the two fuel-consumption shortcuts, which break out of the switch
            // with outvalue already set.
            return UnitConversionResult.Success;
        }

        /// <summary>
        /// Returns how many decimal places a value needs after conversion to keep the resolution it
        /// had before. It converts the smallest step at inputdp places through Convert and counts
        /// the places needed to show the converted step. Equal units and failed conversions return
        /// inputdp unchanged.
        /// </summary>
        public static byte AdjustDecimalPlaces(StandardUnits inunit, StandardUnits outunit, byte inputdp)
        {
            double dp = 0;
            double n = 0;

            if (inunit == outunit)
            {
                return inputdp;
            }

            // The probe is the smallest step at inputdp places: 10 raised to -inputdp, so 0.01 for
            // inputdp 2.
            n = Math.Pow(10, (double)inputdp * -1.0f);

            // A failed conversion, such as between units of different categories, falls back to
            // the caller's number of places.
            if (Convert(inunit, n, outunit, out dp)!=UnitConversionResult.Success)
            {
                return inputdp;
            }

            // The byte cast truncates toward zero. For Millimetre to Metre with inputdp 2: 0.01
            // / 1000 = 1E-5, -log10 is 5, so 5 places are returned. A step of 1 or more in the
            // new unit, as for Metre to Millimetre, needs no places, so 0 is returned.
            return (byte)Math.Max(0.0, -1.0f * Math.Log10(Math.Abs(dp)));
        }

        /// <summary>
        /// Rewrites any text that GetUnitFromSymbol recognises into the unit's table symbol: "^C"
        /// gives "°C", and "metres" gives "m". When no unit matches, it returns false and passes
        /// the input through.
        /// </summary>
        public bool StandardizeSymbol(string input, out string output)
        {
            StandardUnits unit;

            // The lookup follows the matching order of GetUnitFromSymbol, so an ambiguous input
            // such as "mpa" is standardised to "MPa".
            unit = GetUnitFromSymbol(input);

            if (unit == StandardUnits.None)
            {
                output = input; //the input is really already the desired output as it cannot be converted and has no unit
                return false;
            }

            output = GetUnitSymbol(unit);

            return true;
        }    
    }
}
