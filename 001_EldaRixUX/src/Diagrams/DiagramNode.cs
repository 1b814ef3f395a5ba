/*
 * Tree of diagram nodes, each owning keyed lists of pins, child nodes and links that XmlSerializer
 * reads and writes. NewChild, NewPin and NewLink check the key, attach the new element to this
 * node and only then add it, so Parent, Root and Key are set before the element is listed. Parent
 * and Root are not serialized, so after a tree is read, PostRead must be called on the top node to
 * restore them down the whole tree.
 */
using EldaRix.Collections;
using EldaRix.ViewModel;
using System;
using System.Xml.Serialization;

namespace EldaRix.UX.Diagrams
{
    public class DiagramNode : DiagramElement
    {
        #region - properties -

        [XmlArrayItem("Pin")]
        [XmlArray("Pins")]
        public KeyedList<DiagramPin> Pins { get; set; }

        [XmlArrayItem("Node")]
        [XmlArray("Nodes")]
        public KeyedList<DiagramNode> Nodes { get; set; }

        [XmlArrayItem("Link")]
        [XmlArray("Links")]
        public KeyedList<DiagramLink> Links { get; set; }

        #endregion

        #region - constructor -

        /// <summary>
        /// The parameterless form serves XmlSerializer and the new() constraint of NewChild; all
        /// three constructors create the three lists empty.
        /// </summary>
        public DiagramNode()
            : base()
        {
            Pins = new KeyedList<DiagramPin>();
            Nodes = new KeyedList<DiagramNode>();
            Links = new KeyedList<DiagramLink>();
        }

        public DiagramNode(string key)
            : base(null, key)
        {
            Pins = new KeyedList<DiagramPin>();
            Nodes = new KeyedList<DiagramNode>();
            Links = new KeyedList<DiagramLink>();
        }

        public DiagramNode(DiagramNode parent, string key)
            : base(parent, key)
        {
            Pins = new KeyedList<DiagramPin>();
            Nodes = new KeyedList<DiagramNode>();
            Links = new KeyedList<DiagramLink>();
        }

        public override void PostRead(DiagramNode parent)
        {
            // The base call runs first so this node's Parent and Root are set before its pins,
            // nodes and links copy Root from it.
            base.PostRead(parent);
            foreach (DiagramPin pin in Pins)
                pin.PostRead(this);
            foreach (DiagramNode node in Nodes)
                node.PostRead(this);
            foreach (DiagramLink link in Links)
                link.PostRead(this);

        }
        #endregion

        #region - methods -
        public T NewChild<T>(string key) where T : DiagramNode, new()
        {
            if (String.IsNullOrEmpty(key))
                throw new Exception("NewChild<>() - Key is invalid.");
            // Uniqueness is checked only within Nodes, so a pin or link may share the key.
            if (Nodes.ContainsKey(key))
                throw new Exception("NewChild<>() - Attempt to use duplicate key.");
            T node = new T();
            DiagramElement.AttachChild(this, node, key);
            Nodes.Add(node);
            return node;
        }

        public T NewPin<T>(string key, DiagramPinType type, DiagramEdge allowededges, DiagramEdge currentedge) where T : DiagramPin, new()
        {
            if (String.IsNullOrEmpty(key))
                throw new Exception("NewPin<>() - Key is invalid.");
            // CurrentEdge is stored as given; only AllowedEdges must be other than None.
            if (allowededges == DiagramEdge.None)
                throw new Exception("NewPin<>() - Must specify the allowed edges of the pin.");
            if (Pins.ContainsKey(key))
                throw new Exception("NewPin<>() - Attempt to use duplicate key.");
            T pin = new T();
            DiagramElement.AttachChild(this, pin, key);
            pin.PinType = type;
            pin.AllowedEdges = allowededges;
            pin.CurrentEdge = currentedge;
            Pins.Add(pin);
            return pin;
        }

        public T NewLink<T>(string key, DiagramPin pina, DiagramPin pinb, DiagramLinkType type) where T : DiagramLink, new()
        {
            if (String.IsNullOrEmpty(key))
                throw new Exception("NewLink<>() - Key is invalid.");
            if (Links.ContainsKey(key))
                throw new Exception("NewLink<>() - Attempt to use duplicate key.");
            if ((pina == null) || (pinb == null))
                throw new Exception("NewLink<>() - Without provided pins.");
            // Scope rule: each pin must belong to this node or to one of its direct child nodes.
            // On node r with child a, a pin of a passes because pin.Parent.Parent is r, while a
            // pin one level deeper fails.
            if ((pina.Parent != this) && (pina.Parent.Parent != this))
                throw new Exception("NewLink<>() - Pin A not located in the scope of this node.");
            if ((pinb.Parent != this) && (pinb.Parent.Parent != this))
                throw new Exception("NewLink<>() - Pin B not located in the scope of this node.");
            T link = new T();
            // Attaching first sets the link's Parent to this node, and its NodeA and PinA getters
            // later resolve the stored keys through that parent.
            DiagramElement.AttachChild(this, link, key);
            link.LinkType = type;
            link.PinA = pina;
            link.PinB = pinb;
            Links.Add(link);
            return link;
        }

        public DiagramNode GetNode(string key)
        {
            // Lookup is one level deep: this node or a direct child, never a grandchild.
            if (Key == key)
                return this;
            return Nodes.Get(key);
        } 
        #endregion


    }
}
