/*
 * Abstract XML-serializable base for test equipment settings: a string key, a key-change event and
 * an optional on/off state.
 */
using System;
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Test.Model
{
    [XmlRoot("testEquipmentModel")]
    public abstract class TestEquipmentModel : IStringKeyedObject
    {

        [field: NonSerialized]
        public event IStringKeyedObjectKeyChangeHandler KeyChanged;

        [XmlAttribute("key")]
        public string Key { get; set; }

        /// <summary>
        /// Passes the previous key to each KeyChanged handler and does nothing when none are
        /// attached.
        /// </summary>
        protected void OnKeyChanged( string oldkey )
        {
            if ( this.KeyChanged != null )
                this.KeyChanged( oldkey );
        }

        [XmlAttribute("on")]
        public bool? IsOn;

    }
}
