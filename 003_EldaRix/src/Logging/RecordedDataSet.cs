using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using EldaRix.Collections;
using EldaRix.Compression;
using EldaRix.EC3;
using EldaRix.Identifiers;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;

namespace EldaRix.Logging
{
    /// <summary>
    /// This class describes a complete Logging experiment, FE5 or FE6.
    /// It it the top-level class which contains one or more groups of 
    /// <see cref="RecordedTimelineGroup"/>. It can be saved and recovered
    /// from file, and should represent all the information necessary to disambiguate
    /// a complete Logging experiment.
    /// It is stored internally within a CompositeFile.
    /// </summary>
    [XmlRoot("compositeFile")]
	public class RecordedDataSet : PackedFile
    {
        /// <summary>
        /// This attribute returns the UniqueID for the composite file type
        /// used to store datasets. {REC}
        /// </summary>
        [XmlAttribute("type")]
        public override string TypeId { get { return "REC"; } }

        /// <summary>
        /// This attribute contains a Serializable collection of timeline groups
        /// stored within the data-set.
        /// </summary>
        [XmlArray("TimelineGroups")]
        [XmlArrayItem("TimelineGroup")]
        public SerializableLinkedList<RecordedTimelineGroup> TimelineGroups { get; set; }

        [XmlIgnore]
        public RecordedTimelineGroup FirstGroup
        {
            get
            {
                // Returns null when the list is missing or empty, and never throws for either
                // case.
                if (TimelineGroups == null) return null;
                if (TimelineGroups.Count < 1) return null;
                return TimelineGroups.First.Value;
            }
        }

        /// <summary>
        /// This function implies a data-set which does not contain a file
        /// </summary>
        /// <remarks>
        /// This function is protected so that it cannot be called publicly.
        /// Only file based data sets are wanted.
        /// </remarks>
        protected RecordedDataSet() : base()
        {
            // A new set always starts with an empty group list, never null, so NewTimelineGroup
            // and PostRead can walk it.
            this.TimelineGroups = new SerializableLinkedList<RecordedTimelineGroup>();
        }

        /// <summary>
        /// This function opens a previously saved RecordedDataSet file, 
        /// and returns an instance of a <see cref="RecordedDataSet"/> with the data from the file.
        /// </summary>
        /// <param name="pathname">Filesystem Path to a file containing a dataset</param>
        public static RecordedDataSet Open(string pathname)
        {
            PackedFile file = Open(pathname, true);
            // A file that is not a dataset gives null here, and PostRead is then skipped.
            RecordedDataSet document = file as RecordedDataSet;

            // Group Parent links are not serialized, so they must be restored before the dataset
            // is used.
            document?.PostRead();
            
            return document;
        }

        public static RecordedDataSet NewDataSet()
        {
            var dataset = new RecordedDataSet();
            // If the packed file cannot be created, no dataset is returned and callers must check
            // for null.
            if (!dataset.New())
            {
                return null;
            }
            return dataset;
        }

        /// <summary>
        /// This internal function is invoked when a dataset has been opened from a file.
        /// It ensures that all the Timeline groups know that they belong to this set.
        /// </summary>
        public void PostRead()
        {
            // Every group is relinked in list order. This assumes TimelineGroups is not null.
            LinkedListNode<RecordedTimelineGroup> group = this.TimelineGroups.First;
            while (group != null)
            {
                group.Value.PostRead(this);
                group = group.Next;
            }
        }

        /// <summary>
        /// This function returns a newly created <see cref="RecordedTimelineGroup"/> object,
        /// and adds it to the dataset. It should be completely set-up on return.
        /// </summary>
        /// <returns>new <see cref="RecordedTimelineGroup"/></returns>
        public RecordedTimelineGroup NewTimelineGroup()
        {
            // The constructor sets the group's Parent to this set, so no PostRead is needed for
            // new groups.
            RecordedTimelineGroup group = new RecordedTimelineGroup(this);
            this.TimelineGroups.AddLast(group);

            return group;
        }

        /// <summary>
        /// This default accessor returns a <see cref="System.Collections.Generic.LinkedList{RecordedTimeline}"/> 
        /// containing each timeline in all groups.
        /// </summary>
        [XmlIgnore]
        public LinkedList<RecordedTimeline> AllTimelines
        {
            get
            {
                // Concat is lazy. The chain is only walked once, when the final list is built.
                IEnumerable<RecordedTimeline> rval = new LinkedList<RecordedTimeline>();

                LinkedListNode<RecordedTimelineGroup> group = this.TimelineGroups.First;
                while (group != null)
                {
                    rval = rval.Concat(group.Value.Timelines);
                    group = group.Next;
                }

                // Returns a fresh list, ordered by group and then by timeline. Adding or removing
                // entries does not touch the groups, but the timeline objects are shared.
                return new LinkedList<RecordedTimeline>(rval);
            }
        }
        
        public static string DefaultStyleSheetFilename = "stylesheet.xml";
    }    
}
