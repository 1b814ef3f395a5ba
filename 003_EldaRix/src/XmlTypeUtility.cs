/*
 * Defines the source types the code generator knows, resolves schema type names to them, and
 * parses text forms back into CLR values. A qualified name in the XML Schema namespace resolves by
 * its local name, and any other name goes to a short table of custom names. The from... importers
 * mirror the to... exporters stem for stem. Typed list importers split on spaces and drop empty
 * entries, while the string kinds use splitExportedList. Parse failures surface as exceptions from
 * XmlConvert, Convert, Uri or CultureInfo; nothing here catches them.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.CodeDom;
using System.Globalization;
using System.Xml;
namespace EldaRix
{
    public static partial class XmlTypeUtility
    {
        #region XML Namespace Constants

        /// <summary>
        /// XNamespace converts implicitly from this string, and namespaces compare by their name
        /// text. So a type name resolves as a schema built-in only when its namespace text matches
        /// this one exactly.
        /// </summary>
        public static XNamespace SchemaNamespace = @"http://www.w3.org/2001/XMLSchema";
        public static XNamespace RentevanNamespace = @"http://www.eldarix.com/XMLSchema";

        #endregion

        #region Source Type information from the XML schema document
        
        /// <summary>
        /// Members take their values by position, starting with Unresolved at 0. So
        /// default(SourceTypes) is Unresolved, and inserting a member renumbers every later one.
        /// Neither name lookup here ever returns ComplexTypeReference or Enumeration.
        /// </summary>
        public enum SourceTypes
        {
            Unresolved,
            Boolean,
            Base64Binary,
            HexBinary,
            AnyUri,
            Byte,
            Decimal, //integers and decimals can go over 64-bits allowed for long and double
            Integer,
            NegativeInteger,
            NonNegativeInteger,
            NonPositiveInteger,
            PositiveInteger,
            Double,
            Float,
            Int,  //32-bit
            Long, //64-bit
            Short, //16-bit
            UnsignedByte,
            UnsignedInt,
            UnsignedLong,
            UnsignedShort,
            //+ ENTITIES
            //+ IDREFS
            //+ NMTOKENS
            Date,
            Time,
            GDay,
            GMonth,
            GMonthDay,
            GYear,
            GYearMonth,
            DateTime,
            Duration,
            DrawingColour, //cast-accessor, i.e. value retrieval is must be hex, but internal storage is Color
            Language, //remaps to System.Globalization.CultureInfo
            Guid, //remaps to System/Guid
            NormalizedString, //all the string-derivatives
            String,
            Token,
            Name,
            NcName,
            QName,
            Notation,
            Entity,
            Id,
            IdRef,
            NmToken,
            AnyType,
            AnySimpleType,

            //Moved to after, to preserve hash file order that kind of produced by the run of NmToken:
            Entities,
            IdRefs,
            NmTokens,

            /// <summary>
            /// These two have no CLR type and no converter in this class, so AddValueFieldToClass
            /// returns false for them.
            /// </summary>
            ComplexTypeReference,
            Enumeration
        }

        /// <summary>
        /// Matches the schema local name exactly and case-sensitively: "int" gives Int, but "Int"
        /// gives Unresolved. Mixed-case names such as "NCName" and all-capital ones such as
        /// "ENTITIES" must be spelled as listed. DrawingColour and Guid never come from here, and
        /// any unknown name gives Unresolved rather than throwing.
        /// </summary>
        public static SourceTypes GetSourceTypeFromXmlDataType(string localname)
        {
            switch (localname)
            {
                case "boolean": return SourceTypes.Boolean;
                case "base64Binary": return SourceTypes.Base64Binary;
                case "hexBinary": return SourceTypes.HexBinary;
                case "anyURI": return SourceTypes.AnyUri;
                case "byte": return SourceTypes.Byte;
                case "decimal": return SourceTypes.Decimal;
                case "integer": return SourceTypes.Integer;
                case "negativeInteger": return SourceTypes.NegativeInteger;
                case "nonNegativeInteger": return SourceTypes.NonNegativeInteger;
                case "nonPositiveInteger": return SourceTypes.NonPositiveInteger;
                case "positiveInteger": return SourceTypes.PositiveInteger;
                case "double": return SourceTypes.Double;
                case "float": return SourceTypes.Float;
                case "int": return SourceTypes.Int;
                case "long": return SourceTypes.Long;
                case "short": return SourceTypes.Short;
                case "unsignedByte": return SourceTypes.UnsignedByte;
                case "unsignedInt": return SourceTypes.UnsignedInt;
                case "unsignedLong": return SourceTypes.UnsignedLong;
                case "unsignedShort": return SourceTypes.UnsignedShort;
                case "date": return SourceTypes.Date;
                case "time": return SourceTypes.Time;
                case "gDay": return SourceTypes.GDay;
                case "gMonth": return SourceTypes.GMonth;
                case "gMonthDay": return SourceTypes.GMonthDay;
                case "gYear": return SourceTypes.GYear;
                case "gYearMonth": return SourceTypes.GYearMonth;
                case "dateTime": return SourceTypes.DateTime;
                case "duration": return SourceTypes.Duration;
                // The three plural schema names get their own kinds, which always map to string[]
                // and to list converters whatever the listtype flag says.
                case "ENTITIES": return SourceTypes.Entities;
                case "IDREFS": return SourceTypes.IdRefs;
                case "NMTOKENS": return SourceTypes.NmTokens;
                // "language" is the one string-like schema name that maps to a non-string CLR
                // type, CultureInfo, parsed by fromLanguageString.
                case "language": return SourceTypes.Language;
                case "normalizedString": return SourceTypes.NormalizedString;
                case "string": return SourceTypes.String;
                case "token": return SourceTypes.Token;
                case "Name": return SourceTypes.Name;
                case "NCName": return SourceTypes.NcName;
                case "NOTATION": return SourceTypes.Notation;
                case "QName": return SourceTypes.QName;
                case "ENTITY": return SourceTypes.Entity;
                case "ID": return SourceTypes.Id;
                case "IDREF": return SourceTypes.IdRef;
                case "NMTOKEN": return SourceTypes.NmToken;
                case "anyType": return SourceTypes.AnyType;
                case "anySimpleType": return SourceTypes.AnySimpleType;
                default: return SourceTypes.Unresolved;
            }
        }

        /// <summary>
        /// Matches the text exactly, including the leading "::" and the full type name; any other
        /// text, such as "System.Guid" without the prefix, gives Unresolved.
        /// </summary>
        public static SourceTypes GetSourceTypeFromCustomDataType(string localname)
        {
            switch (localname)
            {
                case "::System.Drawing.Color": return SourceTypes.DrawingColour;
                case "::System.Guid": return SourceTypes.Guid;
                default: return SourceTypes.Unresolved;
            }
        }

        /// <summary>
        /// A name whose namespace is the schema namespace is looked up as a built-in, e.g. int in
        /// that namespace gives Int. Every other namespace, including none, goes to the custom
        /// table by local name, and the namespace itself is not checked further.
        /// </summary>
        public static SourceTypes GetSourceTypeFromQualifiedTypeName(XName datatype)
        {
            if (datatype.Namespace == SchemaNamespace)
                return GetSourceTypeFromXmlDataType(datatype.LocalName);

            return GetSourceTypeFromCustomDataType(datatype.LocalName);
        }

        #endregion

        #region Importers - From XML Schema Data types

        public static bool fromBooleanString(string input)
        {
            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" after trimming surrounding
            // whitespace; any other text throws FormatException.
            return XmlConvert.ToBoolean(input);
        }

        /// <summary>
        /// Typed list importers: RemoveEmptyEntries drops the exporter's trailing space and any
        /// doubled spaces, so "true  false " gives {true, false}, and "" or " " gives an empty
        /// array. A null input throws NullReferenceException. Only the space character separates
        /// items, so a tab or newline stays inside an item and fails that item's parse.
        /// </summary>
        public static bool[] fromBooleanStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            bool[] result = new bool[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromBooleanString(names[index]);
            return result;
        }

        public static byte[] fromBase64BinaryString(string input)
        {
            // Convert.FromBase64String skips whitespace and throws FormatException for a bad
            // length or character.
            return Convert.FromBase64String(input);
        }

        public static ulong fromHexBinaryString(string input)
        {
            // Base-16 Convert.ToUInt64 accepts an optional "0x" prefix and digits in either case,
            // so "ff" gives 255. More than 16 significant digits throw OverflowException.
            return Convert.ToUInt64(input, 16);
        }

        public static ulong[] fromHexBinaryStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            ulong[] result = new ulong[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromHexBinaryString(names[index]);
            return result;
        }

        public static Uri fromUriString(string input)
        {
            // The Uri constructor needs an absolute URI; a relative one throws UriFormatException.
            return new Uri(input);
        }

        public static Uri[] fromUriStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Uri[] result = new Uri[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromUriString(names[index]);
            return result;
        }

        //This one's slightly odd - various C# books advise that you should never represent a 
        //your value with unsigned de facto because the C# type is supposed to be CLS-compliant, thus 
        //it can be used from any .NET class. Nevertheless, that means that sbyte[] remaps to signed byte anyway, 
        //whereas the MSDN says it's unsigned. Seeing as sbyte is =minimum type which can fit all proposed values,
        //we'll just ignore the unsigned and use sbyte rather than byte.

        public static sbyte fromByteString(string input)
        {
            // Text outside -128..127, such as "200", throws OverflowException, even though that
            // value would fit an unsigned byte.
            return XmlConvert.ToSByte(input);
        }

        public static sbyte[] fromByteStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            sbyte[] result = new sbyte[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromByteString(names[index]);
            return result;
        }

        public static decimal fromDecimalString(string input)
        {
            // XmlConvert.ToDecimal takes a sign and a decimal point but no exponent, so "1E3"
            // throws FormatException.
            return XmlConvert.ToDecimal(input);
        }
                
        public static decimal[] fromDecimalStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            decimal[] result = new decimal[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromDecimalString(names[index]);
            return result;
        }

        public static decimal fromIntegerString(string input)
        {
            // Every integer kind uses the same decimal reader, so "1.5" as an integer or "5" as a
            // negativeInteger is accepted; their range and sign rules are not enforced here.
            return XmlConvert.ToDecimal(input);
        }

        public static decimal[] fromIntegerStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            decimal[] result = new decimal[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromIntegerString(names[index]);
            return result;
        }

        public static decimal fromNegativeIntegerString(string input)
        {
            return XmlConvert.ToDecimal(input);
        }

        public static decimal[] fromNegativeIntegerStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            decimal[] result = new decimal[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromNegativeIntegerString(names[index]);
            return result;
        }

        public static decimal fromNonNegativeIntegerString(string input)
        {
            return XmlConvert.ToDecimal(input);
        }

        public static decimal[] fromNonNegativeIntegerStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            decimal[] result = new decimal[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromNonNegativeIntegerString(names[index]);
            return result;
        }

        public static decimal fromNonPositiveIntegerString(string input)
        {
            return XmlConvert.ToDecimal(input);
        }

        public static decimal[] fromNonPositiveIntegerStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            decimal[] result = new decimal[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromNonPositiveIntegerString(names[index]);
            return result;
        }

        public static decimal fromPositiveIntegerString(string input)
        {
            return XmlConvert.ToDecimal(input);
        }

        public static decimal[] fromPositiveIntegerStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            decimal[] result = new decimal[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromPositiveIntegerString(names[index]);
            return result;
        }

        public static double fromDoubleString(string input)
        {
            return XmlConvert.ToDouble(input);
        }

        public static double[] fromDoubleStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double[] result = new double[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromDoubleString(names[index]);
            return result;
        }

        public static float fromFloatString(string input)
        {
            // Reads the same spellings as fromDoubleString, into single precision.
            return XmlConvert.ToSingle(input);
        }

        public static float[] fromFloatStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float[] result = new float[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromFloatString(names[index]);
            return result;
        }

        public static int fromIntString(string input)
        {
            // The fixed-width readers throw OverflowException out of range, e.g. "3000000000" for
            // int, and FormatException for non-numeric text.
            return XmlConvert.ToInt32(input);
        }

        public static int[] fromIntStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int[] result = new int[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromIntString(names[index]);
            return result;
        }

        public static long fromLongString(string input)
        {
            return XmlConvert.ToInt64(input);
        }

        public static long[] fromLongStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            long[] result = new long[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromLongString(names[index]);
            return result;
        }
        
        public static short fromShortString(string input)
        {
            return XmlConvert.ToInt16(input);
        }

        public static short[] fromShortStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            short[] result = new short[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromShortString(names[index]);
            return result;
        }

        public static byte fromUnsignedByteString(string input)
        {
            // Accepts 0..255 only, so "256" throws OverflowException. The list form reads decimal
            // numbers, not base64.
            return XmlConvert.ToByte(input);
        }

        public static byte[] fromUnsignedByteStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            byte[] result = new byte[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromUnsignedByteString(names[index]);
            return result;
        }

        public static uint fromUnsignedIntString(string input)
        {
            return XmlConvert.ToUInt32(input);
        }

        public static uint[] fromUnsignedIntStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            uint[] result = new uint[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromUnsignedIntString(names[index]);
            return result;
        }

        public static ulong fromUnsignedLongString(string input)
        {
            return XmlConvert.ToUInt64(input);
        }

        public static ulong[] fromUnsignedLongStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            ulong[] result = new ulong[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromUnsignedLongString(names[index]);
            return result;
        }

        public static ushort fromUnsignedShortString(string input)
        {
            return XmlConvert.ToUInt16(input);
        }

        public static ushort[] fromUnsignedShortStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            ushort[] result = new ushort[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromUnsignedShortString(names[index]);
            return result;
        }

        //Remember YEAR-Month-DayTHH:mm:ss +/-[00:00-12:00]

        public static DateTime fromDateString(string input)
        {
            // Parses with exactly the pattern toDateString writes, so a value written there reads
            // back as that date at midnight.
            return XmlConvert.ToDateTime(input, "yyyy-MM-dd");
        }

        public static DateTime[] fromDateStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime[] result = new DateTime[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromDateString(names[index]);
            return result;
        }

        public static DateTime fromTimeString(string input)
        {
            // Uses the same pattern as toTimeString, so text without an offset fails. The parsed
            // offset converts the value to local time, which gives the same instant but not always
            // the same clock digits, and the date part comes from the current date.
            return XmlConvert.ToDateTime(input, "HH:mm:sszzzzzz");
        }

        public static DateTime[] fromTimeStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime[] result = new DateTime[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromTimeString(names[index]);
            return result;
        }

        public static DateTime fromGDayString(string input)
        {
            // Tries the form with three leading dashes first, then the bare two digits
            // toGDayString writes. Month and year in the result do not come from the text.
            return XmlConvert.ToDateTime(input, new string[] { "---dd", "dd" });
        }

        public static DateTime[] fromGDayStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime[] result = new DateTime[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromGDayString(names[index]);
            return result;
        }

        public static DateTime fromGMonthString(string input)
        {
            // Accepts the month with or without two leading dashes, so both this module's output
            // and the dashed form parse.
            return XmlConvert.ToDateTime(input, new string[] { "--MM", "MM" });
        }

        public static DateTime[] fromGMonthStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime[] result = new DateTime[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromGMonthString(names[index]);
            return result;
        }

        public static DateTime fromGMonthDayString(string input)
        {
            // Accepts month-day with or without two leading dashes, the bare form matching
            // toGMonthDayString.
            return XmlConvert.ToDateTime(input, new string[] { "--MM-dd", "MM-dd" });
        }

        public static DateTime[] fromGMonthDayStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime[] result = new DateTime[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromGMonthDayString(names[index]);
            return result;
        }

        //GYear yyyy
        public static DateTime fromGYearString(string input)
        {
            // Only a four-digit year is accepted, matching toGYearString.
            return XmlConvert.ToDateTime(input, "yyyy");
        }

        public static DateTime[] fromGYearList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime[] result = new DateTime[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromGYearString(names[index]);
            return result;
        }

        //GYearMonth YYYY-mm
        public static DateTime fromGYearMonthString(string input)
        {
            // Year and month joined by a hyphen, matching toGYearMonthString; a day part in the
            // text fails the parse.
            return XmlConvert.ToDateTime(input, "yyyy-MM");
        }

        public static DateTime[] fromGYearMonthStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime[] result = new DateTime[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromGYearMonthString(names[index]);
            return result;
        }

        public static DateTime fromDateTimeString(string input)
        {
            // Uses the full pattern toDateTimeString writes, so an offset is required and the
            // result is converted to local time, as in fromTimeString.
            return XmlConvert.ToDateTime(input, "yyyy-MM-ddTHH:mm:sszzzzzz");
        }

        public static DateTime[] fromDateTimeStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime[] result = new DateTime[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromDateTimeString(names[index]);
            return result;
        }

        //-P[yY][mM][dD][T[hH][mM[sS]][s[.SSS]S]]
        public static TimeSpan fromDurationString(string input)
        {
            // XmlConvert.ToTimeSpan reads ISO 8601 durations, e.g. "PT1H30M" gives 90 minutes, and
            // throws FormatException for other text.
            return XmlConvert.ToTimeSpan(input);
        }

        public static TimeSpan[] fromDurationStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            TimeSpan[] result = new TimeSpan[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromDurationString(names[index]);
            return result;
        }

        public static System.Drawing.Color fromDrawingColourString(string input)
        {
            // Base-16 Convert.ToInt32 reads the eight-digit exporter text as two's complement:
            // "FFFF0000" gives -65536, which FromArgb turns into alpha 255 and red 255. Six-digit
            // "FF0000" has alpha 0, so an opaque colour needs all eight digits, and nine or more
            // digits throw OverflowException.
            return System.Drawing.Color.FromArgb(Convert.ToInt32(input, 16));
        }

        public static System.Drawing.Color[] fromDrawingColourStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            System.Drawing.Color[] result = new System.Drawing.Color[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromDrawingColourString(names[index]);
            return result;
        }

        public static System.Globalization.CultureInfo fromLanguageString(string input)
        {
            // GetCultureInfo returns a cached read-only culture and throws
            // CultureNotFoundException for unknown names. The list importer never passes "" for
            // the invariant culture, because empty entries are removed.
            return CultureInfo.GetCultureInfo(input);
        }

        public static System.Globalization.CultureInfo[] fromLanguageStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            System.Globalization.CultureInfo[] result = new System.Globalization.CultureInfo[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromLanguageString(names[index]);
            return result;
        }

        public static Guid fromGuidString(string input)
        {
            // XmlConvert.ToGuid reads the hyphenated form toGuidString writes and throws
            // FormatException for text it cannot parse.
            return XmlConvert.ToGuid(input);
        }

        public static Guid[] fromGuidStringList(string inputlist)
        {
            string[] names = inputlist.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Guid[] result = new Guid[names.Length];
            for (int index = 0; index < names.Length; index++)
                result[index] = fromGuidString(names[index]);
            return result;
        }

        /// <summary>
        /// String kinds return the text unchanged; whitespace is not normalized even for the
        /// normalized and token kinds.
        /// </summary>
        public static string fromNormalizedString(string input) { return (input); }
        /// <summary>
        /// Unlike the typed lists, this split keeps empty pieces: double spaces leave "" items in
        /// the result, while the trailing space from the matching exporter is dropped. The same
        /// holds for every string list importer below.
        /// </summary>
        public static string[] fromNormalizedStringList(string inputlist) { return (splitExportedList(inputlist)); }

        public static string fromString(string input) { return (input); }
        public static string[] fromStringList(string inputlist) { return (splitExportedList(inputlist)); }

        public static string fromTokenString(string input) { return (input); }
        public static string[] fromTokenStringList(string inputlist) { return (splitExportedList(inputlist)); }

        public static string fromNameString(string input) { return (input); }
        public static string[] fromNameStringList(string inputlist) { return (splitExportedList(inputlist)); }

        public static string fromNcNameString(string input) { return (input); }
        public static string[] fromNcNameStringList(string inputlist) { return (splitExportedList(inputlist)); }

        public static string fromNotationString(string input) { return (input); }
        public static string[] fromNotationStringList(string inputlist) { return (splitExportedList(inputlist)); }

        public static string fromQNameString(string input) { return (input); }
        public static string[] fromQNameStringList(string inputlist) { return (splitExportedList(inputlist)); }

        public static string fromEntityString(string input) { return (input); }
        /// <summary>
        /// Serves both ENTITIES and Entity in list form, and returns the string[] that both
        /// generated fields hold.
        /// </summary>
        public static string[] fromEntitiesStringList(string inputlist) { return (splitExportedList(inputlist)); }

        public static string fromIdString(string input) { return (input); }
        public static string[] fromIdStringList(string inputlist) { return (splitExportedList(inputlist)); }

        public static string fromIdRefString(string input) { return (input); }
        /// <summary>
        /// Serves both IDREFS and IdRef in list form through the shared stem.
        /// </summary>
        public static string[] fromIdRefsStringList(string inputlist) { return (splitExportedList(inputlist)); }

        public static string fromNmTokenString(string input) { return (input); }
        /// <summary>
        /// Serves both NMTOKENS and NmToken in list form. An item that held a space when exported
        /// reads back as separate items.
        /// </summary>
        public static string[] fromNmTokensStringList(string inputlist) { return (splitExportedList(inputlist)); }

        #endregion
    }
}
