using System;
using System.Linq;
using EldaRix.Collections;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Display a simple message box with specified message text.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("showUserMessage")]
    public class ShowUserMessageAction : TestScriptAction
    {
        [System.Xml.Serialization.XmlAttribute("message")]
        public string varMessage { get; set; }
        /// <summary>
        /// Message to display in simple message box on user display.
        /// </summary>
        public string Message { get { return GetString(varMessage); } }
        [System.Xml.Serialization.XmlAttribute("large")]
        public string varLarge { get; set; }
        /// <summary>
        /// Make user message larger if set to true.
        /// </summary>
        public bool Large { get { return GetBool(varLarge); } }
        [System.Xml.Serialization.XmlAttribute("colour")]
        public string varColour { get; set; }
        /// <summary>
        /// Background colour for message box, as a hex colour string (AARRGGBB hex characters).
        /// </summary>
        public uint Colour { get { return GetHexU32(varColour); } }

        /// <summary>
        /// The defaults give a normal-size message on the colour FFFF8020 (AARRGGBB).
        /// </summary>
        public ShowUserMessageAction()
        {
            varLarge = "false";
            varColour = "FFFF8020";
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);
            if (Context.Procedure.SimpleMessageBox == null)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Simple message box delegate not set. This is a bug in the PC software.");
            }
            Context.Procedure.SimpleMessageBox(Message, Large, Colour);
        }
    }


    /// <summary>
    /// Ask the user for an integer between specified min and max. Optionally pad the number to a specific width with leading
    /// zeros. Store the result into the target's variable store i.e. this is a variable that can be interrogated, printed
    /// and passed to further actions in the same way as any other variable store value.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("askUserForInteger")]
    public class AskUserForIntegerAction : TestScriptAction
    {
        [System.Xml.Serialization.XmlAttribute("key")]
        public string varKey { get; set; }
        /// <summary>
        /// Key to store the result (if any) into.
        /// </summary>
        public string Key { get { return GetString(varKey); } }
        [System.Xml.Serialization.XmlAttribute("message")]
        public string varMessage { get; set; }
        /// <summary>
        /// Message to display on user action dialog box when asking them.
        /// </summary>
        public string Message { get { return GetString(varMessage); } }
        [System.Xml.Serialization.XmlAttribute("min")]
        public string varMin { get; set; }
        /// <summary>
        /// Minimum value allowable.
        /// </summary>
        public int Min { get { return GetDec32(varMin); } }
        [System.Xml.Serialization.XmlAttribute("max")]
        public string varMax { get; set; }
        /// <summary>
        /// Maximum value allowable.
        /// </summary>
        public int Max { get { return GetDec32(varMax); } }
        [System.Xml.Serialization.XmlAttribute("pad")]
        public string varPad { get; set; }
        /// <summary>
        /// If non-zero then the value will be padded to this minimum width with leading zeros (this is useful for serial numbers etc).
        /// </summary>
        public int Pad { get { return GetDec32(varPad); } }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            if (Context.Procedure.GetIntegerFromUser == null)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Ask User action called on a test procedure that has no user interface delegate assigned. This is a bug in the PC software.");
            }

            // An existing value for the key is offered as the start value; text that is not a
            // number gives no start value.
            string exists = Context.GetValue(Key);
            int? start = null;
            if (exists != null)
            {
                start = StringUtility.ToInt32OrNull(exists);
            }
            int result = Context.Procedure.GetIntegerFromUser(Message, Min, Max, start);
            if (result < Min || result > Max)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Asked user for integer but no valid answer returned. Cannot continue with test.");
            }

            string resStr;
            if (Pad < 1)
            {
                resStr = result.ToString();
            }
            else
            { 
                // With a Pad of 4, the value 42 is stored as "0042". A Pad of zero or less stores
                // the plain number.
                resStr = result.ToString(String.Format("D{0}", Pad));
            }
            Context.SetValue(Key, resStr);
        }
    }


    /// <summary>
    /// Ask the user for a string with certain length constraints and store it into the per-unit variable store.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("askUserForString")]
    public class AskUserForStringAction : TestScriptAction
    {
        [System.Xml.Serialization.XmlAttribute("key")]
        public string varKey { get; set; }
        /// <summary>
        /// Variable key to store the entered string into.
        /// </summary>
        public string Key { get { return GetString(varKey); } }
        [System.Xml.Serialization.XmlAttribute("message")]
        public string varMessage { get; set; }
        /// <summary>
        /// Message to display on UI dialog box when asking for the string from the user.
        /// </summary>
        public string Message { get { return GetString(varMessage); } }
        [System.Xml.Serialization.XmlAttribute("minchars")]
        public string varMinChars { get; set; }
        /// <summary>
        /// Minimum number of characters the user must enter. Optional so if not set then zero-length (cancel) will be accepted.
        /// </summary>
        public int? MinChars { get { if (varMinChars == null) { return null; } return (int?)GetDec32(varMinChars); } }
        [System.Xml.Serialization.XmlAttribute("maxchars")]
        public string varMaxChars { get; set; }
        /// <summary>
        /// Longest string optionally accepted. Entry of text with more than this number of characters will not be accepted.
        /// </summary>
        public int? MaxChars { get { if (varMaxChars == null) { return null; } return (int?)GetDec32(varMaxChars); } }
        [System.Xml.Serialization.XmlAttribute("regex")]
        public string varRegExp { get; set; }
        /// <summary>
        /// Optional regular expression mask that must also be matched or the string will not be accepted.
        /// </summary>
        public string RegExp { get { return GetString(varRegExp); } }

        public override void Execute(TestContext context)
        {
            base.Execute(context);
            if (Context.Procedure.GetStringFromUser == null)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Ask User action called on a test procedure that has no user interface delegate assigned. This is a bug in the PC software.");
            }
            string exists = Context.GetValue(Key);
            // Without limits the allowed length is 0 to 256. A null result counts as length zero,
            // which passes when minChars is 0, and null is then stored.
            int minChars = (MinChars != null ? MinChars.Value : 0);
            int maxChars = (MaxChars != null ? MaxChars.Value : 256);
            string result = Context.Procedure.GetStringFromUser(Message, exists, minChars, maxChars, RegExp);
            int resultLength = (result != null ? result.Length : 0);
            if (resultLength < minChars || resultLength > maxChars)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Asked user for text but no valid answer returned. Cannot continue with test.");
            }
            Context.SetValue(Key, result);
        }
    }


    /// <summary>
    /// Ask the user to select one of the configured options. Store it in the per-unit variable store, under the
    /// given key, if the key is not null or empty string.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("askUserForChoice")]
    public class AskUserForChoiceAction : TestScriptAction
    {
        [System.Xml.Serialization.XmlAttribute("key")]
        public string varKey { get; set; }
        /// <summary>
        /// Key to store the result (if any) into.
        /// </summary>
        public string Key { get { return GetString(varKey); } }

        [System.Xml.Serialization.XmlAttribute("message")]
        public string varMessage { get; set; }
        /// <summary>
        /// Message to display on user action dialog box when asking them.
        /// </summary>
        public string Message { get { return GetString(varMessage); } }

        [System.Xml.Serialization.XmlAttribute("initial")]
        public string varInitialSelection { get; set; }
        /// <summary>
        /// Initial selection index in a zero-based list.
        /// </summary>
        public int InitialSelection { get { return GetDec32(varInitialSelection); } }

        /// <summary>
        /// Array of options - at least one must be present or an error will be raised.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Options")]
        [System.Xml.Serialization.XmlArrayItem("Option")]
        public SerializableLinkedList<string> Options { get; set; }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            if (Context.Procedure.GetSelectionFromUser == null)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Internal error: no delegate for user selection.");
            }

            int result = Context.Procedure.GetSelectionFromUser(Message, Options, InitialSelection);
            // This also rejects any answer when Options is empty, because no index can be in
            // range.
            if (result < 0 || result >= Options.Count)
            {
                throw new TestScriptActionException(this, this.Context,
                    "You must make a selection to continue.");
            }
            if (!String.IsNullOrEmpty(Key))
            {
                Context.SetValue(Key, Options.ElementAt(result));
            }
        }
    }
}
