namespace EldaRix.Collections
{
	using System.Xml.Serialization;

	/// <summary>
	/// A connection point on a tree node; it holds no data of its own yet.
	/// </summary>
	[XmlRoot(ElementName = "treeItemPin")]
	public class TreeItemPin : GraphElement
	{
	}
}
