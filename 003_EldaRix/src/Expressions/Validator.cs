/*
 * Classifies and parses numeric and quoted-string text with a fixed table of regular expressions,
 * one per ValidationValueType. The static constructor builds the table once. GetValueType tries
 * every pattern against the trimmed input, keeps the longest match that starts at position 0, and
 * converts the matched text into the out values. ValidateHexInput, ValidateInteger and
 * ValidateReal each run a single pattern, take its first match anywhere in the input, and then
 * apply a nibble mask or an inclusive range.
 */
using System;
using System.Text.RegularExpressions;

namespace EldaRix.Expressions
{
    public static class Validator
    {
        static private Regex[] ValidationExpressions;
        static private Regex UnqualifiedHexExpression;

        static Validator()
        {
            // Indexed by the enum value cast to int; the Unclassified slot stays null and is never
            // matched.
            ValidationExpressions = new Regex[(int)ValidationValueType.Unclassified + 1];

            ValidationExpressions[(int)ValidationValueType.StringLiteral]          = new Regex(@"\x22(\w+)\x22");
            ValidationExpressions[(int)ValidationValueType.Integer]                = new Regex(@"([0-9]+)");
            ValidationExpressions[(int)ValidationValueType.Real]                   = new Regex(@"(?<![0-9A-Za-z_)])[+-]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?"); 
            ValidationExpressions[(int)ValidationValueType.CStyleHexadecimal]      = new Regex(@"0(X|x)([0-9A-Fa-f]+)");
            ValidationExpressions[(int)ValidationValueType.AssemberStyleHexadecimal] = new Regex(@"#([0-9A-Fa-f]+)(?>[Hh])");
            ValidationExpressions[(int)ValidationValueType.Unclassified]           = null;

            // Unlike the assembler pattern it needs no leading '#', only a trailing H or h, as in
            // "1Fh".
            UnqualifiedHexExpression = new Regex(@"([0-9A-Fa-f]+)(?>[Hh])");
        }

        /// <summary>
        /// Determine the type of value that is represented by the input
        /// 
        /// Note: The contents of stringdata, intdata, doubledata are not valid unless
        ///       the valuetype returned is a StringLiteral, Integer, Real, CStyleHexadecimal, or AssemberStyleHexadecimal
        /// 
        /// </summary>
        /// 
        /// <param name="input">input string to parse</param>
        /// <param name="stringdata">If a double quoted string, the extracted inner string</param>
        /// <param name="intdata">If an integer value, the value</param>
        /// <param name="doubledata">If a real valued type, the value</param>
        /// 
        /// <returns>ValidationValueType indicating if the input string was double quoted, integer, or real type</returns>
        static public ValidationValueType GetValueType(string input, out string stringdata, out long intdata, out double doubledata)
        {
            // stringdata gets the untrimmed input first, so an Unclassified result still hands
            // back the original text.
            stringdata = input;
            intdata    = 0;
            doubledata = 0.0;
            input = input.Trim();
            
            Match [] matches = new Match[(int)ValidationValueType.Unclassified];
            Match longest    = null;
            ValidationValueType bestmatch = ValidationValueType.Unclassified;

            for (ValidationValueType valuetype = ValidationValueType.StringLiteral; valuetype < ValidationValueType.Unclassified; valuetype++)
            {
                if (valuetype == ValidationValueType.Unclassified) break;

                matches[(int)valuetype] = ValidationExpressions[(int)valuetype].Match(input);
                // A failed Match also reports Index 0, so the Success test below is still needed;
                // a match that starts later in the string is ignored.
                if (matches[(int)valuetype].Index == 0)
                {
                    bool update = false;

                    if (matches[(int)valuetype].Success)
                    {
                        if (longest != null)
                        {
                            // Only a strictly longer match replaces the current one, so on a tie
                            // the type tried first in enum order keeps the win. For "0x1F" the
                            // Integer and Real patterns match only "0" (length 1) while
                            // CStyleHexadecimal matches all four characters, so hex wins; for
                            // "3.5" Real's length 3 beats Integer's "3".
                            if (matches[(int)valuetype].Length > longest.Length)
                            {
                                update = true;
                            }
                        }
                        else
                        {
                            update = true;
                        }
                    }
                    if (update)
                    {
                        bestmatch = valuetype;
                        longest   = matches[(int)valuetype];
                    }
                }
            }

            switch (bestmatch)
            {
                case ValidationValueType.StringLiteral:
                    stringdata = longest.Groups[1].Value;
                    break;
                case ValidationValueType.Real:
                    stringdata = longest.Groups[0].Value;
                    doubledata = Convert.ToDouble(stringdata, System.Globalization.CultureInfo.InvariantCulture);
                    // The cast truncates toward zero, so "3.7" gives 3 and "-2.5" gives -2.
                    intdata    = (long)doubledata;
                    break;
                case ValidationValueType.Integer:
                    stringdata = longest.Groups[0].Value;
                    intdata    = Convert.ToInt64(stringdata);
                    doubledata = intdata;
                    break;
                case ValidationValueType.CStyleHexadecimal:
                    // Group 2 holds only the digits after 0x or 0X, e.g. "1F" for "0x1F", giving
                    // 31.
                    stringdata = longest.Groups[2].Value;
                    intdata    = Convert.ToInt64(stringdata, 16);
                    doubledata = intdata;
                    break;
                case ValidationValueType.AssemberStyleHexadecimal:
                    stringdata = longest.Groups[1].Value;
                    intdata    = Convert.ToInt64(stringdata, 16);
                    doubledata = intdata;
                    break;
            }
        
            return bestmatch;
        }
        static public ValidationValueType GetValueType(string input)
        {
            string stringdata;
            long intdata;
            double doubledata;
            return GetValueType(input, out stringdata, out intdata, out doubledata);
        }

