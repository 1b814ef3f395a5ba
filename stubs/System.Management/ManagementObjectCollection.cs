// Stand-in for WMI on Mono: the rows a ManagementObjectSearcher found.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// Hands out rows from a list through an enumerator, and Dispose frees nothing here. Unlike the
    /// framework class, it is no ICollection, so it has no Count or CopyTo.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private List<ManagementBaseObject> m_objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            m_objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(m_objects);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            return;
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private List<ManagementBaseObject> m_objects;
            private int m_index;

            internal ManagementObjectEnumerator(List<ManagementBaseObject> objects)
            {
                m_objects = objects;
                m_index = -1;
            }

            public ManagementBaseObject Current
            {
                get { return m_objects[m_index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                if (m_index >= m_objects.Count) return false;
                m_index++;
                return m_index < m_objects.Count;
            }

            public void Reset()
            {
                m_index = -1;
                return;
            }

            public void Dispose()
            {
                return;
            }
        }
    }
}
