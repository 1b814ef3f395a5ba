/*
 * Holds a string key and raises KeyChanged with the previous key each time Key is set, even when
 * the new value equals the old one.
 */
using System;
using System.Xml.Serialization;

namespace EldaRix.Collections
{
    public class StringKeyedObject : IStringKeyedObject
    {
        [XmlAttribute("key")]
        protected String m_key;

        public event IStringKeyedObjectKeyChangeHandler KeyChanged;

        public String Key
        {
            get
            {
                return m_key;
            }
            set
            {
                // Handlers receive the old key, while Key already returns the new one.
                String oldValue = m_key;
                m_key = value;
                if (KeyChanged != null)
                {
                    KeyChanged(oldValue);
                }
            }
        }
    }
}
