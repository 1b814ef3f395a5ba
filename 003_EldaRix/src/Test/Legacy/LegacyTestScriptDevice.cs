/*
 * Defines the legacy test script commands, one class per command id, each built on
 * LegacyTestScriptCommand. Every class reports a fixed CommandId, Usage group and
 * MinimumParameters through overrides marked XmlIgnore, so the type alone decides them and XML
 * never holds them. Parameters arrive in two ways: ReadFromDefinition calls the inherited reader
 * helpers in order once base.ReadFromDefinition has succeeded, and XmlSerializer attributes map
 * the same properties to XML attributes or nested flag elements. When the base read returns false,
 * an override returns false before any of its own reads, so the command's properties keep their
 * defaults, such as null, 0 or false.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using EldaRix.Document.SourceText;

namespace EldaRix.Test.Legacy
{
    /// <summary>
    /// Abstract base for commands that carry a device key ahead of their own parameters. A subclass
    /// that calls base.ReadFromDefinition here gets DeviceKey filled before it makes its own reads,
    /// so its parameters come after the key.
    /// </summary>
    public abstract class LegacyTestScriptDeviceKeyedCommand : LegacyTestScriptCommand
    {
        /// <summary>
        /// This is a public field, not a property. XmlSerializer still writes it as the devkey
        /// attribute, because it serializes public fields as well as public read/write properties.
        /// </summary>
        [XmlAttribute(AttributeName = "devkey")]
        public String DeviceKey;

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // The base read runs first and gates the rest. If it fails, DeviceKey is never read
            // and keeps its previous value, which is null on a new object.
            if (!base.ReadFromDefinition(a)) return false;

            // A single readstring call takes the key. Because it runs straight after the base
            // read, the key is the first value that follows whatever the base consumes.
            DeviceKey = readstring();

            return true;
        }
    }

    /// <summary>
    /// Pauses script execution. It is the only command in this group that reports the Sleep usage
    /// rather than a shared category such as UserInterface or Control.
    /// </summary>
    public class LegacyTest_Sleep : LegacyTestScriptCommand
    {
        /// <summary>
        /// XmlIgnore keeps the type-derived values out of serialized output. CommandId, Usage and
        /// MinimumParameters are computed from the class, so writing them would only duplicate what
        /// the element type already implies.
        /// </summary>
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.Sleep; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Sleep; }
        }
        /// <summary>
        /// One, matching the single readint call in ReadFromDefinition.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        /// <summary>
        /// Stored as an int under the time attribute. The unit is not fixed here; whatever readint
        /// returns is kept unchanged.
        /// </summary>
        [XmlAttribute(AttributeName = "time")]
        public int Time { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // On a failed base read, Time stays at its default of 0 and the caller receives false.
            if (!base.ReadFromDefinition(a)) return false;

            Time = readint();

            return true;
        }
    }

    /// <summary>
    /// A user-interface command with two string parameters: a title and a message.
    /// </summary>
    public class LegacyTest_TellUser : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.TellUser; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.UserInterface; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            // Two, one for each readstring call below.
            get { return 2; }
        }

        [XmlAttribute(AttributeName = "title")]
        public String Title { get; set; }

        [XmlAttribute(AttributeName = "message")]
        public String Message { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // The title is read before the message, so a definition supplies them in that order.
            // Swapping these two lines would swap the values on every existing script.
            Title = readstring();
            Message = readstring();

            return true;
        }
    }

    /// <summary>
    /// Has the same parameters, attributes and read order as LegacyTest_TellUser. In this class the
    /// two differ only in the CommandId they report.
    /// </summary>
    public class LegacyTest_AskUser : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.AskUser; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.UserInterface; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 2; }
        }

        [XmlAttribute(AttributeName = "title")]
        public String Title { get; set; }

        [XmlAttribute(AttributeName = "message")]
        public String Message { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            Title = readstring();
            Message = readstring();

            return true;
        }
    }

    /// <summary>
    /// A user-interface command that carries a single integer count.
    /// </summary>
    public class LegacyTest_Beep : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.Beep; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.UserInterface; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        [XmlAttribute(AttributeName = "count")]
        public int Count { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // The count is taken as read; nothing here limits its range. A value of 0 or a
            // negative number is stored unchanged.
            Count = readint();

            return true;
        }
    }

    /// <summary>
    /// The only command in this group reporting TestVariableSetup usage. It carries one path
    /// string.
    /// </summary>
    public class LegacyTest_SetSourceChipfile : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.SetSourceChipfile; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.TestVariableSetup; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        /// <summary>
        /// Written to XML as the path attribute. The string is stored exactly as readstring returns
        /// it, with no check that it names an existing file.
        /// </summary>
        [XmlAttribute(AttributeName = "path")]
        public String Path { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            Path = readstring();

            return true;
        }
    }

    /// <summary>
    /// Takes no parameters and does not override ReadFromDefinition. Reading a definition therefore
    /// succeeds or fails purely on the inherited base logic.
    /// </summary>
    public class LegacyTest_ResetForm : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.ResetForm; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.UserInterface; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 0; }
        }
    }

    /// <summary>
    /// Carries a single units string for later test output.
    /// </summary>
    public class LegacyTest_SetTestUnits : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.SetTestUnits; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.UserInterface; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        [XmlAttribute(AttributeName = "units")]
        public String Units { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // One readstring call. The text is kept as given, so an empty units string is stored
            // as empty rather than rejected.
            Units = readstring();

            return true;
        }
    }

    /// <summary>
    /// Carries the number of decimal places as an int, serialized under the short attribute name
    /// dps.
    /// </summary>
    public class LegacyTest_SetTestPrecision : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.SetTestPrecision; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.UserInterface; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        [XmlAttribute(AttributeName = "dps")]
        public int DecimalPlaces { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // readint supplies the count unchecked. A value such as 3 is stored as 3, and negative
            // values pass through unchanged as well.
            DecimalPlaces = readint();

            return true;
        }
    }

    /// <summary>
    /// Carries a single LegacyTestResultFormat value.
    /// </summary>
    public class LegacyTest_SetTestFormat : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.SetTestFormat; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.UserInterface; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        /// <summary>
        /// XmlSerializer writes an enum attribute as the member name, or as its XmlEnum name if one
        /// is declared, not as the underlying number.
        /// </summary>
        [XmlAttribute(AttributeName = "format")]
        public LegacyTestResultFormat Format { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // The format is parsed by a dedicated reader helper rather than read as a raw string,
            // so it always lands here as an enum value.
            Format = readlegacytestresultformat();

            return true;
        }
    }

    /// <summary>
    /// Shows text in a display item. It takes two parameters: the item key, then the text.
    /// </summary>
    public class LegacyTest_Display : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.Display; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.UserInterface; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 2; }
        }

        [XmlAttribute(AttributeName = "itemkey")]
        public String DisplayItemKey { get; set; }

        [XmlAttribute(AttributeName = "text")]
        public String Text { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // The key is read before the text. Reversing these reads would put the text into
            // DisplayItemKey.
            DisplayItemKey = readstring();
            Text = readstring();

            return true;
        }
    }

    /// <summary>
    /// Takes only a display item key. It stores no text, unlike LegacyTest_Display.
    /// </summary>
    public class LegacyTest_DisplayResult : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.DisplayResult; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.UserInterface; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        [XmlAttribute(AttributeName = "itemkey")]
        public String DisplayItemKey { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            DisplayItemKey = readstring();

            return true;
        }
    }

    /// <summary>
    /// Names two display items, one for a pass and one for a fail.
    /// </summary>
    public class LegacyTest_SetPassFail : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.SetPassFail; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.UserInterface; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 2; }
        }

        [XmlAttribute(AttributeName = "passitemkey")]
        public String PassItemKey { get; set; }

        [XmlAttribute(AttributeName = "failitemkey")]
        public String FailItemKey { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // The pass key is read first and the fail key second. A definition with the keys
            // reversed would store them the other way round.
            PassItemKey = readstring();
            FailItemKey = readstring();

            return true;
        }
    }

    /// <summary>
    /// Lights an LED display item with a colour.
    /// </summary>
    public class LegacyTest_LightLED : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.LightLED; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.UserInterface; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            // The item key and the colour read below.
            get { return 2; }
        }

        [XmlAttribute(AttributeName = "itemkey")]
        public String DisplayItemKey { get; set; }

        /// <summary>
        /// The colour is kept as a LegacyTestLedColour enum and written to XML by member name, in
        /// the same way as the other enum attributes.
        /// </summary>
        [XmlAttribute(AttributeName = "colour")]
        public LegacyTestLedColour Colour { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            DisplayItemKey = readstring();
            // The colour is read after the item key, so a script line gives the key first and then
            // the colour.
            Colour = readlegacyledcolour();

            return true;
        }
    }

    /// <summary>
    /// Takes only the item key. It carries no colour, in contrast to LegacyTest_LightLED.
    /// </summary>
    public class LegacyTest_CancelLED : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.CancelLED; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.UserInterface; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        [XmlAttribute(AttributeName = "itemkey")]
        public String DisplayItemKey { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            DisplayItemKey = readstring();

            return true;
        }
    }

    /// <summary>
    /// A control command that selects the current test by key, with an optional expected result.
    /// </summary>
    public class LegacyTest_SetCurrentTest : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.SetCurrentTest; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        /// <summary>
        /// One, although ReadFromDefinition can read two values. The expected result is optional,
        /// so a definition carrying only the test key is still long enough.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        [XmlAttribute(AttributeName = "testkey")]
        public String TestItemKey { get; set; }

        /// <summary>
        /// Left at null on a new object when the definition carries no second value. Consumers must
        /// therefore allow a null ExpectedResult.
        /// </summary>
        [XmlAttribute(AttributeName = "expected")]
        public String ExpectedResult { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            TestItemKey = readstring();

            // The second read happens only while m_readitempos is non-null. With a single
            // parameter, ExpectedResult is never assigned and keeps its previous value.
            if (m_readitempos != null) ExpectedResult = readstring();

            return true;
        }
    }

    /// <summary>
    /// Carries a single bool value.
    /// </summary>
    public class LegacyTest_SetFlag : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.SetFlag; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        /// <summary>
        /// XmlSerializer writes a bool attribute as the text true or false.
        /// </summary>
        [XmlAttribute(AttributeName = "value")]
        public bool Value { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            Value = readbool();

            return true;
        }
    }

    /// <summary>
    /// Takes no parameters and does not override ReadFromDefinition, so the base read alone decides
    /// success.
    /// </summary>
    public class LegacyTest_ToggleFlag : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.ToggleFlag; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 0; }
        }
    }

    /// <summary>
    /// Takes no parameters. Like ToggleFlag, it relies entirely on the inherited
    /// ReadFromDefinition.
    /// </summary>
    public class LegacyTest_AbortOnFalseFlag : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.AbortOnFalseFlag; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 0; }
        }
    }

    /// <summary>
    /// Carries one integer flag index.
    /// </summary>
    public class LegacyTest_CopyToAuxFlag : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.CopyToAuxFlag; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        [XmlAttribute(AttributeName = "index")]
        public int FlagIndex { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // The index is stored as read. No bound is checked here, so any int, including a
            // negative one, is accepted at this stage.
            FlagIndex = readint();

            return true;
        }
    }

    /// <summary>
    /// Has the same shape as LegacyTest_CopyToAuxFlag, with one integer index under the index
    /// attribute. Only the CommandId differs.
    /// </summary>
    public class LegacyTest_CopyFromAuxFlag : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.CopyFromAuxFlag; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        [XmlAttribute(AttributeName = "index")]
        public int FlagIndex { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            FlagIndex = readint();

            return true;
        }
    }

    /// <summary>
    /// Carries a list of integer flags gathered by one readintlist call.
    /// </summary>
    public class LegacyTest_CopyMasterToMain : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.CopyMasterToMain; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            // One, for the single readintlist call below.
            get { return 1; }
        }

        /// <summary>
        /// The list is serialized as nested elements rather than an attribute. For example, the
        /// values 1 and 3 become a flags element holding two flag children, with texts 1 and 3.
        /// </summary>
        [XmlArray(ElementName = "flags")]
        [XmlArrayItem(ElementName = "flag")]
        public LinkedList<int> FlagList { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // The assignment replaces whatever list the property held before with the one returned
            // by readintlist.
            FlagList = readintlist();

            return true;
        }
    }

    /// <summary>
    /// Has the same flag-list shape as LegacyTest_CopyMasterToMain, with the list taken by one
    /// readintlist call. Only the CommandId differs.
    /// </summary>
    public class LegacyTest_ANDAuxFlags : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.ANDAuxFlags; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        [XmlArray(ElementName = "flags")]
        [XmlArrayItem(ElementName = "flag")]
        public LinkedList<int> FlagList { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            FlagList = readintlist();

            return true;
        }
    }

    /// <summary>
    /// Has the same flag-list shape and read as LegacyTest_ANDAuxFlags, differing only in the
    /// CommandId it reports.
    /// </summary>
    public class LegacyTest_ORAuxFlags : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.ORAuxFlags; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        [XmlArray(ElementName = "flags")]
        [XmlArrayItem(ElementName = "flag")]
        public LinkedList<int> FlagList { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            FlagList = readintlist();

            return true;
        }
    }

    /// <summary>
    /// Has the same flag-list shape and read as LegacyTest_ANDAuxFlags and LegacyTest_ORAuxFlags,
    /// differing only in the CommandId.
    /// </summary>
    public class LegacyTest_XORAuxFlags : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.XORAuxFlags; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        [XmlArray(ElementName = "flags")]
        [XmlArrayItem(ElementName = "flag")]
        public LinkedList<int> FlagList { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            FlagList = readintlist();

            return true;
        }
    }

    /// <summary>
    /// Carries a single integer flag index, in the same way as LegacyTest_CopyToAuxFlag.
    /// </summary>
    public class LegacyTest_ToggleAuxFlag : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.ToggleAuxFlag; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }

        [XmlAttribute(AttributeName = "index")]
        public int FlagIndex { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            FlagIndex = readint();

            return true;
        }
    }

    /// <summary>
    /// Carries a single bool under the value attribute. It has the same shape as
    /// LegacyTest_SetFlag, apart from its CommandId.
    /// </summary>
    public class LegacyTest_SetAuxFlags : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.SetAuxFlags; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 1; }
        }
        [XmlAttribute(AttributeName = "value")]
        public bool Value { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            Value = readbool();

            return true;
        }
    }

    /// <summary>
    /// Takes two parameters: an integer index, then a bool value.
    /// </summary>
    public class LegacyTest_SetAuxFlag : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.SetAuxFlag; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Control; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 2; }
        }

        [XmlAttribute(AttributeName = "index")]
        public int FlagIndex { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public bool Value { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // The index is read before the value. This order sets the order of the two parameters
            // in a definition.
            FlagIndex = readint();
            Value = readbool();

            return true;
        }
    }

    /// <summary>
    /// A test command that compares the measured value against one number using a comparison kind.
    /// </summary>
    public class LegacyTest_VerifyTestValue : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.VerifyTestValue; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Test; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 2; }
        }

        /// <summary>
        /// The comparison kind is stored as a LegacyTestValueComparison enum under the compare
        /// attribute, written by member name.
        /// </summary>
        [XmlAttribute(AttributeName = "compare")]
        public LegacyTestValueComparison ComparisonType { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public double Value { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // The comparison is read first and the number second. Exchanging these lines would
            // feed the number's text to the comparison reader.
            ComparisonType = readlegacytestvaluecomparison();
            Value = readdouble();

            return true;
        }
    }

    /// <summary>
    /// A test command that holds a lower and an upper bound as doubles.
    /// </summary>
    public class LegacyTest_VerifyTestRange : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.VerifyTestRange; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Test; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 2; }
        }

        [XmlAttribute(AttributeName = "min")]
        public double MinimumValue { get; set; }

        [XmlAttribute(AttributeName = "max")]
        public double MaximumValue { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // The minimum is read before the maximum. Both values are stored exactly as readdouble
            // returns them.
            MinimumValue = readdouble();
            MaximumValue = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Holds a percentage margin and a reference value, both as doubles.
    /// </summary>
    public class LegacyTest_VerifyTestValueAccuracy : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.VerifyTestValueAccuracy; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Test; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 2; }
        }

        [XmlAttribute(AttributeName = "margin")]
        public double PercentMargin { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public double Value { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // The margin comes first and the value second, the reverse of the property order
            // above. A definition must therefore give the margin first.
            PercentMargin = readdouble();
            Value = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Holds a minimum and a maximum read as hex text but stored as ints.
    /// </summary>
    public class LegacyTest_VerifyHexRange : LegacyTestScriptCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get { return LegacyTestCommandId.VerifyHexRange; }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get { return LegacyTestCommandUsage.Test; }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get { return 2; }
        }

        /// <summary>
        /// The bound is kept as an int. XmlSerializer writes it in decimal, so if readhex returns
        /// 255, the min attribute holds 255 rather than the hex text.
        /// </summary>
        [XmlAttribute(AttributeName = "min")]
        public int MinimumValue { get; set; }

        [XmlAttribute(AttributeName = "max")]
        public int MaximumValue { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a)) return false;

            // readhex parses each bound, the minimum first and then the maximum. The parsed values
            // then share the int range and decimal XML form described above.
            MinimumValue = readhex();
            MaximumValue = readhex();

            return true;
        }
    }
}
