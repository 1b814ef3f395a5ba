using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;



using System.Diagnostics;



using System.Security.Cryptography;
using EldaRix.Profiles;
using EldaRix.Test.Script;
using EldaRix.Collections;
using EldaRix.Test.Equipment;
using EldaRix.TextFile;
using EldaRix.TextFile.IntelHex;
using EldaRix.EC3.Data;
using EldaRix.Data;
using EldaRix.IO;
using EldaRix.Logging.Onboard;
using EldaRix.Office.Word;
using EldaRix.Logging;
using EldaRix.IO.CAN;
using EldaRix.Identifiers;
using EldaRix.IO.Serial;
using EldaRix.EC3;
using EldaRix.IO.USB;
using MCDIResult = EldaRix.IO.Debug.MCDI.Result;

namespace EldaRix.Test
{
    /// <summary>
    /// XmlSerializer writes only the public members without XmlIgnore; handlers, equipment, the
    /// context, the script and every non-public field are not stored, and PostRead has to run on a
    /// loaded record to give each group its Parent again.
    /// </summary>
    [XmlRoot("testProcedure")]
    public class TestProcedure
    {
        #region setup

        /// <summary>
        /// Outcome of BootXC2000CANTarget; Done means a step succeeded, and each step helper
        /// returns its own failure value so the sequence stops at the first one and reports why.
        /// </summary>
        public enum RebootOverCANResult
        {
            Done,
            InternalError,
            BaudRateSetFail,
            BadCPUAck,
            NoCPUAck,
            MessagesOutOfSeq,
            AddressInvalid,
            CodeLineLengthInvalid,
            BufferOverflow,
            FlashWriteBoundaryViolation,
            ChecksumFail,
            CRCFail,
            FlashError,
            UnknownError,
            BootLoaderTimeout,
            BootLoaderCodeLineTimeout,
            BootLoaderFileError,
            BootBlockFileError,
            NoUSBInterface
        }

        /// <summary>
        /// Message identifiers passed as the second argument to every boot transmit and boot
        /// receive call on the USB-CAN device; setupusbinterfaceforcanreboot registers both before
        /// any boot frame is sent.
        /// </summary>
        private const int m_boottx = 7;
        private const int m_bootrx = 8;


        /// <summary>
        /// Required: construct throws on null or empty, and GetSHA256 and copyFrom carry it into
        /// the digest and the subset copy.
        /// </summary>
        [XmlAttribute("key")]
        public string Key =null;

        /// <summary>
        /// Overall result, moved only by SetCurrentTestStatus, setaborted, setstopped, Clear and
        /// copyFrom; Aborted stays once reached, Fail overrides Pass, and Pass is taken only from
        /// None or Pending.
        /// </summary>
        [XmlAttribute("result")]
        public TestFunctionStatus Status { get; set; }

        /// <summary>
        /// Script version text, filled by fromscript; procedures built from a bare key leave it
        /// null, which StrikeThoughVersion shows as a dash.
        /// </summary>
        [XmlAttribute("scriptvers")]
        public string Version { get; set; }

        /// <summary>
        /// Base64 text of the SHA-256 digest from GetSHA256, written by CalculateCRC; IsCorrectCRC
        /// recomputes it, so changing any hashed field after CalculateCRC makes the check fail
        /// until CalculateCRC runs again.
        /// </summary>
        [XmlElement("CRC")]
        public string CRC { get; set; }

        [XmlElement("Script")]
        public TestProcedureScriptRecord ScriptRecord { get; set; }

        [XmlElement("Username")]
        public string Username { get; set; }

        /// <summary>
        /// Only Clear with clearhistory resets these three counters to zero; copyFrom derives the
        /// pass and fail counts from the items it copies.
        /// </summary>
        [XmlElement("NumberRuns")]
        public int NumberRuns { get; set; }

        [XmlElement("ItemTotalPassCount")]
        public int PassedItemCount { get; set; }

        [XmlElement("ItemTotalFailCount")]
        public int FailedItemCount { get; set; }

        [XmlElement("AbortMessage")]
        public string AbortMessage { get; set; }

        /// <summary>
        /// Starts at zero in construct, is copied by copyFrom and is part of the digest.
        /// </summary>
        [XmlElement("PurchaseOrderNumber")]
        public int PurchaseOrderNumber { get; set; }

        /// <summary>
        /// One entry per key, filled by StoreVariable, which updates the value of an existing entry
        /// rather than adding a second; only Clear with clearinit empties it.
        /// </summary>
        [XmlArray("StoredVariables")]
        [XmlArrayItem("Variable")]
        public SerializableLinkedList<TestScriptParameter> StoredVariables { get; set; }


        /// <summary>
        /// Template the run executes; the execute methods throw without it. It is not serialized,
        /// so a loaded record has no script until one is assigned.
        /// </summary>
        [XmlIgnore]
        public TestScript Script = null;

        /// <summary>
        /// Reset to null by Clear.
        /// </summary>
        [XmlIgnore]
        public IntelHexDocument HexBuffer = null;

        /// <summary>
        /// Built from Script when the init or main phase starts, then run and dropped by
        /// executecleanupscript.
        /// </summary>
        [XmlIgnore]
        public TestScript CleanupScript = null;

        /// <summary>
        /// Starts at 1 in construct and in Clear with clearinit, and is copied by copyFrom.
        /// </summary>
        [XmlIgnore]
        public int NumberOfTargets;

        /// <summary>
        /// Group that NewItem falls back to when no group key is given; NewGroup and SelectTest
        /// move it, and Clear sets it back to null.
        /// </summary>
        protected TestGroup m_currentgroup = null;

        [XmlElement("InitialRunTime")]
        public DateTime InitialRunTime { get; set; }

        /// <summary>
        /// Ordered list of groups, in script order after fromscript; NewGroup can insert at a
        /// chosen point, and every flattening (ItemKeys, AllItems, the digest) follows this order.
        /// </summary>
        [XmlArray("groups")]
        [XmlArrayItem("group")]
        public KeyedList<TestGroup> Groups { get; set; }

        /// <summary>
        /// Cleared only with clearinit and hashed in list order.
        /// </summary>
        [XmlArray("unitManualIdNumbers")]
        [XmlArrayItem("unitManualIdNumber")]
        public SerializableLinkedList<int> UnitManualIdNumbers { get; set; }

        /// <summary>
        /// Filled through AddTargetSerialNumber, which keeps number and target pairs unique;
        /// cleared only by Clear with clearinit.
        /// </summary>
        [XmlArray("unitSerialNumbers")]
        [XmlArrayItem("unitSerialNumber")]
        public SerializableLinkedList<TestSerialNumberRecord> SerialNumbers { get; set; }

        /// <summary>
        /// Every connected instrument under its key; GetTestEquipment looks up the upper-cased key
        /// and then the aliases. Clear keeps entries flagged OnInitialization unless clearinit is
        /// set.
        /// </summary>
        [XmlIgnore]
        public KeyedList<TestEquipment> Equipment = null;

        /// <summary>
        /// Context passed to every script action; its Item is the selected test that the status and
        /// result setters act on. construct and Clear replace it with a new one bound to this
        /// procedure.
        /// </summary>
        [XmlIgnore]
        public TestContext CurrentContext { get; protected set; }

        /// <summary>
        /// Version for display, with a dash when none is set.
        /// </summary>
        [XmlIgnore]
        public string StrikeThoughVersion
        {
            get
            {
                if (string.IsNullOrEmpty(Version))
                    return "-";
                return Version;
            }
        }

        [XmlIgnore]
        public string[] ItemKeys
        {
            get
            {
                // Two passes over the groups: the first counts all items so the array has the
                // exact size, the second fills it with item keys in group then item order. With
                // groups of 3 and 2 items the result has 5 keys, the first three from the first
                // group.
                int count = 0;

                var gnode = Groups.First;
                while (gnode != null)
                {
                    count += gnode.Value.Items.Count;
                    gnode = gnode.Next;
                }

                string[] returnstring = new string[count];
                count = 0;

                gnode = Groups.First;
                while (gnode != null)
                {
                    var tnode = gnode.Value.Items.First;
                    while (tnode != null)
                    {
                        returnstring[count++] = tnode.Value.Key;

                        tnode = tnode.Next;
                    }

                    gnode = gnode.Next;
                }

                return returnstring;
            }
        }

        [XmlIgnore]
        public LinkedList<TestItem> AllItems
        {
            get
            {
                // A new list is built on every read, so changing it leaves the groups alone; items
                // keep group then item order, which GetSHA256 depends on for a repeatable digest.
                LinkedList<TestItem> items = new LinkedList<TestItem>();

                var gnode = Groups.First;
                while (gnode != null)
                {
                    var tnode = gnode.Value.Items.First;
                    while (tnode != null)
                    {
                        items.AddLast(tnode.Value);

                        tnode = tnode.Next;
                    }

                    gnode = gnode.Next;
                }

                return items;
            }
        }

        /// <summary>
        /// Console created by construct; Clear does not replace it.
        /// </summary>
        [XmlIgnore]
        public TestConsole Out { get; set; }

        /// <summary>
        /// Recreated empty by construct and Clear.
        /// </summary>
        [XmlIgnore]
        public LinkedList<string> ZipOutputFiles { get; set; }

        /// <summary>
        /// Backing delegates for the events below; the add and remove accessors replace each one as
        /// a whole, and the On and Notify methods read them, doing nothing while a field is null.
        /// </summary>
        private TestProgressDelegate progress_handler = null;
        private TestCompleteDelegate complete_handler = null;
        private TestSelectedDelegate selected_handler = null;
        private TestSelectedDelegate failure_handler = null;

        private TestSelectedDelegate updated_handler = null;
        private TestNewGroupDelegate newgroup_handler = null;
        private TestSelectedDelegate newtest_handler = null;

        /// <summary>
        /// Raised through OnTestProgress, NotifyTestProgress, WaitForTime, the transfer and boot
        /// helpers and the transaction progress handler; total and current are in whatever units
        /// the caller uses, such as bytes, attempts or milliseconds.
        /// </summary>
        public event TestProgressDelegate TestProgress
        {
            add
            {
                TestProgressDelegate oldhandler;
                TestProgressDelegate newhandler;

                do
                {
                    // Compare-and-swap loop: read the current delegate, build the combined one,
                    // and store it only if the field still holds what was read; if another thread
                    // changed it in between, the loop retries, so no subscription is lost. Every
                    // accessor below uses the same pattern.
                    oldhandler = progress_handler;
                    newhandler = (TestProgressDelegate)Delegate.Combine(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref progress_handler, newhandler, oldhandler));
            }
            remove
            {
                TestProgressDelegate oldhandler;
                TestProgressDelegate newhandler;

                do
                {
                    oldhandler = progress_handler;
                    // Delegate.Remove gives null when the last handler goes, which turns the raise
                    // methods back into no-ops.
                    newhandler = (TestProgressDelegate)Delegate.Remove(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref progress_handler, newhandler, oldhandler));
            }
        }

        /// <summary>
        /// Raised only by the base Run(variantkey).
        /// </summary>
        public event TestCompleteDelegate TestComplete
        {
            add
            {
                TestCompleteDelegate oldhandler;
                TestCompleteDelegate newhandler;

                do
                {
                    oldhandler = complete_handler;
                    newhandler = (TestCompleteDelegate)Delegate.Combine(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref complete_handler, newhandler, oldhandler));
            }
            remove
            {
                TestCompleteDelegate oldhandler;
                TestCompleteDelegate newhandler;

                do
                {
                    oldhandler = complete_handler;
                    newhandler = (TestCompleteDelegate)Delegate.Remove(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref complete_handler, newhandler, oldhandler));
            }
        }

        /// <summary>
        /// Raised by SelectTest after the chosen item becomes current and is marked Pending.
        /// </summary>
        public event TestSelectedDelegate TestSelected
        {
            add
            {
                TestSelectedDelegate oldhandler;
                TestSelectedDelegate newhandler;

                do
                {
                    oldhandler = selected_handler;
                    newhandler = (TestSelectedDelegate)Delegate.Combine(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref selected_handler, newhandler, oldhandler));
            }
            remove
            {
                TestSelectedDelegate oldhandler;
                TestSelectedDelegate newhandler;

                do
                {
                    oldhandler = selected_handler;
                    newhandler = (TestSelectedDelegate)Delegate.Remove(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref selected_handler, newhandler, oldhandler));
            }
        }

        /// <summary>
        /// Raised by SetCurrentTestStatus when a Fail arrives while the overall Status is not yet
        /// Fail and an item is selected, so normally once per run until Clear resets Status.
        /// </summary>
        public event TestSelectedDelegate TestFirstFailure
        {
            add
            {
                TestSelectedDelegate oldhandler;
                TestSelectedDelegate newhandler;

                do
                {
                    oldhandler = failure_handler;
                    newhandler = (TestSelectedDelegate)Delegate.Combine(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref failure_handler, newhandler, oldhandler));
            }
            remove
            {
                TestSelectedDelegate oldhandler;
                TestSelectedDelegate newhandler;

                do
                {
                    oldhandler = failure_handler;
                    newhandler = (TestSelectedDelegate)Delegate.Remove(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref failure_handler, newhandler, oldhandler));
            }
        }

        /// <summary>
        /// Raised through NotifyTestUpdated and NotifyCurrentTestUpdated; NewItem uses the latter
        /// when an item that already exists is declared again.
        /// </summary>
        public event TestSelectedDelegate TestUpdated
        {
            add
            {
                TestSelectedDelegate oldhandler;
                TestSelectedDelegate newhandler;

                do
                {
                    oldhandler = updated_handler;
                    newhandler = (TestSelectedDelegate)Delegate.Combine(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref updated_handler, newhandler, oldhandler));
            }
            remove
            {
                TestSelectedDelegate oldhandler;
                TestSelectedDelegate newhandler;

                do
                {
                    oldhandler = updated_handler;
                    newhandler = (TestSelectedDelegate)Delegate.Remove(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref updated_handler, newhandler, oldhandler));
            }
        }

