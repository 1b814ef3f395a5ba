namespace EldaRix.Collections
{
	using System.Xml.Serialization;

	/// <summary>
	/// A tree element that links one node to another; it holds no data of its own yet.
	/// </summary>
	[XmlRoot(ElementName = "treeItemLink")]
	public class TreeItemLink : GraphElement
	{
	}
}
