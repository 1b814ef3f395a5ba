using System;
using System.Drawing;

namespace EldaRix
{
    public class XmlColourString
    {
        /// <summary>
        /// Takes a colour and returns a string that can be used in XML, but only if
        /// it isn't transparent, otherwise it returns NULL to get rid of the attribute.  
        /// </summary>
        /// <param name="colour"></param>
        /// <returns></returns>
        public static string ToString(Color colour)
        {
            // System.Drawing.Color equality also compares the known-colour identity, so only
            // Color.Transparent itself is dropped.
            if (Color.Transparent == colour)
            {
                return null;
            }
            else
            {
                // This is always eight hex digits: opaque red gives "FFFF0000".
                return String.Format("{0:X08}", colour.ToArgb());
            }
        }

        /// <summary>
        /// Take an XML colour string encoded as an integer with ARGB formatting
        /// and decode it to a .NET colour
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static Color FromStringToDrawingColour(string str)
        {
            if ((str == null) || (str == ""))
            {
                return Color.Transparent;
            }
            else
            {
                // Values above 7FFFFFFF parse as negative ints, which FromArgb reads back with the
                // same alpha. Non-hex text throws.
                return Color.FromArgb(Convert.ToInt32(str, 16));
            }
        }
    }
}