        static public bool ValidateHexInput(string input, int maxnibbles, out UInt64 value, out bool clipped)
        {
            value = 0;
            clipped = false;

            Match assemblerhex = UnqualifiedHexExpression.Match(input);
            if (!assemblerhex.Success)
                return false;

            // Only the first hex run followed by H or h is converted.
            value = Convert.ToUInt64(assemblerhex.Groups[1].Value, 16);

            // A limit of 0, a negative one, or 16 and above leaves the full 64-bit value. With
            // maxnibbles 2, max is 0xFF, so "1FFh" becomes 0xFF with clipped set, and the method
            // still returns true.
            if (maxnibbles > 0 && maxnibbles < 16)
            {
                UInt64 max = ((UInt64)1 << (maxnibbles * 4)) - 1;
                if (value > max)
                {
                    clipped = true;
                    value = value & max;
                }
            }

            return true;
        }

        static public bool ValidateInteger(string input, Int64 min, Int64 max, out Int64 value)
        {
            value = 0;

            // The Integer pattern has no sign and takes the first digit run anywhere, so "abc12"
            // yields 12.
            Match intmatch = ValidationExpressions[(int)ValidationValueType.Integer].Match(input);
            if (!intmatch.Success)
                return false;

            value = Convert.ToInt64(intmatch.Groups[0].Value);
            // Passing min greater than max skips the range check; otherwise both bounds are
            // inclusive.
            if (max >= min)
            {
                if (value < min || value > max)
                    return false;
            }

            return true;
        }
        static public bool ValidateReal(string input, Double min, Double max, out Double value)
        {
            value = 0;

            Match realmatch = ValidationExpressions[(int)ValidationValueType.Real].Match(input);
            if (!realmatch.Success)
                return false;

            // Invariant culture makes '.' the decimal separator whatever the system locale.
            value = Convert.ToDouble(realmatch.Groups[0].Value, System.Globalization.CultureInfo.InvariantCulture);
            if (max >= min)
            {
                if (value < min || value > max)
                    return false;
            }

            return true;
        }
    }
}
