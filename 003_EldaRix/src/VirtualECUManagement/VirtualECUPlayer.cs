using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using EldaRix.EC3;
using EldaRix.EC3.DataModel;

using EldaRix.Logging;

namespace EldaRix.VirtualECUManagement
{
    /// <summary>
    /// VirtualECU that draws its data from a realtime recording. Normally created from
    /// a local 'MRL3' file, but could also be populated from a database file allowing 
    /// 'remote' playback of stored recordings.
    /// </summary>
    public class VirtualECUPlayer : VirtualECU
    {
        /// <summary>
        /// Tick offset from the start of the timeline. Absolute time is the start reference plus
        /// this value times BaseUnitMultiplier.
        /// </summary>
        protected ulong m_currentoffsettick;

        #region Props
        public RecordedTimeline Timeline { get; protected set; }

        public RecordedDataSpan CurrentSpan { get; protected set; }
        public int CurrentSpanIndex { get; protected set; }

        public RecordedFrame CurrentFrame { get; protected set; }
        public int CurrentFrameIndex { get; protected set; }
        #endregion

        public override VirtualECUType Type { get { return VirtualECUType.Player; } }
        public override string AccessPathName
        {
            get
            {
                // The result takes the form "<root last path>:<timeline title>".
                return string.Format("{0}:{1}", Timeline.Root.LastPath, Timeline.Title);
            }
        }
        
        public override string AbbreviatedAccessPathName { get { return Timeline.Title; } }

        public bool HasData { get; protected set; }

        #region Constructor(s)
        public VirtualECUPlayer(RecordedTimeline timeline)
            :base(timeline.Template)
        {
            settimeline(timeline);
        }
        #endregion

        #region Set timeline
        protected void settimeline(RecordedTimeline timeline)
        {
            if (timeline == null)
                throw new Exception("VirtualECUPlayer.settimeline() - Must supply a valid recorded data timeline.");

            Timeline = timeline;
            
            m_currentoffsettick = 0;

            // Every data item is cleared before the channel models are added, so no values carry
            // over from a previous timeline.
            resetall();

            //Add all 'master' / non copy data items
            var node = timeline.Channels.First;
            while (node != null)
            {
                RecordedChannelDefinition def = node.Value; 
                AddChannelModel(def.Key);

                node = node.Next;
            }

            //Now go through the event definitions and find all of the data item (channel) ones
            //and ensure there is a copy added for each (instance 0)
            var evtnode = timeline.EventDefinitions.First;
            while (evtnode != null)
            {
                if (evtnode.Value is RecordedChannelDataDefinition)
                {
                    RecordedChannelDataDefinition evtdef = evtnode.Value as RecordedChannelDataDefinition;                    
                    // Copy instance 0 is the one that updatechannel looks up through
                    // GetFirstCopyDataItem, so each recorded channel needs it.
                    AddDataItem(evtdef.DataItem, 0, true);
                }
                evtnode = evtnode.Next;
            }
            
            //Jump to beginning of timeline
            if (Timeline.Spans.Count > 0)
                setspan(Timeline.Spans[0]);
        }

        protected void cleardata()
        {
            HasData = false;
            //Clear data
            ClearAllData();
        }

        protected void resetall()
        {
            //1. Reset all span/frame settings
            CurrentSpan = null;
            CurrentSpanIndex = 0;
            CurrentFrame = null;
            CurrentFrameIndex = 0;

            //2. Clear data
            cleardata();
        }
        #endregion

        #region Time pointer navigation       
        /// <summary>
        /// Absolute time based access to current frame
        /// </summary>
        public double CurrentTime
        {
            // For example, a start reference of 100.0, a multiplier of 0.001 and 2500 ticks give
            // 102.5.
            get { return Timeline.EffectiveTimelineStartReference + (m_currentoffsettick * Timeline.BaseUnitMultiplier); }
            set
            {
                //Jump to the 'nearest' frame for this time (within the current span only)
                //by converting the time to an offset tick and finding the frame for that
                //time                
                setcurrenttime_absolutetime(value);
            }
        }