        /// <summary>
        /// Raised only through NotifyNewGroup, which ignores a null group; NewGroup itself does not
        /// raise it.
        /// </summary>
        public event TestNewGroupDelegate TestNewGroup
        {
            add
            {
                TestNewGroupDelegate oldhandler;
                TestNewGroupDelegate newhandler;

                do
                {
                    oldhandler = newgroup_handler;
                    newhandler = (TestNewGroupDelegate)Delegate.Combine(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref newgroup_handler, newhandler, oldhandler));
            }
            remove
            {
                TestNewGroupDelegate oldhandler;
                TestNewGroupDelegate newhandler;

                do
                {
                    oldhandler = newgroup_handler;
                    newhandler = (TestNewGroupDelegate)Delegate.Remove(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref newgroup_handler, newhandler, oldhandler));
            }
        }

        /// <summary>
        /// Raised by NewItem for each item it creates, before that item is selected.
        /// </summary>
        public event TestSelectedDelegate TestNewItem
        {
            add
            {
                TestSelectedDelegate oldhandler;
                TestSelectedDelegate newhandler;

                do
                {
                    oldhandler = newtest_handler;
                    newhandler = (TestSelectedDelegate)Delegate.Combine(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref newtest_handler, newhandler, oldhandler));
            }
            remove
            {
                TestSelectedDelegate oldhandler;
                TestSelectedDelegate newhandler;

                do
                {
                    oldhandler = newtest_handler;
                    newhandler = (TestSelectedDelegate)Delegate.Remove(oldhandler, value);
                }
                while (oldhandler != System.Threading.Interlocked.CompareExchange(ref newtest_handler, newhandler, oldhandler));
            }
        }

        /// <summary>
        /// Protected raise helpers; each checks for subscribers first, so raising with none
        /// attached does nothing.
        /// </summary>
        protected void OnTestProgress(string activity, double total, double current)
        {
            if (progress_handler != null)
                progress_handler(activity, total, current);
        }

        protected void OnTestComplete()
        {
            if (complete_handler != null)
                complete_handler();
        }

        protected void OnTestSelected(TestItem ti)
        {
            if (selected_handler != null)
                selected_handler(ti);
        }

        protected void OnTestFirstFailure(TestItem ti)
        {
            if (failure_handler != null)
                failure_handler(ti);
        }

        /// <summary>
        /// Lets callers report a change to any item, selected or not.
        /// </summary>
        public void NotifyTestUpdated(TestItem ti)
        {
            if (updated_handler != null)
                updated_handler(ti);
        }

        public void NotifyCurrentTestUpdated()
        {
            // Skipped when no item is selected, so subscribers never receive null.
            if (updated_handler != null && CurrentContext.Item != null)
                updated_handler(CurrentContext.Item);
        }

        public void NotifyNewGroup(TestGroup g)
        {
            // Null groups and items are dropped here rather than passed on to subscribers.
            if (newgroup_handler != null && g != null) newgroup_handler(g);
        }

        public void NotifyNewTest(TestItem i)
        {
            if (newtest_handler != null && i != null) newtest_handler(i);
        }

        public void NotifyTestProgress(string activity, double total, double current)
        {
            if (progress_handler != null) progress_handler(activity, total, current);
        }

        /// <summary>
        /// Host-supplied callbacks for asking the user for input; they stay null until assigned and
        /// are not serialized.
        /// </summary>
        [XmlIgnore]
        public GetIntegerFromUserDelegate GetIntegerFromUser
        {
            get;
            set;
        }

        [XmlIgnore]
        public GetStringFromUserDelegate GetStringFromUser
        {
            get;
            set;
        }

        [XmlIgnore]
        public SimpleMessageBoxDelegate SimpleMessageBox
        {
            get;
            set;
        }

        [XmlIgnore]
        public GetSelectionFromUserDelegate GetSelectionFromUser
        {
            get;
            set;
        }

        [XmlIgnore]
        public GetMultiSelectionFromUserDelegate GetMultiSelectionFromUser
        {
            get;
            set;
        }

        [XmlIgnore]
        public GetUserSelectFile GetFileFromUser
        {
            get;
            set;
        }

        /// <summary>
        /// Cleared by construct and Clear, together with FinalPassMessageFlash.
        /// </summary>
        [XmlIgnore]
        public string FinalPassMessage { get; set; }

        [XmlIgnore]
        public bool FinalPassMessageFlash { get; set; }

        [XmlIgnore]
        public LinkedList<string> GeneratedFileList { get; protected set; }

        /// <summary>
        /// Report documents by name, recreated empty by construct and Clear.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, WordDocument> Reports { get; protected set; }
        

        /// <summary>
        /// Leaves every collection, the context and the console null; a derived type must call
        /// construct or fromscript before running anything.
        /// </summary>
        protected TestProcedure()
        {
        }

        /// <summary>
        /// Creates an empty procedure with no script; the key must be non-empty.
        /// </summary>
        public TestProcedure(string key)
        {

            construct(key);
        }

        /// <summary>
        /// Builds the procedure from a script that is already loaded; the template's PostRead is
        /// not called here, unlike in the Uri constructor.
        /// </summary>
        public TestProcedure(TestScript template)
        {
            fromscript(template);
        }

        public TestProcedure(Uri scripturl)
        {
            // Only the Uri's LocalPath is passed to TestScript.Load, and a null result means the
            // file or one of its includes could not be read.
            TestScript template = TestScript.Load(scripturl.LocalPath);

            if (template == null) throw new Exception("TestProcedure() - Test-script filename is invalid, file is badly formed or one of the included files is invalid or badly formed.");

            // PostRead runs on the template before fromscript reads its key, version and groups.
            template.PostRead();

            fromscript(template);
        }

        protected void construct(string key)
        {
            // Null or empty keys throw before any field is set.
            if (key == null || key == "") throw new Exception("TestProcedure() - Key required.");

            Key = key;
            Groups = new KeyedList<TestGroup>();
            Equipment = new KeyedList<TestEquipment>();
            UnitManualIdNumbers = new SerializableLinkedList<int>();
            SerialNumbers = new SerializableLinkedList<TestSerialNumberRecord>();
            // A new procedure assumes one target unit until a script or Clear changes it.
            NumberOfTargets = 1;
            PurchaseOrderNumber = 0;
            CurrentContext = new TestContext(this);
            Out = new TestConsole();
            ZipOutputFiles = new LinkedList<string>();
            GeneratedFileList = new LinkedList<string>();
            StoredVariables = new SerializableLinkedList<TestScriptParameter>();
            Reports = new Dictionary<string, WordDocument>();
            FinalPassMessage = null;
            FinalPassMessageFlash = false;
        }

        protected void fromscript(TestScript template)
        {
            // Both checks run before any field is set, so a rejected template leaves the object
            // untouched.
            if (template == null) throw new Exception("TestProcedure() - Template required.");

            if (template.Key == null || template.Key == "")
                throw new Exception("TestProcedure() - Key required.");

            // Script and Version are set before construct, which does not touch them, so they
            // survive the reset of the collections.
            Script = template;
            Version = Script.Version.ToString();

            construct(template.Key);

            // One TestGroup per script group, in script order, each given this procedure as
            // parent.
            foreach (TestScriptGroup sg in template.Groups)
            {
                Groups.AddLast(new TestGroup(this, sg));
            }
        }

        public void PostRead()
        {
            if (Groups != null)
            {
                // Sets each group's Parent to this procedure, the same link the TestGroup
                // constructor gets on the construct and fromscript paths.
                for (var gnode = Groups.First; gnode != null; gnode = gnode.Next)
                {
                    gnode.Value.Parent = this;
                }
            }
        }

        /// <summary>
        /// Keys are stored upper-cased. An existing group with that key is returned as it is,
        /// keeping its header and IsGenerated flag and leaving the current group unchanged.
        /// </summary>
        public TestGroup NewGroup(string key, string headertext, string insertafter, bool scriptGen)
        {
            if (Groups.ContainsKey(key.ToUpper())) return Groups[key.ToUpper()];

            LinkedListNode<TestGroup> node = null;

            // The new group goes after the group named by insertafter, also matched upper-cased;
            // if that name is empty or unknown it goes at the end. With groups A, B, C and
            // insertafter "a", the order becomes A, new, B, C.
            if (StringUtility.HasContent(insertafter) && Groups.ContainsKey(insertafter.ToUpper()))
                node = Groups.Find(Groups[insertafter.ToUpper()]);

            if (node == null)
                node = Groups.Last;

            TestGroup group = new TestGroup(this, key.ToUpper(), headertext);

            // Last is null only when the list is empty, and the group is then simply appended.
            if (node == null)
                Groups.AddLast(group);
            else
                Groups.AddAfter(node, group);

            // Becomes the current group for later NewItem calls that name no group; no event is
            // raised for it.
            m_currentgroup = group;
            // Generated groups are removed, not cleared, by Clear.
            group.IsGenerated = scriptGen;

            return group;
        }

        /// <summary>
        /// Returns null when no group can be found; otherwise returns the existing or new item,
        /// which is selected in both cases.
        /// </summary>
        public TestItem NewItem(string group, string key, string headertext, string expected, string insertafter)
        {
            // A null header falls back to the key; an empty string is kept as it is.
            if (headertext == null) headertext = key;

            // Without a group name the current group is used, and with no current group nothing is
            // created.
            if (!StringUtility.HasContent(group))
            {
                if (m_currentgroup == null) return null;
                group = m_currentgroup.Key;
            }

            // Unlike NewGroup, the group name is looked up exactly as given.
            if (!Groups.ContainsKey(group)) return null;

            TestGroup tg = Groups[group];

            // Declaring an existing item again only replaces its expected text, selects it and
            // raises TestUpdated; the header and insertion point are ignored in that case.
            if (tg.Items.ContainsKey(key))
            {
                tg.Items[key].ExpectedResultText = expected;

                SelectTest(key);

                NotifyCurrentTestUpdated();

                return tg.Items[key];
            }

            LinkedListNode<TestItem> node = null;

            // Placement mirrors NewGroup: after insertafter when that item exists in this group,
            // otherwise at the end.
            if (StringUtility.HasContent(insertafter) && tg.Items.ContainsKey(insertafter))
                node = tg.Items.Find(tg.Items[insertafter]);

            if (node == null)
                node = tg.Items.Last;

            TestItem ti = new TestItem(tg, key, headertext);

            ti.ExpectedResultText = expected;

            if (node == null)
                tg.Items.AddLast(ti);
            else
                tg.Items.AddAfter(node, ti);

            // Marked as generated whatever the group is; TestNewItem is raised before SelectTest,
            // so subscribers see the new item before TestSelected.
            ti.IsGenerated = true;

            NotifyNewTest(ti);

            SelectTest(ti.Key);

            return ti;
        }


        public TestGroup NewGroup(string key, string headertext, bool scriptGen)
        {
            return NewGroup(key, headertext, null, scriptGen);
        }

        public bool Run()
        {
            return Run(null);
        }

        /// <summary>
        /// The base run does no testing: it raises TestComplete and returns false, so a derived
        /// type supplies the real run.
        /// </summary>
        public virtual bool Run(string variantkey)
        {
            OnTestComplete();
            return false;
        }

        protected void executeinitscript()
        {
            // No script is an error, while a script without an initialization section just skips
            // this phase.
            if (Script == null) throw new Exception("No script to execute.");

            if (Script.Initialization == null) return;

            CurrentContext.Phase = TestProcedurePhase.Init;

            // A fresh cleanup script replaces any earlier one here, so cleanup work registered
            // during initialization is collected in it and executemainscript keeps using it.
            CleanupScript = Script.CreateNewCleanupScript();

            var node = Script.Initialization.Actions.First;
            while (node != null)
            {
                // Set before each action because an action may select another item, and whichever
                // item is current at that moment is marked as belonging to initialization.
                if (CurrentContext.Item != null) CurrentContext.Item.OnInitialization = true;
                node.Value.Execute(CurrentContext);
                node = node.Next;
            }
        }

        protected void executemainscript()
        {
            if (Script == null) throw new Exception("No script to execute.");

            CurrentContext.Phase = TestProcedurePhase.Default;

            // Reuses the cleanup script from the init phase when there was one, creating a new one
            // only if init did not run or had no section.
            if (CleanupScript == null)
                CleanupScript = Script.CreateNewCleanupScript();

            var node = Script.Actions.First;
            while (node != null)
            {
                node.Value.Execute(CurrentContext);

                node = node.Next;
            }

        }

        protected void executecleanupscript()
        {
            // Nothing to do when no cleanup script exists, for example before any init or main
            // phase.
            if (CleanupScript == null) return;

            CurrentContext.Phase = TestProcedurePhase.Cleanup;

            LinkedListNode<TestScriptAction> node = CleanupScript.Actions.First;
            while (node != null)
            {
                node.Value.Execute(CurrentContext);

                node = node.Next;
            }

            // Dropped after running, so a second call does nothing until a new phase creates
            // another.
            CleanupScript = null;
        }


