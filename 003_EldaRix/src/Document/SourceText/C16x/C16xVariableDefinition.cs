using System;
using System.Xml.Serialization;

namespace EldaRix.Document.SourceText.C16x
{
	/// <summary>
	/// A variable declared in a local section.
	/// </summary>
	[XmlRoot("C16xVariableDefinition")]
	public 
	class C16xVariableDefinition : C16xElement
	{
		[XmlIgnore]
		public C16xLocalSection Parent { get; protected set; }

		protected C16xVariableDefinition() { }

		public C16xVariableDefinition(C16xLocalSection parent, string name) 
		: base(name)
		{
			if (parent == null)
				throw new ArgumentNullException("C16xVariableDefinition() - Must supply local section.");

			this.Parent = parent;
		}
	}
}
