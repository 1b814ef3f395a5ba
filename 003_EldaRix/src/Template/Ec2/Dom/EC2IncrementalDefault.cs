/*
 * Holds an incremental default item and a code version. The XmlSerializer reads and writes only
 * the string wrappers, which convert to and from the plain fields through XmlTypeUtility.
 */
using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a Ec2IncrementalDefault object in the template Dom.
	/// </summary>
	public class EC2IncrementalDefault
	{
		#region "Properties"

		[XmlIgnore]
		public string IncrementalDefaultItem;
		[XmlIgnore]
		public int CodeVersion;

		/// <summary>
		/// Written as a child element rather than an attribute, unlike codeVersion below.
		/// </summary>
		[XmlElement("incrementalDefaultItem")]
		public virtual string serialized_IncrementalDefaultItem
		{
			get { return XmlTypeUtility.toString(IncrementalDefaultItem); }
			set { IncrementalDefaultItem = XmlTypeUtility.fromString(value); }
		}
		[XmlAttribute("codeVersion")]
		public virtual string serialized_CodeVersion
		{
			get { return XmlTypeUtility.toIntString(CodeVersion); }
			set { CodeVersion = XmlTypeUtility.fromIntString(value); }
		}
		#endregion // Properties
	}
}
