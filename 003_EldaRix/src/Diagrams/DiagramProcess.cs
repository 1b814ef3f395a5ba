/*
 * Diagram node reporting the Process type and holding a settable PseudoCode string besides the key
 * it passes to its base.
 */
using System.Xml.Serialization;
using EldaRix.EC3;
using System.Diagnostics;

namespace EldaRix.Diagrams
{
    [XmlRoot("DiagramProcess")]
    public class DiagramProcess : DiagramNode
    {
        public override DiagramNodeType NodeType { get { return DiagramNodeType.Process; } }
        public string PseudoCode { get; set; }

        public DiagramProcess(string key) : base(key) { }
    }
}
