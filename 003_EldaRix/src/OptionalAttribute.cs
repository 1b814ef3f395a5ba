using System;

namespace EldaRix
{
    /// <summary>
    /// The Optional Attribute class is a generic class that we use to define attributes that can either exist
    /// or not exist. This is particularly useful when formulating classes that are to be serialised into
    /// XML like our GSCX managed calibration items so as to avoid bloat.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class OptionalAttribute<T>
    {
        [System.Xml.Serialization.XmlAttribute("val")]
        public T Value;

        /// <summary>
        /// Constructor with no parameter. Used when constructing this object to de-serialise
        /// from an XML attribute.
        /// </summary>
        public OptionalAttribute()
        {
        }

        /// <summary>
        /// Constructor that takes in a value to write into the XML.
        /// </summary>
        /// <param name="val"></param>
        public OptionalAttribute(T val)
        {
            this.Value = val;
        }

        /// <summary>
        /// Given a setvalue and a defvalue, decide whether or not we should set the out optional attrib
        /// or just leave it blank.
        /// </summary>
        /// <param name="i"></param>
        /// <param name="defvalue"></param>
        /// <param name="setvalue"></param>
        public static void Set(out OptionalAttribute<T> o, T defaultvalue, T setvalue)
        {
            // Storing null for the default value lets XmlSerializer leave the attribute out
            // entirely.
            if (setvalue.Equals(defaultvalue))
            {
                o = null;
                return;
            }

            o = new OptionalAttribute<T>(setvalue);
        }

        /// <summary>
        /// Given a set of attributes read in from the XML and a default value, return the defualt if the Optional Attribute
        /// was not read, otherwise read in the attribute using the provided attributes and return that.
        /// </summary>
        /// <param name="attrib"></param>
        /// <param name="defvalue"></param>
        /// <returns></returns>
        public static T Get(OptionalAttribute<T> o, T defaultvalue)
        {
            if (o == null)
            {
                // A missing attribute reads back as the default, so Set followed by Get
                // round-trips.
                return defaultvalue;
            }

            return o.Value;
        }
    }
}
