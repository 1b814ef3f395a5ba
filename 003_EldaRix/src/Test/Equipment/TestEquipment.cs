using System.Collections.Generic;

using EldaRix.Collections;

namespace EldaRix.Test.Equipment
{
    /// <summary>
    /// A piece of test-rig equipment (ECU, power supply, scope, Nano board, debug target,
    /// simulator) kept under its key in the procedure's Equipment list.
    /// </summary>
    public class TestEquipment : IStringKeyedObject
    {
        /// <summary>
        /// Event fires if the Key changes.
        /// </summary>
        public event IStringKeyedObjectKeyChangeHandler KeyChanged;

        protected string m_key;
        public string Key
        {
            get { return m_key; }
            set
            {
                if (m_key == value) return;
                string oldkey = m_key;
                m_key = value;
                if (KeyChanged != null)
                    KeyChanged(oldkey);
            }
        }

        /// <summary>
        /// True when the equipment was connected by the initialization script; such equipment is
        /// kept when a procedure is cleared for a rerun.
        /// </summary>
        public bool OnInitialization { get; set; }

        /// <summary>
        /// Other keys the scripts may use for this equipment (addEquipmentAlias).
        /// </summary>
        public LinkedList<string> Aliases { get; protected set; }

        /// <summary>
        /// The identifier the equipment reported when it was opened.
        /// </summary>
        public string CurrentIdentifier { get; set; }

        /// <summary>
        /// The name of the port the equipment is opened on.
        /// </summary>
        public string Port { get; set; }

        public virtual bool IsOpen { get; protected set; }

        /// <summary>
        /// Needed by KeyedList.
        /// </summary>
        public TestEquipment()
        {
            Aliases = new LinkedList<string>();
        }

        public TestEquipment(string key, bool oninit)
            : this()
        {
            m_key = key;
            OnInitialization = oninit;
        }

        public virtual bool Open()
        {
            IsOpen = true;
            return true;
        }

        public virtual bool Open(int port)
        {
            return Open();
        }

        public virtual void Close()
        {
            IsOpen = false;
        }

        public virtual string GetIdentifier()
        {
            return CurrentIdentifier;
        }

        public virtual void Reset()
        {
        }
    }
}
