namespace EldaRix.Collections
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// From C# Helper (excellent).
	/// A simple XML tree and tree item set of classes.
	/// <br/>I'm not sure that I can implement all the types within the same tree, i.e. that the parent item
	/// type and child item tape can be different types, but let me know what you find.
	/// <br/>I've taken this parent item here, added any common functionality except the type specific functionality
	/// of a child and parent Title/Desciption renderering.
	/// </summary>
	[XmlInclude(typeof(TreeItemLink))]
	[XmlInclude(typeof(TreeItem))]
	[XmlInclude(typeof(TreeItemPin))]
	[XmlRoot(ElementName = "graphElement")]
	public abstract class GraphElement : IStringKeyedObject
	{
		[XmlIgnore]
		protected string m_key;
		public string Key
		{
			get { return m_key; }
			set
			{
				string oldkey = m_key;
				m_key = value;
				// The event fires only on a real change and carries the old key, so a listener can
				// re-key a map; an equal assignment raises nothing.
				if (oldkey != m_key && KeyChanged != null)
					KeyChanged(oldkey);
			}
		}

		public event IStringKeyedObjectKeyChangeHandler KeyChanged;

		[XmlAttribute("title")]
		public string Title { get; set; }

		[XmlElement("description")]
		public string Description { get; set; }

		/// <summary>
		/// The root item of this tree/graph.
		/// Its 'ParentElement' is NULL.
		/// This property is only valid once resolved against a list of valid actions.
		/// </summary>
		[XmlIgnore]
		public TreeItem Root { get; protected set; }

		/// <summary>
		/// The directly above parent of this element.
		/// In the case of a node link item - this will usually provide access to the source node, even whilst
		/// maintaining a reference to the tree/graph root.
		/// </summary>
		[XmlIgnore]
		public GraphElement ParentElement { get; protected set; }

		/// <summary>
		/// A flag which indicates that this element has been resolved against a list of valid actions.
		/// Unless this flag is true, the actionset pointer and the 'parent tree' is not set.
		/// All derived classes MUST implement, but they don't all need to implement more data.
		/// </summary>
		[XmlIgnore]
		public bool IsResolved { get; protected set; }

		/// <summary>
		/// Construct the element.
		/// </summary>
		public GraphElement()
		{
			IsResolved = false;
		}


		/// <summary>
		/// A last check on this information prior to loading and running the tree.
		/// Statin resolve has been called, parent not NULL or resolved, all actions etc exist that are referenced, tec.
		/// </summary>
		/// <returns>True or false depending on whether the tree has a comprehensive and consistent set of types, actions,
		/// and variables so that it can be run.</returns>
		public virtual bool Resolve(TreeItem rootitem, GraphElement parentelement)
		{
			// Every element must know its root, so a missing root throws instead of returning
			// false.
			if (rootitem == null)
				throw new Exception("Cannot resolve Graph element with no root item.");
			Root = rootitem;
			ParentElement = parentelement;
			// The base resolve leaves IsResolved false; setting it true is left to derived
			// overrides once their own checks succeed.
			IsResolved = false;
			return true;
		}

		/// <summary>
		/// Some times we will need to resolve the root item, or use this resolve approach
		/// to flag the element as resolved if it is the root itself.
		/// </summary>
		/// <returns></returns>
		public bool ResolveAsRoot()
		{
			if (!(this is TreeItem))
				throw new Exception("Cannot resolve this element as the root of a tree/graph as it is not a TreeItem.");
			// A root resolves against itself with no parent.
			return Resolve(this as TreeItem, null);
		}
		public bool Resolve()
		{
			// An element not yet given a root is treated as a root, and that throws if it is not a
			// TreeItem.
			if (this.Root == null) return ResolveAsRoot();
			return Resolve(this.Root, this.ParentElement);
		}
	}
}
