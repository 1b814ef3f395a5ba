/*
 * A link between two pins, stored only as the key of each pin and the key of the node that owns
 * it, so the XML form holds plain strings. Pin and node objects are looked up again on every read
 * through the hosting node, Parent, so a link resolves only after AttachChild or PostRead has set
 * that parent.
 */
using EldaRix.Collections;
using EldaRix.ViewModel;
using System;
using System.Xml.Serialization;

namespace EldaRix.UX.Diagrams
{
    public class DiagramLink : DiagramElement
    {
        #region - properties -

        /// <summary>
        /// Element that identifies the graphic to use in rendering the link.
        /// Select as per http://www.uml-diagrams.org/uml-core.html#ucdob-UseCase.
        /// </summary>
        [XmlAttribute("type")]
        public DiagramLinkType LinkType { get;set; }

        [XmlAttribute("nodea")]
        public string NodeKeyA { get; set; }

        [XmlAttribute("nodeb")]
        public string NodeKeyB { get; set; }

        [XmlAttribute("pina")]
        public string PinKeyA { get; set; }

        [XmlAttribute("pinb")]
        public string PinKeyB { get; set; }

        /// <summary>
        /// Resolves through Parent.GetNode, which matches Parent itself or one of its direct child
        /// nodes. This is the same scope NewLink checks when the link is made.
        /// </summary>
        [XmlIgnore]
        public DiagramNode NodeA
        {
            get
            {
                return Parent.GetNode(NodeKeyA);
            }
        }

        [XmlIgnore]
        public DiagramNode NodeB
        {
            get
            {
                return Parent.GetNode(NodeKeyB);
            }
        }

        [XmlIgnore]
        public DiagramPin PinA
        {
            get
            {
                // Null when NodeKeyA matches neither the hosting node nor any of its child nodes.
                DiagramNode nodea = NodeA;
                if (nodea == null)
                    return null;
                return nodea.Pins.Get(PinKeyA);
            }
            set
            {
                if (value == null)
                    throw new Exception("DiagramLink - Attempt to set null pin.");
                // Example: a pin keyed "out" on child node "n1" sets PinKeyA to "out" and NodeKeyA
                // to "n1", and NodeA later finds "n1" in the host's Nodes.
                PinKeyA = value.Key;
                NodeKeyA = value.Parent.Key;
            }
        }

        [XmlIgnore]
        public DiagramPin PinB
        {
            get
            {
                DiagramNode nodeb = NodeB;
                if (nodeb==null)
                    return null;
                return nodeb.Pins.Get(PinKeyB);
            }
            set
            {
                if (value == null)
                    throw new Exception("DiagramLink - Attempt to set null pin.");
                PinKeyB = value.Key;
                NodeKeyB = value.Parent.Key;
            }
        }
        #endregion

        #region - constructor -
        public DiagramLink() : base() { }
        #endregion

    }
}