        /// <summary>
        /// Resets the procedure for another run. clearhistory also zeroes the run and item counters
        /// and is passed on to each group; clearinit also drops all equipment, stored variables,
        /// serial numbers and manual ids and resets the target count.
        /// </summary>
        public void Clear(bool clearhistory, bool clearinit)
        {
            LinkedListNode<TestGroup> gnode;

            if (Groups != null)
            {
                gnode = Groups.First;
                while (gnode != null)
                {
                    // The next node is saved before a possible Remove, because a removed node's
                    // Next is null and the walk would stop there.
                    var nextgnode = gnode.Next;

                    // Groups that came from the script are cleared in place; generated groups are
                    // removed. With script groups A, C and generated B, the list becomes A, C.
                    if (!gnode.Value.IsGenerated)
                        gnode.Value.Clear(clearhistory, clearinit);
                    else
                        Groups.Remove(gnode);

                    gnode = nextgnode;
                }
            }

            m_currentgroup = null;
            AbortMessage = null;
            Status = TestFunctionStatus.None;

            // Dropping the search engine makes the next connect or reboot build a new one.
            m_searchengine = null;

            if (clearhistory)
            {
                NumberRuns = 0;
                PassedItemCount = 0;
                FailedItemCount = 0;
            }

            if (clearinit)
                Equipment = new KeyedList<TestEquipment>();
            else
            {
                // Without clearinit only equipment connected during initialization stays. ToList
                // takes a snapshot so the removals below do not change the sequence being walked.
                IEnumerable<TestEquipment> except = Equipment.Cast<TestEquipment>().Where(e => e.OnInitialization == false).ToList();

                if (except != null)
                    foreach (TestEquipment te in except)
                    {
                        Equipment.Remove(te);
                    }
            }

            HexBuffer = null;

            // The context is replaced, so no item is selected after Clear.
            CurrentContext = new TestContext(this);
            ZipOutputFiles = new LinkedList<string>();
            GeneratedFileList = new LinkedList<string>();
            Reports = new Dictionary<string, WordDocument>();

            if (clearinit)
            {
                StoredVariables = new SerializableLinkedList<TestScriptParameter>();
                SerialNumbers = new SerializableLinkedList<TestSerialNumberRecord>();
                UnitManualIdNumbers = new SerializableLinkedList<int>();
                NumberOfTargets = 1;
            }

            // Logger analysis data from the last run is released.
            LoggedDataSet = null;

            FinalPassMessage = null;
            FinalPassMessageFlash = false;
        }

        /// <summary>
        /// Both store the message in AbortMessage; they set Status directly and raise no event.
        /// </summary>
        protected void setaborted(string message)
        {
            Status = TestFunctionStatus.Aborted;
            AbortMessage = message;
        }

        /// <summary>
        /// A later Fail through SetCurrentTestStatus replaces Stopped, while a later Pass leaves
        /// it.
        /// </summary>
        protected void setstopped(string message)
        {
            Status = TestFunctionStatus.Stopped;
            AbortMessage = message;
        }

        protected TestItem gettest(string key)
        {
            // Null or empty keys find nothing. The key is upper-cased, and the first group holding
            // it wins if two groups use the same key.
            if (key == null || key == "") return null;

            key = key.ToUpper();

            LinkedListNode<TestGroup> node;

            node = Groups.First;
            while (node != null)
            {
                if (node.Value.Items.ContainsKey(key)) return node.Value.Items[key];

                node = node.Next;
            }

            return null;
        }

        public TestItem GetTest(string key)
        {
            return gettest(key);
        }

        public bool SelectTest(string key)
        {
            TestGroup oldgroup;

            // An unknown key returns false and leaves the selection and the current group
            // unchanged.
            TestItem ti = gettest(key);
            if (ti == null) return false;

            oldgroup = m_currentgroup;

            CurrentContext.Item = ti;
            m_currentgroup = ti.Parent;

            // Progress is reset with the group's header only when the selection moves into another
            // group; selecting two items of the same group in turn reports the header once.
            if (oldgroup != m_currentgroup)
            {
                OnTestProgress(m_currentgroup.HeaderText, 0, 0);
            }

            // Marks the item Pending; the overall Status does not move for Pending unless it is
            // already Aborted.
            SetCurrentTestStatus(TestFunctionStatus.Pending);

            OnTestSelected(CurrentContext.Item);

            return true;
        }

        /// <summary>
        /// Only marks the item Skipped; the selection, events and overall Status are untouched.
        /// </summary>
        public bool SkipTest(string key)
        {
            TestItem ti = gettest(key);
            if (ti == null) return false;

            ti.Status = TestFunctionStatus.Skipped;
         
            return true;

        }

        public void SetCurrentTestStatus(TestFunctionStatus status)
        {
            SetCurrentTestStatus(status, null);
        }

        /// <summary>
        /// Sets the selected item's status, then folds it into the overall Status. Trace from None:
        /// Pass gives Pass; a later Fail gives Fail and raises TestFirstFailure; a later Pass
        /// leaves Fail.
        /// </summary>
        public void SetCurrentTestStatus(TestFunctionStatus status, string explanation)
        {
            if (CurrentContext.Item != null) CurrentContext.Item.Status = status;

            // Once the overall Status is Aborted, every call goes through setaborted again and
            // AbortMessage takes the new explanation, null when none is given.
            if (Status == TestFunctionStatus.Aborted || status == TestFunctionStatus.Aborted)
                setaborted(explanation);
            else
            {
                if (status == TestFunctionStatus.Fail)
                {
                    // Checked before Status becomes Fail, so the event fires only on the first
                    // failure since the last reset.
                    if (Status != TestFunctionStatus.Fail && CurrentContext.Item != null)
                        OnTestFirstFailure(CurrentContext.Item);

                    Status = TestFunctionStatus.Fail;
                }
                else if (status == TestFunctionStatus.Pass)
                {
                    // Only None and Pending become Pass; Fail, Aborted, Stopped and any other
                    // overall status stay as they are.
                    if (Status == TestFunctionStatus.None || Status == TestFunctionStatus.Pending) Status = TestFunctionStatus.Pass;
                }
            }
        }

        /// <summary>
        /// The three overloads record the measured result on the selected item and then set Pass or
        /// Fail; with no selected item nothing is recorded and the overall Status is not touched.
        /// </summary>
        protected void setcurrenttestresult(bool ispass, string result)
        {
            if (CurrentContext.Item == null) return;

            CurrentContext.Item.ActualResultText = result;
            SetCurrentTestStatus(ispass ? TestFunctionStatus.Pass : TestFunctionStatus.Fail);
        }

        protected void setcurrenttestresult(bool ispass, double result)
        {
            if (CurrentContext.Item == null) return;

            CurrentContext.Item.ActualValue = result;
            SetCurrentTestStatus(ispass ? TestFunctionStatus.Pass : TestFunctionStatus.Fail);
        }

        protected void setcurrenttestresult(bool ispass, long result)
        {
            if (CurrentContext.Item == null) return;

            CurrentContext.Item.ActualValue = result;
            SetCurrentTestStatus(ispass ? TestFunctionStatus.Pass : TestFunctionStatus.Fail);
        }

        /// <summary>
        /// False when nothing is selected or the selected item is in any state other than Pass,
        /// including Pending.
        /// </summary>
        protected bool hascurrenttestpassed()
        {
            if (CurrentContext.Item == null) return false;
            if (CurrentContext.Item.Status != TestFunctionStatus.Pass) return false;

            return true;
        }

        /// <summary>
        /// Unknown keys are ignored.
        /// </summary>
        public void SetTestExpectedResult(string key, string expectedresult)
        {
            TestItem ti = gettest(key);
            if (ti == null) return;

            ti.ExpectedResultText = expectedresult;
        }

        public TestECUSystem GetECUInterface(string key)
        {
            return GetTestEquipment<TestECUSystem>(key);
        }

        /// <summary>
        /// Finds equipment of type T by key: first the upper-cased key in Equipment, then the
        /// aliases. Null or empty keys give null.
        /// </summary>
        public T GetTestEquipment<T>(string key) where T : TestEquipment
        {
            if (key == "" || key == null) return null;

            string ukey = key.ToUpper();

            if (Equipment.ContainsKey(ukey) == false)
            {
                //Do comparision to aliases
                foreach (var eq in Equipment)
                {
                    // Aliases are matched with the key as given, not upper-cased, and the first
                    // match ends the search: if that entry is not a T the result is null even when
                    // a later entry would fit.
                    if (eq.Aliases.Contains(key))
                    {
                        return (eq as T);
                    }
                }

                return null;
            }

            // A key match of another type gives null instead of a failed cast.
            if (Equipment[ukey] is T == false) return null;

            return (Equipment[ukey] as T);
        }

        #endregion

        #region utility

        /// <summary>
        /// Blocks the calling thread for total milliseconds, sleeping step milliseconds between
        /// reports; with total 1000 and step 100 there are about ten elapsed-time reports between
        /// the opening 0 and the closing 1000.
        /// </summary>
        public void WaitForTime(string activity, int total, int step)
        {
            if (progress_handler != null)
                progress_handler(activity, total, 0);

            // A zero wait reports only the start and returns at once.
            if (total == 0) return;

            DateTime start = DateTime.Now;

            TimeSpan ts;

            while (((ts = (DateTime.Now - start)).TotalMilliseconds <= total))
            {
                if (progress_handler != null)
                    progress_handler(activity, total, ts.TotalMilliseconds);

                System.Threading.Thread.Sleep(step);
            }

            // The last report is exactly total, so the progress ends full even when the loop
            // stopped a little past it.
            if (progress_handler != null)
                progress_handler(activity, total, total);
        }

        public void SetProgress(string activity, double total, double current)
        {
            OnTestProgress(activity, total, current);
        }

        #endregion

        #region tool-hasing

        // Used to store ecu programming actions.
        protected string m_transactionbasemessage = null;

        public void SendDataFile(TestECUSystem ecu, BinaryFile binaryfile)
        {
            // Every precondition failure throws TestAbortException before anything is sent or any
            // handler is attached.
            if (ecu == null || binaryfile == null)
                throw new TestAbortException("SendDataFile() - ECU referenced invalid or binary file invalid.");

            if (ecu.System == null)
                throw new TestAbortException("SendDataFile() - ECU has no valid System object.");
            if (binaryfile.Length == 0)
                throw new TestAbortException("SendDataFile() - File contains no data.");

            if (ecu.System.Status != SystemStatus.Ready)
                throw new TestAbortException("SendDataFile() - ECU system is not ready.");

            m_transactionbasemessage = "Writing data-file to ECU...";

            if (progress_handler != null)
                progress_handler(m_transactionbasemessage, binaryfile.Length, 0);

            // Handlers are kept in locals so the same delegates can be detached after a successful
            // send.
            NewSystemProgressHandler progress = new NewSystemProgressHandler(TestECU_NewTransactionProgress);
            SystemTransactionCompleteHandler complete = new SystemTransactionCompleteHandler(TestECU_TransactionComplete);

            ecu.System.NewTransactionProgress += progress;
            ecu.System.TransactionComplete += complete;

            // The file prepares its data on the system, and SendData then runs the transfer on
            // another thread while this call waits for it to finish.
            binaryfile.SetupSend(ecu.System);

            SystemResult result = ecu.System.SendData(TransactionRunMode.NewThreadWaitToComplete);

            if (result != SystemResult.Success)
                throw new TestAbortException(string.Format("SendDataFile() - returned result {0}", result.ToString()));

            ecu.System.NewTransactionProgress -= progress;
            ecu.System.TransactionComplete -= complete;
        }

        /// <summary>
        /// Erases the ECU code through its system; the opening progress report uses a fixed total
        /// of 25000 until the system's own progress reports take over.
        /// </summary>
        public void EraseCode(TestECUSystem ecu)
        {
            if (ecu == null)
                throw new TestAbortException("EraseCode() - ECU referenced invalid.");

            if (ecu.System == null)
                throw new TestAbortException("EraseCode() - ECU has no valid System object.");

            if (ecu.System.Status != SystemStatus.Ready)
                throw new TestAbortException("EraseCode() - ECU system is not ready.");

            m_transactionbasemessage = "Erasing ECU Software...";

            if (progress_handler != null)
                progress_handler(m_transactionbasemessage, 25000, 0);

            ecu.System.NewTransactionProgress += new NewSystemProgressHandler(TestECU_NewTransactionProgress);
            ecu.System.TransactionComplete += new SystemTransactionCompleteHandler(TestECU_TransactionComplete);

            SystemResult result = ecu.System.EraseCode(TransactionRunMode.NewThreadWaitToComplete);

            if (result != SystemResult.Success)
                throw new TestAbortException(string.Format("EraseCode() - returned result {0}", result.ToString()));
        }

        public void SendCode(TestECUSystem ecu, IntelHexDocument codedoc, bool abortOnFail)
        {
            if (ecu == null || codedoc == null)
                throw new TestAbortException("SendCode() - ECU referenced invalid or code document invalid.");

            if (ecu.System == null)
                throw new TestAbortException("SendCode() - ECU has no valid System object.");

            // The summed length of the document's blocks serves both as the empty check and as the
            // progress total.
            int codelen = codedoc.GetSummedLength();
            if (codelen == 0)
                throw new TestAbortException("SendCode() - Code document contains no content.");

            if (ecu.System.Status != SystemStatus.Ready)
                throw new TestAbortException("SendCode() - ECU system is not ready.");

            m_transactionbasemessage = "Writing new software to ECU...";

            if (progress_handler != null)
                progress_handler(m_transactionbasemessage, codelen, 0);

            ecu.System.NewTransactionProgress += new NewSystemProgressHandler(TestECU_NewTransactionProgress);
            ecu.System.TransactionComplete += new SystemTransactionCompleteHandler(TestECU_TransactionComplete);

            // The document goes into the system's code buffer first; TestECU_TransactionComplete
            // empties that buffer after the transfer.
            if (!ecu.System.AddCodeToBuffer(codedoc, true))
                throw new TestAbortException("SendCode() - Couldn't add code document to system buffer, contents invalid.");

            SystemResult result = ecu.System.SendCode(TransactionRunMode.NewThreadWaitToComplete);
            // With abortOnFail false a failed send is not reported and the method returns
            // normally.
            if (result != SystemResult.Success)
                if (abortOnFail)
                    throw new TestAbortException(string.Format("SendCode() - returned result {0}", result.ToString()));
        }

