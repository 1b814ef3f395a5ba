using EldaRix.Collections;
using EldaRix.ViewModel;
using System;
using System.Xml.Serialization;

namespace EldaRix.UX.Diagrams
{
    /// <summary>
    /// Base class defining common properties and methods for all model diagram elements.
    /// </summary>
    public abstract class DiagramElement : IStringKeyedObject
    {
        #region - member data -
        [XmlIgnore]
        protected string m_key;
        #endregion

        #region - properties -
        public event IStringKeyedObjectKeyChangeHandler KeyChanged;

        [XmlAttribute("key")]
        public string Key
        {
            get { return m_key; }
            set { string oldkey = m_key; m_key = value; if ((oldkey != m_key) && (KeyChanged != null)) KeyChanged(oldkey); }
        }

        /// <summary>
        /// Dotted "parentkey.key" name; null for an element with no parent.
        /// </summary>
        [XmlIgnore]
        public string ParentKey
        {
            get
            {
                if (Parent == null)
                    return null;
                return String.Format("{0}.{1}", Parent.Key, Key);
            }
        }

        /// <summary>
        /// parent node that host this diagram element.
        /// A node that has a null parent indicates it
        /// is the host of the entire node diagram.
        /// </summary>
        [XmlIgnore]
        public DiagramNode Parent { get; protected set; }

        /// <summary>
        /// Root of the diagram node that encapsulates the elements.
        /// </summary>
        [XmlIgnore]
        public DiagramNode Root { get; protected set; }

        /// <summary>
        /// x position in the node's coordinate system of this diagram element.
        /// </summary>
        [XmlAttribute("x1")]
        public double X1 { get; set; }

        /// <summary>
        /// y position in the node's coordinate system of this diagram element.
        /// </summary>
        [XmlAttribute("y1")]
        public double Y1 { get; set; }

        [XmlAttribute("x2")]
        public double X2 { get; set; }

        [XmlAttribute("y2")]
        public double Y2 { get; set; }

        #endregion

        #region - constructor -
        protected DiagramElement() { }

        /// <summary>
        /// An empty or null key throws. A null parent leaves Root null, and this constructor never
        /// sets Root to the element itself.
        /// </summary>
        public DiagramElement(DiagramNode parent, string key)
        {
            if (String.IsNullOrEmpty(key))
                throw new Exception("DiagramNode() - key is invalid.");
            Key = key;
            Parent = parent;
            if (Parent != null)
                Root = Parent.Root;
        }

        /// <summary>
        /// Restores Parent and Root after XML loading, because both are XmlIgnore; the parent must
        /// be fixed up before its children.
        /// </summary>
        public virtual void PostRead(DiagramNode parent)
        {
            Parent = parent;
            if (Parent != null)
                Root = Parent.Root;
        }

        /// <summary>
        /// Throws if any argument is missing. Key is set last, so a KeyChanged listener sees a
        /// child that is already attached.
        /// </summary>
        public static void AttachChild(DiagramNode parent, DiagramElement child, string childkey)
        {
            if ((parent == null) || (child == null) || (String.IsNullOrEmpty(childkey)))
                throw new Exception("DiagramElement.AttachChild() - cannot attach child.");
            child.Parent = parent;
            child.Root = parent.Root;
            child.Key = childkey;
        }
        #endregion

    }
}
