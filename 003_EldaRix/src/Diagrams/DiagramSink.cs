/*
 * Node reporting the Sink type and serialized as the DiagramSink element; it only fixes its type
 * and forwards the key.
 */
using System.Linq;
using System.Xml.Serialization;
using EldaRix.EC3;

namespace EldaRix.Diagrams
{
    // sinks consume from channels
    [XmlRoot("DiagramSink")]
    public class DiagramSink : DiagramNode
    {
        public override DiagramNodeType NodeType { get { return DiagramNodeType.Sink; } }

        public DiagramSink(string key) : base(key) { }
    }
}