        public void SendTable(TestECUSystem ecu, ECUTable table)
        {
            if (ecu == null || table == null)
                throw new TestAbortException("SendTable() - ECU referenced invalid or table data/address invalid.");

            if (ecu.System == null)
                throw new TestAbortException("SendTable() - ECU has no valid System object.");
            // IsVirgin marks a table that holds no data to send.
            if (table.IsVirgin)
                throw new TestAbortException("SendTable() - Table contains no data.");

            if (ecu.System.Status != SystemStatus.Ready)
                throw new TestAbortException("SendTable() - ECU system is not ready.");

            m_transactionbasemessage = "Writing map data to ECU...";

            if (progress_handler != null)
                progress_handler(m_transactionbasemessage, table.NumberBytes, 0);

            NewSystemProgressHandler progress = new NewSystemProgressHandler(TestECU_NewTransactionProgress);
            ecu.System.NewTransactionProgress += progress;
            SystemTransactionCompleteHandler complete = new SystemTransactionCompleteHandler(TestECU_TransactionComplete);
            ecu.System.TransactionComplete += complete;

            // The table prepares the system's send list, which SendData then runs.
            table.SetupSend(ecu.System);

            SystemResult result = ecu.System.SendData(TransactionRunMode.NewThreadWaitToComplete);

            if (result != SystemResult.Success)
                throw new TestAbortException(string.Format("SendTable() - returned result {0}", result.ToString()));

            ecu.System.NewTransactionProgress -= progress;
            ecu.System.TransactionComplete -= complete;
        }

        /// <summary>
        /// Sends one blob to the addresses in range, using the blob from offset 0.
        /// </summary>
        public void SendBlob(TestECUSystem ecu, Blob blob, AddressRange range)
        {
            if (ecu == null || blob == null || range == null)
                throw new TestAbortException("SendBlob() - ECU referenced invalid or data/address invalid.");

            if (ecu.System == null)
                throw new TestAbortException("SendBlob() - ECU has no valid System object.");
            if (blob.Virgin)
                throw new TestAbortException("SendBlob() - Blob contains no data.");

            if (ecu.System.Status != SystemStatus.Ready)
                throw new TestAbortException("SendBlob() - ECU system is not ready.");

            m_transactionbasemessage = "Writing data to ECU...";

            if (progress_handler != null)
                progress_handler(m_transactionbasemessage, blob.NumberBytes, 0);

            NewSystemProgressHandler progress = new NewSystemProgressHandler(TestECU_NewTransactionProgress);
            ecu.System.NewTransactionProgress += progress;
            SystemTransactionCompleteHandler complete = new SystemTransactionCompleteHandler(TestECU_TransactionComplete);
            ecu.System.TransactionComplete += complete;

            // Pairs the address range with the blob starting at byte 0 on the system; SendData
            // then carries it out.
            ecu.System.SendAddressRange(range, blob, 0);

            SystemResult result = ecu.System.SendData(TransactionRunMode.NewThreadWaitToComplete);

            if (result != SystemResult.Success)
                throw new TestAbortException(string.Format("SendBlob() - returned result {0}", result.ToString()));

            ecu.System.NewTransactionProgress -= progress;
            ecu.System.TransactionComplete -= complete;
        }

        /// <summary>
        /// Reads a table back from the ECU: the table queues its load ranges, LoadData fetches
        /// them, and GetLoadedData copies the received bytes into the table.
        /// </summary>
        public void LoadTable(TestECUSystem ecu, ECUTable table)
        {
            if (ecu == null || table == null)
                throw new TestAbortException("LoadTable() - ECU referenced invalid or table data/address invalid.");

            if (ecu.System == null)
                throw new TestAbortException("LoadTable() - ECU has no valid System object.");

            if (ecu.System.Status != SystemStatus.Ready)
                throw new TestAbortException("LoadTable() - ECU system is not ready.");

            m_transactionbasemessage = "Loading map data from ECU...";

            if (progress_handler != null)
                progress_handler(m_transactionbasemessage, table.NumberBytes, 0);

            ecu.System.NewTransactionProgress += new NewSystemProgressHandler(TestECU_NewTransactionProgress);
            ecu.System.TransactionComplete += new SystemTransactionCompleteHandler(TestECU_TransactionComplete);

            table.SetupLoad(ecu.System);

            SystemResult result = ecu.System.LoadData(TransactionRunMode.NewThreadWaitToComplete);

            if (result != SystemResult.Success)
            {
                throw new TestAbortException(string.Format("LoadTable() - returned result {0}", result.ToString()));
            }

            // A false return means the received bytes could not be placed into the table; the
            // message names the template as one likely cause.
            if (!table.GetLoadedData(ecu.System))
            {
                throw new TestAbortException("LoadTable() - Failed to get loaded data, template file error?");
            }

            // Clearing the load list stops this table's ranges being fetched again by the next
            // load.
            ecu.System.ClearLoadDataList();
        }


        /// <summary>
        /// Loads the logger's memory state in two transfers: first which sectors are in use, then
        /// the header of each used sector.
        /// </summary>
        public void LoadLoggerMemoryUsage(TestECUSystem ecu)
        {
            if (ecu == null)
                throw new TestAbortException("LoadLoggerMemoryUsage() - ECU referenced invalid.");

            if (ecu.System == null)
                throw new TestAbortException("LoadLoggerMemoryUsage() - ECU has no valid System object.");

            if (ecu.System.Status != SystemStatus.Ready)
                throw new TestAbortException("LoadLoggerMemoryUsage() - ECU system is not ready.");

            if (ecu.Logger == null)
                throw new TestAbortException("LoadLoggerMemoryUsage() - Logger not attached. Do attachECUDataLogger action first.");


            // The load list is emptied first so only the sector usage request goes into this
            // transfer.
            ecu.System.ClearLoadDataList();
            ecu.Logger.SetupLoadSectorUsage();


            m_transactionbasemessage = "Loading logged data memory usage...";

            if (progress_handler != null)
                progress_handler(m_transactionbasemessage, ecu.Logger.SectorUsageUploadSize, 0);

            ecu.System.NewTransactionProgress += new NewSystemProgressHandler(TestECU_NewTransactionProgress);
            ecu.System.TransactionComplete += new SystemTransactionCompleteHandler(TestECU_TransactionComplete);

            SystemResult result = ecu.System.LoadData(TransactionRunMode.NewThreadWaitToComplete);

            // One retry after a one-second pause; a second failure aborts.
            if (result != SystemResult.Success)
            {
                // Try this again, sometimes logger accesses interfere with the sector usage map.
                System.Threading.Thread.Sleep(1000);
                result = ecu.System.LoadData(TransactionRunMode.NewThreadWaitToComplete);

                if (result != SystemResult.Success)
                    throw new TestAbortException(string.Format("LoadLoggerMemoryUsage() - Loading sector status returned result {0}", result.ToString()));
            }

            LinkedList<UInt16> sectorsused = ecu.Logger.GetLoadedSectorUsage();
            // With no used sectors the header stage is skipped.
            if (sectorsused.Count > 0)
            {
                ecu.System.ClearLoadDataList();
                ecu.Logger.SetupLoadSectorHeaders(sectorsused);

                m_transactionbasemessage = "Loading logged sector headers...";

                // Progress total is header size times used sectors; 5 used sectors with 64-byte
                // headers would give 320.
                if (progress_handler != null)
                    progress_handler(m_transactionbasemessage, ((sectorsused.Count) * ecu.Logger.SectorHeaderSizeInBytes), 0);

                result = ecu.System.LoadData(TransactionRunMode.NewThreadWaitToComplete);

                if (result != SystemResult.Success)
                {
                    // Try this again, sometimes logger accesses interfere with the sector usage map.
                    System.Threading.Thread.Sleep(1000);
                    result = ecu.System.LoadData(TransactionRunMode.NewThreadWaitToComplete);

                    if (result != SystemResult.Success)
                        throw new TestAbortException(string.Format("LoadLoggerMemoryUsage() - Loading sector headers returned result {0}", result.ToString()));
                }

                // Headers are decoded against the ECU template, so a template that does not fit
                // the logger makes this fail.
                if (!ecu.Logger.GetLoadedSectorHeaders(ecu.Template))
                    throw new TestAbortException("LoadLoggerMemoryUsage() - Importing sector headers failed suggesting header corruption or mismatched template.");
            }

            // Empties the load list again so the header requests are not repeated by a later load.
            ecu.System.ClearLoadDataList();
        }


        /// <summary>
        /// Uploads logged sectors over the high-speed CAN path and optionally saves a raw file and
        /// CSV reports. It needs a Ready CAN system and an attached logger; with no sectors left it
        /// returns without any transfer.
        /// </summary>
        public void LoadLoggedDataOverFastCAN(TestECUSystem ecu, bool lastsessiononly, CANBaudRate speed, string rawPath, string csvPath, string csvPrefix, int? interreadTime, UInt32 readTimeout, string debugFile)
        {
            if (ecu == null)
                throw new TestAbortException("LoadLoggedDataOverFastCAN() - ECU referenced invalid.");

            if (ecu.System == null)
                throw new TestAbortException("LoadLoggedDataOverFastCAN() - ECU has no valid System object.");

            if (ecu.System.Status != SystemStatus.Ready)
                throw new TestAbortException("LoadLoggedDataOverFastCAN() - ECU system is not ready.");

            if (ecu.System is CANECUSystem == false)
                throw new TestAbortException("LoadLoggedDataOverFastCAN() - ECU system must have CAN interface.");

            if (ecu.Logger == null)
                throw new TestAbortException("LoadLoggedDataOverFastCAN() - Logger not attached. Do attachECUDataLogger action first.");

            // Keeping only the last session trims the sector list before the empty check and the
            // progress total are taken.
            if (lastsessiononly) ecu.Logger.KeepOnlyLastSession();

            if (ecu.Logger.Sectors.Count == 0) return;

            if (progress_handler != null)
                progress_handler("Waiting for data-upload to complete...", 0, 1);
            m_transactionbasemessage = string.Format("Loading logged data...", speed.ToString());
            // Progress is sized at 65536 bytes per sector; 3 sectors give a total of 196608.
            if (progress_handler != null)
                progress_handler(m_transactionbasemessage, ecu.Logger.Sectors.Count * 65536,0);

            ecu.System.NewTransactionProgress += new NewSystemProgressHandler(TestECU_NewTransactionProgress);
            ecu.System.TransactionComplete += new SystemTransactionCompleteHandler(TestECU_TransactionComplete);

            // Transfer settings are rebuilt on each call, so bit rate, inter-read time and timeout
            // from an earlier call do not carry over.
            ecu.System.CurrentHighSpeedTransfer = new ECUSystem.HighSpeedTransferProperties(1810u);
            ecu.System.CurrentHighSpeedTransfer.BitRate = speed;
            ecu.System.CurrentHighSpeedTransfer.FixedInterReadTime = interreadTime;
            ecu.System.CurrentHighSpeedTransfer.ReadTimeout = readTimeout;
            
            ecu.Logger.SetupLoadSectorData(true);

            // Debug capture starts only when a file name is given, while the stop call runs after
            // every transfer.
            if (string.IsNullOrEmpty(debugFile) == false)
                (ecu.System as CANECUSystem).StartHighSpeedLoggerDebug(debugFile);
            SystemResult result = ecu.System.LoadDataHighSpeed(TransactionRunMode.NewThreadWaitToComplete);
            (ecu.System as CANECUSystem).StopHighSpeedLoggerDebug();

            if (result != SystemResult.Success)
            {
                // The message carries the USB segment read statistics besides the result.
                string excMsg = string.Format(string.Format("LoadLoggedDataOverFastCAN() - Failed with result {0}. Read statistics {1}.", result.ToString(), USBDevice.SegmentReadStatistics.ToString()));
                throw new TestAbortException(excMsg);
            }

            // Decodes the received bytes into the logger's sectors before any file is written.
            ecu.Logger.GetLoadedSectorData(true);

            // A null rawPath skips the raw file; a failed save aborts.
            if (rawPath != null)
            {
                if (ecu.Logger.SaveRawDataFile(rawPath) == false)
                    throw new TestAbortException(string.Format("LoadLoggedDataOverFastCAN() - Failed save raw data file at {0}", rawPath));
            }

            if (csvPath != null)
            {
                // WriteErrorMarkers is static, so setting it here affects every later sector
                // report, not only this one.
                DataLoggerSector.WriteErrorMarkers = true;
                LinkedList<string> csvPaths;
                ecu.Logger.WriteCSVReportFiles(csvPath, csvPrefix, "csv", false, DataLoggerReportSuspendResumeMode.Mark,
                    true, RecordedTimebaseUnit.Seconds, DataLoggerTimebase.SessionTime,  out csvPaths);

                // The CSV writer returns the paths it produced; none at all aborts.
                if (csvPaths.Count == 0)
                    throw new TestAbortException("LoadLoggedDataOverFastCAN() - generated no output CSV files.");

                // The analysis set points at the raw file and the CSV files with the first CSV
                // selected; it is built only when CSV output was requested.
                LoggedDataSet = new LoggerAnalysisDataSet(DataLoggerType.Type2, DataLoggerTimebase.SessionTime, rawPath, csvPaths);

                LoggedDataSet.SelectCSVFileOffset(0);
            }
        }

