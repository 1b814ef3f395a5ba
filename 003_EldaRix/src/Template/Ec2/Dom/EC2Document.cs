/*
 * Describes, through System.Xml.Serialization attributes, the object tree for an XML document with
 * the root element EC2Document. It holds one properties element and a series of wrapped lists,
 * each a container element holding repeated item elements. The class has only public fields and no
 * logic, so its layout is set entirely by the attribute names.
 */
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Properties;
using EldaRix.Collections;
using System.Xml.Schema;
using EldaRix.Document;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// The root element name comes from this attribute, not from the class name, so renaming the
	/// class leaves the XML format unchanged.
	/// </summary>
	[XmlRoot("EC2Document")]
    public class EC2Document
	{	
		[XmlElement("properties")]
		public EC2Properties Properties;
		/// <summary>
		/// XmlArray names the wrapping element and XmlArrayItem names each child, so "history"
		/// holds a list of "historyItem" elements.
		/// </summary>
		[XmlArray("history")]
		[XmlArrayItem("historyItem")]
		public SerializableLinkedList<EC2HistoryItem> HistoryItems;
		/// <summary>
		/// The XML container here is "parameterPrototypes" with "parameterFolder" items, even
		/// though the field is named ParameterFolders.
		/// </summary>
		[XmlArray("parameterPrototypes")]
		[XmlArrayItem("parameterFolder")]
		public SerializableLinkedList<EC2ParameterFolder> ParameterFolders;
		[XmlArray("numericScales")]
		[XmlArrayItem("numericScale")]
		public SerializableLinkedList<EC2NumericScale> NumericScales;
		[XmlArray("stringScales")]
		[XmlArrayItem("stringScale")]
		public SerializableLinkedList<EC2StringScale> StringScales;
		[XmlArray("parameterDefinitions")]
		[XmlArrayItem("parameterDefinition")]
		public SerializableLinkedList<EC2ParameterDefinition> ParameterDefinitions;
		/// <summary>
		/// The XML container is "variants", although the field and its item type refer to variant
		/// definitions.
		/// </summary>
		[XmlArray("variants")]
		[XmlArrayItem("variantDefinition")]
		public SerializableLinkedList<EC2VariantDefinition> VariantDefinitions;
		[XmlArray("collections")]
		[XmlArrayItem("collection")]
		public SerializableLinkedList<EC2Collection> Collections;
		[XmlArray("alarms")]
		[XmlArrayItem("alarm")]
		public SerializableLinkedList<EC2Alarm> Alarms;
		[XmlArray("specialFunctions")]
		[XmlArrayItem("specialFunction")]
		public SerializableLinkedList<EC2SpecialFunction> SpecialFunctions;
		[XmlArray("mappingVectors")]
		[XmlArrayItem("mappingVector")]
		public SerializableLinkedList<EC2MappingVector> MappingVectors;
		[XmlArray("mappingControls")]
		[XmlArrayItem("mappingControl")]
		public SerializableLinkedList<EC2MappingControl> MappingControls;
		/// <summary>
		/// The same pattern as the parameter lists applies: the "setupPrototypes" container holds
		/// "setupFolder" items.
		/// </summary>
		[XmlArray("setupPrototypes")]
		[XmlArrayItem("setupFolder")]
		public SerializableLinkedList<EC2SetupFolder> SetupFolders;
		[XmlArray("setupDefinitions")]
		[XmlArrayItem("setupDefinition")]
		public SerializableLinkedList<EC2SetupDefinition> SetupDefinitions;
		[XmlArray("mapPrograms")]
		[XmlArrayItem("mapProgram")]
		public SerializableLinkedList<EC2MapProgram> MapPrograms;
		[XmlArray("triggers")]
		[XmlArrayItem("trigger")]
		public SerializableLinkedList<EC2Trigger> Triggers;
		[XmlArray("incrementalDefaults")]
		[XmlArrayItem("incrementalDefault")]
		public SerializableLinkedList<EC2IncrementalDefault> IncrementalDefaults;
		[XmlArray("specialInterfacePrototypes")]
		[XmlArrayItem("specialInterfacePrototype")]
		public SerializableLinkedList<EC2SpecialInterfacePrototype> SpecialInterfacePrototypes;
		/// <summary>
		/// The field name Matrixs does not affect the format; the XML uses "matrices" and "matrix",
		/// and changing either string would change the expected input.
		/// </summary>
		[XmlArray("matrices")]
		[XmlArrayItem("matrix")]
		public SerializableLinkedList<EC2Matrix> Matrixs;
	}
}
