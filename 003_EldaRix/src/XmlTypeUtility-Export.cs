/*
 * Converts CLR values into the text forms of XML Schema types. There is one to... method per
 * source type and a ...List partner that writes each element's text followed by a single space.
 * The generated serialized_ properties call these by name, so each name must equal "to" plus the
 * stem AddValueFieldToClass picks. Most single-value methods defer to XmlConvert for invariant,
 * schema-style text, while the string kinds pass text through unchanged. The any-type importers
 * and splitExportedList also live here; splitExportedList undoes the list layout for the string
 * importers.
 */
using System;
using System.Text;
using System.Linq;
using System.CodeDom;
using System.Globalization;
using System.Xml;

namespace EldaRix
{
    public static partial class XmlTypeUtility
    {
        #region Exporters - to XML Schema Data types.

        /// <summary>
        /// XmlConvert writes lower-case "true" or "false", which fromBooleanString reads back.
        /// </summary>
        public static string toBooleanString(bool input)
        {
            return XmlConvert.ToString(input);
        }

        /// <summary>
        /// List layout shared by every exporter: each item is followed by a space, so {true, false}
        /// gives "true false " with a trailing space, and an empty array gives "". The typed
        /// importers drop empty entries, so the trailing space reads back harmlessly. A null array
        /// throws NullReferenceException at array.Length.
        /// </summary>
        public static string toBooleanStringList(bool[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toBooleanString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toBase64BinaryString(byte[] input)
        {
            // Standard padded base64, e.g. bytes 1, 2, 3 give "AQID"; a null array throws
            // ArgumentNullException. There is no list form, because the whole byte[] is one value.
            return Convert.ToBase64String(input);
        }

        public static string toHexBinaryString(ulong input)
        {
            // The cast to long keeps the bits, and base-16 Convert.ToString prints negatives in
            // two's complement. So each ulong comes out as its own lower-case hex digits without
            // leading zeros: 255 gives "ff", and ulong.MaxValue gives sixteen f's.
            // fromHexBinaryString reads these back with base-16 Convert.ToUInt64.
            return Convert.ToString((long)input, 16);
        }

        public static string toHexBinaryStringList(ulong[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toHexBinaryString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toUriString(Uri input)
        {
            // A null Uri throws NullReferenceException. The list importer splits on spaces, so the
            // list form only round-trips URIs whose text holds no space.
            return input.ToString();
        }

        public static string toUriStringList(Uri[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toUriString(array[index]));
                result.Append(' ');
            }
            // Each Uri's text is appended as ToString gives it; list items are not escaped in any
            // way.
            return result.ToString();
        }

        //This one's slightly odd - various C# books advise that you should never represent a 
        //your value with unsigned de facto because the C# type is supposed to be CLS-compliant, thus 
        //it can be used from any .NET class. Nevertheless, that means that sbyte[] remaps to signed byte anyway, 
        //whereas the MSDN says it's unsigned. Seeing as sbyte is =minimum type which can fit all proposed values,
        //we'll just ignore the unsigned and use sbyte rather than byte.

        public static string toByteString(sbyte input)
        {
            // Plain decimal digits in -128..127; fromByteString reads them back as sbyte.
            return XmlConvert.ToString(input);
        }

        public static string toByteStringList(sbyte[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toByteString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toDecimalString(decimal input)
        {
            // XmlConvert writes invariant digits with no exponent and keeps the decimal's scale,
            // so 1.50m gives "1.50".
            return XmlConvert.ToString(input);
        }

        public static string toDecimalStringList(decimal[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toDecimalString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        /// <summary>
        /// The integer kinds hold decimal values too, and nothing here checks integrality or sign,
        /// so 1.5 or -3 is written as is.
        /// </summary>
        public static string toIntegerString(decimal input)
        {
            return XmlConvert.ToString(input);
        }

        public static string toIntegerStringList(decimal[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toIntegerString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        /// <summary>
        /// Same text as toIntegerString. The Negative, NonNegative, NonPositive and Positive
        /// variants exist so that each source type has a converter under its own stem.
        /// </summary>
        public static string toNegativeIntegerString(decimal input)
        {
            return XmlConvert.ToString(input);
        }

        public static string toNegativeIntegerStringList(decimal[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toNegativeIntegerString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toNonNegativeIntegerString(decimal input)
        {
            return XmlConvert.ToString(input);
        }

        public static string toNonNegativeIntegerStringList(decimal[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toNonNegativeIntegerString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toNonPositiveIntegerString(decimal input)
        {
            return XmlConvert.ToString(input);
        }

        public static string toNonPositiveIntegerStringList(decimal[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toNonPositiveIntegerString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toPositiveIntegerString(decimal input)
        {
            return XmlConvert.ToString(input);
        }

        public static string toPositiveIntegerStringList(decimal[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toPositiveIntegerString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toDoubleString(double input)
        {
            // XmlConvert writes doubles so that they read back to the same value, and uses INF,
            // -INF and NaN for the special values, which fromDoubleString accepts.
            return XmlConvert.ToString(input);
        }

        public static string toDoubleStringList(double[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toDoubleString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toFloatString(float input)
        {
            // float follows the same rules as double, including the INF, -INF and NaN spellings.
            return XmlConvert.ToString(input);
        }

        public static string toFloatStringList(float[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toFloatString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toIntString(int input)
        {
            // The fixed-width integer exporters write plain invariant digits, with a leading minus
            // only for negative signed values.
            return XmlConvert.ToString(input);
        }

        public static string toIntStringList(int[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toIntString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toLongString(long input)
        {
            return XmlConvert.ToString(input);
        }

        public static string toLongStringList(long[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toLongString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toShortString(short input)
        {
            return XmlConvert.ToString(input);
        }

        public static string toShortStringList(short[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toShortString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toUnsignedByteString(byte input)
        {
            return XmlConvert.ToString(input);
        }

        /// <summary>
        /// This list form writes each byte as a decimal number, e.g. {1, 255} gives "1 255 ".
        /// Base64Binary also holds byte[] but writes one base64 text.
        /// </summary>
        public static string toUnsignedByteStringList(byte[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toUnsignedByteString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toUnsignedIntString(uint input)
        {
            return XmlConvert.ToString(input);
        }

        public static string toUnsignedIntStringList(uint[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toUnsignedIntString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toUnsignedLongString(ulong input)
        {
            return XmlConvert.ToString(input);
        }

        public static string toUnsignedLongStringList(ulong[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toUnsignedLongString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toUnsignedShortString(ushort input)
        {
            return XmlConvert.ToString(input);
        }

        public static string toUnsignedShortStringList(ushort[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toUnsignedShortString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toDateString(DateTime input)
        {
            // XmlConvert applies the custom pattern with invariant culture. "yyyy-MM-dd" writes
            // only the date, so the time of day is lost and fromDateString returns midnight.
            return XmlConvert.ToString(input, "yyyy-MM-dd");
        }

        public static string toDateStringList(DateTime[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toDateString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toTimeString(DateTime input)
        {
            // The run of z letters writes a UTC offset in +hh:mm form after the seconds. Fractions
            // of a second are not written, so they are lost on the round trip through
            // fromTimeString, which uses the same pattern.
            return XmlConvert.ToString(input, "HH:mm:sszzzzzz");
        }

        public static string toTimeStringList(DateTime[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toTimeString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toGDayString(DateTime input)
        {
            // Writes just the two-digit day, without the leading dashes that fromGDayString also
            // accepts.
            return XmlConvert.ToString(input, "dd");
        }

        public static string toGDayStringList(DateTime[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toGDayString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toGMonthString(DateTime input)
        {
            // Writes just the two-digit month; fromGMonthString accepts this bare form as well as
            // one prefixed with two dashes.
            return XmlConvert.ToString(input, "MM");
        }

        public static string toGMonthStringList(DateTime[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toGMonthString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toGMonthDayString(DateTime input)
        {
            // Writes month and day with a hyphen between them, with no leading dashes.
            return XmlConvert.ToString(input, "MM-dd");
        }

        public static string toGMonthDayStringList(DateTime[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toGMonthDayString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toGYearString(DateTime input)
        {
            // Writes only the four-digit year; month, day and time are discarded.
            return XmlConvert.ToString(input, "yyyy");
        }

        public static string toGYearStringList(DateTime[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toGYearString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toGYearMonthString(DateTime input)
        {
            return XmlConvert.ToString(input, "yyyy-MM");
        }

        public static string toGYearMonthStringList(DateTime[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toGYearMonthString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        //Remember YEAR-Month-DayTHH:mm:ss +/-[00:00-12:00]
        public static string toDateTimeString(DateTime input)
        {
            // Combines the date and time patterns with a literal T, so the offset is written and
            // fractions of a second are dropped, as in toTimeString.
            return XmlConvert.ToString(input, "yyyy-MM-ddTHH:mm:sszzzzzz");
        }

        public static string toDateTimeStringList(DateTime[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toDateTimeString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toDurationString(TimeSpan input)
        {
            // XmlConvert writes an ISO 8601 duration, e.g. 90 minutes gives "PT1H30M", and a
            // negative span starts with "-". fromDurationString reads it back with
            // XmlConvert.ToTimeSpan.
            return XmlConvert.ToString(input);
        }

        public static string toDurationStringList(TimeSpan[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toDurationString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toDrawingColourString(System.Drawing.Color input)
        {
            // Writes the ARGB int in hex. X06 pads to at least six digits, but an opaque colour
            // has alpha 255, which makes the int negative, so it prints as eight two's-complement
            // digits: opaque red gives "FFFF0000". A colour with alpha 0 can print as six digits.
            // The round trip yields an unnamed Color, which Color equality treats as different
            // from the named Color.Red.
            return (string.Format("{0:X06}", input.ToArgb()));
        }

        public static string toDrawingColourStringList(System.Drawing.Color[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toDrawingColourString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toLanguageString(CultureInfo input)
        {
            // Name is the culture name, such as "en-GB". The invariant culture's name is empty, so
            // in a list it leaves only a space, which the importer skips, making the array
            // shorter.
            return input.Name;
        }

        public static string toLanguageStringList(CultureInfo[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toLanguageString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        public static string toGuidString(Guid input)
        {
            // Writes the 36-character hyphenated lower-case form, which fromGuidString reads back.
            return XmlConvert.ToString(input);
        }

        public static string toGuidStringList(Guid[] array)
        {
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < array.Length; index++)
            {
                result.Append(toGuidString(array[index]));
                result.Append(' ');
            }
            return result.ToString();
        }

        /// <summary>
        /// The string kinds pass text through; nothing checks it against the schema type's lexical
        /// rules.
        /// </summary>
        public static string toNormalizedString(string input) { return (input); }
        /// <summary>
        /// A null item appends nothing before its space, so {null, "a"} gives " a ", which
        /// splitExportedList reads back as {"", "a"}.
        /// </summary>
        public static string toNormalizedStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toNormalizedString(item)); result.Append(' '); } return (result.ToString()); }

        public static string toString(string input) { return (input); }
        /// <summary>
        /// Items are joined by spaces, so a list only round-trips when no item holds a space: {"a
        /// b", "c"} gives "a b c " and reads back as three items.
        /// </summary>
        public static string toStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toString(item)); result.Append(' '); } return(result.ToString());}

        public static string toTokenString(string input) { return (input); }
        public static string toTokenStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toTokenString(item)); result.Append(' '); } return(result.ToString());}

        public static string toNameString(string input) { return (input); }
        public static string toNameStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toNameString(item)); result.Append(' '); } return(result.ToString());}

        public static string toNcNameString(string input) { return (input); }
        public static string toNcNameStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toNcNameString(item)); result.Append(' '); } return(result.ToString());}

        public static string toNotationString(string input) { return (input); }
        public static string toNotationsStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toNotationString(item)); result.Append(' '); } return(result.ToString());}

        public static string toQNameString(string input) { return (input); }
        public static string toQNameStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toQNameString(item)); result.Append(' '); } return(result.ToString());}

        public static string toEntityString(string input) { return (input); }
        /// <summary>
        /// Besides Entities, this also serves the Entity kind in list form, because
        /// AddValueFieldToClass picks the EntitiesStringList stem for both.
        /// </summary>
        public static string toEntitiesStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toEntityString(item)); result.Append(' '); } return(result.ToString());}

        public static string toIdString(string input) { return (input); }
        public static string toIdStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toIdString(item)); result.Append(' '); } return(result.ToString());}

        public static string toIdRefString(string input) { return (input); }
        /// <summary>
        /// Serves both IDREFS and IdRef in list form, through the shared IdRefsStringList stem.
        /// </summary>
        public static string toIdRefsStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toIdRefString(item)); result.Append(' '); } return(result.ToString());}

        public static string toNmTokenString(string input) { return (input); }
        /// <summary>
        /// Serves both NMTOKENS and NmToken in list form, through the shared NmTokensStringList
        /// stem.
        /// </summary>
        public static string toNmTokensStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toNmTokenString(item)); result.Append(' '); } return(result.ToString());}

        /// <summary>
        /// The any-type kinds keep their importers here beside their exporters; like the other
        /// string kinds, they pass text through.
        /// </summary>
        public static string fromAnyTypeString(string input) { return (input); }
        /// <summary>
        /// Uses the same space-splitting rules as the other string list importers, so empty pieces
        /// survive and one trailing space is dropped.
        /// </summary>
        public static string[] fromAnyTypeStringList(string inputlist) { return (splitExportedList(inputlist)); }
        public static string toAnyTypeString(string input) { return (input); }
        public static string toAnyTypeStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toAnyTypeString(item)); result.Append(' '); } return (result.ToString()); }

        public static string fromAnySimpleTypeString(string input) { return (input); }
        public static string[] fromAnySimpleTypeStringList(string inputlist) { return (splitExportedList(inputlist)); }
        public static string toAnySimpleTypeString(string input) { return (input); }
        public static string toAnySimpleTypeStringList(string[] array) { StringBuilder result = new StringBuilder(); foreach (string item in array) { result.Append(toAnySimpleTypeString(item)); result.Append(' '); } return (result.ToString()); }

        /// <summary>
        /// Reverses the string exporters' layout by dropping one trailing space and splitting on
        /// every single space, keeping empty pieces. "a b " gives {a, b}, "a  b " gives {a, "", b},
        /// a lone " " gives {""}, and "" gives an empty array. A null input throws
        /// NullReferenceException at Length.
        /// </summary>
        private static string[] splitExportedList(string inputlist)
        {
            if (inputlist.Length == 0)
            {
                return new string[0];
            }
            // Only one trailing space is removed, so "a  " with two spaces gives {a, ""}.
            if (inputlist.EndsWith(" "))
            {
                inputlist = inputlist.Substring(0, inputlist.Length - 1);
            }
            return inputlist.Split(' ');
        }

        #endregion
    }
}
