namespace EldaRix.EC3
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Elements made by the parameterless constructor, as during XML deserialization, have no root
    /// until PostRead supplies the document.
    /// </summary>
    public abstract class Ec3DocumentElement
    {
        protected Ec3Document m_root;

        protected Ec3DocumentElement()
        {
            // Root stays null here, so code reading Root before PostRead must allow for null.
            m_root = null;
        }

        /// <param name="root">The overall document this element belongs to.</param>
        public Ec3DocumentElement(Ec3Document root)
        {
            m_root = root;
        }

        [XmlAttribute("macrokey")]
        public string MacroGenKey { get; set; }

        /// <summary>
        /// Called after deserialization with the owning document, so each element can restore links
        /// the XML does not carry.
        /// </summary>
        public abstract void PostRead(Ec3Document root);

        /// <summary>
        /// Get data items for content.
        /// </summary>
        public virtual void GetDescendantDataItemsForContent(LinkedList<Ec3DataItem> list)
        {
        }

        /// <summary>
        /// Get data items for presentation.
        /// </summary>
        public virtual void GetDescendantDataItemsForPresentation(LinkedList<Ec3DataItem> list)
        {
        }

        public Ec3Document Root
        {
            get
            {
                return m_root;
            }
        }
    }
}
