/*
 * Two XML-serializable classes describe a dialog with several selection lists:
 * MultiSelectorDialogSettings holds the message and an ordered list of
 * MultiSelectorDialogSelection entries. Each text or number setting has two sources: a string
 * attribute resolved through a TestScriptAction, or a backing field set from code. A getter uses
 * the attribute only when the selection's Parent and that parent's ScriptAction are both non-null;
 * otherwise it returns the field. Selected, SelectedText and EntryText are not serialized and hold
 * the answer at run time.
 */
using System.Collections.Generic;
using System.Text;
using EldaRix.Collections;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// List selector data structure.
    /// </summary>
    public class MultiSelectorDialogSelection
    {
        public MultiSelectorDialogSelection()
        {
        }

        /// <summary>
        /// Selected is copied from DefaultSelection at construction. Parent is still null here, so
        /// the getter returns the value just stored; for example defSelect 2 gives Selected 2. A
        /// null choices argument gives an empty list rather than a null one.
        /// </summary>
        public MultiSelectorDialogSelection(string label, IEnumerable<string> choices = null,
                int defSelect = 0, int minSelect = 0)
        {
            Label = label;
            DefaultSelection = defSelect;
            Selected = DefaultSelection;
            MinSelection = minSelect;
            if(choices == null)
            {
                Choices = new SerializableLinkedList<string>();
            }
            else
            {
                Choices = new SerializableLinkedList<string>(choices);
            }
        }

        /// <summary>
        /// If non-null then resolve value string and use.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("label")]
        public string varLabel { get; set; }

        private string m_label;
        /// <summary>
        /// Once Parent and Parent.ScriptAction are both set, the getter ignores m_label and
        /// resolves varLabel instead. The setter only writes m_label, so a label assigned from code
        /// is then hidden.
        /// </summary>
        public string Label
        {
            get
            {
                if (Parent == null || Parent.ScriptAction == null)
                {
                    return m_label;
                }
                return Parent.ScriptAction.GetString(varLabel);
            }
            set
            {
                m_label = value;
            }
        }

        [System.Xml.Serialization.XmlArray("Options")]
        [System.Xml.Serialization.XmlArrayItem("Option")]
        public SerializableLinkedList<string> Choices;

        [System.Xml.Serialization.XmlAttribute("default")]
        public string varDefaultSelection { get; set; }
        private int m_defSelection;
        public int DefaultSelection
        {
            get
            {
                if (Parent == null || Parent.ScriptAction == null)
                {
                    return m_defSelection;
                }
                // The attribute is a string, and GetDec32 turns it into the int result. The same
                // pattern applies to MinSelection below.
                return Parent.ScriptAction.GetDec32(varDefaultSelection);
            }
            set
            {
                m_defSelection = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute("min")]
        public string varMinSelection { get; set; }
        private int m_minSelection;
        public int MinSelection {
            get
            {
                if (Parent == null || Parent.ScriptAction == null)
                {
                    return m_minSelection;
                }
                return Parent.ScriptAction.GetDec32(varMinSelection);
            }
            set
            {
                m_minSelection = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute("selkey")]
        public string varSelKey { get; set; }
        /// <summary>
        /// SelKey and TextKey have no backing field, so without a script action they are null.
        /// </summary>
        public string SelKey
        {
            get
            {
                if (Parent == null || Parent.ScriptAction == null)
                {
                    return null;
                }
                return Parent.ScriptAction.GetString(varSelKey);
            }
        }

        [System.Xml.Serialization.XmlAttribute("textkey")]
        public string varTextKey { get; set; }
        public string TextKey
        {
            get
            {
                if (Parent == null || Parent.ScriptAction == null)
                {
                    return null;
                }
                return Parent.ScriptAction.GetString(varTextKey);
            }
        }

        /// <summary>
        /// These are excluded from XML, so a loaded script always starts with their defaults.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int Selected { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public string SelectedText { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public string EntryText { get; set; }

        /// <summary>
        /// Parent is not serialized, so the attribute-based values take effect only after it is
        /// assigned following a read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public MultiSelectorDialogSettings Parent { get; set; }
    }


    /// <summary>
    /// Settings for overall multi-combo selector dialog box.
    /// </summary>
    public class MultiSelectorDialogSettings
    {
        public MultiSelectorDialogSettings()
        {
        }

        /// <summary>
        /// Only this constructor creates an empty Selectors list.
        /// </summary>
        public MultiSelectorDialogSettings(string message)
        {
            Message = message;
            Selectors = new SerializableLinkedList<MultiSelectorDialogSelection>();
        }

        /// <summary>
        /// While this is null, Message returns the field set by the constructor instead of
        /// resolving varMessage.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public TestScriptAction ScriptAction = null;

        [System.Xml.Serialization.XmlAttribute("message")]
        public string varMessage { get; set; }

        private string m_message;
        public string Message
        {
            get
            {
                if (ScriptAction == null)
                {
                    return m_message;
                }
                return ScriptAction.GetString(varMessage);
            }
            set
            {
                m_message = value;
            }
        }

        [System.Xml.Serialization.XmlArray("Selectors")]
        [System.Xml.Serialization.XmlArrayItem("Selector")]
        public SerializableLinkedList<MultiSelectorDialogSelection> Selectors { get; set; }

        /// <summary>
        /// The entry is appended at the end with MinSelection 0. Its Parent is not set here, so it
        /// reports its own field values.
        /// </summary>
        public void AddSelection(string label, IEnumerable<string> choices = null, int defSelect = 0)
        {
            Selectors.AddLast(new MultiSelectorDialogSelection(label, choices, defSelect));
        }
    }
}