        /// <summary>
        /// Copies every logger sector, used or not, into one raw file.
        /// </summary>
        public void LoadLoggedRawFileOverFastCAN(TestECUSystem ecu, CANBaudRate speed, string rawPathname)
        {
            if (ecu == null)
                throw new TestAbortException("LoadLoggedRawFileOverFastCAN() - ECU referenced invalid.");

            if (ecu.System == null)
                throw new TestAbortException("LoadLoggedRawFileOverFastCAN() - ECU has no valid System object.");

            if (ecu.System.Status != SystemStatus.Ready)
                throw new TestAbortException("LoadLoggedRawFileOverFastCAN() - ECU system is not ready.");

            if (ecu.System is CANECUSystem == false)
                throw new TestAbortException("LoadLoggedRawFileOverFastCAN() - ECU system must have CAN interface.");

            if (ecu.Logger == null)
                throw new TestAbortException("LoadLoggedRawFileOverFastCAN() - Logger not attached. Do attachECUDataLogger action first.");

            if (progress_handler != null)
                progress_handler("Waiting for data-upload to complete...", 0, 1);

            ecu.System.CurrentHighSpeedTransfer = new ECUSystem.HighSpeedTransferProperties(1810u);
            ecu.System.CurrentHighSpeedTransfer.BitRate = speed;
            ecu.System.ClearLoadDataList();


            int sectorcount = 0;
            // One load range per sector, each spanning offsets 0 to 0xFFFF, so 65536 bytes per
            // sector.
            for (sectorcount = 0; sectorcount < ecu.Logger.TotalSectors; sectorcount++)
            {
                AddressRange lar = new AddressRange();
                lar.FromStartAndEnd(DataClass.Logger, (ushort)sectorcount, 0, 0xFFFF, false);
                ecu.System.LoadAddressRange(lar);
            }

            m_transactionbasemessage = string.Format("Loading all logged data to Raw file {0} ...", speed.ToString());

            if (progress_handler != null)
            {
                progress_handler(m_transactionbasemessage, ((ecu.Logger.TotalSectors) * 65536),0);
            }

            ecu.System.NewTransactionProgress += new NewSystemProgressHandler(TestECU_NewTransactionProgress);
            ecu.System.TransactionComplete += new SystemTransactionCompleteHandler(TestECU_TransactionComplete);

            SystemResult result = ecu.System.LoadDataHighSpeed(TransactionRunMode.NewThreadWaitToComplete);

            if (result != SystemResult.Success)
                throw new TestAbortException(string.Format("LoadLoggedRawFileOverFastCAN() - Failed with result {0}", result.ToString()));

            // Read all these 64K sectors into the BinaryFile and save

            // Create the binary file.
            BinaryFile rawfile = new BinaryFile((uint)(ecu.Logger.TotalSectors * 65536));

            // The file is sized for all sectors back to back, so 8 sectors give 524288 bytes. Each
            // sector is copied out of the system into a blob and saved at that sector's range.
            for (int sector = 0; sector < ecu.Logger.TotalSectors; sector++)
            {

                AddressRange lar = new AddressRange();
                lar.FromStartAndEnd(DataClass.Logger, (ushort)sector, 0, 0xFFFF, false);

                Blob writeblob = new Blob();
                writeblob.Create(1, 65536, false);

                ecu.System.GetLoadedData(writeblob, lar, 0);

                rawfile.SaveBlob(writeblob, lar, 0);
            }

            // A failed write aborts.
            if (rawfile.Write(rawPathname) == false)
                throw new TestAbortException("LoadLoggedRawFileOverFastCAN() - Raw file failed to save.");
        }

        /// <summary>
        /// State shared between the Start and Complete halves of the SD card loads: the running
        /// tasks, the ECU whose spans were loaded and the CSV path the data load writes. A Complete
        /// call does nothing unless its Start ran first.
        /// </summary>
        Type3DiskLoggerSpanLoaderTask m_SDSpanLoadTask = null;
        Type3DiskLoggerDataLoaderTask m_SDDataLoadTask = null;
        TestECUSystem m_SDLogECU = null;
        string SDLogCSVAnalysisPath = null;

        /// <summary>
        /// Starts the span scan in the background and returns; CompleteLoadSDCardLoggerSpans waits
        /// for it. lastsessiononly asks the task for the last span only.
        /// </summary>
        public void StartLoadSDCardLoggerSpans(TestECUSystem ecu, bool lastsessiononly)
        {
            m_SDLogECU = ecu;
            m_SDSpanLoadTask = new Type3DiskLoggerSpanLoaderTask(ecu.System);
            m_SDSpanLoadTask.LastSpanOnly = lastsessiononly;
            m_SDSpanLoadTask.Progress += sdCardLogSpanLoad_Progress;
            m_SDSpanLoadTask.Start();
        }

        public void CompleteLoadSDCardLoggerSpans()
        {
            if (m_SDSpanLoadTask != null)
            {
                // Spins on IsAlive until the task ends, then stores its spans on the ECU given to
                // the Start call and drops the task.
                while (m_SDSpanLoadTask.IsAlive == true)
                { }
                m_SDLogECU.SDLogSpans = new Type3LoggerSpanList(m_SDSpanLoadTask.Spans);
                m_SDSpanLoadTask = null;
            }
        }



        /// <summary>
        /// Chooses a span by index from the spans of the ECU recorded by the last span load, then
        /// starts decoding it in the background into a CSV file under basePath.
        /// </summary>
        public void StartLoadSDCardLoggerData(TestECUSystem ecu, int sessionListIndex,string basePath)
        {
            int levsdLogSpanCount = 0;
            if ((m_SDLogECU != null) && (m_SDLogECU.SDLogSpans != null))
            {
                levsdLogSpanCount = m_SDLogECU.SDLogSpans.Count;
            }
            // The index must be below the span count; with 3 spans index 3 aborts, and before any
            // span load the count is 0 so every index aborts.
            if (levsdLogSpanCount <= sessionListIndex)
            {
                throw new TestAbortException(string.Format("Specified SD session index {0} outside of loaded span count {1}", sessionListIndex, levsdLogSpanCount));
            }
            var levSDSpan = m_SDLogECU.SDLogSpans.ElementAt(sessionListIndex);

            Type3LoggerReportSettings reportsettings = new Type3LoggerReportSettings();
            // The file name is the local start time in yyyyMMdd-HHmmss form followed by
            // -SDLOG.csv, so each load writes its own file.
            SDLogCSVAnalysisPath = Path.Combine(basePath, string.Format("{0}-SDLOG.csv", DateTime.Now.ToString("yyyyMMdd-HHmmss")));
           
            Type3CSVReportGenerator reportgenerator = new Type3CSVReportGenerator(reportsettings, null, SDLogCSVAnalysisPath);
            // A new, randomly named folder under the system temp path holds the task's working
            // files.
            string tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempPath);

            // From here on m_SDLogECU is the ECU of this data load.
            m_SDLogECU = ecu;
            m_SDDataLoadTask = new Type3DiskLoggerDataLoaderTask(ecu.System, levSDSpan.StartFile, levSDSpan.NumberFiles,
                reportsettings, ecu.Template, null,
                reportgenerator, CANBaudRate.Default, tempPath, null);
            m_SDDataLoadTask.Progress += sdCardLogDataLoad_Progress;
            m_SDDataLoadTask.Start();
        }

        public void CompleteLoadSDCardData()
        {
            if (m_SDDataLoadTask != null)
            {
                while (m_SDDataLoadTask.IsAlive == true)
                { }

                // Wraps the single CSV the task wrote as the analysis set, with that file
                // selected.
                LoggedDataSet = new LoggerAnalysisDataSet(DataLoggerType.Type3, DataLoggerTimebase.RTC, null, new string[] { SDLogCSVAnalysisPath });
                LoggedDataSet.SelectCSVFileOffset(0);

                m_SDDataLoadTask = null;
            }
        }

        /// <summary>
        /// Progress adaptors that turn task progress into TestProgress with a fixed activity text;
        /// the current index is not passed on.
        /// </summary>
        private void sdCardLogDataLoad_Progress(UInt32 currentindex, double totaltodo, double totaldone)
        {
            if (progress_handler != null)
            {
                progress_handler("Loading and decoding logged data session...", totaltodo,totaldone);
            }
        }

        private void sdCardLogSpanLoad_Progress(UInt32 currentindex, double totaltodo, double totaldone)
        {
            if (progress_handler != null)
            {
                progress_handler("Loading usage data from SD Card Logger...", totaltodo, totaldone);
            }
        }

        /// <summary>
        /// Hooked to TransactionComplete by the transfer helpers and BootSerialTarget, so the next
        /// transfer through the same system does not resend anything left queued by the last one.
        /// </summary>
        private void TestECU_TransactionComplete(ECUSystem ecu, TransactionType type)
        {
            // Clear send data list after every transaction
            ecu.ClearSendDataList();
            // Clear code buffer on 83 interfaces after every transaction.
            ecu.ClearCodeBuffer();
        }

        /// <summary>
        /// Turns ECU transaction progress into TestProgress. With no base message a fixed text per
        /// transaction type is used and other types are not reported; every transfer method here
        /// sets a base message first, so that branch is reached only while it is still null.
        /// </summary>
        private void TestECU_NewTransactionProgress(ECUSystem ecu, TransactionType type, TransactionStage stage, double total, double current)
        {
            if (progress_handler == null) return;

            if (m_transactionbasemessage == null)
            {
                switch (type)
                {
                    case TransactionType.SendData:
                        progress_handler("Writing map data...", total, current);
                        break;

                    case TransactionType.SendCode:
                        progress_handler("Sending ECU software...", total, current);
                        break;

                    case TransactionType.EraseCode:
                        progress_handler("Erasing ECU software...", total, current);
                        break;

                    case TransactionType.LoadData:
                        progress_handler("Reading map data...", total, current);
                        break;
                }
            }
            else progress_handler(m_transactionbasemessage, total, current);
        }

        #endregion

        #region equipment hasing

        /// <summary>
        /// Device search engine shared by ECU connects and the CAN reboot path; it is built on
        /// first use, so searches added by earlier connects stay in it until Clear,
        /// DisconnectECUSystem with clearSearch or BootXC2000CANTarget drops it.
        /// </summary>
        protected DeviceSearchEngine m_searchengine = null;

        /// <summary>
        /// Finds and opens an ECU over the chosen link, attaches a device template when one
        /// matches, and adds it to Equipment. Returns null without adding anything for an empty or
        /// taken key, no link type, USB-to-CAN without a speed, no device found, or a template of a
        /// type other than EC2.
        /// </summary>
        public TestECUSystem ConnectToTestECUSystem(string key, ConnectToECUCommsType commstype, int port, CANBaudRate? canspeed, string specifictemplatefile, bool oninit, bool allowInterface)
        {
            if (string.IsNullOrEmpty(key)) return null;

            if (GetTestEquipment<TestECUSystem>(key) != null) return null;

            if (commstype == ConnectToECUCommsType.None) return null;
            if (commstype == ConnectToECUCommsType.USBToCAN && canspeed == null) return null;

            TestECUSystem ttest = new TestECUSystem(key, oninit);

            if (m_searchengine == null)
                m_searchengine = new DeviceSearchEngine();

            switch (commstype)
            {
                case ConnectToECUCommsType.Serial:
                    m_searchengine.AddSerialECUSearch((byte)port, false, false);
                    break;

                case ConnectToECUCommsType.USB:
                    m_searchengine.AddUSBSearch(false);
                    break;

                case ConnectToECUCommsType.USBToCAN:
                    m_searchengine.AddUSBSearch(false);
                    m_searchengine.AddAutoUSBCANSearch((byte)port, canspeed.Value, false, false);
                    break;
            }

            // Two search passes 100 ms apart run before any device is taken.
            m_searchengine.SearchOnce();
            System.Threading.Thread.Sleep(100);
            m_searchengine.SearchOnce();

            LinkedList<Device> devlist = new LinkedList<Device>();
            m_searchengine.GetAllAcquiredChildren(devlist, true);

            Device dev = null;
            ECUSystem sys = null;

            switch (commstype)
            {
                case ConnectToECUCommsType.Serial:
                    dev = m_searchengine.GetAcquiredSerialECUDevice(port, true);
                    if (dev != null)
                    {
                        sys = new EldaRix.IO.Serial.SerialECUSystem();
                        sys.AttachDevice(dev);
                        sys.Status = SystemStatus.Ready;
                    }
                    else return null;
                    break;

                case ConnectToECUCommsType.USB:
                    dev = m_searchengine.GetFirstAcquiredUSBDeviceOrInterface(true, allowInterface ? false : true);
                    if (dev != null)
                    {
                        sys = new EldaRix.IO.USB.USBECUSystem();
                        sys.AttachDevice(dev);
                        sys.Status = SystemStatus.Ready;
                    }
                    else return null;
                    break;

                case ConnectToECUCommsType.USBToCAN:
                    dev = m_searchengine.GetAcquiredCANECUDevice(port, canspeed.Value, true);
                    if (dev != null)
                    {
                        sys = new EldaRix.IO.CAN.CANECUSystem();
                        sys.AttachDevice(dev);
                        sys.Status = SystemStatus.Ready;
                    }
                    else return null;
                    break;

                default:
                    return null;
            }

            ttest.Device = dev;
            ttest.System = sys;

            if (ttest.System != null)
            {
                ttest.CurrentIdentifier = ttest.System.GetLastIdentifier();
            }

            // Templates come from the Templates folder; a given file name is matched by name,
            // otherwise the best match for the device's class id is chosen, and when no id can be
            // made no template is set.
            DeviceTemplateFileList templatelist = DeviceTemplateFileList.BuildDatabase(CurrentContext.Folders.GetFolder(TestFileType.Templates), null, true);
            DeviceTemplateFileIdentifier templateid = null;

            if (templatelist != null && ttest.Device != null && ttest.System != null)
            {
                if (specifictemplatefile != null)
                {
                    templateid = templatelist.GetFirstTemplateWithFilename(specifictemplatefile);
                }
                else
                {
                    DeviceClassIdentifier classid = DeviceClassIdentifier.TryMakeDeviceId(ttest.Device.GetCurrentIdentifier(), true);

                    if (classid != null)
                    {
                        templateid = templatelist.GetBestTemplateForDeviceId(classid);
                    }
                }
            }

            if (templateid != null)
            {
                // Only EC2 templates are converted; any other template type returns null after the
                // system was opened, and the ECU is not added.
                switch (templateid.Type)
                {
                    case DeviceTemplateType.EC2:
                        Ec2ToEc3Converter conv = new Ec2ToEc3Converter();
                        ttest.Template = conv.Convert(templateid.Path, DocumentErrorLevel.RelationalError);
                        break;
                    default:
                        return null;
                }
            }

            // An ECU with no matching template is still added, with Template left unset.
            Equipment.Add(ttest);

            return ttest;
        }

        /// <summary>
        /// Closes and removes the ECU under key; an unknown key does nothing. clearSearch drops the
        /// search engine so the next connect searches from scratch.
        /// </summary>
        public void DisconnectECUSystem(string key, bool clearSearch)
        {
            TestECUSystem ecu = GetTestEquipment<TestECUSystem>(key);

            if (ecu == null) return;

            ecu.Close();

            Equipment.Remove(ecu);

            if (clearSearch) m_searchengine = null;
        }

