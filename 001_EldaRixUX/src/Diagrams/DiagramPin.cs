/*
 * Pin on a node: its type, the edge it sits on now and the edges it may use, written as XML
 * attributes beside the key and coordinates it inherits from DiagramElement.
 */
using EldaRix.Collections;
using EldaRix.ViewModel;
using System.Xml.Serialization;

namespace EldaRix.UX.Diagrams
{
    public class DiagramPin : DiagramElement
    {
        #region - properties -

        [XmlAttribute("type")]
        public DiagramPinType PinType { get; set; }

        [XmlAttribute("currentedge")]
        public DiagramEdge CurrentEdge { get; set; }

        [XmlAttribute("allowededges")]
        public DiagramEdge AllowedEdges { get; set; }

        #endregion

        #region - constructor -
        public DiagramPin() : base() { }
        
        #endregion
    }
}