        /// <summary>
        /// Go to the next dataframe sequentially.
        /// </summary>
        public bool NextFrame()
        {
            if (CurrentFrame == null)
                return false;

            //Check to see if we are at the end of the frames in this span
            if (CurrentFrameIndex >= CurrentSpan.Frames.Count - 1)
                return false;

            //Go forward to the next frame in sequence, update tick.
            CurrentFrame = CurrentSpan.Frames[++CurrentFrameIndex];
            // The frame time is relative to its span, so the span start is added to get a timeline
            // tick.
            m_currentoffsettick = CurrentSpan.StartTimeTickOffset + CurrentFrame.Time;
            return updatedata(CurrentFrame);
        }

        /// <summary>
        /// Go to the previous dataframe sequentially.
        /// </summary>
        public bool PreviousFrame()
        {
            if (CurrentFrame == null)
                return false;

            //Check to see if we are at the start of the frames in this span
            if (CurrentFrameIndex <= 0)
                return false;

            //Go back to the previous frame in sequence, update tick.
            CurrentFrame = CurrentSpan.Frames[--CurrentFrameIndex];
            m_currentoffsettick = CurrentSpan.StartTimeTickOffset + CurrentFrame.Time;
            updatedata(CurrentFrame);
            return true;
        }

        /// <summary>
        /// Go to the next span (ie, a contiguous regeion of data frames).
        /// </summary>
        public bool NextSpan()
        {
            if (CurrentSpan == null)
                return false;

            //Ensure this is not the last span in the timeline
            if (CurrentSpanIndex >= Timeline.Spans.Count - 1)
                return false;

            return setspan(Timeline.Spans[CurrentSpanIndex+1]);
        }

        /// <summary>
        /// Go to the previous span (ie, a contiguous regeion of data frames).
        /// </summary>
        public bool PreviousSpan()
        {
            if (CurrentSpan == null)
                return false;

            //Ensure this is not the first span in the timeline
            if (CurrentSpanIndex == 0)
                return false;

            return setspan(Timeline.Spans[CurrentSpanIndex-1]);
        }        

        /// <summary>
        /// Pass an arbitrary sampling unit in seconds, and this function will advance the
        /// current time by that amount. Optionally, it can be "Quantized" which, in this context,
        /// means the interval will first be adjusted so that it occupies some even segment of
        /// the current timeline, and then will be advanced from that time. (eg, go forward
        /// 1/2 second and "Quantize" = true, 1/2 second means go forward to next half-second
        /// segment.
        /// </summary>
        public bool GoForward(double interval, bool quantize)
        {            
            //Validate
            if (CurrentFrame == null)
                return false;
            
            // A zero interval returns at once, which also keeps the quantize division below from
            // dividing by zero.
            if (interval == 0)
                return true;

            if (interval < 0)
                throw new Exception("VirtualECUPlayer.GoForward() - Cannot specified negative interval.");

            //Are we 'quantizing' the time interval? Note that
            //the 'quantizing' is simply adjusting the interval such that
            //the destination will land on 'even' interval size (based on a floor())
            double actualinterval = interval;
            if (quantize)
            {
                //Floor the current time to the interval size.
                double current_floored = Math.Floor(CurrentTime / interval) * interval;
                double new_timebase = current_floored + interval;
                // For example, at 3.7 s with an interval of 0.5 the floor is 3.5 and the target is
                // 4.0, so the step becomes 0.3 s.
                actualinterval = new_timebase - CurrentTime;
            }
           
            //Convert using the timebase multiplier to a 'timeline tick'
            ulong offsettick = (ulong)(actualinterval / Timeline.BaseUnitMultiplier);

            //Jump by the specified tick**
            //(note: not validating the intermediate frames will return false if
            //offsettime > actualtime. This may be a good thing - i.e., "we have
            //no data". Or, it may not - i.e., "You've gone too far.")
            return goforward(offsettick);
        }        
        #endregion

