namespace EldaRix.Test
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using EldaRix.Collections;
    using EldaRix.EC3;

    #endregion

    #region Executable Units

    /// <summary>
    /// Abstract class that contains a collection of actions to be executed at up to three different 
    /// times; during setup, during test and during cleanup.
    /// </summary>
    [XmlInclude(typeof(TestScriptActionCollection))]
    [XmlInclude(typeof(TestScript))]
    [XmlInclude(typeof(TestScriptGroup))]
    [XmlInclude(typeof(TestScriptItem))]
    public abstract class TestScriptExecutableElement : IStringKeyedObject
    {
        #region Event Declarations

        private IStringKeyedObjectKeyChangeHandler _keyChanged;
        /// <summary>
        /// Notification event for when the item has a change of key.
        /// </summary>
        public event IStringKeyedObjectKeyChangeHandler KeyChanged
        {
            add
            {
                IStringKeyedObjectKeyChangeHandler oldVal;
                // This is a lock-free add. It combines the handler into a snapshot and publishes
                // it only if the field still holds that snapshot. If another thread changed the
                // field in between, it retries with the value that CompareExchange returned, so
                // concurrent subscriptions are never lost.
                IStringKeyedObjectKeyChangeHandler newVal = _keyChanged;
                do
                {
                    oldVal = newVal;
                    IStringKeyedObjectKeyChangeHandler value2 = 
                        (IStringKeyedObjectKeyChangeHandler) Delegate.Combine(oldVal, value);
                    // CompareExchange returns the field's value before the exchange. When that
                    // value equals oldVal, the swap succeeded.
                    newVal = System.Threading.Interlocked.CompareExchange(ref _keyChanged, value2, oldVal);
                } while (newVal != oldVal);
            }
            remove
            {
                IStringKeyedObjectKeyChangeHandler oldVal;
                // This is the same compare-and-swap retry as in add. Removing a handler that is
                // not subscribed leaves the delegate unchanged, so the loop ends after one pass.
                IStringKeyedObjectKeyChangeHandler newVal = _keyChanged;
                do
                {
                    oldVal = newVal;
                    IStringKeyedObjectKeyChangeHandler value2 =
                        (IStringKeyedObjectKeyChangeHandler)Delegate.Remove(oldVal, value);
                    newVal = System.Threading.Interlocked.CompareExchange(ref _keyChanged, value2, oldVal);
                } while (newVal != oldVal);
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the string indexer associated with the procedure.
        /// </summary>
        /// <value> A runtime key to identify an instance of this class. </value> 
        [XmlAttribute("key")]
        public string Key { get; set; }

        #region Automatically Implemented Properties

        /// <summary>
        /// Collection of actions associated with this element
        /// </summary>
        [XmlArray("actions")]
        [XmlArrayItem(Type = typeof(ConnectToControlECUAction)),
         XmlArrayItem(Type = typeof(ConnectToDebugTargetAction)),
         XmlArrayItem(Type = typeof(ConnectToTargetECUAction)),
         XmlArrayItem(Type = typeof(GetECUBillOfMaterialsAction)),
         XmlArrayItem(Type = typeof(GetECUIdentifierAction)),
         XmlArrayItem(Type = typeof(GetECUSerialNumberAction)),
         XmlArrayItem(Type = typeof(SetECUBillOfMaterialsAction)),
         XmlArrayItem(Type = typeof(SetECUSerialNumberAction)),
         XmlArrayItem(Type = typeof(SetIfUnallocatedSerialNumberFromServerAction)),
         XmlArrayItem(Type = typeof(SetIfUnallocatedSerialNumberFromPreAllocListAction)),
         XmlArrayItem(Type = typeof(SetRealtimeClockAction)),
         XmlArrayItem(Type = typeof(SetRealtimeClockCurrentUTCAction)),
         XmlArrayItem(Type = typeof(ConnectPSUAction)),
         XmlArrayItem(Type = typeof(SetPSUOnOffAction)),
         XmlArrayItem(Type = typeof(SetPSUVoltageAction)),
         XmlArrayItem(Type = typeof(SetPSUCurrentLimitAction)),
         XmlArrayItem(Type = typeof(GetPSUMeasuredVoltageAction)),
         XmlArrayItem(Type = typeof(GetPSUMeasuredCurrentAction)),
         XmlArrayItem(Type = typeof(DoSTM32LinkBootProcedureAction)),
         XmlArrayItem(Type = typeof(BootXC2000CANTargetAction)),
         XmlArrayItem(Type = typeof(BootSerialTargetAction)),
         XmlArrayItem(Type = typeof(ShowUserMessageAction)),
         XmlArrayItem(Type = typeof(IfMinTargetCountAction)),
         XmlArrayItem(Type = typeof(SelectTestAction)),
         XmlArrayItem(Type = typeof(DebugLoadTargetObjectFileAction)),
         XmlArrayItem(Type = typeof(DebugResetTargetAction)),
         XmlArrayItem(Type = typeof(DebugRunTargetAction)),
         XmlArrayItem(Type = typeof(DebugStopTargetAction)),
         XmlArrayItem(Type = typeof(DebugEraseXC2000SectorAction)),
         XmlArrayItem(Type = typeof(DebugEraseXC2000PageAction)),
         XmlArrayItem(Type = typeof(DebugWriteXC2000CodeFromHexFileAction)),
         XmlArrayItem(Type = typeof(DebugWriteXC2000CodeFromObjectFileAction)),
         XmlArrayItem(Type = typeof(DebugReadDataToFileAction)),
         XmlArrayItem(Type = typeof(DebugReadByteAction)),
         XmlArrayItem(Type = typeof(DebugRead16BitDataAction)),
         XmlArrayItem(Type = typeof(DebugRead32BitDataAction)),
         XmlArrayItem(Type = typeof(DebugSetCodeBreakpointAction)),
         XmlArrayItem(Type = typeof(DebugRemoveCodeBreakpointAction)),
         XmlArrayItem(Type = typeof(DebugRemoveAllCodeBreakpointsAction)),
         XmlArrayItem(Type = typeof(DebugWaitForBreakpointAction)),
         XmlArrayItem(Type = typeof(DebugRVSUpdateCoverageReportAction)),
         XmlArrayItem(Type = typeof(DoExternalProcessAction)),
         XmlArrayItem(Type = typeof(AbortOnFailureAction)),
         XmlArrayItem(Type = typeof(WaitAction)),
         XmlArrayItem(Type = typeof(TestBaseAction)),
         XmlArrayItem(Type = typeof(TestValueAction)),
         XmlArrayItem(Type = typeof(TestDecimalValueAction)),
         XmlArrayItem(Type = typeof(TestRangeAction)),
         XmlArrayItem(Type = typeof(TestDecimalRangeAction)),
         XmlArrayItem(Type = typeof(TestMarginAction)),
         XmlArrayItem(Type = typeof(TestDecimalMarginAction)),
         XmlArrayItem(Type = typeof(TestTextValueAction)),
         XmlArrayItem(Type = typeof(TestMarginFromPreviousAction)),
         XmlArrayItem(Type = typeof(TestHexValueAction)),
         XmlArrayItem(Type = typeof(TestHexMarginAction)),
         XmlArrayItem(Type = typeof(TestHexRangeAction)),
         XmlArrayItem(Type = typeof(SendCommandAction)),
         XmlArrayItem(Type = typeof(ReadChannelAction)),
         XmlArrayItem(Type = typeof(WaitForChannelInRangeAction)),
         XmlArrayItem(Type = typeof(RetrieveLastIdentifierAction)),
         XmlArrayItem(Type = typeof(SendTableAction)),
         XmlArrayItem(Type = typeof(SendDataFileAction)),
         XmlArrayItem(Type = typeof(SendCodeAction)),
         XmlArrayItem(Type = typeof(SendBoxFileAction)),
         XmlArrayItem(Type = typeof(SendTableValuesAction)),
         XmlArrayItem(Type = typeof(SendValueAction)),
         XmlArrayItem(Type = typeof(UnlockProtectedMemoryAction)),
         XmlArrayItem(Type = typeof(LockProtectedMemoryAction)),
         XmlArrayItem(Type = typeof(TestBitSetAction)),
         XmlArrayItem(Type = typeof(TestBitClearAction)),
         XmlArrayItem(Type = typeof(TestECUHardwareIdAction)),
         XmlArrayItem(Type = typeof(TestECUHardwareIdEitherAction)),
         XmlArrayItem(Type = typeof(SetUseCommsSecurityCodeAction)),
         XmlArrayItem(Type = typeof(AttachECUDataLoggerAction)),
         XmlArrayItem(Type = typeof(DetachECUDataLoggerAction)),
         XmlArrayItem(Type = typeof(StartECUDataLoggerAction)),
         XmlArrayItem(Type = typeof(StopECUDataLoggerAction)),
         XmlArrayItem(Type = typeof(StartErasingECUDataLoggerAction)),
         XmlArrayItem(Type = typeof(CompleteErasingECUDataLoggerAction)),
         XmlArrayItem(Type = typeof(LoadECULoggerSessionHeadersAction)),
         XmlArrayItem(Type = typeof(LoadECULoggedDataFastCANAction)),
         XmlArrayItem(Type = typeof(SetAceLinkLowRateMessageAction)),
         XmlArrayItem(Type = typeof(SetAceLinkHighRateMessageAction)),
         XmlArrayItem(Type = typeof(SetAceLinkAsynchronousMessageAction)),
         XmlArrayItem(Type = typeof(GetAceLinkIncomingMessageValueAction)),
         XmlArrayItem(Type = typeof(StartAceLinkSimulatorAction)),
         XmlArrayItem(Type = typeof(StopAceLinkSimulatorAction)),
         XmlArrayItem(Type = typeof(SendAceLinkAsynchronousMessageAction)),
         XmlArrayItem(Type = typeof(GetAceLinkTotalIncomingMessageCountAction)),
         XmlArrayItem(Type = typeof(GetAceLinkGoodIncomingMessageCountAction)),
         XmlArrayItem(Type = typeof(GetAceLinkBadIncomingMessageCountAction)),
         XmlArrayItem(Type = typeof(AskUserForNumberOfTargetsAction)),
         XmlArrayItem(Type = typeof(AskUserForAllTargetSerialNumbersAction)),
         XmlArrayItem(Type = typeof(DebugReadASCIIAction))]
        public SerializableLinkedList<TestScriptAction> Actions { get; set; }

        #endregion

        /// <summary>
        /// The test script element constructor.
        /// </summary>
        public TestScriptExecutableElement()
        {
            // A deserialized element keeps this empty list when its XML has no actions element, so
            // iterating Actions after reading does not hit null.
            Actions = new SerializableLinkedList<TestScriptAction>();
        }

        /// <summary>
        /// Performs a post-read operation on the Script object. 
        /// </summary>
        /// <param name="script"> The object from which to perform the post-read operation. </param>
        public virtual void PostRead(TestScript script)
        {
            // Each action receives the root script, not this element, so actions inside groups and
            // items are bound to the top-level TestScript.
            foreach (TestScriptAction action in this.Actions)
            {
                action.PostRead(script);
            }
        }
    }
    #endregion

    /// <summary>
    /// Contains a collection of actions to be executed at a point in the test execution. Used for 
    /// test setup or cleanup. Also used by groups and items.
    /// </summary>
    public class TestScriptActionCollection : TestScriptExecutableElement
    {
        /// <summary>
        /// Executes each action in the test script element against the given test item. Uses the
        /// parent test procedure for context.
        /// </summary>
        /// <param name="procedure"> Test procedure of the test. </param>
        /// <param name="item"> Test item of the test. </param>
        /// <param name="context">Information associated with the current stage in this run.</param>
        public void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            foreach (TestScriptAction action in this.Actions)
            {
                action.Execute(procedure, item, context);
                // Actions may change which test item is current, so each later action runs against
                // the procedure's item at that moment, not the item passed in.
                item = procedure.CurrentTestItem;
            }
        }
    }

    #region Test Scripts

    /// <summary>
    /// Contains a definition to run a test against an ECU.
    /// </summary>
    [XmlRoot("testScript")]
    public class TestScript : TestScriptExecutableElement
    {
        #region Automatically Implemented Properties

        /// <summary>
        /// Value that indicates whether this test script is a cleanup script.
        /// </summary>
        [XmlIgnore]
        public bool IsCleanupScript { get; protected set; }

        /// <summary> Full path of the SendTable action 'FileName' parameter associated with the 
        /// outer test procedure for the cleanup procedure (the test system only supplies a table if one was requested 
        /// by the test script which failed). </summary>
        [XmlIgnore]
        public string SendTableSourcePath { get; set; }

        /// <summary> Full path of the SendDataFile action 'FileName' parameter associated with the 
        /// outer test procedure for the cleanup procedure (the test system only supplies a file if one was requested 
        /// by the test script which failed). </summary>
        [XmlIgnore]
        public string SendDataFileSourcePath { get; set; }

        /// <summary> Full path of the SendCode action 'FileName' parameter associated with the 
        /// outer test procedure for the cleanup procedure (the test system only supplies a file if one was requested 
        /// by the test script which failed). </summary>
        [XmlIgnore]
        public string SendCodeFileSourcePath { get; set; }

        /// <summary> Full path of the SendBoxFile action 'FileName' parameter associated with the 
        /// outer test procedure for the cleanup procedure (the test system only supplies a file if one was requested 
        /// by the test script which failed). </summary>
        [XmlIgnore]
        public string SendBoxFileSourcePath { get; set; }

        /// <summary> Full path of the SendOutputFileAction 'FileName' parameter associated with the 
        /// outer test procedure for the cleanup procedure (the test system only supplies a file if one was requested 
        /// by the test script which failed). </summary>
        [XmlIgnore]
        public string SendOutputFileSourcePath { get; set; }

        /// <summary>
        /// Indicates that this test script is not to be executed against an ECU.
        /// </summary>
        [XmlAttribute("istargetless")]
        public bool IsTargetless { get; set; }

        /// <summary>
        /// Indicates that this test script should save a instance of itself to the Log folder.
        /// </summary>
        [XmlAttribute("savelocal")]
        public bool SaveLocal { get; set; }

        /// <summary>
        /// Indicates that this test script should save a copy of itself to the History folder. Effective
        /// only when the C&amp;I system is run in centralized mode.
        /// </summary>
        [XmlAttribute("savecentral")]
        public bool SaveCentral { get; set; }

        /// <summary>
        /// Indicates the run mode of this test script.
        /// </summary>
        [XmlAttribute("runmode")]
        public TestScriptRunMode RunMode { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of runs
        /// </summary>
        [XmlAttribute("maxruns")]
        public int MaximumRuns { get; set; }

        /// <summary>
        /// Gets or sets whether the wrapping script should create a log, if that facility is available.
        /// </summary>
        [XmlAttribute("createlog")]
        public bool CreateLog { get; set; }

        /// <summary>
        /// Path of this test script.
        /// </summary>
        [XmlAttribute("path")]
        public string Path { get; set; }

        /// <summary>
        /// Version of the test script schema.
        /// </summary>
        [XmlAttribute("version")]
        public int Version { get; set; }

        /// <summary>
        /// Short description of test being performed.
        /// </summary>
        [XmlElement("Title")]
        public string Title { get; set; }

        /// <summary>
        /// Longer description of test being performed.
        /// </summary>
        [XmlElement("Description")]
        public string Description { get; set; }

        /// <summary>
        /// A collection of child test script definition files included this test script definition.
        /// </summary>
        [XmlArray("includes")]
        [XmlArrayItem("include")]
        public SerializableLinkedList<string> IncludeFiles { get; set; }

        /// <summary>
        /// A string representing the key type for this C&amp;I system.
        /// </summary>
        public static string HostApp { get; set; }

        /// <summary>
        /// A string representing the version of the host application
        /// </summary>
        public static string HostAppVersion { get; set; }

        /// <summary>
        /// Collection of defined EC-3 commands for this test script.
        /// </summary>
        [XmlArray("commands")]
        [XmlArrayItem("command")]
        public KeyedList<Ec3CommandFunction> Commands { get; set; }

        /// <summary>
        /// First level test script group contained in this test script.
        /// </summary>
        [XmlArray("groups")]
        [XmlArrayItem("group")]
        public SerializableLinkedList<TestScriptGroup> Groups { get; set; }

        /// <summary>
        /// Gets or sets the test setup procedure
        /// </summary>
        [XmlElement("init")]
        public TestScriptActionCollection Initialization { get; set; }
        #endregion

        /// <summary>
        /// The test script constructor
        /// </summary>
        public TestScript()
        {
            IsTargetless = false;
            // Commands and Groups are created here so that CreateNewCleanupScript and PostRead can
            // add to them or iterate them without null checks. XML that lacks these elements
            // leaves these defaults in place.
            Commands = new KeyedList<Ec3CommandFunction>();
            Groups = new SerializableLinkedList<TestScriptGroup>();
            IsCleanupScript = false;
            // Both save flags default to true, so a script saves unless its XML explicitly sets
            // savelocal or savecentral to false.
            SaveLocal = true;
            SaveCentral = true;
        }

        /// <summary>
        /// Performs a post-read operation on this Script object. 
        /// </summary>
        public void PostRead()
        {
            // Commands is synchronized before any group or action PostRead runs. The actions read
            // afterwards may look up commands by key, and this way they see a consistent list.
            if (this.Commands != null)
            {
                this.Commands.Synchronize();
            }
            // Groups are visited before the script's own actions. A null Groups list, which can
            // come from XML with no groups element, would throw here.
            foreach (TestScriptGroup group in this.Groups)
            {
                group.PostRead(this);
            }
            // The script passes itself, so every action below it, including those in groups and
            // items, ends up bound to this same root script.
            base.PostRead(this);
        }

        /// <summary>
        /// Creates a new cleanup script for the specified (presumably this) test script.
        /// </summary>
        /// <returns>A new test script which is a cleanup script. For the current test script.</returns>
        public TestScript CreateNewCleanupScript()
        {
            // The cleanup script starts with no actions, groups or Initialization. Callers must
            // add those. Only the command definitions and the source paths are carried over.
            TestScript cleanupScript = new TestScript();

            cleanupScript.IsCleanupScript = true;

            // The command objects are shared by reference with this script rather than cloned, so
            // changing one affects both scripts.
            foreach (Ec3CommandFunction c in Commands)
            {
                cleanupScript.Commands.AddLast(c);
            }

            // These paths are set at run time and are never serialized, so they must be copied
            // across by hand. Otherwise a cleanup SendTable, SendDataFile, SendCode, SendBoxFile
            // or output action would have no file to resend.
            cleanupScript.SendBoxFileSourcePath = this.SendBoxFileSourcePath;
            cleanupScript.SendDataFileSourcePath = this.SendDataFileSourcePath;
            cleanupScript.SendTableSourcePath = this.SendTableSourcePath;
            cleanupScript.SendCodeFileSourcePath = this.SendCodeFileSourcePath;
            cleanupScript.SendOutputFileSourcePath = this.SendOutputFileSourcePath;

            return cleanupScript;
        }

        /// <summary>
        /// Adds an action to the last position of the environmental actions
        /// </summary>
        /// <param name="action"> The action to be added to the list. </param>
        public void AddActionLast(TestScriptAction action)
        {
            // A null action is silently ignored rather than rejected, so callers get no signal
            // that nothing was added.
            if (action == null)
            {
                return;
            }
            // Script is set before the action is inserted. This way the action is already bound to
            // its script when it is added, instead of waiting for PostRead to bind it.
            action.Script = this;
            this.Actions.AddLast(action);
        }

        /// <summary>
        /// Adds an action to the first position of the environmental actions
        /// </summary>
        /// <param name="action"> The action to be added to the list. </param>
        public void AddActionFirst(TestScriptAction action)
        {
            // A null action is ignored here too, the same way as in AddActionLast.
            if (action == null)
            {
                return;
            }
            action.Script = this;
            // Adding at the front makes this action run before everything already in the list.
            // Calling this repeatedly therefore gives reverse order of addition.
            this.Actions.AddFirst(action);
        }

        /// <summary>
        /// Synchronizes the actions with the group or test elements to which they belong.
        /// </summary>
        public void SynchronizeActions()
        {
            // Actions before the first SelectTestAction keep a null TestItemKey. Each
            // SelectTestAction switches the key for itself and every action after it until the
            // next one. For example, with actions A, Select("X"), B, Select("Y"), C, the keys are
            // null, X, X, Y, Y.
            string key = null;
            for (LinkedListNode<TestScriptAction> node = this.Actions.First; node != null; node = node.Next)
            {
                // The test and the cast go together. Because "as" gives null for any other type,
                // the cast only runs once the "is" check has passed.
                if (node.Value is SelectTestAction)
                {
                    key = (node.Value as SelectTestAction).Key;
                }
                // This is assigned on every node, including the SelectTestAction nodes, so a key
                // left over from an earlier synchronization is always overwritten.
                node.Value.TestItemKey = key;
            }
        }

        /// <summary>
        /// Determines whether the TestScript contains any actions of the given type.
        /// </summary>
        /// <typeparam name="T"> The type of element being searched for. </typeparam>
        /// <returns> True if the Test Script contains an action of the given type (
        /// including any derived), false otherwise. </returns>
        public bool ContainsActionOfType<T>() where T : TestScriptAction
        {
            // The check for "is T" also matches subclasses of T. Count() walks the whole list,
            // whereas Any() would stop at the first match.
            IEnumerable<TestScriptAction> clean = Actions.Cast<TestScriptAction>().Where(e => e is T);
            if (clean.Count() == 0)
            {
                return false;
            }
            return true;
        }
    }

    #endregion

    #region Test Script Items

    /// <summary>
    /// An independent, executable item containing Test Script Actions.
    /// </summary>
    [XmlRoot("testScriptItem")]
    public class TestScriptItem : TestScriptExecutableElement
    {
        #region Automatically Implemented Properties
        /// <summary>
        /// Gets the test script that this test item belongs to.
        /// </summary>
        [XmlIgnore]
        public TestScript Script { get; protected set; }

        /// <summary>
        /// Current item title.
        /// </summary>
        [XmlAttribute("title")]
        public string Title { get; set; }

        /// <summary>
        /// Expected result of the test item.
        /// </summary>
        [XmlAttribute("expectedresult")]
        public string ExpectedResult { get; set; }

        /// <summary>
        /// Gets or sets the item's correlation tag.
        /// </summary>
        [XmlElement("Tag")]
        public string Tag { get; set; }
        #endregion

        /// <summary>
        /// Performs a post-read operation on the Script object. 
        /// </summary>
        /// <param name="script"> The object from which to perform the post-read operation. </param>
        public override void PostRead(TestScript script)
        {
            // The script is assigned before the base PostRead runs, so the item is already bound
            // when its actions are processed.
            Script = script;
            base.PostRead(script);
        }
    }

    /// <summary>
    /// Contains the setup before the actual execution of the tests.
    /// </summary>
    public class TestScriptSetup : TestScriptExecutableElement
    {

    }

    /// <summary>
    /// Logical grouping of the test script items
    /// </summary>
    [XmlRoot("testScriptGroup")]
    public class TestScriptGroup : TestScriptExecutableElement
    {
        /// <summary>
        /// Gets the title of this group item
        /// </summary>
        [XmlAttribute("title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets the test script that this group belongs to.
        /// </summary>
        [XmlIgnore]
        public TestScript Script { get; protected set; }

        /// <summary>
        /// Contains a collection of items in this group. The items are then represented within the
        /// scripts as Test Script Actions
        /// </summary>
        [XmlArray("items"), XmlArrayItem("item")]
        public SerializableLinkedList<TestScriptItem> Items;

        /// <summary>
        /// Performs a post-read operation on the test group 
        /// </summary>
        /// <param name="script"> Script to gain information from. </param>
        public override void PostRead(TestScript script)
        {
            // The group's own actions are post-read before its items. Items is a public field that
            // is not created in a constructor, so it can be null when the XML has no items
            // element. The null check returns early in that case.
            this.Script = script;
            base.PostRead(script);
            if (this.Items == null)
            {
                return;
            }
            foreach (TestScriptItem item in this.Items)
            {
                item.PostRead(script);
            }
        }
    }
    #endregion

    #region Action Exception
    /// <summary>
    /// Indication that an action had aborted all of the tests
    /// </summary>
    public class TestScriptActionException : TestAbortException
    {
        /// <summary>
        /// Action that threw the exception
        /// </summary>
        public readonly TestScriptAction Action;

        /// <summary>
        /// Item the test was performed on
        /// </summary>
        public readonly TestItem Item;

        /// <summary>
        /// Reason for the test system to be aborted
        /// </summary>
        public readonly string Reason;

        /// <summary>
        /// Returns the error description of the exception
        /// </summary>
        public override string Message
        {
            get
            {
                StringBuilder description = new StringBuilder();
                // Action must not be null. The constructor does not check it, so a null Action
                // makes reading Message throw a NullReferenceException.
                description.Append(Action.GetType().Name);
                description.Append(" triggered abort");

                // Item is optional. Aborts raised outside any test item leave out the item clause.
                if (Item != null)
                {
                    description.Append(" when processing test item ");
                    description.Append(Item.Key);
                }

                // The two line breaks leave a blank line between the summary and the reason text.
                // The result looks like "SendCommandAction triggered abort when processing test
                // item K", then a blank line, then "Reason: ...".
                description.AppendLine();
                description.AppendLine();
                description.Append("Reason: ");
                description.Append(Reason);

                return description.ToString();
            }
        }

        /// <summary>
        /// Instantiates a new exception, including which action was being performed and 
        /// the test item. 
        /// </summary>
        /// <param name="action">Action being performed.</param>
        /// <param name="item">Test item the action was being performed against.</param>
        /// <param name="message">Message which describes the action</param>
       public TestScriptActionException(TestScriptAction action, TestItem item, string message)
        {
            // Only the three fields are stored. The message is not passed to the base exception,
            // so Message is built from these fields on each read.
            Action = action;
            Item = item;
            Reason = message;
        }
    }
    #endregion
}