        /// <summary>
        /// Registers template-only ECU equipment without a connection. The entry is added before
        /// conversion, so when conversion gives null the exception is thrown with the key already
        /// registered.
        /// </summary>
        public void OpenTemplate(string key, string pathName)
        {
            TestECUSystem ttest = new TestECUSystem(key);

            Equipment.Add(ttest);

            Ec2ToEc3Converter conv = new Ec2ToEc3Converter();
            ttest.Template = conv.Convert(pathName, DocumentErrorLevel.RelationalError);

            if (ttest.Template == null) throw new TestAbortException(string.Format("Cannot open template file {0}", pathName));
        }

        /// <summary>
        /// Picks the USB device with the fewest acquired children, the first one on ties; a search
        /// runs only when no engine exists yet. Child counts 2, 0, 1 pick the second device; with
        /// no such device the result is null.
        /// </summary>
        protected MBEUSBDevice getfirstfreeusbcaninterfaceforreboot()
        {
            if (m_searchengine == null)
            {
                m_searchengine = new DeviceSearchEngine();

                m_searchengine.AddUSBSearch(false);

                m_searchengine.SearchOnce();
                System.Threading.Thread.Sleep(100);
            }

            LinkedList<Device> devlist = new LinkedList<Device>();
            m_searchengine.GetAllDevices(devlist);

            LinkedList<MBEUSBDevice> usbs = new LinkedList<MBEUSBDevice>(devlist.OfType<MBEUSBDevice>());

            MBEUSBDevice best = null;
            int fewest = int.MaxValue;

            for (LinkedListNode<MBEUSBDevice> lln = usbs.First; lln!=null; lln = lln.Next)
            {
                LinkedList<Device> acked = new LinkedList<Device>();
                lln.Value.GetAllAcquiredChildren(acked, false);

                if (acked.Count >= fewest) continue;    //skip - does not have fewer children than our current best.

                best = lln.Value;
                fewest = acked.Count;
            }

            return best;
        }

        /// <summary>
        /// Registers the boot transmit and receive messages on the device and sets the CAN bit
        /// rate; only the bit rate result is checked.
        /// </summary>
        protected RebootOverCANResult setupusbinterfaceforcanreboot(MBEUSBDevice usbcan, CANBaudRate speed)
        {
            usbcan.SetupCANMessage(0, m_boottx, 0, CANMessageType.Standard, 0);
            usbcan.SetupCANMessage(0, m_bootrx, 1024, CANMessageType.Standard | CANMessageType.Recieve, 0); //boot respond
            DeviceResult ret = usbcan.SetCANBaud(0, speed);

            if (ret != DeviceResult.Success)
            {
                return RebootOverCANResult.BaudRateSetFail;
            }

            return RebootOverCANResult.Done;
        }

        /// <summary>
        /// Each pass first checks for a reply and only then transmits, so the first request goes
        /// out on the first pass and a late reply is caught on the next one.
        /// </summary>
        protected RebootOverCANResult getbootovercaninitCPU(MBEUSBDevice usbcan, int nattempts, int delay, int ncanmsgs)
        {
            // Send boot packet until we get a response, or we run out of attempts.
            byte[] read = new byte[8]; //drop straight ot read buffer - can; always send 8 bytes
            byte[] sendmessage = new byte[8];
            sendmessage[0] = 0x55;
            sendmessage[1] = 0x55;
            sendmessage[2] = 0;
            sendmessage[3] = 16;
            // The loader frame count goes little-endian into bytes 4 and 5; 300 frames give 44 and
            // 1.
            sendmessage[4] = (byte)(ncanmsgs&255);
            sendmessage[5] = (byte)(ncanmsgs>>8);
            sendmessage[6] = 0;
            sendmessage[7] = 0;
            
            if (progress_handler != null) progress_handler("Initializing CPU for boot over CAN...", nattempts,0);

            for (int antp = 0; antp < nattempts; antp++)
            {
                // A reply is accepted only if bytes 2 and 3 equal those of the request, anything
                // else is BadCPUAck. With 500 attempts at 5 ms, as BootXC2000CANTarget uses, the
                // wait lasts at least about 2.5 s.
                if (usbcan.RecieveCANMessage(0, m_bootrx, read) == DeviceResult.Success)
                {
                    //Got response!
                    if (read[2] != 0 || read[3] != 16)
                    {
                        return RebootOverCANResult.BadCPUAck;
                    }

                    return RebootOverCANResult.Done;
                }
                else
                {
                    usbcan.TransmitCANMessage(0, m_boottx, sendmessage);

                    if (delay > 0) System.Threading.Thread.Sleep(delay);

                    if (progress_handler != null) progress_handler("Initializing CPU for boot over CAN...", nattempts, antp);
                }
            }

            // timed out
            return RebootOverCANResult.NoCPUAck;
        }

        /// <summary>
        /// Sends the loader as nmsgs eight-byte frames taken from the document's first block only.
        /// Each frame copies at most the bytes left and leaves the rest zero: a 20-byte loader in 3
        /// frames sends 8, 8 and 4 data bytes.
        /// </summary>
        protected RebootOverCANResult sendbootovercanbootloader(MBEUSBDevice usbcan, IntelHexDocument content, int nmsgs)
        {
            if (progress_handler != null) progress_handler("Sending Boot-Loader (7 file)...", nmsgs, 0);

            // Single block, get length 
            int filelen = content.GetSummedLength();
            DataBlock block = content.Blocks.First.Value;

            int toload = filelen;

            for (int n = 0; n < nmsgs; n++)
            {
                int amount = toload > 8 ? 8 : toload;               // Load just extra bytes at the end.
                byte[] data = new byte[8];
                block.CopyData(data, (uint)amount, (uint)n*8, 0);
                usbcan.TransmitCANMessage(0, m_boottx, data);
                if (progress_handler != null) progress_handler("Sending Boot-Loader (7 file)...", nmsgs, n);
                // A 1 ms pause between frames paces the transmit.
                System.Threading.Thread.Sleep(1);
                toload -= amount;
            }

            return RebootOverCANResult.Done;
        }

        /// <summary>
        /// Waits for one status frame and maps its first byte to a result: 0x00 is Done, 0xE0 to
        /// 0xE7 map to the listed errors, and any other value is UnknownError. No frame after
        /// nattempts polls gives BootLoaderTimeout; 200 polls at 100 ms is about 20 s.
        /// </summary>
        protected RebootOverCANResult getcanbootloaderstatus(MBEUSBDevice usbcan, int nattempts, int delay)
        {
            byte[] read = new byte[8]; //drop straight ot read buffer - can; always send 8 bytes
            if (progress_handler != null) progress_handler("Getting Boot-Loader Status...", nattempts, 0);

            for (int antp = 0; antp < nattempts; antp++)
            {
                if (usbcan.RecieveCANMessage(0, m_bootrx, read) == DeviceResult.Success)
                {
                    byte status = read[0];

                    switch (status)
                    {
                        case 0x00:
                            return RebootOverCANResult.Done;

                        case 0xE0:
                            return RebootOverCANResult.MessagesOutOfSeq;

                        case 0xE1:
                            return RebootOverCANResult.AddressInvalid;

                        case 0xE2:
                            return RebootOverCANResult.CodeLineLengthInvalid;

                        case 0xE3:
                            return RebootOverCANResult.BufferOverflow;

                        case 0xE4:
                            return RebootOverCANResult.FlashWriteBoundaryViolation;

                        case 0xE5:
                            return RebootOverCANResult.ChecksumFail;

                        case 0xE6:
                            return RebootOverCANResult.CRCFail;

                        case 0xE7:
                            return RebootOverCANResult.FlashError;

                        default:
                            return RebootOverCANResult.UnknownError;
                    }
                }
                else
                {
                    if (delay > 0) System.Threading.Thread.Sleep(delay);

                    if (progress_handler != null) progress_handler("Getting Boot-Loader Status...", nattempts, antp);
                }
            }

            // timed out
            return RebootOverCANResult.BootLoaderTimeout;
        }

        /// <summary>
        /// Sends one code line of up to 32 bytes as CAN frames and waits for its acknowledgement.
        /// The first frame carries a zero marker, segment and address little-endian, the length and
        /// the first two data bytes; each later frame carries a sequence number and seven more
        /// bytes, zero-padded.
        /// </summary>
        protected RebootOverCANResult sendbootovercanbootblockline(MBEUSBDevice usbcan, byte[] data, byte length, UInt16 seg, UInt16 addr)
        {
            byte[] read = new byte[8];
            byte[] send = new byte[8];
            //build header
            send[0] = 0x00;
            send[1] = (byte)(seg & 0xff);
            send[2] = (byte)((seg >> 8) & 0xff);
            send[3] = (byte)(addr & 0xff);
            send[4] = (byte)((addr >> 8) & 0xff);
            send[5] = length;
            send[6] = data[0];
            send[7] = data[1];

            // Trace for length 32: the first frame takes 2 bytes, then frames with 7, 7, 7, 7 and
            // 2 bytes follow, six frames in all. For length 1 or 2 only the first frame is sent.
            byte currentout = length;     //toload - tohold
            byte nwanttogetmore = length >= 2 ? (byte)2 : length;       //first message only carries two data bytes
            byte alreadygotnext = 2;
            byte nft = 0x00;

            while (currentout > 0)
            {
                usbcan.TransmitCANMessage(0, m_boottx, send);

                // Leaves as soon as the frame just sent held all remaining bytes, so no empty
                // trailing frame goes out.
                if (currentout == nwanttogetmore) break; //We loaded these bytes into the 2nd data so if block was only one line.

                currentout -= nwanttogetmore;

                nwanttogetmore = currentout <= 7 ? currentout : (byte)7;     //next message will always be length 8 but seg address is lost, 7 only data is correct

                for (int ncan = 1; ncan < 8; ncan++)                 //inner is always 8 bytes but some of it might be garbage at the end of a block
                {
                    send[ncan] = alreadygotnext < length ? data[alreadygotnext++] : (byte)0;          //pad out last message if its not 8 byte length
                }

                // Sequence numbers start at 1 for the first continuation frame.
                send[0] = ++nft;                                                 //Tell the inners that they are not the start any more

                System.Threading.Thread.Sleep(1);
            }
                                                                         //Check he got the response
            bool gotack = false;
            System.DateTime start = System.DateTime.Now;                               //Timeout for line acknowledge - this seems to vary and not fixed per uC, will hold up here if not timed out

            // Up to 5 s for a reply whose first byte is 0x00; any other frame read in that time is
            // dropped and the wait goes on.
            while ((System.DateTime.Now - start).TotalMilliseconds <= 5000.0)
            {
                if (usbcan.RecieveCANMessage(0, m_bootrx, read) == DeviceResult.Success && read[0] == 0x00)
                {
                    gotack = true;
                    break;
                }
                System.Threading.Thread.Sleep(0);
            }

            if (!gotack) return RebootOverCANResult.BootLoaderCodeLineTimeout; //message timeout

            return RebootOverCANResult.Done;
        }

        /// <summary>
        /// Sends every block of the document as 32-byte lines and then a closing frame with the
        /// totals.
        /// </summary>
        protected RebootOverCANResult sendbootovercanbootblock(MBEUSBDevice usbcan, IntelHexDocument content)
        {
            byte[] send = new byte[32];               //Data buffer for one line

            int toload = content.GetSummedLength();
            if (progress_handler != null) progress_handler("Sending Boot-Block...", toload, 0);

            int toloaddone = 0;
            UInt16 crc_tot = 0; //Accumulate these all along the whole of the content
            UInt16 csword_tot = 0;

            LinkedListNode<DataBlock> lln = content.Blocks.First;

            while (lln != null)
            {
                int toloadline = lln.Value.Length;
                UInt16 bc = lln.Value.Address;

                UInt32 offsetdone = 0;
               
                while (toloadline > 0)
                {
                    // Each block is split into lines of at most 32 bytes with the address moving
                    // along; a 70-byte block at address a becomes lines of 32, 32 and 6 at a, a+32
                    // and a+64.
                    int lines = toloadline > 32 ? 32 : toloadline;                     //Tool hard-coding 32 bytes per line

                    lln.Value.CopyData(send, (uint)lines, offsetdone, 0);

                    // Each line is sent before its bytes join the running CRC and checksum, which
                    // cover every byte of every block and are not reset per block; any line
                    // failure stops the whole send and is returned as it is.
                    RebootOverCANResult ret = sendbootovercanbootblockline(usbcan, send, (byte)lines, lln.Value.Segment, bc);

                    if (ret != RebootOverCANResult.Done)
                        return ret;

                    //Work out CRC/Checksum to use at the end and advance the line pointer
                    crc_tot = ChecksumUtility.ComputeCRC16(send, lines, crc_tot);
                    csword_tot = ChecksumUtility.ComputeNegatedWordChecksum(send, lines, csword_tot);

                    toloadline -= lines;
                    bc += (ushort)lines;
                    offsetdone += (uint)lines;
                    toloaddone += lines;

                    if (progress_handler != null) progress_handler("Sending Boot-Block...", toload, toloaddone);
                }
                
                lln = lln.Next;
            }

            byte[] lastmsg = new byte[8];
            // Closing frame: 0xFF marker, then checksum and CRC, each low byte first, rest zero;
            // no reply is awaited here, the caller reads the status next.
            lastmsg[0] = 0xFF;
            lastmsg[1] = (byte)(csword_tot & 0xFF);
            lastmsg[2] = (byte)((csword_tot >> 8) & 0xFF);
            lastmsg[3] = (byte)(crc_tot & 0xFF);
            lastmsg[4] = (byte)((crc_tot >> 8) & 0xFF);
            lastmsg[5] = 0;
            lastmsg[6] = 0;
            lastmsg[7] = 0;

            usbcan.TransmitCANMessage(0, m_boottx, lastmsg);

            return RebootOverCANResult.Done;
        }

