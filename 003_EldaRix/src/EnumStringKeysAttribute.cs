using System;

namespace EldaRix
{
    /// <summary>
    /// Creates an attribute that can be attached to an enum for use with enum list controls
    /// </summary>
    public class EnumStringKeysAttribute : Attribute
    {
        /// <summary>
        /// Add title key that identify the title for an enum value
        /// </summary>
        public String TitleKey { get; set; }

        /// <summary>
        /// An enum description key
        /// </summary>
        public String DescriptionKey { get; set; }

        /// <summary>
        /// Create an enumeration attribute
        /// </summary>
        /// <param name="titlekey">an enum title for a key</param>
        public EnumStringKeysAttribute(String titlekey)
        {
            // DescriptionKey stays null unless it is set as a named argument on the attribute.
            TitleKey = titlekey;
        }
    }
}
