/*
 * Pairs a map parameter name with a float weight. The serializer sees only the string-typed
 * attributes, whose accessors convert each value through XmlTypeUtility.
 */
using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2InterpolateXWith object in the template Dom.
	/// </summary>
	public class EC2InterpolateXWith
	{
		#region "Properties"

		[XmlIgnore]
		public string MapParameter;
		[XmlIgnore]
		public float Weight;

		[XmlAttribute("mapParameter")]
		public virtual string serialized_MapParameter 
		{ 
			get { return XmlTypeUtility.toString(MapParameter); }
			set { MapParameter = XmlTypeUtility.fromString(value); }
		}
		/// <summary>
		/// Weight is a float, so it uses the float converters, not the double ones used by sibling
		/// classes.
		/// </summary>
		[XmlAttribute("weight")]
		public virtual string serialized_Weight 
		{ 
			get { return XmlTypeUtility.toFloatString(Weight); }
			set { Weight = XmlTypeUtility.fromFloatString(value); }
		}
		#endregion // Properties
	}
}