        /// <summary>
        /// The interface is closed on every exit after Open; the loader file is read before Open,
        /// so its failure needs no close.
        /// </summary>
        public RebootOverCANResult BootXC2000CANTarget(CANBaudRate canspeed, string loaderpath, string bootpath)
        {
            RebootOverCANResult ret;

            MBEUSBDevice interf = getfirstfreeusbcaninterfaceforreboot();
            if (interf == null) return RebootOverCANResult.NoUSBInterface;

            // The search engine is released once the interface is chosen, so a later connect
            // builds a new search.
            m_searchengine = null;


            //Step 1 - load the loader file
            IntelHexDocument loaderdoc = new IntelHexDocument();
            if (loaderdoc.Import(loaderpath, null, true, 0) != 0)
            {
                //couldn't find or load loader file
                return RebootOverCANResult.BootLoaderFileError;
            }

            int loaderlength = loaderdoc.GetSummedLength();
            // Frames needed for the loader, rounded up: 100 bytes give 12 full frames plus one,
            // 13.
            int total = loaderlength / 8;
            if ((total * 8) < loaderlength) total++;

            interf.Open();

            //Step 2 - set the speed and open the messages
            ret = setupusbinterfaceforcanreboot(interf, canspeed);
            if (ret != RebootOverCANResult.Done)
            {
                interf.Close();
                return ret;
            }

            //Step 3 - get the uC
            ret = getbootovercaninitCPU(interf, 500, 5, total);
            if (ret != RebootOverCANResult.Done)
            {
                interf.Close();
                return ret;
            }

            //Step 4 - send the boot-loader
            ret = sendbootovercanbootloader(interf, loaderdoc, total);
            if (ret != RebootOverCANResult.Done)
            {
                interf.Close();
                return ret;
            }

            //Step 5 receive boot loader response - times out on some PCs if this first packet isn't correct
            ret = getcanbootloaderstatus(interf, 200, 100);
            if (ret != RebootOverCANResult.Done)
            {
                interf.Close();
                return ret;
            }

            //Step 6 load boot-block
            IntelHexDocument blockdoc = new IntelHexDocument();
            if (blockdoc.Import(bootpath, null, true, 0) != 0)
            {
                //couldn't find or load boot-block file
                interf.Close();
                return RebootOverCANResult.BootBlockFileError;
            }

            //Step 7 send boot-block
            ret = sendbootovercanbootblock(interf, blockdoc);
            if (ret != RebootOverCANResult.Done)
            {
                interf.Close();
                return ret;
            }

            //Step 8 last response - give a longer timeout
            ret = getcanbootloaderstatus(interf, 500, 100);

            // The final status, up to 500 polls 100 ms apart, is returned whatever it is, after
            // closing the interface.
            interf.Close();

            return ret;
        }


        // USED for CAN2 devices - older way with firmware loader authors.

        protected byte? getserialbootCPUACK(EldaRix.IO.Serial.SerialECUDevice dev)
        {
            // Sends one zero byte and reads up to 50 times with a 100 ms timeout each. 0xC5 or
            // 0xD5 is returned at once; otherwise the first other byte seen is kept and returned
            // after the last try, and null means nothing arrived. BootSerialTarget maps null to
            // NoCPUAck and other bytes to BadCPUAck.
            byte? retVal = null;
            int haveReadBytes;
            byte[] inByte = new byte[1];
            int tries = 0;
            //Send a NULL to get an ACK on baud-rate which gives us the max RTX speed for stage 1 code.
            dev.Write((byte)0x00);

            if (progress_handler != null) progress_handler("Getting CPU Ack...", 50, 0);

            //Wait for return data 
            do
            {
                const int timeout_1ValidData = 100;

                dev.ReadWithTimeout(1, inByte, out haveReadBytes, timeout_1ValidData, timeout_1ValidData);


                if (haveReadBytes == 1)// Have received a response.
                {
                    //Check sanity of response
                    if (inByte[0] == 0xC5 || inByte[0] == 0xD5)
                    {
                        return inByte[0];
                    }

                    if (retVal == null)
                    {
                        retVal = inByte[0];
                    }
                }

                tries++;
                if (progress_handler != null) progress_handler("Getting CPU Ack...", 50, tries);
            }
            while (tries < 50);

            return retVal;
        }

        protected void sendserialbootloader(EldaRix.IO.Serial.SerialECUDevice dev, IntelHexDocument doc, int totalsize)
        {
            // With 100 bytes progress goes out at 32, 64 and 96, then the closing report gives
            // 100.
            int n = 0;
            // send byte by byte, reporting progress every 32 bytes.

            if (progress_handler != null) progress_handler("Sending Boot Loader...", totalsize, 0);

            var lln = doc.Blocks.First;

            while (lln != null)
            {
                for (int nbyt = 0; nbyt < lln.Value.Length; nbyt++)
                {
                    dev.Write(lln.Value.Data[nbyt]);

                    if ((++n % 32) == 0)
                        if (progress_handler != null) progress_handler("Sending Boot Loader...", totalsize, n);
                }
                lln = lln.Next;
            }

            if (progress_handler != null) progress_handler("Sending Boot Loader...", totalsize, totalsize);
        }

        protected byte? getserialbooteraseack(EldaRix.IO.Serial.SerialECUDevice dev)
        {
            //Get confirmation that flash erased correctly.
            if (progress_handler != null) progress_handler("Getting Erase Ack...", 15000, 0);

            // Waits up to 15 s, reading with a 10 ms timeout. A '0' byte is logged and the wait
            // goes on; any other byte ends it and is returned, with progress set full when it is
            // 'e'. If only '0' bytes came the last one is returned, so the caller sees a bad
            // response rather than none; null means nothing arrived.
            byte? retVal = null;
            int haveReadBytes = 0;

            DateTime start = System.DateTime.Now;

            while ((System.DateTime.Now - start).TotalMilliseconds <= 15000.0)
            {
                if (progress_handler != null) progress_handler("Getting Erase Ack...", 15000, (System.DateTime.Now - start).TotalMilliseconds);

                byte[] inByte = new byte[1];

                dev.ReadWithTimeout(1, inByte, out haveReadBytes, 10, 0);

                if (haveReadBytes == 1)
                {
                    retVal = inByte[0];

                    switch (inByte[0])
                    {
                        case (byte)'0':
                            System.Console.WriteLine("Erase BLOCK");
                            break;

                        default:
                            if ((progress_handler != null) && ((char)inByte[0] == 'e'))
                                progress_handler("Getting Erase Ack...", 15000, 15000);
                            return retVal;
                    }
                }
                else
                    System.Threading.Thread.Sleep(10);
            }
            return retVal;
        }

        /// <summary>
        /// Outcome of BootSerialTarget; each failure value names the step that stopped the
        /// sequence.
        /// </summary>
        public enum RebootOverSerialResult
        {
            Done,
            InternalError,
            NoPort,
            BusyPort,
            BootLoaderFileError,
            BootBlockFileError,
            NoCPUAck,
            BadCPUAck,
            BootStrapFailed,
            EraseFlashNoResponse,
            EraseFlashBadResponse,
            BootBlockSendFailed
        }

        /// <summary>
        /// Both files are checked before the port opens, so a bad file returns without touching the
        /// port; after Open every failure closes it, and from step 9 the device belongs to a serial
        /// ECU system that closes it at the end.
        /// </summary>
        public RebootOverSerialResult BootSerialTarget(string port, int initbaud, int blockbaud, string loaderpath, string bootpath, BootStrapType bootstraptype)
        {
            //Step 1 - load the loader file
            IntelHexDocument loaderdoc = new IntelHexDocument();
            if (loaderdoc.Import(loaderpath, null, true, 0) != 0)
            {
                //couldn't find or load loader file
                return RebootOverSerialResult.BootLoaderFileError;
            }

            //Step 2 - load the boot-block file
            IntelHexDocument blockdoc = new IntelHexDocument();
            if (blockdoc.Import(bootpath, null, true, 0) != 0)
            {
                //couldn't find or load boot-block file
                return RebootOverSerialResult.BootBlockFileError;
            }

            //Step 3 - set us up a serial port
            SerialECUDevice com = new SerialECUDevice(null);
            com.PortName = SerialDevice.NormaliseSerialPortName(port);

            if (com.Open(initbaud) == false)
                return RebootOverSerialResult.NoPort;

            //Step 4 - empty the port
            int nread;
            // Reads and throws away pending bytes; a full 256 means the line already carries
            // traffic, so the port is treated as busy.
            com.ReadAndDiscard(256, out nread, 1, 1);

            if (nread == 256)
            {
                //we've been talking to something.
                com.Close();
                return RebootOverSerialResult.BusyPort;
            }

            //Work out length for bootstrap message.
            int loaderlength = loaderdoc.GetSummedLength();

            //Step 5 - get the uC's attention
            byte? ack = getserialbootCPUACK(com);

            if (ack == null)
            {
                com.Close();
                return RebootOverSerialResult.NoCPUAck;
            }

            if (ack != 0xC5 && ack != 0xD5)
            {
                com.Close();
                return RebootOverSerialResult.BadCPUAck;
            }

            //Step 6 - send the boot header
            DeviceResult result = com.SendBootStrap(bootstraptype, (ushort)loaderlength);
            // The bootstrap header carries the loader length cast to 16 bits.
            if (result != DeviceResult.Success)
            {
                com.Close();
                return RebootOverSerialResult.BootStrapFailed;
            }

            //Step 7 -send the boot-loader code itself
            sendserialbootloader(com, loaderdoc, loaderlength);

            //Step 8 - get erase ack and check it.
            ack = getserialbooteraseack(com);

            if (ack == null)
            {
                com.Close();
                return RebootOverSerialResult.EraseFlashNoResponse;
            }
            // Only 'e' counts as a completed erase.
            if (ack != (byte)'e')
            {
                com.Close();
                return RebootOverSerialResult.EraseFlashBadResponse;
            }

            //step 9 - prepare the port for boot-block code
            int blocklength = blockdoc.GetSummedLength();
            // The port is closed before the same device is handed to a serial ECU system for the
            // boot-block.
            com.Close();

            EldaRix.IO.Serial.SerialECUSystem sys = new EldaRix.IO.Serial.SerialECUSystem();

            sys.AttachDevice(com);
            sys.Status = SystemStatus.Ready;
            // 32 bytes per code line; DefaultECUSpeed is the bootstrap rate and CodeTransferSpeed
            // the boot-block rate.
            sys.SendCodeBytesPerLine = 32;

            sys.DefaultECUSpeed = (uint)initbaud;
            sys.CodeTransferSpeed = (uint)blockbaud;

            // A fixed 5 s pause before the boot-block transfer starts.
            System.Threading.Thread.Sleep(5000);
            //Step 10 - send the boot-block code
            m_transactionbasemessage = "Sending Boot-Block to ECU...";

            if (progress_handler != null)
                progress_handler(m_transactionbasemessage, blocklength, 0);

            sys.NewTransactionProgress += new NewSystemProgressHandler(TestECU_NewTransactionProgress);
            sys.TransactionComplete += new SystemTransactionCompleteHandler(TestECU_TransactionComplete);

            if (sys.AddCodeToBuffer(blockdoc, true) == false)
            {
                sys.CloseAndRemoveAllDevices();
                return RebootOverSerialResult.InternalError;
            }

            SystemResult bootres = sys.SendCode(TransactionRunMode.NewThreadWaitToComplete);

            // Devices are closed and removed whether the send worked or not.
            sys.CloseAndRemoveAllDevices();

            if (bootres != SystemResult.Success) return RebootOverSerialResult.BootBlockSendFailed;

            return RebootOverSerialResult.Done;
        }
        #endregion

        #region debug-handling

        /// <summary>
        /// Opens a debug target through the given library and server and adds it to Equipment. A
        /// failed open returns its result and adds nothing; an existing target under the key is
        /// already gone by then.
        /// </summary>
        public MCDIResult ConnectToDebugTarget(string key, string library, string server, int ndev, bool oninit)
        {
            if (string.IsNullOrEmpty(key)) return MCDIResult.InternalError;

            if (GetTestEquipment<TestDebugTarget>(key) != null)                 //Special case - you can only attach once to the library.
                DisconnectDebugTarget(key);

            TestDebugTarget ttest = new TestDebugTarget(key,this, oninit);

            MCDIResult ret = ttest.Open(library, server, ndev);

            if (ret != MCDIResult.Success) return ret;

            Equipment.Add(ttest);

            return ret;
        }

        /// <summary>
        /// Closes and removes the debug target; empty or unknown keys do nothing.
        /// </summary>
        public void DisconnectDebugTarget(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;
            TestDebugTarget debugt = GetTestEquipment<TestDebugTarget>(key);
            if (debugt == null) return;

           
            debugt.Close();
            Equipment.Remove(debugt);
        }

        #endregion

        #region timing handling

        /// <summary>
        /// BeginStopWatch replaces any running watch; EndStopWatch returns the elapsed time and
        /// forgets the watch, and returns zero when none was started.
        /// </summary>
        protected Stopwatch m_StopWatch = null;

        public void BeginStopWatch()
        {
            m_StopWatch = new Stopwatch();
            m_StopWatch.Start();
        }

        public TimeSpan EndStopWatch()
        {
            if (m_StopWatch != null)
            {
                m_StopWatch.Stop();
                TimeSpan retVal = m_StopWatch.Elapsed;
                m_StopWatch = null;
                return retVal;
            }
            else
            {
                return new TimeSpan();
            }
        }

        #endregion

        #region psu handling

