namespace EldaRix.Collections
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// A titled node of a GraphElement tree. It carries an image key pair for the view that shows it,
	/// an untyped Data payload, and child elements (nodes, links and pins).
	/// </summary>
	[XmlRoot(ElementName = "treeItem")]
	public class TreeItem : GraphElement
	{
		[XmlAttribute("image")]
		public string ImageKey { get; set; }

		[XmlAttribute("selectedImage")]
		public string SelectedImageKey { get; set; }

		/// <summary>
		/// Sets the normal and the selected image key together; reading it gives the normal key.
		/// </summary>
		[XmlIgnore]
		public string BothImageKeys
		{
			get { return ImageKey; }
			set
			{
				ImageKey = value;
				SelectedImageKey = value;
			}
		}

		/// <summary>
		/// The object this node stands for. It is not serialized.
		/// </summary>
		[XmlIgnore]
		public object Data { get; set; }

		[XmlArray("children")]
		public SerializableLinkedList<GraphElement> Children { get; set; }

		public TreeItem()
		{
			Children = new SerializableLinkedList<GraphElement>();
		}

		/// <summary>
		/// Walks a path of child titles split by separator, for example "Engine|Fuel" with "|", and
		/// returns the last node. Missing nodes are appended when create is true; otherwise a missing
		/// step returns null, as does an empty path.
		/// </summary>
		public TreeItem AddTitlePath(string path, string separator, bool ignorecase, bool create)
		{
			if (String.IsNullOrEmpty(path) || String.IsNullOrEmpty(separator)) return null;
			string[] parts = path.Split(new string[] { separator }, StringSplitOptions.None);
			TreeItem current = this;
			foreach (string part in parts)
			{
				TreeItem next = null;
				foreach (GraphElement e in current.Children)
				{
					TreeItem t = e as TreeItem;
					if (t != null && String.Compare(t.Title, part, ignorecase) == 0)
					{
						next = t;
						break;
					}
				}
				if (next == null)
				{
					if (!create) return null;
					next = new TreeItem();
					next.Title = part;
					current.Children.Add(next);
				}
				current = next;
			}
			return current;
		}

		/// <summary>
		/// Gives every node of this subtree that has no image yet the given key pair.
		/// </summary>
		public void SetBothUnusedImageKeys(string key)
		{
			if (String.IsNullOrEmpty(ImageKey)) BothImageKeys = key;
			foreach (GraphElement e in Children)
			{
				TreeItem t = e as TreeItem;
				if (t != null) t.SetBothUnusedImageKeys(key);
			}
		}
	}
}
