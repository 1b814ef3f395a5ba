/*
 * Node reporting the Source type and serialized as the DiagramSource element; it forwards its key
 * unchanged.
 */
using System.Xml.Serialization;
using EldaRix.EC3;

namespace EldaRix.Diagrams
{
    // sources produce to channels
    [XmlRoot("DiagramSource")]
    public class DiagramSource : DiagramNode
    {
        public override DiagramNodeType NodeType { get { return DiagramNodeType.Source; } }

        public DiagramSource(string key) : base(key) { }
    }
}
