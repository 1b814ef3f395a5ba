/*
 * Stores a start and end pair of doubles, each written as its own XML attribute through the
 * XmlTypeUtility double converters.
 */
using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2RescaleXTo object in the template Dom.
	/// </summary>
	public class EC2RescaleXTo
	{
		#region "Properties"

		[XmlIgnore]
		public double Start;
		[XmlIgnore]
		public double End;

		/// <summary>
		/// If an attribute is absent, its setter is never called and the field keeps its default of
		/// 0.
		/// </summary>
		[XmlAttribute("start")]
		public virtual string serialized_Start
		{
			get { return XmlTypeUtility.toDoubleString(Start); }
			set { Start = XmlTypeUtility.fromDoubleString(value); }
		}
		[XmlAttribute("end")]
		public virtual string serialized_End
		{
			get { return XmlTypeUtility.toDoubleString(End); }
			set { End = XmlTypeUtility.fromDoubleString(value); }
		}
		#endregion // Properties
	}
}
