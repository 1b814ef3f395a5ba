using System;
using System.Drawing;

namespace EldaRix
{
    /// <summary>
    /// The Optional Colour class is a helper class that we use to optionally serialise a
    /// Drawing Colour item only if it is not transparent.
    /// </summary>
    public static class OptionalColour
    {
        /// <summary>
        /// Takes a colour, if it is not transparent, and returns it to a string to become the value in
        /// an XML attribute. If it IS transparent, then it just returns null, meaning that when the
        /// XML serializer sees this in a field with the [XmlAttribute("attrib-name")] attribute, it will
        /// elide outputting the attribute completely.
        /// </summary>
        /// <param name="colour"></param>
        /// <returns></returns>
        public static string ToString(Color colour)
        {
            if (Color.Transparent == colour)
            {
                return null;
            }
            else
            {
                // There is no zero padding: alpha below 0x10 gives fewer than eight digits.
                // FromString still parses that back to the same value.
                return Convert.ToString(colour.ToArgb(), 16).ToUpper();
            }
        }

        /// <summary>
        /// Take an input string that should be an XML value could have been decoded to and turn it into a drawing colour.
        /// If it is invalid, then return Transparent.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static Color FromString(string str)
        {
            if ((str == null) || (str == ""))
            {
                return Color.Transparent;
            }
            else
            {
                // Bad hex text makes Convert.ToInt32 throw; only null or empty map to Transparent.
                return Color.FromArgb(Convert.ToInt32(str, 16));
            }
        }
    }
}