        #region Internal 'move' operations
        protected bool setspan(RecordedDataSpan span)
        {
            //Reset all of the timeline related parameters
            resetall();

            //Check to see if this is a valid setting action                        
            if (span == null)
                return false;

            //Check to see if this span is part of this timeline
            if (!ReferenceEquals(span.Parent, Timeline))
                throw new Exception("VirtualECUPlayer().setcurrenttime_atspan() - Attempt to set to span outside this timeline.");
            
            CurrentSpan = span;
            // The index is looked up again instead of being passed in, so it matches the span's
            // position in Timeline.Spans.
            CurrentSpanIndex = Timeline.Spans.IndexOf(CurrentSpan);

            //Set the current frame and frame related information to the start of this span
            m_currentoffsettick = CurrentSpan.StartTimeTickOffset;

            //Default to the beginning of the time segment
            if (CurrentSpan.Frames.Count > 0)
            {
                CurrentFrame = CurrentSpan.Frames[0];
                m_currentoffsettick = CurrentSpan.StartTimeTickOffset + CurrentFrame.Time;
                // An empty span still returns true, with no current frame and HasData false.
                HasData = updatedata(CurrentFrame);
            }
            return true;
        }
        protected bool setcurrenttime_offsettimebasetick(ulong tick)
        {
            //Validate the request, ensuring it's even possible...
            RecordedDataSpan newspan = null;

            //Fixup the tick
            m_currentoffsettick = tick;

            //See if the current span works for this
            if (CurrentSpan != null)
            {
                // The current span is checked first, inclusive at both ends, and the timeline
                // lookup is used only on a miss.
                if ((tick >= CurrentSpan.StartTimeTickOffset)
                    && (tick <= CurrentSpan.EndTimeTickOffset))
                    newspan = CurrentSpan;
            }

            //See if we need to do a lookup
            if (newspan == null)
                newspan = Timeline.GetSpanAtTimelineTick(tick);

            if (newspan == null)
            {
                resetall();
                return false;
            }

            CurrentSpan = newspan;
            CurrentSpanIndex = Timeline.Spans.IndexOf(CurrentSpan);

            //Simply get the 'nearest' frame to this time offset within this span - we do not want to 'find'
            //the segment of time that this value occurs within. The segment offset = the time tick - the start offset of the current span
            uint segmentoffset = (uint)(tick - CurrentSpan.StartTimeTickOffset);
            RecordedFrame newframe = CurrentSpan.GetFrameForDataSpanTick(segmentoffset);

            if (newframe == null)
            {
                CurrentFrame = null;
                CurrentFrameIndex = 0;
                cleardata();
                return false;
            }

            CurrentFrame = newframe;            
            CurrentFrameIndex = CurrentSpan.Frames.IndexOf(CurrentFrame);

            //Trackback from here to fill all of this playbacks channels
            HasData = trackback();

            return HasData;
        }

        protected bool setcurrenttime_offsettime(double offsettime)
        {
            //Convert using the timebase multiplier to a 'timeline tick'
            ulong offsettick = (ulong)(offsettime / Timeline.BaseUnitMultiplier);
            return setcurrenttime_offsettimebasetick(offsettick);
        }

        protected bool setcurrenttime_absolutetime(double absolutetime)
        {
            //Convert to offset time, redirect to offset time function        
            return setcurrenttime_offsettime(absolutetime - Timeline.EffectiveTimelineStartReference);
            
        }

        protected bool trackback()
        {
            //Check validity of CurrentFrame
            if (CurrentFrame == null)
                return false;

            int frameindex = CurrentSpan.Frames.IndexOf(CurrentFrame);
            if (frameindex < 0)
                return false;

            //Track backward from this frame to 
            //collect all of the channel definitions - we always
            //have a complete set of channel data in the playback
            LinkedList<RecordedChannelDataDefinition> chandefs = Timeline.GetAllChannelDataDefinitions();
            if (chandefs == null)
                return false;

            // The walk goes from the current frame back toward the start of the span. Each
            // definition is removed once a value has been set, so the newest value wins. Channels
            // with no earlier event in the span keep their old values, and the method still
            // returns true.
            while (chandefs.Count > 0 && frameindex >= 0)
            {
                LinkedList<RecordedEvent> chandataevts = CurrentSpan.Frames[frameindex].ChannelDataEvents;

                LinkedListNode<RecordedEvent> evtptr = chandataevts.First;
                while (evtptr != null && chandefs.Count > 0)
                {
                    //Update data item
                    RecordedChannelDataDefinition def;
                    if (updatechannel(evtptr.Value, out def))                    
                        chandefs.Remove(def); //Data has been set

                    evtptr = evtptr.Next;
                }

                //If we have filled the collection of definitions, we are done
                if (chandefs.Count == 0)
                    break;

                //Otherwise, try to track back
                frameindex--;
            }

            return true;
        }

