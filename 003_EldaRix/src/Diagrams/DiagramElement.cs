using System;
using System.Xml.Serialization;
using EldaRix.Collections;
using EldaRix.EC3;

namespace EldaRix.Diagrams
{
    /// <summary>
    /// Base of every element of a diagram (nodes and pins): a key unique within its parent node,
    /// and the node it sits in. The parent link is not serialised; PostRead sets it after a
    /// diagram is read.
    /// </summary>
    public abstract class DiagramElement : IStringKeyedObject
    {
        protected string m_key;

        public event IStringKeyedObjectKeyChangeHandler KeyChanged;

        [XmlAttribute("key")]
        public string Key
        {
            get { return m_key; }
            set
            {
                string oldkey = m_key;
                m_key = value;
                if (KeyChanged != null)
                    KeyChanged(oldkey);
            }
        }

        /// <summary>
        /// The node this element belongs to; null for the diagram itself.
        /// </summary>
        [XmlIgnore]
        public DiagramNode ParentNode { get; protected set; }

        public DiagramElement() { }

        /// <summary>
        /// Links the element into its diagram once it has been read: root is the diagram, parent
        /// the node that holds the element, template the EC3 document the diagram works on.
        /// </summary>
        public virtual void PostRead(DiagramNode root, DiagramNode parent, Ec3Document template)
        {
            ParentNode = parent;
        }
    }
}
