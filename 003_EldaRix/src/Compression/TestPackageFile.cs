/*
 * Defines the XML shapes of a test package. A TestPackageFile carries one header, which holds
 * lists of scripts, included scripts, resources, roles and an issue log. Each script may hold
 * filters, each pairing a key with a device specifier. The header constructor creates every list
 * empty, so callers can add to them without null checks. A script's Filters list, by contrast, is
 * created only on the first AddFilter. TestPackageFile builds its header in its constructor, so a
 * new package starts with that empty structure.
 */
using System;
using System.Security.Cryptography;
using System.Xml.Serialization;

using EldaRix.Collections;

#region "Script Storage Format Classes"

namespace EldaRix.Compression {
    /// <summary>
    /// Key and Device are stored as XML attributes of the filter element, while Path and Title are
    /// stored as child elements.
    /// </summary>
    [XmlRoot("TestPackageScriptFilterInfo")]
    public class TestPackageScriptFilterInfo {
        #region Public fields

        [XmlAttribute("key")]
            public string Key { get; set; }      //! The Unique name of the script. It should consist of a Numerical ID that starts at 1, followed by an \a _ and then the script name. E.g. 1_Sweep

        [XmlAttribute("dev")]
            public string Device { get; set; }      //! The Device specifier of the script. This should be entered the same as you would the 3 letter identifier to specify a Device within a test harness.

        [XmlElement("Path")]
            public string Path { get; set; }

        [XmlElement("Title")]
            public string Title { get; set; }

        #endregion

        #region Compiler Generated constructors
        /// <summary>
        /// Leaves every property null; only the public constructor sets Key and Device.
        /// </summary>
        protected TestPackageScriptFilterInfo() {
        }

        public TestPackageScriptFilterInfo(string key, string device) {
            Key = key;
            Device = device;
        }
        #endregion
    }


    [XmlRoot("TestPackageScriptInfo")]
    public class TestPackageScriptInfo {
        #region Public fields

        [XmlAttribute("key")]
            public string Key { get; set; }      //! The Unique name of the script. It should consist of a Numerical ID that starts at 1, followed by an \a _ and then the script name. E.g. 1_Sweep

        [XmlAttribute("isVariant")]
            public bool IsVariant { get; set; }      //! Specifies whether this test script is a primary or a variant of another script.

        [XmlElement("Path")]
            public string Path { get; set; }

        [XmlElement("Title")]
            public string Title { get; set; }

        [XmlElement("Description")]
            public string Description { get; set; }

        /// <summary>
        /// Not persisted in XML, so any value set here does not survive a save and reload.
        /// </summary>
        [XmlIgnore]
            public bool RequiresLogin { get; set; }

        /// <summary>
        /// Carries no XML attribute, so XmlSerializer stores it as a child element named after the
        /// property.
        /// </summary>
        public int IssueNumber { get; set; }
        #endregion

        #region Navigation into the structure
        [XmlArray("Filters")]
        [XmlArrayItem("Filter")]
        public SerializableLinkedList<TestPackageScriptFilterInfo> Filters { get; set; }      //! The file IDs of the variations included within this script, named in the style \e XXXX_TitleOfScript

        /// <summary>
        /// True only when the list exists and holds at least one filter.
        /// </summary>
        [XmlIgnore]
        public bool HasFilters {
            get {
                if (Filters == null) {
                    return false;
                }

                if (Filters.Count < 1) {
                    return false;
                }

                return true;
            }
        }
        #endregion

        #region Compiler Generated constructors
        /// <summary>
        /// Sets the same defaults as the public constructor but leaves Key null and IsVariant
        /// false.
        /// </summary>
        protected TestPackageScriptInfo() {
            RequiresLogin = false;
            IssueNumber = 0;
        }

        /// <summary>
        /// Throws when the key is null or empty. Filters stays null until the first AddFilter call.
        /// </summary>
        public TestPackageScriptInfo(string key, bool variant) {
            if (string.IsNullOrEmpty(key)) {
                throw new ArgumentNullException("Must supply key.");
            }

            RequiresLogin = false;
            IssueNumber = 0;
            Key = key;
            IsVariant = variant;
        }
        #endregion

        #region Path Manipulation

        /// <summary>
        /// Ignores a null filter, creates the list on first use and appends at the end, so
        /// insertion order is kept. Duplicate keys are not checked.
        /// </summary>
        public void AddFilter(TestPackageScriptFilterInfo filterInfo) {
            if (filterInfo != null) {
                if (Filters == null) {
                    Filters = new SerializableLinkedList<TestPackageScriptFilterInfo>();
                }

                Filters.AddLast(filterInfo);
            }
        }

        #endregion
    }

    [XmlRoot("TestPackageHeader")]
    public class TestPackageFileHeaderInfo {
        #region Public fields

        [XmlElement("IssueNumber")]
            public int IssueNumber { get; set; }

        [XmlElement("Author")]
            public string Author { get; set; }

        #endregion

        #region Navigation into the structure

        [XmlArray("Scripts")]
        [XmlArrayItem("Script")]
        public SerializableLinkedList<TestPackageScriptInfo> Scripts { get; set; }

        [XmlElement("Main")]
        public string MainScript { get; set; }

        [XmlArray("Includes")]
        [XmlArrayItem("Include")]
        public SerializableLinkedList<string> IncludedScripts { get; set; }

        [XmlArray("Resources")]
        [XmlArrayItem("Resource")]
        public SerializableLinkedList<string> Resources { get; set; }

        [XmlArray("AuthorRoles")]
        [XmlArrayItem("AuthorRole")]
        public SerializableLinkedList<string> AuthorRoles { get; set; }

        #endregion

        #region Security
        [XmlElement("RequireUserLogin")]
        public bool RequireUserLogin { get; set; }

        [XmlArray("UserRoles")]
        [XmlArrayItem("UserRole")]
        public SerializableLinkedList<string> UserRoles { get; set; }
        #endregion

        #region Comments

        [XmlArray("IssueLog")]
        [XmlArrayItem("Issue")]
        public SerializableLinkedList<string> IssueLog { get; set; }

        #endregion

        /// <summary>
        /// Every list starts empty rather than null, and user login is not required by default.
        /// </summary>
        public TestPackageFileHeaderInfo() {
            Scripts         = new SerializableLinkedList<TestPackageScriptInfo>();
            IncludedScripts = new SerializableLinkedList<string>();
            Resources       = new SerializableLinkedList<string>();
            AuthorRoles     = new SerializableLinkedList<string>();
            RequireUserLogin = false;
            UserRoles       = new SerializableLinkedList<string>();
            IssueLog        = new SerializableLinkedList<string>();
        }
    }

    /// <summary>
    /// Shares the compositeFile root name with BoxFile; only TypeId differs, returning TSX instead
    /// of BOX.
    /// </summary>
    [XmlRoot("compositeFile")]
    public class TestPackageFile : PackedFile {

		[XmlAttribute("type")]
		public override string TypeId { get { return "TSX"; } }

        [XmlElement("tsxFileInfo")]
        public TestPackageFileHeaderInfo Header { get; set; }

        public TestPackageFile()
            : base() {
            Header = new TestPackageFileHeaderInfo();
        }

        /// <summary>
        /// Overrides the base hook so it always reports success, with no further step after
        /// opening.
        /// </summary>
        protected override bool postOpenAll() {
            return true;
        }
    }
}
#endregion