        protected bool goforward(ulong tickoffset)
        {
            //Check validity of CurrentFrame
            if (CurrentFrame == null)
                return false;

            //Shortcut
            if (tickoffset == 0)
                return true;

            ulong destinationtick = m_currentoffsettick + tickoffset;
            // The destination is expressed relative to the span so it can be compared with frame
            // times.
            uint timeoffset = (uint)(destinationtick - CurrentSpan.StartTimeTickOffset);

            int idx = CurrentFrameIndex;
            // The loop starts at the current frame, so that frame's data is applied again. Each
            // frame at or before the destination is then applied in order.
            for (; idx < CurrentSpan.Frames.Count; idx++)
            {
                if (CurrentSpan.Frames[idx].Time > timeoffset)
                    break;

                //Update with this data, since it is between the last frame and the new offset
                CurrentFrame = CurrentSpan.Frames[idx];
                CurrentFrameIndex = idx;
                updatedata(CurrentFrame);
            }

            //Update the tick so that if we go further, we're right where we think we are
            m_currentoffsettick = destinationtick;

            //Did we walk past the end of the span?
            if (idx == CurrentSpan.Frames.Count)
            {
                cleardata();
                return false;
            }

            return true;
        }

        protected bool updatedata(RecordedFrame frame)
        {
            //validate            
            if (frame == null)
                return false;

            //Update individual channel data items with channel data from this frame
            bool success = true;

            LinkedList<RecordedEvent> chandata = frame.ChannelDataEvents;
            
            RecordedChannelDataDefinition def;
            LinkedListNode<RecordedEvent> evtnode = chandata.First;
            while (evtnode != null)
            {
                //Find this channel definition                 
                success &= updatechannel(evtnode.Value, out def);

                evtnode = evtnode.Next;
            }
            return success;
        }

        protected bool updatechannel(RecordedEvent e, out RecordedChannelDataDefinition def)
        {
            //validate            
            def = null;
            if (e == null)
                return false;

            //Get the channel definition
            def = Timeline.GetChannelDataDefinition(e.EventIndex);
            if (def == null)
                return false;

            //Get the data item that corresponds to this channel
            DataItem item = GetFirstCopyDataItem(def.Key);
            if (item == null)
                return false;

            //Set the value, depending on integer or float type
            if (e is RecordedIntegerEvent)
            {
                RecordedIntegerEvent ie = e as RecordedIntegerEvent;
                // Values are set with false as the second argument to SetValue.
                item.SetValue<Int64>(ie.Data, false);
                return true;
            }
            else if (e is RecordedFloatEvent)
            {
                RecordedFloatEvent fe = e as RecordedFloatEvent;
                item.SetValue<double>(fe.Data, false);
                return true;
            }

            // Events that are neither integer nor float are not applied, but def is still returned
            // to the caller.
            return false;
        }       
        #endregion

        #region Debug/Testing methods
        public StreamWriter OpenDebugFile(string pathname)
        {
            StreamWriter sw = File.CreateText(pathname);
            if (sw == null)
                return null;

            //Write a header
            StringBuilder sb = new StringBuilder();
            sb.Append(String.Format("Time ({0})", Timeline.BaseUnit.ToString()));
            var node = UserItems.First;
            while (node != null)
            {
                sb.Append(",");
                // Non-channel items still get an empty column, so the header columns line up with
                // the rows from WriteDebugData.
                if (node.Value.Definition.IsChannel)
                {                    
                    sb.Append(node.Value.Identity.Title);
                    ECUDataCellScale scale = node.Value.GetOutputScale(node.Value.DefaultOutputFormatter);
                    if (scale != null)
                    {
                        sb.Append("(");
                        sb.Append(scale.RangeTextWithUnit);
                        sb.Append(")");
                    }
                }
                node = node.Next;
            }            
            
            sb.AppendLine();
            sw.WriteLine(sb.ToString());
            return sw;
        }

        public void WriteDebugData(StreamWriter writer)
        {
            if (writer == null)
                return;

            StringBuilder sb = new StringBuilder();
            sb.Append(CurrentTime.ToString());
            var node = UserItems.First;
            while (node != null)
            {
                sb.Append(",");
                if (node.Value.Definition.IsChannel)
                {
                    ECUDataCell cell = node.Value.GetFormattedCell(node.Value.DefaultOutputFormatter);
                    if (cell != null)
                        sb.Append(cell.Text);
                }
                node = node.Next;
            }
            writer.WriteLine(sb.ToString());
        }

        public void CloseDebugFile(StreamWriter writer)
        {
            if (writer != null)
                writer.Close();
        }
        #endregion       
    }
}
