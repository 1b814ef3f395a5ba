/*
 * Defines the XML-serializable model of a test script and the logic that loads and links it. The
 * model covers the root script, its groups of items, variants, function definitions, commands,
 * resources, environment settings and filters. Load reads the main file through XmlFiler and
 * refreshes its keyed command and settings lists. It then reads each listed include and merges its
 * functions, commands, resources and settings into the main script. Finally PostRead passes the
 * script down to groups, items, functions and the init collection. Function and command lookups
 * use dictionaries built on first use, and settings can be copied, merged or intersected by key.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Text;
using EldaRix;
using EldaRix.Collections;
using EldaRix.Logging;
using EldaRix.EC3;
using DateTime = System.DateTime;
using TimeSpan = System.TimeSpan;

namespace EldaRix.Test.Script {
    using ActionList = SerializableLinkedList<TestScriptAction>;

    #region XML Schema

    [XmlRoot("testScript")]
    public class TestScript : TestScriptExecutableElement {
        [XmlAttribute("istargetless")]
        public bool IsTargetless { get; set; }

        [XmlAttribute("savelocal")]
        public bool SaveLocal { get; set; }

        [XmlAttribute("savecentral")]
        public bool SaveCentral { get; set; }

        [XmlAttribute("runmode")]
        public TestScriptRunMode RunMode { get; set; }

        [XmlAttribute("maxruns")]
        public int MaximumRuns { get; set; }

        [XmlAttribute("createlog")]
        public bool CreateLog { get; set; }

        [XmlAttribute("version")]
        public Int32 Version { get; set; }

        [XmlAttribute("zipout")]
        public bool ZipOutput { get; set; }

        [XmlAttribute("minVer")]
        public int MinSoftwareVersion { get; set; }

        [XmlElement("Path")]
        public string Path { get; set; }

        [XmlElement("Title")]
        public string Title { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlElement("PackageName")]
        public string PackageName { get; set; }

        [XmlAttribute("disableCleanUpOnAbort")]
        public bool DisableCleanUpOnAbort { get; set;  }

        [XmlArray("includes")]
        [XmlArrayItem("include")]
        public SerializableLinkedList<String> Includes { get; set; }

        [XmlArray("resources")]
        [XmlArrayItem("resource")]
        public SerializableLinkedList<TestScriptResource> Resources { get; set; }

        [XmlArray("variants")]
        [XmlArrayItem("variant")]
        public SerializableLinkedList<TestScriptVariant> Variants { get; set; }

        [XmlArray("commands")]
        [XmlArrayItem("command")]
        public KeyedList<EC3.Ec3CommandFunction> Commands { get; set; }

        [XmlArray("groups")]
        [XmlArrayItem("group")]
        public SerializableLinkedList<TestScriptGroup> Groups { get; set; }

        [XmlElement("init")]
        public TestScriptActionCollection Initialization { get; set; }

        [XmlArray("functions")]
        [XmlArrayItem("function")]
        public SerializableLinkedList<TestScriptFunctionDef> Functions { get; set; }

        [XmlElement("environment")]
        public TestScriptSettings Environment { get; set; }


        [XmlArray("filters")]
        [XmlArrayItem("filter")]
        public SerializableLinkedList<TestScriptFilter> Filters { get; set; }


        #endregion
        
        /// <summary>
        /// Used to determine if this script is a cleanup script created by the language processor,
        /// or the original test script.  A cleanup script contains all log opens and closes.
        /// </summary>
        [XmlIgnore]
        public bool IsCleanupScript { get; protected set; }
        /// <summary>
        /// Built lazily by GetFunction from Functions; includeScript adds to it directly so that
        /// merged functions stay visible to later lookups.
        /// </summary>
        private Dictionary<string, TestScriptFunctionDef> m_functionmap;
  
        /// <summary>
        /// Built once by the first GetCommand call from Commands as they stand then; commands added
        /// to Commands afterwards are not found through this map.
        /// </summary>
        private Dictionary<string, EC3.Ec3CommandFunction> m_commandmap;

        /// <summary>
        /// Gets or sets the name of the host app that is using this software.
        /// </summary>
        public static string HostApp { get; set; }

        /// <summary>
        /// Gets or sets the version string for this host app.
        /// </summary>
        public static string HostAppVersion { get; set; }

        /// <summary>
        /// Initialization and Filters are left null here, which is why PostRead checks
        /// Initialization before using it. Both save flags start true, zipping starts off, and
        /// MaximumRuns starts at 0.
        /// </summary>
        public TestScript() : base() {
            IsTargetless = false;

            Commands = new KeyedList<Ec3CommandFunction>();
            Groups = new SerializableLinkedList<TestScriptGroup>();
            Variants = new SerializableLinkedList<TestScriptVariant>();
            Functions = new SerializableLinkedList<TestScriptFunctionDef>();
            Includes = new SerializableLinkedList<String>();
            Resources = new SerializableLinkedList<TestScriptResource>();
            Environment = new TestScriptSettings();

            IsCleanupScript = false;

            SaveLocal = true;
            SaveCentral = true;
            ZipOutput = false;
            DisableCleanUpOnAbort = false;

            MaximumRuns = 0;
        }

        /// <summary>
        /// Refreshes the keyed command and settings lists, then walks groups, functions and the
        /// init collection so each receives this script. The base call comes last, after all
        /// children are linked.
        /// </summary>
        public void PostRead() {
            if (this.Commands != null) { this.Commands.Synchronize(); }
            this.Environment.PostRead();
            foreach (var group in this.Groups) { group.PostRead(this); }
            foreach (var function in this.Functions) { function.PostRead(this); }
            if (this.Initialization != null) { this.Initialization.PostRead(this); }
            base.PostRead(this);
        }

        /// <summary>
        /// The cleanup script starts from defaults with IsCleanupScript set and shares this
        /// script's command objects by reference; no actions, settings or other collections are
        /// copied.
        /// </summary>
        public TestScript CreateNewCleanupScript() {
            TestScript cs = new TestScript();
            cs.IsCleanupScript = true;
            foreach (EC3.Ec3CommandFunction c in this.Commands) { cs.Commands.AddLast(c); }
            return cs;
        }

        /// <summary>
        /// Merge rules: a function or command is skipped when its key already exists, so the main
        /// script and earlier includes win over later ones. A resource is skipped when its filename
        /// already exists, and otherwise a new resource with the same key and filename is added.
        /// Settings are merged with addNew true, so an include adds unknown keys and overwrites the
        /// value of an existing key whenever the include's value is non-null.
        /// </summary>
        private void includeScript(TestScript incscript) {
            foreach (var a in incscript.Functions) {
                // GetFunction is called before the Add below, and it builds m_functionmap if the
                // map is still null, so the direct Add never hits a null map.
                if (this.GetFunction(a.Key) == null) {
                    this.Functions.AddLast(a);
                    this.m_functionmap.Add(a.Key, a);
                }
            }

            foreach (var c in incscript.Commands) {
                if (!this.Commands.ContainsKey(c.Key)) {
                    this.Commands.AddLast(c);
                }
            }

            foreach (var r in incscript.Resources) {
                if (!this.Resources.Any(x => x.Filename == r.Filename)) {
                    TestScriptResource resource = new TestScriptResource();
                    resource.Filename = r.Filename;
                    resource.Key = r.Key;
                    this.Resources.Add(resource);
                }
            }

            // merge in included script environment settings
            this.Environment.Merge(incscript.Environment, true);
        }

		/// <summary>
		/// Load a test script file from disk
		/// </summary>
		public static TestScript Load(string pathname) {
            // Returns null if the main file or any include fails to read, so a caller gets either
            // a fully merged script or nothing.
            TestScript script = XmlFiler<TestScript>.Read(pathname);
            if (script == null) { return null; }
            // Commands and settings are refreshed before includes are merged, since merging checks
            // keys in both lists; PostRead later refreshes them again.
            if (script.Commands != null) { script.Commands.Synchronize(); }
            script.Environment.PostRead();

            // Only the top-level script's include list is followed. includeScript does not read an
            // included file's own includes, so nesting goes one level deep.
            foreach (var include in script.Includes) {
                // Includes are resolved relative to the including file, not the working directory.
                string incpath = ResolveIncludePath(pathname, include);
                TestScript incscript = XmlFiler<TestScript>.Read(incpath);
                if (incscript == null) { return null; }
                script.includeScript(incscript);
            }

            script.PostRead();
            return script;
        }

        /// <summary>
        /// A rooted include name is returned unchanged. Otherwise it is joined to the base file's
        /// directory, e.g. base "C:\s\main.xml" with include "lib\a.xml" gives "C:\s\lib\a.xml".
        /// </summary>
        public static string ResolveIncludePath(string basepathname, string includename) {
            string incpath = includename;
            if (!System.IO.Path.IsPathRooted(includename)) {
                incpath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(basepathname), includename);
            }
            return incpath;
        }

        /// <summary>
        /// Null actions are ignored. Each added action gets this script as its owner before it is
        /// linked in, and AddActionFirst below does the same at the head of the list.
        /// </summary>
        public void AddActionLast(TestScriptAction action) {
            if (action == null) { return; }
            action.Script = this;
            this.Actions.AddLast(action);
        }

        public void AddActionFirst(TestScriptAction action) {
            if (action == null) { return; }
            action.Script = this;
            this.Actions.AddFirst(action);
        }

        /// <summary>
        /// Synchronizes the test item keys, which start out empty, with the commands that they reference.
        /// This provides a table lookup for actions that need to know their item.  It is done after script
        /// load so that we don't have to recursively code the script to use this table.
        /// </summary>
        public void SynchronizeActions() {
            var lastKey = (string)null;
            // Each action receives the key of the nearest SelectTestAction at or before it. For
            // example, actions [A, Select(k1), B, Select(k2), C] get null, k1, k1, k2, k2. Actions
            // before the first select get null.
            for (var node = this.Actions.First; node != null; node = node.Next) {
                if (node.Value is SelectTestAction) {
                    lastKey = (node.Value as SelectTestAction).Key;
                }
                node.Value.TestItemKey = lastKey;
            }
        }

        public bool ContainsActionOfType<T>() where T: TestScriptAction {
            // Checks with "is", so subclasses of T also count as matches.
            IEnumerable<TestScriptAction> matches = this.Actions.Cast<TestScriptAction>().Where(e => e is T);
            if (matches.Count() == 0) { return false; }
            return true;
        }

        public TestScriptVariant GetVariant(string key) {
            // Linear search that returns the first variant whose key matches exactly, or null.
            foreach(var variant in this.Variants) {
                if (variant.Key == key) { return variant; }
            }
            return null;
        }

        public TestScriptFunctionDef GetFunction(string key) {
            // On duplicate function keys the first definition wins, because later ones are skipped
            // when the map is filled.
            if (this.m_functionmap == null) {
                this.m_functionmap = new Dictionary<String, TestScriptFunctionDef>();
                foreach (var d in this.Functions) {
                    if (!this.m_functionmap.ContainsKey(d.Key)) {
                        this.m_functionmap.Add(d.Key, d);
                    }
                }
            }
            return this.m_functionmap.ContainsKey(key) ? this.m_functionmap[key] : null;
        }

        public EC3.Ec3CommandFunction GetCommand(string key) {
            // As with functions, the first command with a given key wins when the map is built.
            if (this.m_commandmap == null) {
                this.m_commandmap = new Dictionary<string, EC3.Ec3CommandFunction>();
                foreach (var c in this.Commands) {
                    if (!this.m_commandmap.ContainsKey(c.Key)) {
                        this.m_commandmap.Add(c.Key, c);
                    }
                }
            }
            return this.m_commandmap.ContainsKey(key) ? this.m_commandmap[key] : null;
        }

        /// <summary>
        /// With no variants the script title is returned whatever the key. With variants, an
        /// unknown key yields null rather than falling back to the script title.
        /// </summary>
        public string GetTitle(string key) {
            if (this.Variants.Count == 0) { return this.Title; }
            var variant = this.GetVariant(key);
            if (variant == null) { return null; }
            return variant.Title;
        }
    }


    [XmlRoot("testScriptItem")]
    public class TestScriptItem : TestScriptExecutableElement {
        [XmlIgnore]
        public TestScript Script { get; protected set; }

        [XmlAttribute("title")]
        public String Title { get; set; }

        [XmlAttribute("expectedresult")]
        public string ExpectedResult { get; set; }

        [XmlElement("Tag")]
        public string Tag { get; set; }

        [XmlAttribute("dev")]
        public string Device { get; set; }

        public override void PostRead(TestScript script) {
            this.Script = script;
            base.PostRead(script);
        }

        public TestScriptItem() : base() { }
    }


    [XmlRoot("testScriptGroup")]
    public class TestScriptGroup : TestScriptExecutableElement {
        [XmlIgnore]
        public TestScript Script { get; protected set; }

        [XmlAttribute("title")]
        public String Title { get; set; }

        [XmlArray("items")]
        [XmlArrayItem("item")]
        public SerializableLinkedList<TestScriptItem> Items;

        public override void PostRead(TestScript script) {
            this.Script = script;
            base.PostRead(script);
            if (this.Items != null) {
                foreach (var item in this.Items) { item.PostRead(script); }
            }
        }

        public TestScriptGroup() : base() { }
    }


    [XmlRoot("TestScriptVariant"), Serializable]
    public class TestScriptVariant {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlElement("Title")]
        public string Title { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlArray("variables")]
        [XmlArrayItem("variable")]
        public SerializableLinkedList<TestScriptParameter> Variables { get; set; }

        [XmlArray("filters")]
        [XmlArrayItem("filter")]
        public SerializableLinkedList<TestScriptFilter> Filters { get; set; }

        /// <summary>
        /// Parameterless constructor for the XML serializer; it pre-creates both lists so
        /// deserialized items have somewhere to go.
        /// </summary>
        private TestScriptVariant() {
            this.Variables = new SerializableLinkedList<TestScriptParameter>();
            this.Filters = new SerializableLinkedList<TestScriptFilter>();
        }

        /// <summary>
        /// A key with no content is rejected with ArgumentNullException.
        /// </summary>
        public TestScriptVariant(string key) {
            if (!StringUtility.HasContent(key)) { throw new ArgumentNullException("Must supply key."); }
            this.Key = key;
            this.Variables = new SerializableLinkedList<TestScriptParameter>();
        }

        public void AddVariable(string key, string value) {
            this.Variables.AddLast(new TestScriptParameter(key, value));
        }
    }

    [XmlRoot("TestScriptResource"), Serializable]
    public class TestScriptResource {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlText()]
        public string Filename { get; set; }

        public TestScriptResource() { }
    }


    /// <summary>
    /// Abort raised by a script action. It records the action, the context and the reason text.
    /// </summary>
    public class TestScriptActionException : TestAbortException {
        public readonly TestScriptAction Action;
        public readonly TestContext Context;
        public readonly String Reason;

        /// <summary>
        /// Builds "&lt;action type&gt; triggered abort", adds " when processing test item
        /// &lt;key&gt;" only when the context has an item, then a blank line and "Reason:
        /// &lt;reason&gt;".
        /// </summary>
        public override string Message {
            get {
                var text = new StringBuilder();
                text.Append(this.Action.GetType().Name);
                text.Append(" triggered abort");
                if (this.Context != null && this.Context.Item != null) {
                    text.Append(" when processing test item ");
                    text.Append(this.Context.Item.Key);
                }
                text.AppendLine();
                text.AppendLine();
                text.Append("Reason: ");
                text.Append(this.Reason);
                return text.ToString();
            }
        }

        public TestScriptActionException(TestScriptAction action, TestContext context, string message) {
            this.Action = action;
            this.Context = context;
            this.Reason = message;

            // The reason is written to the context's output at abort level as soon as the
            // exception is constructed, before anything catches it.
            this.Context.Out.WriteLine(message, TestOut.Abort);
        }

    }


    [XmlRoot("TestScriptVariantVariable"), Serializable]
    public class TestScriptParameter {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }

        /// <summary>
        /// Protected so that only the serializer and subclasses can create an instance without a
        /// key.
        /// </summary>
        protected TestScriptParameter() { }

        private void construct(string key, string value) {
            if (!StringUtility.HasContent(key)) { throw new ArgumentNullException("Must supply key."); }
            this.Key = key;
            this.Value = value;
        }

        public TestScriptParameter(string key) {
            this.construct(key, null);
        }

        public TestScriptParameter(string key, string value) {
            this.construct(key, value);
        }
    }


    [XmlRoot("TestScriptSetting"), Serializable]
    public class TestScriptSetting : TestScriptParameter {
        [XmlElement("Title")]
        public string Title { get; set; }

        [XmlIgnore]
        public string DisplayTitle { get { return (StringUtility.HasContent(this.Title)) ? this.Title : this.Key; } }

        protected TestScriptSetting() : base() { }

        public TestScriptSetting(string key) : base(key) { }
        public TestScriptSetting(string key, string value) : base(key, value) { }

        /// <summary>
        /// Makes a new setting with the same key, value and title, so the copy can be changed
        /// without touching the source; a null source gives null.
        /// </summary>
        public static TestScriptSetting Copy(TestScriptSetting source) {
            if (source == null) { return null; }
            return new TestScriptSetting(source.Key, source.Value) { Title = source.Title };
        }
    }


    [XmlRoot("TestScriptFunctionDef"), Serializable]
    public class TestScriptFunctionDef : TestScriptExecutableElement {
        [XmlArray("inputs")]
        [XmlArrayItem("input")]
        public SerializableLinkedList<TestScriptParameter> Parameters { get; set; }

        private TestScriptFunctionDef() : base() { }

        public TestScriptFunctionDef(string key) : this() {
            if (!StringUtility.HasContent(key)) { throw new ArgumentNullException("Must supply key."); }
            this.Key = key;
            this.Parameters = new SerializableLinkedList<TestScriptParameter>();
        }
    }


    [XmlRoot("TestScriptSettings"), Serializable]
    public class TestScriptSettings {
        [XmlArray("settings")]
        [XmlArrayItem("setting")]
        public KeyedList<String, TestScriptSetting> Settings { get; set; }

        public TestScriptSettings() {
            // The key selector makes each setting's Key its lookup key in the list.
            this.Settings = new KeyedList<string, TestScriptSetting>(delegate(TestScriptSetting x) { return x.Key; });
        }

        public void PostRead() {
            this.Settings.Synchronize();
        }

        /// <summary>
        /// Each setting is copied individually, so the result shares no setting objects with the
        /// source.
        /// </summary>
        public static TestScriptSettings Copy(TestScriptSettings source) {
            if (source == null) { return null; }
            TestScriptSettings copy = new TestScriptSettings();
            foreach (var setting in source.Settings) { copy.Settings.AddLast(TestScriptSetting.Copy(setting)); }
            return copy;
        }

        /// <summary>
        /// Keys missing here are added as copies only when addNew is true. Keys present here take
        /// the source value unless the source value is null, and titles here are never changed. For
        /// example, this {a=1} merged with {a=null, b=2} and addNew false stays {a=1}.
        /// </summary>
        public void Merge(TestScriptSettings source, bool addNew) {
            if (source == null) { return; }
            foreach (var setting in source.Settings) {
                if (!this.Settings.ContainsKey(setting.Key)) {
                    if (addNew) { this.Settings.Add(TestScriptSetting.Copy(setting)); }
                } else if (setting.Value != null) {
                    this.Settings[setting.Key].Value = setting.Value;
                }
            }
        }

        /// <summary>
        /// Keeps only keys present in both. Each result entry takes its value from b and its title
        /// from a. For example, a {x=1 "X"} and b {x=2 "Ex", y=3} give {x=2 "X"}, and null input on
        /// either side gives null.
        /// </summary>
        public static TestScriptSettings Intersect(TestScriptSettings a, TestScriptSettings b) {
            if (a == null || b == null) { return null; }

            TestScriptSettings tsa = a;
            TestScriptSettings tsb = b;

            // Iterates over the larger list and checks membership in the smaller, so result order
            // follows the larger list; on equal counts a is iterated.
            if (b.Settings.Count > a.Settings.Count) {
                tsa = b;
                tsb = a;
            }

            TestScriptSettings result = new TestScriptSettings();
            foreach (var seta in tsa.Settings) {
                if (tsb.Settings.ContainsKey(seta.Key)) {
                    // The lookups use a and b, not tsa and tsb, so value and title sources stay
                    // fixed whichever list was iterated.
                    TestScriptSetting setta = a.Settings[seta.Key];
                    TestScriptSetting settb = b.Settings[seta.Key];
                    TestScriptSetting setr = new TestScriptSetting(settb.Key, settb.Value);
                    setr.Title = setta.Title;
                    result.Settings.Add(setr);
                }
            }

            return result;
        }


        public static TestScriptSettings Load(string pathname) {
            TestScriptSettings settings = XmlFiler<TestScriptSettings>.Read(pathname);
            // Keys are refreshed only when the read succeeds; a failed read returns null.
            if (settings != null) { settings.PostRead(); }
            return settings;
        }

        /// <summary>
        /// Returns XmlFiler's result for the write.
        /// </summary>
        public bool Save(string pathname) { return XmlFiler<TestScriptSettings>.Write(pathname, this); }
    }


    [XmlRoot("TestScriptFilter"), Serializable]
    public class TestScriptFilter {
        [XmlAttribute("dev")]
        public string Device { get; set; }

        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlAttribute("title")]
        public string Title { get; set; }

        protected TestScriptFilter() { }

        public TestScriptFilter(string device, string key) {
            this.Device = device;
            this.Key = key;
        }

    }
}
