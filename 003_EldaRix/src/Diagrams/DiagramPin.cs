/*
 * Pin element tied to a parent diagram node, with type, index and edges stored as XML attributes.
 * It builds two dotted names from the parent chain. The full constructor requires a parent and a
 * non-empty key before it sets any state. The parameterless one leaves every field unset for the
 * serializer. PostRead refuses a missing root or parent and then defers to the base.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using EldaRix.EC3;

namespace EldaRix.Diagrams
{
    // a pin connects a source channel to a process input or output
    // or to a process local table
    // or it connects a process output to a sink channel
    [XmlRoot("DiagramPin")]
    public class DiagramPin : DiagramElement
    {
        [XmlAttribute]
        public DiagramPinType PinType { get; set; }

        /// <summary>
        /// Uses only the immediate parent's key: parent P and key in give P.in, so a parent must be
        /// set.
        /// </summary>
        public string NodePinKey { get { return String.Format("{0}.{1}", ParentNode.Key, Key); } }

        [XmlIgnore]
        public string RootPath
        {
            // Walks every ancestor upward, prepending its key and a dot, so pin x under process P
            // under diagram D yields D.P.x.
            get 
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(base.Key);
                for (DiagramNode parent = this.ParentNode; parent != null; parent = parent.ParentNode)
                {
                    sb.Insert(0, '.');
                    sb.Insert(0, parent.Key);
                }
                return sb.ToString();
            }
        }

        [XmlAttribute("edge")]
        public DiagramNodeEdge? CurrentEdge { get; set; }

        [XmlAttribute("validedges")]
        public DiagramNodeEdge? ValidEdges { get; set; }

        [XmlAttribute("pinindex")]
        public int PinIndex { get; set; }

        public DiagramPin() { }

        public DiagramPin(DiagramNode parent, string key, int index, DiagramPinType type, DiagramNodeEdge validedges, DiagramNodeEdge currentedge)
        {
            if (parent == null)
                throw new Exception("DiagramPin() - Null parent");
            if (string.IsNullOrEmpty(key))
                throw new Exception("DiagramPin() - Without key.");
            ParentNode = parent;
            Key = key;
            PinIndex = index;
            PinType = type;
            ValidEdges = validedges;
            CurrentEdge = currentedge;
        }
        
        public override void PostRead(DiagramNode root, DiagramNode parent, Ec3Document template)
        {
            // Pins are always children, so both root and parent must be supplied.
            if (root == null || parent == null)
                throw new Exception("DiagramPins cannot be diagram roots.");
            base.PostRead(root, parent, template); 
        }
    }
}
