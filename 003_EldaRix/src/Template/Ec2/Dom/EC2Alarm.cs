/*
 * Models an alarm as a ref attribute plus a list of conditions. XmlSerializer reads and writes the
 * string property, while code works with the XmlIgnore'd Ref field that the property converts.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2Alarm
    {
        [XmlArrayItem("alarmCondition")]
        public SerializableLinkedList<EC2AlarmCondition> AlarmConditions;

        [XmlIgnore] public string Ref;

        [XmlAttribute("ref")]
        public virtual String serialized_Ref
        {
            get { return XmlTypeUtility.toString(Ref); }
            set { Ref = XmlTypeUtility.fromString(value); }
        }
    }
}
