/*
 * Defines one serializable test item: its key, descriptive texts, version, the equipment setup it
 * starts from, and three script sections for start, test and cleanup. Code can watch the key
 * through KeyChanged, which reports the old key whenever the setter stores a different value.
 * PropertyChanged is offered for data binding and is raised through OnPropertyChanged.
 * Construction requires a non-empty key.
 */
using System;
using System.Xml.Serialization;
using EldaRix.Collections;
using EldaRix.Test.Script;

namespace EldaRix.Test.Model
{
    [XmlRoot("TestItemModel")]
    public class TestItemModel : IStringKeyedObject, System.ComponentModel.INotifyPropertyChanged
    {

        [field:NonSerialized]
        public event IStringKeyedObjectKeyChangeHandler KeyChanged;

        protected string m_key;
        [XmlAttribute("key")]
        public string Key
        {
            get { return m_key; }
            set
            {
                // Keeps the old value so handlers can find the item under its previous key;
                // assigning the same key again raises nothing.
                var old = this.m_key;
                this.m_key = value;
                if ( (this.m_key != old ) && this.KeyChanged != null )
                    this.KeyChanged( old );
            }
        }

        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if ( this.PropertyChanged != null )
                this.PropertyChanged( this, new System.ComponentModel.PropertyChangedEventArgs( name ) );
        }

        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlAttribute("expected")]
        public string ExpectedValueText { get; set; }

        [XmlElement("FailureChecklist")]
        public string FailureChecklistReport { get; set; }

        [XmlAttribute("version")]
        public int Version { get; set; }


        /// <summary>
        /// Array items are declared for four derived equipment types, so the serializer can tell
        /// these types apart inside InitialEquipmentSetup when reading.
        /// </summary>
        [XmlArray("InitialEquipmentSetup")]
        [XmlArrayItem(Type = typeof(DigitalMultimeterModel))]
        [XmlArrayItem(Type = typeof(PowerSupplyUnitModel))]
        [XmlArrayItem(Type = typeof(FunctionGeneratorModel))]
        [XmlArrayItem(Type = typeof(OscilloscopeModel))]
        public Collections.SerializableLinkedList<TestEquipmentModel> InitialEquipmentSetup { get; protected set; }



        [XmlElement("StartSection")]
        public TestScriptActionCollection StartActions { get; protected set; }

        [XmlElement("TestSection")]
        public TestScriptActionCollection TestActions { get; protected set; }

        [XmlElement("CleanupSection")]
        public TestScriptActionCollection CleanupActions { get; protected set; }


        public TestItemModel(string key)
        {
            // Null and empty keys are both rejected. No handler can be attached before this
            // assignment runs, so setting the key here does not raise KeyChanged.
            if ( string.IsNullOrEmpty(key) )
                throw new System.Exception( "TestItemModel() - Cannot create with null key.");

            this.Key = key;
        }

       

    }
}
