// Stand-in for WMI on Mono: one row of a WQL answer, its properties reached by name.
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private Dictionary<string, object> m_properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            m_properties = properties;
        }

        /// <summary>
        /// A property that the query did not select is not found, as with WMI.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                if (m_properties.TryGetValue(propertyName, out value) == false)
                {
                    throw new KeyNotFoundException("Not found: " + propertyName);
                }
                return value;
            }
        }
    }
}
