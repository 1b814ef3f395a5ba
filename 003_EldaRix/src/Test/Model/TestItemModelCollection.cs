/*
 * Serializable container for test item models, written as a Models list of Model elements.
 */
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Test.Model
{
    public class TestItemModelCollection
    {

        [XmlArrayItem("Model")]
        [XmlArray("Models")]
        public SerializableLinkedList<TestItemModel> Models { get; protected set; }


        public TestItemModelCollection()
        {
            // The list starts empty rather than null.
            this.Models = new SerializableLinkedList<TestItemModel>();
        }


    }
}
