using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;
using EldaRix.EC3;
using EldaRix.EC3.Data;
using EldaRix.Identifiers;
using System.IO;

namespace EldaRix.Logging
{
    /// <summary>
    /// This class contains various other classes to allow EC3 board program
    /// start times, sample intervals and stop conditions to be varied
    /// with respect to one another.  
    /// 
    /// It is not possible to reproduce EP based log events.
    /// </summary>
    [XmlRoot("RecordedTimelineGroup")]
    public class RecordedTimelineGroup
    {
        /// <summary>
        /// This internal member and accessor stores an instance of parent dataset
        /// </summary>
        [XmlIgnore]
        public RecordedDataSet Parent { get; protected set; }

        /// <summary>
        /// The parameterless constructor leaves this null. Only the parent-taking constructor
        /// creates the list.
        /// </summary>
        [XmlArray("Timelines")]
        [XmlArrayItem("Timeline")]
        public SerializableLinkedList<RecordedTimeline> Timelines { get; set; }

        /// <summary>
        /// This internal accessor stores the global reference offset at which this timeline group
        /// started logging, if this data is available.  The reference offset is measured in seconds
        /// and measured from the first captured sample value in the <see cref="RecordedTimeline"/>
        /// descendent contained in this group. All other recording <see cref="RecordedTimeline"/>
        /// in this instance should have a start reference offset (in seconds) relative to that offset,
        /// which may be POSITIVE or NEGATIVE.
        /// That is to say, a timeline in the group, may have begun before or after the first captured sample
        /// in the instance.
        /// A timeline group is implicitly ordered by this feature.
        /// A timeline group with one timeline has an arbitrary zero referenceStartOffset.
        /// Pressing F6 while the EC3 is in the Main Screen of the Logging App will start all logs
        /// simultaneously which sets the reference offset to zero--this requires a little work to be done in the logger
        /// board program.
        /// </summary>
        [XmlElement("StartReferenceOffset")]
        public double? StartReferenceOffset { get; set; }

        /// <summary>
        /// This function is required by the serialisation mechanism. It implies 
        /// a null value for <see cref="StartReferenceOffset"/>, which although it 
        /// can be set, is usually arbitrary.
        /// </summary>
        protected RecordedTimelineGroup()
            : base()
        {

        }

        /// <summary>
        /// This constructor creates a new, empty <see cref="RecordedTimelineGroup"/> for the supplied dataset.
        /// </summary>
        /// <param name="parent">The parent <see cref="RecordedDataSet"/> instance</param>
        public RecordedTimelineGroup(RecordedDataSet parent)
            : base()
        {
            // A parent is required because GetPackageTemplates, GetTimelinePackageTemplate and
            // NewTimeline read Parent.
            if (parent == null)
                throw new Exception("RecordedTimelineGroup() - Must supply parent data-set.");

            this.Parent = parent;
            this.Timelines = new SerializableLinkedList<RecordedTimeline>();
        }

        /// <summary>
        /// This internal method is invoked when a dataset is opened.
        /// it ensures that all the contained timelines know which parent
        /// object they belong to.
        /// </summary>
        public void PostRead(RecordedDataSet parent)
        {
            if (parent == null)
                throw new Exception("RecordedTimelineGroup.PostRead() - Must supply parent data-set.");

            // Parent is not serialized, so it is restored here before each timeline is relinked to
            // this group.
            this.Parent = parent;
            LinkedListNode<RecordedTimeline> timeline = this.Timelines.First;
            while (timeline != null)
            {
                timeline.Value.PostRead(this);
                timeline = timeline.Next;
            }
        }

        /// <summary>
        /// This function creates a new <see cref="RecordedTimeline"/> object and populates
        /// it with the timebase units, <paramref name="timeunit"/> and template, <paramref name="template"/>.
        /// </summary>
        /// <param name="timeunit">The <see cref="RecordedTimebaseUnit"/> to use to mark this timeline</param>
        /// <param name="template">The <see cref="Ec3Document"/> to use to drive this timeline</param>
        /// <returns>an instance of <see cref="RecordedTimeline"/>, or null if <paramref name="template"/> is null or <paramref name="multiplier"/> is not positive</returns>
        public RecordedTimeline NewTimeline(RecordedTimebaseUnit timeunit, double multiplier, Ec3Document template)
        {
            // A zero or negative multiplier, or a missing template, adds nothing and returns null.
            if (multiplier <= 0.0 || template == null)
                return null;

            var tline = new RecordedTimeline(template, this, timeunit, multiplier);
            // The timeline is added before the import. If ImportFile throws, the timeline stays in
            // the list.
            Timelines.Add(tline);

            // ensure the template is also in the archive
            if(Parent.IsOpen && File.Exists(template.Pathname))
                Parent.ImportFile(template.Pathname);

            return tline;
        }
        public RecordedTimeline NewTimeline(RecordedTimebaseUnit timeunit, Ec3Document template)
        {
            // Uses a multiplier of 1.
            return NewTimeline(timeunit, 1, template);
        }

        /// <summary>
        /// This default accessor returns the maximum number of <see cref="RecordedTimelineEvent"/> 
        /// occuring in any <see cref="RecordedTimeline"/> descendent contained in a <see cref="RecordedTimelineGroup"/>
        /// </summary>
        public int MaximumTimelineEventCount
        {
            get
            {
                int rval = 0;
                LinkedListNode<RecordedTimeline> timeline = this.Timelines.First;
                while (timeline != null)
                {
                    // Counts EventDefinitions per timeline. An empty group gives 0.
                    rval = Math.Max(timeline.Value.EventDefinitions.Count, rval);
                    timeline = timeline.Next;
                }

                return rval;
            }
        }