        /// <summary>
        /// Opens a power supply of the given type and adds it to Equipment; serial and USB types
        /// use port, the network type uses addr and port. A failed open or unknown type returns
        /// null and adds nothing; the key is not checked against existing equipment.
        /// </summary>
        public TestEquipment ConnectToPSU(string key, int port, PSUType type, string addr,  bool oninit)
        {
            if (string.IsNullOrEmpty(key)) return null;

            switch (type)
            {
                case PSUType.TTISerial:
                    TestTTISerialPowerSupply ttiserialPSU;
                    ttiserialPSU = new TestTTISerialPowerSupply(key, oninit);
                    if (ttiserialPSU.Open(port) == false)
                        return null;
                    Equipment.AddLast(ttiserialPSU);
                    return ttiserialPSU;

                case PSUType.EAPS2000B:
                    TestEAPS2000USBPowerSupply usbPSU;
                    usbPSU = new TestEAPS2000USBPowerSupply(key, oninit);
                    if (usbPSU.Open(port) == false)
                        return null;
                    Equipment.AddLast(usbPSU);
                    return usbPSU;

                case PSUType.EAPS9500_COM:
                    TestEAPS9500USBPowerSupply eaps9500PSU;

                    eaps9500PSU = new TestEAPS9500USBPowerSupply(key, oninit);
                    if (eaps9500PSU.Open(port) == false) return null;
                    Equipment.AddLast(eaps9500PSU);
                    return eaps9500PSU;
                case PSUType.EAPS9500_NET:

                    TestEAPS9500NetworkPowerSupply eaps9500_NetPSU;

                    eaps9500_NetPSU = new TestEAPS9500NetworkPowerSupply(key, oninit);
                    if (eaps9500_NetPSU.Open(addr,port) == false) return null;
                    Equipment.AddLast(eaps9500_NetPSU);
                    return eaps9500_NetPSU;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Each unit is opened under key plus its index, such as PSU[0] and PSU[1], and added to
        /// Equipment on its own before the array itself is added. A unit that fails to open, or is
        /// not a TestPowerSupplyUnit, throws with the earlier units already added.
        /// </summary>
        public TestEquipment ConnectToPSUArray(string key, LinkedList<PSUConfig> units, bool parallel, bool oninit)
        {
            TestPowerSupplyUnitArray array = new TestPowerSupplyUnitArray(key, parallel, oninit);

            int n = 0;
            foreach (PSUConfig cfg in units)
            {
                string specificKey = string.Format("{0}[{1}]", key, n++);

                TestPowerSupplyUnit psu = ConnectToPSU(specificKey, cfg.Port, cfg.Type, cfg.Address,  oninit) as TestPowerSupplyUnit;

                if (psu == null) throw new TestAbortException(string.Format("Failed to connect to PSU in array port={0}, type={1}", cfg.Port, cfg.Type));

                array.AddPSU(psu);
            }

            Equipment.AddLast(array);

            return array;
        }

        #endregion

        #region nano board handling

        /// <summary>
        /// Opens a nano board on port and adds it; a failed open returns null and adds nothing.
        /// </summary>
        public TestEquipment ConnectToNano(string key, int port, bool oninit)
        {
            if (string.IsNullOrEmpty(key)) return null;


            TestNanoBoard tNanoUSB = new TestNanoBoard(key, oninit);
            if (tNanoUSB.Open(port) == false) return null;

            Equipment.AddLast(tNanoUSB);
            return tNanoUSB;
        }

        #endregion

        #region scope handling

        /// <summary>
        /// Every call opens a TestPico2000ScopeUnit; a failed open returns null and adds nothing.
        /// </summary>
        public TestEquipment ConnectToScope(string key, ScopeType type, bool oninit)
        {
            if (string.IsNullOrEmpty(key)) return null;


            TestPico2000ScopeUnit pico2000unit = new TestPico2000ScopeUnit(key, oninit);
            if (pico2000unit.Open() == false) return null;

            Equipment.AddLast(pico2000unit);

            return pico2000unit;
        }

        #endregion

        #region serial number

        /// <summary>
        /// Accepts 1 to 99999999 and a non-empty target; the same number for the same target is
        /// rejected, while the same number for another target is allowed. Returns whether a record
        /// was added.
        /// </summary>
        public bool AddTargetSerialNumber(int n, string target)
        {
            if (n < 1 || n > 99999999) return false;
            if (string.IsNullOrEmpty(target)) return false;

            IEnumerable<TestSerialNumberRecord> already = this.SerialNumbers.Where(e => e.SerialNumber == n && e.Target == target);

            if (already != null && already.Count() > 0)
            {
                return false;
            }

            SerialNumbers.AddLast(new TestSerialNumberRecord(n, target));
            return true;
        }

        #endregion

        #region CRC

        /// <summary>
        /// Recomputes the digest and compares it with the stored CRC; a null digest from a failed
        /// hash matches only a null CRC.
        /// </summary>
        public static bool IsCorrectCRC(TestProcedure proc)
        {
            string generated_key = GetSHA256(proc);
            if (generated_key != (proc.CRC)) return false;

            return true;
        }

        public void CalculateCRC()
        {
            CRC = GetSHA256(this);
        }

        /// <summary>
        /// Writes header fields, the script record, every item's results in AllItems order, manual
        /// ids, serial numbers and stored variables as text into one stream with no separators, and
        /// hashes it with SHA-256. Null strings write nothing, MaxSeen and MinSeen only when
        /// present, and any exception gives null.
        /// </summary>
        public static string GetSHA256(TestProcedure proc)
        {
            if (proc == null) return null;

            try
            {
                MemoryStream ms = new MemoryStream();
                // Disposing the writer at the end of the block also closes the memory stream, so
                // the hash is taken inside it.
                using (StreamWriter sw = new StreamWriter(ms))
                {
                    sw.Write(proc.Key);
                    sw.Write(proc.Status.ToString());
                    sw.Write(proc.Version);
                    sw.Write(proc.Username);
                    sw.Write(proc.NumberRuns.ToString());
                    sw.Write(proc.PassedItemCount.ToString());
                    sw.Write(proc.FailedItemCount.ToString());
                    sw.Write(proc.AbortMessage);
                    sw.Write(proc.PurchaseOrderNumber.ToString());

                    if (proc.ScriptRecord != null)
                    {
                        sw.Write(proc.ScriptRecord.IsPackage.ToString());
                        sw.Write(proc.ScriptRecord.Pathname);
                        sw.Write(proc.ScriptRecord.PackageIssue.ToString());
                        sw.Write(proc.ScriptRecord.FileDate.ToString());
                    }

                    LinkedList<TestItem> items = proc.AllItems;

                    foreach (TestItem ti in items)
                    {
                        sw.Write(ti.ActualDecimalValue.ToString());
                        sw.Write(ti.ActualResultText);
                        sw.Write(ti.ActualValue.ToString());
                        sw.Write(ti.Device);
                        sw.Write(ti.ErrorMessage);
                        sw.Write(ti.ExpectedResultText);
                        sw.Write(ti.FailCount.ToString());
                        sw.Write(ti.Key);
                        sw.Write(ti.HeaderText);
                        sw.Write(ti.Unit);
                        if (ti.MaxSeen.HasValue) sw.Write(ti.MaxSeen.Value.ToString());
                        if (ti.MinSeen.HasValue) sw.Write(ti.MinSeen.Value.ToString());
                        sw.Write(ti.PassCount.ToString());
                        sw.Write(ti.Status.ToString());
                        sw.Write(ti.Tag);
                    }

                    foreach (int manid in proc.UnitManualIdNumbers)
                    {
                        sw.Write(manid.ToString());
                    }

                    foreach (TestSerialNumberRecord rec in proc.SerialNumbers)
                    {
                        sw.Write(rec.SerialNumber.ToString());
                        sw.Write(rec.Target);
                    }

                    foreach (TestScriptParameter prm in proc.StoredVariables)
                    {
                        sw.Write(prm.Key.ToString());
                        sw.Write(prm.Value.ToString());
                    }

                    // Flush pushes buffered text into the stream and Seek rewinds it; without
                    // these the hash would cover a partial or empty stream.
                    sw.Flush();

                    ms.Seek(0, SeekOrigin.Begin);

                    SHA256Managed shaM = new SHA256Managed();
                    byte[] hashValue = shaM.ComputeHash(ms);

                    ms.Close();

                    // The 32 digest bytes become a 44-character Base64 string.
                    return Convert.ToBase64String(hashValue);
                }
            }
            catch (Exception ec)
            {
                ec.ToString();
                return null;
            }
        }

        #endregion

        #region storing variables hasing

        /// <summary>
        /// Copies the context's current value for key into StoredVariables; returns false with no
        /// context or a null value, otherwise updates the entry with that key or adds one.
        /// </summary>
        public bool StoreVariable(string key)
        {

            if (CurrentContext != null)
            {
                string value = CurrentContext.GetValue(key);

                if (value != null)
                {
                    TestScriptParameter storedvar = StoredVariables.Where(x => x.Key == key).FirstOrDefault();
                    if (storedvar == null)
                    {
                        storedvar = new TestScriptParameter(key);
                        StoredVariables.AddLast(storedvar);
                    }
                    storedvar.Value = value;

                    return true;
                }
            }

            return false;
        }

        #endregion

        #region logger data
        /// <summary>
        /// This class stored data loaded from a logger upon a replay action.
        /// Contains the RAW file path if applicable and an array of paths for output CSV files.
        /// </summary>
        [XmlIgnore]
        public LoggerAnalysisDataSet LoggedDataSet
        {
            // Set by the fast CAN load when CSV output is requested and by CompleteLoadSDCardData;
            // Clear sets it to null.
            get;
            set;
        }

        #endregion


        //Subsets:
        protected bool isDevIncluded(string dev, string targetDev, HashSet<string> targetDevices)
        {
            // No filter means include. Otherwise an item is kept if it belongs to the target
            // device or to a device outside the target set: with set {A, B} and target A, items on
            // A and C are kept and items on B dropped.
            if (targetDev == null || targetDevices == null) return true;

            if (dev == targetDev || targetDevices.Contains(dev) == false)
            {
                return true;//Device is target or not included in target devices
            }

            return false;

        }

        /// <summary>
        /// Fills this procedure with a copy of source limited to one target device, recomputing
        /// status, counts and the digest. Returns false when source is null or the target is not in
        /// the set.
        /// </summary>
        protected bool copyFrom(TestProcedure source, string key, string targetDev, HashSet<string> targetDevices)
        {
            if (source == null) return false;

            if (targetDev != null && targetDevices != null && targetDevices.Contains(targetDev) == false) return false;

            Key = key != null ? key : source.Key;
            Script = source.Script;
            AbortMessage = source.AbortMessage;
            Version = source.Version;
            ScriptRecord = source.ScriptRecord;
            Username = source.Username;
            NumberRuns = source.NumberRuns;
            PurchaseOrderNumber = source.PurchaseOrderNumber;
            InitialRunTime = source.InitialRunTime;

            NumberOfTargets = source.NumberOfTargets;

            GeneratedFileList = new LinkedList<string>();

            StoredVariables = new SerializableLinkedList<TestScriptParameter>();

            // The parameter objects are shared with source, not copied; only the list is new.
            foreach (TestScriptParameter param in source.StoredVariables)
                StoredVariables.AddLast(param);

            TestFunctionStatus overallstatus = TestFunctionStatus.None;
            int passItems = 0;
            int failItems = 0;

            TestGroup clonegroup;
            TestItem i;

            Groups = new KeyedList<TestGroup>();

            // A group is created only when at least one of its items passes the filter, so groups
            // with no kept items are absent from the copy.
            foreach (TestGroup g in source.Groups)
            {
                clonegroup = null;

                foreach (TestItem ti in g.Items)
                {
                    // If this source item isnt' covered by the target device collection then exclude it and so its group
                    if (!isDevIncluded(ti.Device, targetDev, targetDevices)) continue;

                    //If clone group doesn't exist yet then create it.
                    if (clonegroup == null)
                    {
                        clonegroup = new TestGroup(this, g.Key, g.HeaderText);
                        clonegroup.IsGenerated = g.IsGenerated;
                        clonegroup.Items = new KeyedList<TestItem>();
                        Groups.AddLast(clonegroup);
                    }

                    //Create item and copy data.
                    i = new TestItem(clonegroup, ti.Key, ti.HeaderText);
                    // PassCount, FailCount and Tag are not copied.
                    i.ActualDecimalValue = ti.ActualDecimalValue;
                    i.ActualResultText = ti.ActualResultText;
                    i.ActualValue = ti.ActualValue;
                    i.Device = ti.Device;
                    i.ErrorMessage = ti.ErrorMessage;
                    i.ExpectedResultText = ti.ExpectedResultText;
                    i.IsGenerated = ti.IsGenerated;
                    i.MaxSeen = ti.MaxSeen;
                    i.MinSeen = ti.MinSeen;
                    i.OnInitialization = ti.OnInitialization;
                    i.Status = ti.Status;
                    i.Unit = ti.Unit;
                    clonegroup.Items.AddLast(i);

                    // get some basic instances.
                    if (overallstatus == TestFunctionStatus.None)
                        overallstatus = i.Status;

                    // Overall status: the first item with a status other than None seeds it, a
                    // Fail turns Pass into Fail, and any Aborted item wins. Pass, Fail, Pass gives
                    // Fail; Skipped then Fail stays Skipped.
                    if (overallstatus == TestFunctionStatus.Pass && i.Status == TestFunctionStatus.Fail)
                        overallstatus = TestFunctionStatus.Fail;

                    if (i.Status == TestFunctionStatus.Aborted)
                        overallstatus = TestFunctionStatus.Aborted;

                    if (i.Status == TestFunctionStatus.Pass) passItems++;
                    if (i.Status == TestFunctionStatus.Fail) failItems++;
                }

                //note clonegroup is null if no items came from that group.
            }

            Status = overallstatus;
            PassedItemCount = passItems;
            FailedItemCount = failItems;

            // The digest is computed on the finished copy, so IsCorrectCRC holds for it.
            CalculateCRC();

            return true;
        }
        /// <summary>
        /// Counts items whose Device equals dev exactly; a null dev counts items with no device.
        /// </summary>
        public int GetNumberOfTestItemsForDevice(string dev)
        {
            int retVal = 0;
            foreach (TestGroup tg in Groups)
            {
                foreach (TestItem ti in tg.Items)
                {
                    if (ti.Device == dev)
                    {
                        retVal++;
                    }
                }
            }
            return retVal;
        }


    }
}
