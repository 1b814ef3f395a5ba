using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2MatrixRow object in the template Dom.
	/// </summary>
	public class EC2MatrixRow
	{
		#region "Properties"

		[XmlIgnore]
		public string MatrixItem;

		/// <summary>
		/// Written as a matrixItem child element carrying text, not as an attribute.
		/// </summary>
		[XmlElement("matrixItem")]
		public virtual string serialized_MatrixItem
		{
			get { return XmlTypeUtility.toString(MatrixItem); }
			set { MatrixItem = XmlTypeUtility.fromString(value); }
		}
		#endregion // Properties
	}
}