        /// <summary>
        /// The index is zero-based and found by walking the list. A negative or too-large index
        /// returns null.
        /// </summary>
        public RecordedTimeline GetTimeline(int index)
        {
            int i = 0;
            var timeline = this.Timelines.First;
            while (timeline != null)
            {
                if(i == index)
                    return timeline.Value;
                timeline = timeline.Next;
                i++;
            }
            return null;
        }
        /// <summary>
        /// Returns the first timeline with a matching Id, or null if there is none.
        /// </summary>
        public RecordedTimeline GetTimeline(Guid id)
        {
            LinkedListNode<RecordedTimeline> timeline = this.Timelines.First;
            while (timeline != null)
            {
                if(id == timeline.Value.Id)
                    return timeline.Value;
                timeline = timeline.Next;
            }
            return null;
        }

        /// <summary>
        /// This function can be used to acquire a pointer to the EC3 template document used to drive 
        /// the hardware for a particular timeline.  It must be a usable reference to
        /// a template file, such as returned by <see cref="GetPackageTemplates"/>
        /// </summary>
        /// <param name="timeline"></param>
        /// <returns></returns>
        public DeviceTemplateFileIdentifier GetTimelinePackageTemplate(RecordedTimeline timeline)
        {
            if (timeline == null)
                return null;

            // Reference comparison, so a timeline from another group returns null even if it has
            // the same template.
            if (timeline.Parent != this)
                return null;

            // The template is resolved inside the dataset's working folder. A file that is not a
            // valid template gives null.
            var pathname = Path.Combine(Parent.WorkingFolder, timeline.TemplateFilename);
            if(!DeviceTemplateFileIdentifier.IsValidTemplateFile(pathname))
                return null;

            return new DeviceTemplateFileIdentifier(pathname);
        }

        /// <summary>
        /// This function constructs a list of unique package template names, 
        /// (uses <see cref="RecordedTimeline.TemplateFilename"/> checks that they exist, 
        /// and adds them to a list of <see cref="DeviceTemplateFileIdentifier"/>.
        /// </summary>
        /// <returns>A ccollection of usable <see cref="DeviceTemplateFileIdentifier"/> references to informatikon contained in each template file.</returns>
        public LinkedList<DeviceTemplateFileIdentifier> GetPackageTemplates()
        {
            LinkedList<string> names = new LinkedList<string>();
            LinkedListNode<RecordedTimeline> timeline = this.Timelines.First;
            while (timeline != null)
            {
                // Only the file name is lowercased, so names differing only in case are listed
                // once. The first-seen order is kept.
                var pathname = Path.Combine(Parent.WorkingFolder, timeline.Value.TemplateFilename.ToLower());
                if (!names.Contains(pathname))
                    names.AddLast(pathname);
                timeline = timeline.Next;
            }

            LinkedList<DeviceTemplateFileIdentifier> templates = new LinkedList<EldaRix.Identifiers.DeviceTemplateFileIdentifier>();
            LinkedListNode<string> name = names.First;
            while (name != null)
            {
                // Missing or invalid templates are dropped without notice, so the result can be
                // shorter than the list of distinct names.
                if (DeviceTemplateFileIdentifier.IsValidTemplateFile(name.Value))
                {
                    DeviceTemplateFileIdentifier ident = new DeviceTemplateFileIdentifier(name.Value);
                    templates.AddLast(ident);
                }
                name = name.Next;
            }

            return templates;
        }

        /// <summary>
        /// This default accessor returns the first <see cref="RecordedTimeline.StartReferenceOffset"/>
        /// occuring in any descendent <see cref="RecordedTimeline"/> occuring in this instance. It should be
        /// the most negative value of any offset occuring within the <see cref="Timelines"/> collection
        /// contained in this object.
        /// </summary>
        [XmlIgnore]
        public double FirstReferenceOffset
        {
            get
            {
                // Starting from 0.0 means the result is never above zero. Offsets 2.5 and 4 give
                // 0, while offsets -3 and 1 give -3. An empty group gives 0.
                double rval = 0.0;

                LinkedListNode<RecordedTimeline> timeline = this.Timelines.First;
                while (timeline != null)
                {
                    if (timeline.Value.StartReferenceOffset < rval)
                        rval = timeline.Value.StartReferenceOffset;
                    timeline = timeline.Next;
                }

                return rval;
            }
        }

        /// <summary>
        /// This default accessor returns the greatest <see cref="RecordedTimeline.EndReferenceOffset"/>
        /// occuring in any descendent <see cref="RecordedTimeline"/> occuring in this instance. It should be
        /// the most positive value of any offset occuring within the <see cref="Timelines"/> collection
        /// contained in this object.
        /// </summary>
        [XmlIgnore]
        public double LastReferenceOffset
        {
            get
            {
                // Starting from 0.0 means the result is never below zero. End offsets -5 and -2
                // give 0, while 7 and 12 give 12. An empty group gives 0.
                double rval = 0.0;

                LinkedListNode<RecordedTimeline> timeline = this.Timelines.First;
                while (timeline != null)
                {
                    if (timeline.Value.EndReferenceOffset > rval)
                        rval = timeline.Value.EndReferenceOffset;
                    timeline = timeline.Next;
                }

                return rval;
            }
        }

        /// <summary>
        /// This accessor is provided to acquire the greatest <see cref="RecordedTimelineEvent.Time"/> value
        /// occuring in any <see cref="RecordedTimeline"/> occuring in a timeline group.
        /// </summary>
        [XmlIgnore]
        public double TimelineGroupReferenceLength
        {
            // Both bounds are clamped at zero, so the span always includes zero. A first offset of
            // -3 and a last of 10 give 13. An empty group gives 0.
            get { return this.LastReferenceOffset - this.FirstReferenceOffset; }
        }


    }
}
