/*
 * Node serialized as the Diagram XML element that reports the System node type and adds nothing
 * else to its base.
 */
using System.Xml.Serialization;
using EldaRix.EC3;

namespace EldaRix.Diagrams
{
    [XmlRoot("Diagram")]
    public class Diagram : DiagramNode
    {
        public override DiagramNodeType NodeType { get { return DiagramNodeType.System; } }

        public Diagram(string key) : base(key) { }
    }
}
