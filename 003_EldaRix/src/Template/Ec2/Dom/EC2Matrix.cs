using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a Ec2Matrix object in the template Dom.
	/// </summary>
	public class EC2Matrix
	{
		#region "Properties"
		/// <summary>
		/// Rows are written as matrixRow elements inside a MatrixRows wrapper element, in list
		/// order.
		/// </summary>
		[XmlArrayItem("matrixRow")]
		// structure children, a list of MatrixRow objects
		public SerializableLinkedList<EC2MatrixRow> MatrixRows;

		[XmlIgnore]
		public string Ref;

		[XmlAttribute("ref")]
		public virtual string serialized_Ref 
		{ 
			get { return XmlTypeUtility.toString(Ref); }
			set { Ref = XmlTypeUtility.fromString(value); }
		}
		#endregion // Properties
	}
}
