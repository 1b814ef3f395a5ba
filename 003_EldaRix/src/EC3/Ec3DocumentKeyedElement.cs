/*
 * Gives a document element a string key, stored in the "key" XML attribute, and passes the
 * previous key to KeyChanged subscribers whenever the key changes to a different value.
 */
namespace EldaRix.EC3
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using EldaRix.Collections;

    public abstract class Ec3DocumentKeyedElement : Ec3DocumentElement, IStringKeyedObject
    {
        [XmlIgnore]
        protected string m_key;

        protected Ec3DocumentKeyedElement()
        {
        }

        public Ec3DocumentKeyedElement(Ec3Document root, string key)
            : base(root)
        {
            // The keyed constructor rejects null or empty keys, while the parameterless one leaves
            // the key null.
            if (string.IsNullOrEmpty(key))
            {
                throw new System.Exception("Ec3DocumentKeyedElement() with null key.");
            }
            m_key = key; 
        }

        [XmlAttribute("key")]
        public string Key
        {
            get
            {
                return m_key;
            }
            set
            {
                string origKey = m_key;
                m_key = value;
                // Assigning the same key again raises no event.
                if(origKey != m_key && this.KeyChanged != null)
                {
                    this.KeyChanged.Invoke(origKey);
                }
            }
        }

        public event IStringKeyedObjectKeyChangeHandler KeyChanged;
    }
}
