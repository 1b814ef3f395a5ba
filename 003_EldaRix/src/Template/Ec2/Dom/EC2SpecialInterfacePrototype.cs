/*
 * Carries four string settings for a prototype entry: language, menu path, target item and title.
 * Each value is stored in an XmlIgnore field and is exposed to the XmlSerializer as a same-named
 * attribute through a string wrapper.
 */
using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2SpecialInterfacePrototype object in the template Dom.
	/// </summary>
	public class EC2SpecialInterfacePrototype
	{
		#region "Properties"

		/// <summary>
		/// Marked XmlIgnore so each value is written once, through its serialized_ wrapper, and not
		/// also as a field.
		/// </summary>
		[XmlIgnore]
		public string Language;
		[XmlIgnore]
		public string MenuPath;
		[XmlIgnore]
		public string TargetItem;
		[XmlIgnore]
		public string Title;

		[XmlAttribute("language")]
		public virtual string serialized_Language
		{
			get { return XmlTypeUtility.toString(Language); }
			set { Language = XmlTypeUtility.fromString(value); }
		}
		[XmlAttribute("menuPath")]
		public virtual string serialized_MenuPath
		{
			get { return XmlTypeUtility.toString(MenuPath); }
			set { MenuPath = XmlTypeUtility.fromString(value); }
		}
		[XmlAttribute("targetItem")]
		public virtual string serialized_TargetItem
		{
			get { return XmlTypeUtility.toString(TargetItem); }
			set { TargetItem = XmlTypeUtility.fromString(value); }
		}
		[XmlAttribute("title")]
		public virtual string serialized_Title
		{
			get { return XmlTypeUtility.toString(Title); }
			set { Title = XmlTypeUtility.fromString(value); }
		}
		#endregion // Properties
	}
}
