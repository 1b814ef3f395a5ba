/*
 * Describes a map program as ref and english attributes plus a set of optional step elements, each
 * held in its own field. XmlSerializer writes no element for a field left null, and leaves a field
 * null when its element is absent. Any mix of steps can therefore be present, and code reading a
 * program must test each field before use. Nothing here orders the steps or limits how many are
 * set.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2MapProgram
    {
        [XmlElement("xEquals")]
        public EC2XEquals XEquals;

        [XmlElement("rescaleXTo")]
        public EC2RescaleXTo RescaleXTo;

        [XmlElement("multiplyXBy")]
        public EC2MultiplyXBy MultiplyXBy;

        [XmlElement("storeXAs")]
        public EC2StoreXAs StoreXAs;

        [XmlElement("setContentsOfXTo")]
        public EC2SetContentsOfXTo SetContentsOfXTo;

        /// <summary>
        /// This is the only member with an explicit wrapper name: two entries serialize as one
        /// xEqualsAverageOf element holding two itemToAverage elements.
        /// </summary>
        [XmlArray("xEqualsAverageOf"), XmlArrayItem("itemToAverage")]
        public SerializableLinkedList<EC2ItemToAverage> ItemToAverages;

        [XmlElement("addValueToX")]
        public EC2AddValueToX AddValueToX;

        [XmlElement("subtractValueFromX")]
        public EC2SubtractValueFromX SubtractValueFromX;

        [XmlElement("multiplyXByValue")]
        public EC2MultiplyXByValue MultiplyXByValue;

        [XmlElement("divideXByValue")]
        public EC2DivideXByValue DivideXByValue;

        [XmlElement("interpolateXWith")]
        public EC2InterpolateXWith InterpolateXWith;

        [XmlElement("getMapSelection")]
        public EC2GetMapSelection GetMapSelection;

        [XmlElement("xEqualsAverageOfMapSelection")]
        public EC2XEqualsAverageOfMapSelection XEqualsAverageOfMapSelection;

        [XmlElement("addToX")]
        public EC2AddToX AddToX;

        [XmlElement("xEqualsMinimumOfMapSelection")]
        public EC2XEqualsMinimumOfMapSelection XEqualsMinimumOfMapSelection;

        [XmlElement("xEqualsMaximumOfMapSelection")]
        public EC2XEqualsMaximumOfMapSelection XEqualsMaximumOfMapSelection;

        [XmlElement("uploadMap")]
        public EC2UploadMap UploadMap;

        [XmlElement("uploadMapAndShade")]
        public EC2UploadMapAndShade UploadMapAndShade;

        [XmlIgnore] public string Ref;
        [XmlIgnore] public string English;
        
        /// <summary>
        /// Ref and English are attributes of the program element itself, unlike the steps above,
        /// which are child elements.
        /// </summary>
        [XmlAttribute("ref")]
        public virtual String serialized_Ref
        {
            get { return XmlTypeUtility.toString(Ref); }
            set { Ref = XmlTypeUtility.fromString(value); }
        }

        [XmlAttribute("english")]
        public virtual String serialized_English
        {
            get { return XmlTypeUtility.toString(English); }
            set { English = XmlTypeUtility.fromString(value); }
        }
    }
}
