// AT.cs

// Definition of an abstract base class for attributes

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace EldaRix.Collections
{
    public abstract class At
    {
        public readonly string Label;

        /// <summary>
        /// Every attribute needs a non-empty label, because AttributeList uses the label as its
        /// dictionary key.
        /// </summary>
        public At(string label)
        {
            if ((label == null) || (label == ""))
                throw new Exception("Attribute. Attributes must have a label.");
            Label = label;
        }
    }

    /// <summary>
    /// The Attribute class is designed to hold commonly used attributes,
    /// where attributes are single legitimately-named values that lie within
    /// the context of the class that encapsulates them.
    /// Each of the values is internally typed for easy access.
    /// </summary>

    public class ValuedAt<T> : At
    {
        protected bool m_valueassigned;
        protected T m_value;

        /// <summary>
        /// Value - retrieves the value. Assigns the value, and marks the attribute as assigned.
        /// </summary>
        public T Value
        {
            get
            {
                // Reading before any assignment throws; a stored default(T) still counts as
                // assigned.
                if (!m_valueassigned)
                    throw new Exception("Attribute<T>. No value has been assigned.");
                return m_value;
            }
            set
            {
                m_value = value;
                m_valueassigned = true;
            }
        }

        /// <summary>
        /// ValueOrTypeDefault - allows for reading values of Attributes -
        /// but won't bomb out if the default value hasn't been assigned.
        /// </summary>
        public T ValueOrTypeDefault
        {
            get
            {
                // Returns default(T) when no value has been assigned, and also after Clear.
                return m_value;
            }
        }

        /// <summary>
        /// XmlType - for serialising the attribute list.
        /// In general it will be XmlTypeCode.None, unless we want to specifically assign it
        /// to something in particular, such as Boolean, or to be explicit.
        /// </summary>
        public XmlTypeCode XmlType { get; set; }

        /// <summary>
        /// Constructor - with or without a value
        /// </summary>
        /// <param name="label"></param>
        /// <param name="value"></param>
        public ValuedAt(string label) : base(label) {}

        /// <summary>
        /// Goes through the Value setter so the attribute is marked as assigned, even when value is
        /// default(T).
        /// </summary>
        public ValuedAt(string label, T value) : base(label) { Value = value; }

        /// <summary>
        /// Clear - resets the value
        /// </summary>
        public void Clear()
        {
            m_valueassigned = false;
            m_value = default(T);
        }

        public T GetValueOrDefault(T defaultvalue)
        {
            if (!m_valueassigned)
                return defaultvalue;
            return m_value;
        }
    }

    /// <summary>
    /// An AttributeList is a set of Commonly Defined Attributes, keyed by label.
    /// </summary>

    public class AttributeList : IStringKeyedObject
    {
        private IStringKeyedObjectKeyChangeHandler hr;
        public Dictionary<string, At> Attributes { get; protected set; }

        protected String m_key;

        // A list of attributes - unique names with different types

        public AttributeList(string key, params At[] attributes)
        {
            if ((key == null) || (key == "") || (attributes == null))
                throw new Exception("New AttributeList with no key or no attributes.");
            Key = key;
            Attributes = new Dictionary<string, At>();
            for (int i = 0; i < attributes.Length; i++)
                Attributes[attributes[i].Label] = attributes[i];
        }

        /// <summary>
        /// The 'get' retrievers throw exceptions if trying to 
        /// convert an attribute to an incorrect type.
        /// </summary>
        public T GetValue<T>(String label)
        {
            // An unknown label throws KeyNotFoundException from the dictionary. A type mismatch
            // throws here, with T needing to match the attribute's exact type argument.
            var attr = Attributes[label] as ValuedAt<T>;
            if (attr == null)
                throw new Exception("AttributeList.Get<T>. Type of attribute doesn't match the type passed to the function.");
            return attr.Value;
        }

        public T GetValueOrTypeDefault<T>(String label)
        {
            var attr = Attributes[label] as ValuedAt<T>;
            if (attr == null)
                throw new Exception("AttributeList.Get<T>. Type of attribute doesn't match the type passed to the function.");
            return attr.ValueOrTypeDefault;
        }

        public T GetValueOrDefault<T>(String label, T defaultvalue)
        {
            var attr = Attributes[label] as ValuedAt<T>;
            if (attr == null)
                throw new Exception("AttributeList.Get<T>. Type of attribute doesn't match the type passed to the function.");
            return attr.GetValueOrDefault(defaultvalue);
        }

        /// <summary>
        /// A missing label, a wrong type and an unassigned value all give false here, with value
        /// left as default(T).
        /// </summary>
        public bool TryGetValue<T>(String label, out T value)
        {
            value = default(T);
            try
            {
                value = GetValue<T>(label);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool TryGetValueOrTypeDefault<T>(String label, out T value)
        {
            value = default(T);
            try
            {
                value = GetValueOrTypeDefault<T>(label);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// On any failure value keeps defaultvalue and the result is false.
        /// </summary>
        public bool TryGetValueOrDefault<T>(String label, T defaultvalue, out T value)
        {
            value = defaultvalue;
            try
            {
                value = GetValueOrDefault<T>(label, defaultvalue);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handlers are kept in one multicast delegate field, so each one is called on every key
        /// change.
        /// </summary>
        public event IStringKeyedObjectKeyChangeHandler KeyChanged
        {
            add { hr = (IStringKeyedObjectKeyChangeHandler)Delegate.Combine(hr, value); }
            remove { hr = (IStringKeyedObjectKeyChangeHandler)Delegate.Remove(hr, value); }
        }
        public String Key
        {
            get { return m_key; }
            // Handlers get the old key, and are only called when the key really changes. The
            // constructor sets the key before any handler can be attached.
            protected set
            {
                String oldkey = m_key;
                if (m_key != value)
                {
                    m_key = value;
                    if (hr != null)
                        hr(oldkey);
                }
            }
        }

    }

}
