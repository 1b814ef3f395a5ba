/*
 * Turns a recorded data set into a layout model for display. CreateLayout checks that every chosen
 * timeline belongs to the data set. buildspans then places the timelines end to end, group by
 * group, on one shared reference-time axis, and folds their data spans into one sorted list of
 * non-overlapping ranges. buildstripsandchannels spreads each timeline's channels over strips
 * according to the arrangement setting. Clear replaces the lists, and CreateLayout calls it first
 * and again after a failed build step, so a false return leaves the lists empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;
using EldaRix.Logging;
using EldaRix.ViewModel;

namespace EldaRix.UX.Logging.ViewModel
{
    public class RecordedDataSetViewModel
    {
        public RecordedDataSet Parent { get; protected set; }

        /// <summary>
        /// Timelines chosen by the last CreateLayout call, in the order given. buildspans and
        /// buildstripsandchannels read from it, and Clear empties it.
        /// </summary>
        protected LinkedList<RecordedTimeline> m_selectedtimelines;

        public RecordedDataSetStyleSettings InitialSettings { get; set; }

        public LinkedList<RecordedDataSetStripViewModel> Strips { get; set; }

        public LinkedList<RecordedDataSetTimelineViewModel> Timelines { get; set; }

        public LinkedList<RecordedDataSetSpanViewModel> Spans { get; set; }

        /// <summary>
        /// The data set is required because CreateLayout compares each timeline's Root with Parent.
        /// Clear then makes every list non-null before any layout is built.
        /// </summary>
        public RecordedDataSetViewModel(RecordedDataSet parent)
        {
            if (parent == null)
            {
                throw new Exception("RecordedDataSetViewModel() - Must supply data-set.");
            }
            Parent = parent;
            Clear();
        }

        public bool CreateLayout(RecordedDataSetStyleSettings initialsettings)
        {
            // Lays out every timeline in the data set, as listed by Parent.AllTimelines.
            return CreateLayout(Parent.AllTimelines, initialsettings);
        }

        public bool CreateLayout(LinkedList<RecordedTimeline> timelines, RecordedDataSetStyleSettings initialsettings)
        {
            // Clearing before the null checks means a call with missing arguments also throws away
            // any earlier layout.
            Clear();
            if ((timelines == null) || (initialsettings == null))
            {
                return false;
            }
            InitialSettings = initialsettings;
            for (LinkedListNode<RecordedTimeline> tlnode = timelines.First; tlnode != null; tlnode = tlnode.Next)
            {
                // A timeline from another data set throws instead of returning false, and the
                // timelines copied before it stay in the selection list.
                if (tlnode.Value.Root != Parent)
                {
                    throw new Exception("RecordedDataSetViewModel.CreateLayout() - Attempt to pass in timelines outside of the data-set.");
                }
                m_selectedtimelines.AddLast(tlnode.Value);
            }
            if (!buildspans())
            {
                Clear();
                return false;
            }
            if (!buildstripsandchannels())
            {
                Clear();
                return false;
            }
            return true;
        }

        public void Clear()
        {
            Strips = new LinkedList<RecordedDataSetStripViewModel>();
            Spans = new LinkedList<RecordedDataSetSpanViewModel>();
            Timelines = new LinkedList<RecordedDataSetTimelineViewModel>();
            m_selectedtimelines = new LinkedList<RecordedTimeline>();
        }

        protected bool buildspans()
        {
            // Groups are gathered in the order their first selected timeline appears, each group
            // once, so this order decides where each group lands on the axis.
            LinkedList<RecordedTimelineGroup> groups = new LinkedList<RecordedTimelineGroup>();
            LinkedListNode<RecordedTimeline> tlnode;
            for (tlnode = m_selectedtimelines.First; tlnode != null; tlnode = tlnode.Next)
            {
                if (!groups.Contains(tlnode.Value.Parent))
                {
                    groups.AddLast(tlnode.Value.Parent);
                }
            }
            // No selected timelines means no groups, which CreateLayout treats as failure.
            if (groups.Count < 1)
            {
                return false;
            }
            // currentru is the running start of the current group on the shared axis. Each group
            // moves it on by the group's full reference length, whether or not all of that group's
            // timelines are selected.
            double currentru = 0.0;
            for (LinkedListNode<RecordedTimelineGroup> groupnode = groups.First; groupnode != null; groupnode = groupnode.Next)
            {
                double groupoffset = groupnode.Value.FirstReferenceOffset;
                // Timelines are visited in the group's own order, not the selection order, and
                // unselected ones are skipped.
                for (LinkedListNode<RecordedTimeline> tnode = groupnode.Value.Timelines.First; tnode != null; tnode = tnode.Next)
                {
                    if (!m_selectedtimelines.Contains(tnode.Value))
                    {
                        continue;
                    }
                    RecordedDataSetTimelineViewModel tlviewmodel = new RecordedDataSetTimelineViewModel(tnode.Value);
                    // Times are shifted so that the group's first reference offset maps to
                    // currentru. For example, with currentru 100, group offset 20 and timeline
                    // offsets 30 to 80, the timeline covers 110 to 160.
                    tlviewmodel.StartTime = currentru + tnode.Value.StartReferenceOffset - groupoffset;
                    tlviewmodel.EndTime = currentru + tnode.Value.EndReferenceOffset - groupoffset;
                    Timelines.AddLast(tlviewmodel);
                    for (int i = 0; i < tnode.Value.Spans.Count; i++)
                    {
                        // Span times are relative to their timeline, so the timeline's placed
                        // start is passed in to move them onto the shared axis.
                        addspan(tnode.Value.Spans[i], tlviewmodel.StartTime);
                    }
                }
                currentru += groupnode.Value.TimelineGroupReferenceLength;
            }
            return true;
        }

        /// <summary>
        /// Inserts a span into Spans, which is kept sorted by start time with no two entries
        /// overlapping. A span that overlaps or touches an entry widens that entry instead of
        /// adding a new one. For example, with entries 0-5 and 10-15, adding 4-11 widens the first
        /// entry to 0-11. That entry now reaches 10, so the second is folded in, leaving one entry
        /// 0-15. A null span adds nothing and returns false.
        /// </summary>
        protected bool addspan(RecordedDataSpan span, double starttime)
        {
            if (span == null)
            {
                return false;
            }
            RecordedDataSetSpanViewModel spanviewmodel = new RecordedDataSetSpanViewModel();
            spanviewmodel.StartTime = span.StartTimeOffsetReference + starttime;
            spanviewmodel.EndTime = span.EndTimeOffsetReference + starttime;
            LinkedListNode<RecordedDataSetSpanViewModel> node = Spans.First;
            LinkedListNode<RecordedDataSetSpanViewModel> insertnode = null;
            for (; node != null; node = node.Next)
            {
                // A span that ends before this node starts goes in just before the node as its
                // own entry, and the scan stops.
                if (spanviewmodel.EndTime < node.Value.StartTime)
                {
                    insertnode = node;
                    break;
                }
                // A merge here covers any overlap: the span lies inside the node, sticks out at
                // either end, or covers it whole. For example, node 5-10
                // absorbs 6-9 and stays 5-10. Later nodes the widened node now reaches are folded in.
                if (spanviewmodel.StartTime <= node.Value.EndTime && spanviewmodel.EndTime >= node.Value.StartTime)
                {
                    node.Value.StartTime = Math.Min(node.Value.StartTime, spanviewmodel.StartTime);
                    node.Value.EndTime = Math.Max(node.Value.EndTime, spanviewmodel.EndTime);
                    while (node.Next != null && node.Next.Value.StartTime <= node.Value.EndTime)
                    {
                        node.Value.EndTime = Math.Max(node.Value.EndTime, node.Next.Value.EndTime);
                        Spans.Remove(node.Next);
                    }
                    return true;
                }
            }
            // A null insertnode means no entry starts after the span's end and none overlapped, so
            // the span goes last.
            if (insertnode != null)
            {
                Spans.AddBefore(insertnode, spanviewmodel);
            }
            else
            {
                Spans.AddLast(spanviewmodel);
            }
            return true;
        }

        /// <summary>
        /// Places each channel of each selected timeline, in selection order, into a strip. A key
        /// already present in some strip joins the first such strip, so channels with the same key
        /// from different timelines share it. Under Strip arrangement, a new key gets its own
        /// strip. Under Overlaid, a new key creates the first strip only when none exist, and
        /// otherwise joins the first strip.
        /// </summary>
        protected bool buildstripsandchannels()
        {
            {
                LinkedListNode<RecordedTimeline> tnode = m_selectedtimelines.First;
                while (tnode != null)
                {
                    for (LinkedListNode<RecordedChannelDefinition> cnode = tnode.Value.Channels.First; cnode != null; cnode = cnode.Next)
                    {
                        int nexisting;
                        RecordedDataSetStripViewModel striptoaddchannelto;
                        striptoaddchannelto = findfirststripwithchannel(cnode.Value.Key, out nexisting);
                        if (striptoaddchannelto == null)
                        {
                            if ((InitialSettings.Arrangement == RecordedDataSetStyleInitialArrangement.Strip)
                                || ((InitialSettings.Arrangement == RecordedDataSetStyleInitialArrangement.Overlaid) && (Strips.Count == 0)))
                            {
                                striptoaddchannelto = new RecordedDataSetStripViewModel(this);
                                Strips.AddLast(striptoaddchannelto);
                            }
                            else
                            {
                                striptoaddchannelto = Strips.First.Value;
                            }
                        }
                        RecordedDataSetChannelViewModel channelviewmodel = new RecordedDataSetChannelViewModel(striptoaddchannelto, cnode.Value.Key);
                        striptoaddchannelto.Channels.AddLast(channelviewmodel);
                    }
                    tnode = tnode.Next;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks every strip and every channel in list order, comparing each channel's Key.Value
        /// with key by string equality. Returns the first strip holding a match, or null if there
        /// is none, and sets nexisting to the total number of matching channels across all strips.
        /// </summary>
        protected RecordedDataSetStripViewModel findfirststripwithchannel(string key, out int nexisting)
        {
            nexisting = 0;
            RecordedDataSetStripViewModel member = null;
            for (LinkedListNode<RecordedDataSetStripViewModel> stripnode = Strips.First; stripnode != null; stripnode = stripnode.Next)
            {
                for (LinkedListNode<RecordedDataSetChannelViewModel> cnode = stripnode.Value.Channels.First; cnode != null; cnode = cnode.Next)
                {
                    if (cnode.Value.Key.Value == key)
                    {
                        if (member == null)
                        {
                            member = stripnode.Value;
                        }
                        nexisting += 1;
                    }
                }
            }
            return member;
        }
    }

    /// <summary>
    /// Holds the channels placed together in one strip. The public constructor starts it with an
    /// empty channel list.
    /// </summary>
    public class RecordedDataSetStripViewModel
    {
        public RecordedDataSetViewModel Parent { get; protected set; }
        public LinkedList<RecordedDataSetChannelViewModel> Channels { get; set; }

        protected RecordedDataSetStripViewModel() { }

        public RecordedDataSetStripViewModel(RecordedDataSetViewModel parent)
        {
            Channels = new LinkedList<RecordedDataSetChannelViewModel>();
        }
    }

    /// <summary>
    /// A channel entry in a strip. The constructor rejects a null parent or a null or empty key,
    /// and stores the key in the Key member inherited from ItemViewModel.
    /// </summary>
    public class RecordedDataSetChannelViewModel : ItemViewModel
    {
        public Guid TimelineId { get; protected set; }

        public RecordedDataSetChannelViewModel(RecordedDataSetStripViewModel parent, string key)
        {
            if (parent == null)
            {
                throw new Exception("RecordedDataSetChannelViewModel() - Must supply parent.");
            }
            if (String.IsNullOrEmpty(key))
            {
                throw new Exception("RecordedDataSetChannelViewModel() - Must supply key.");
            }
            Key.Value = key;
        }
    }

    /// <summary>
    /// Where one selected timeline sits on the shared axis; buildspans sets StartTime and EndTime.
    /// The public constructor requires the source timeline and copies its Id.
    /// </summary>
    public class RecordedDataSetTimelineViewModel
    {
        public Guid Id { get; set; }
        public RecordedTimeline Source { get; protected set; }
        public double StartTime { get; set; }
        [XmlAttribute("end")]
        public double EndTime { get; set; }

        protected RecordedDataSetTimelineViewModel() { }

        public RecordedDataSetTimelineViewModel(RecordedTimeline timeline)
        {
            if (timeline == null)
            {
                throw new Exception("RecordedDataSetTimelineViewModel() - Source timeline cannot be null.");
            }
            Source = timeline;
            Id = Source.Id;
        }

    }

    /// <summary>
    /// One merged range on the shared axis, as kept in the sorted Spans list.
    /// </summary>
    public class RecordedDataSetSpanViewModel
    {
        public double StartTime { get; set; }
        public double EndTime { get; set; }

        public RecordedDataSetSpanViewModel()
        {
        }
    }
}
