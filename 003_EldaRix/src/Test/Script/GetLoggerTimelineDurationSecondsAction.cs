/*
 * Script actions, each bound to an XML element name, that read statistics from the currently
 * selected logged CSV file and store them as the action's result. Each timeline action runs
 * AnalyseTimeline on that file only when its Timeline is still null, so the first one to run fills
 * the cache and the rest reuse it. Channel actions share GetLoggerChannelDataBaseAction, which
 * resolves an ECU channel by key, analyses that channel inside an optional start/end window given
 * in seconds, and hands back the number statistics. Every Execute calls base.Execute before it
 * touches Context, the logged data or SetResult.
 */
using System;
using System.Linq;

using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
   [XmlType("getLoggerTimelineDurationSeconds")]
   public class GetLoggerTimelineDurationSecondsAction : TestScriptAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();
         // The null check makes timeline analysis run at most once per CSV file object, whichever
         // timeline action comes first.
         if (csv.Timeline == null) csv.AnalyseTimeline(Context);

         // The duration in seconds goes to Maths.Truncate with a precision argument of 3, while
         // the interval actions below pass 0 to get whole milliseconds.
         SetResult(EldaRix.Maths.Truncate(csv.Timeline.Duration.TotalSeconds, 3, true));
      }
   }

   [XmlType("getLoggerTimelineMaxIntervalMilliseconds")]
   public class GetLoggerTimelineMaxIntervalMillisecondsAction : TestScriptAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();
         if (csv.Timeline == null) csv.AnalyseTimeline(Context);

         // MaxInterval is the largest gap between consecutive parsed timestamps, as collected by
         // the timeline's Analyse pass.
         SetResult(Maths.Truncate(csv.Timeline.MaxInterval.TotalMilliseconds, 0, true));
      }
   }
   [XmlType("getLoggerTimelineMinIntervalMilliseconds")]
   public class GetLoggerTimelineMinIntervalMillisecondsAction : TestScriptAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();
         if (csv.Timeline == null) csv.AnalyseTimeline(Context);

         // MinInterval can be zero or negative, because each interval is the current time minus
         // the previous one: repeated or backward timestamps produce such gaps.
         SetResult(Maths.Truncate(csv.Timeline.MinInterval.TotalMilliseconds, 0, true));
      }
   }
   [XmlType("getLoggerTimelineNumberDiscontinuities")]
   public class GetLoggerTimelineNumberDiscontinuitiesAction : TestScriptAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();
         if (csv.Timeline == null) csv.AnalyseTimeline(Context);

         // A discontinuity is a row whose time is not later than the row before, so the times 1.0,
         // 2.0, 2.0, 1.5 count 2.
         SetResult(csv.Timeline.Discontinuities);
      }
   }

   [XmlType("getLoggerTimelineNumberSuspendResumeEvents")]
   public class GetLoggerTimelineNumberSuspendResumeEventsAction : TestScriptAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();
         if (csv.Timeline == null) csv.AnalyseTimeline(Context);

         // Each run of SUSPEND/RESUME marker lines makes one event once a timestamped row follows
         // it, plus one open-ended event if the log ends while suspended.
         SetResult(csv.Timeline.SuspendResumeEvents.Count);
      }
   }

   [XmlType("getLoggerTimelineNumberSuspendEventTime")]
   public class GetLoggerTimelineNumberSuspendEventTimeAction : TestScriptAction
   {
      [XmlAttribute("index")]
      public string varIndex { get; set; }
      /// <summary>
      /// Zero-based position in SuspendResumeEvents, parsed from the attribute text on every read.
      /// </summary>
      public int Index { get { return GetDec32(varIndex); } }

      public override void Execute(TestContext context)
      {
         base.Execute(context);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();
         if (csv.Timeline == null) csv.AnalyseTimeline(Context);

         // An index past the end of the list, or an event whose Start is null (a marker before any
         // timestamped row), lands in the catch, and the action reports Fail instead of throwing.
         try
         {
            LoggerAnalysisSuspendResumeEvent evt = csv.Timeline.SuspendResumeEvents.ElementAt(Index);
            SetResult(evt.Start.Value.TotalSeconds);
         }
         catch
         {
            SetResult(TestFunctionStatus.Fail, string.Format("Event {0} not found.", Index));
         }
      }
   }

   [XmlType("getLoggerTimelineNumberResumeEventTime")]
   public class GetLoggerTimelineNumberResumeEventTimeAction : TestScriptAction
   {
      [XmlAttribute("index")]
      public string varIndex { get; set; }
      public int Index { get { return GetDec32(varIndex); } }

      public override void Execute(TestContext context)
      {
         base.Execute(context);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();
         if (csv.Timeline == null) csv.AnalyseTimeline(Context);

         try
         {
            LoggerAnalysisSuspendResumeEvent evt = csv.Timeline.SuspendResumeEvents.ElementAt(Index);
            // End is null for the trailing event when the log ends suspended, so asking for that
            // event's resume time also reports "not found".
            SetResult(evt.End.Value.TotalSeconds);
         }
         catch
         {
            SetResult(TestFunctionStatus.Fail, string.Format("Event {0} not found.", Index));
         }
      }
   }

   [XmlType("getLoggerTimelineNumberMarkedErrors")]
   public class GetLoggerTimelineNumberMarkedErrorsAction : TestScriptAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();
         if (csv.Timeline == null) csv.AnalyseTimeline(Context);

         // ErrorCount counts only non-data lines (one field or fewer) that begin with "E!".
         SetResult(csv.Timeline.ErrorCount);
      }
   }

   [XmlType("getLoggerTimelineMinSegmentAddress")]
   public class GetLoggerTimelineMinSegmentAddressAction : TestScriptAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();
         if (csv.Timeline == null) csv.AnalyseTimeline(Context);

         // Shifting right by 16 keeps only the upper half of the address, so 0x00050010 yields 5.
         SetResult(csv.Timeline.FirstAddress >> 16);
      }
   }

   [XmlType("getLoggerTimelineDataRowCount")]
   public class GetLoggerTimelineDataRowCountAction : TestScriptAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();
         if (csv.Timeline == null) csv.AnalyseTimeline(Context);

			// RowCount counts only rows whose first field parsed as a timestamp; marker lines and
			// unparsable rows are left out.
			SetResult(csv.Timeline.RowCount);
      }
   }

   [XmlType("getLoggerValidDataRowsForChannel")]
   public class GetLoggerValidDataRowsForChannelAction : TestScriptAction
   {
		[XmlAttribute("key")]
		public string varKey { get; set; }
		public string Key { get { return GetString(varKey); } }

      public override void Execute(TestContext context)
      {
         base.Execute(context);

         EldaRix.Test.Equipment.TestECUSystem device = getdevicekeyasECU();
         EldaRix.EC3.Data.Channel ch = getecuchannel(device, Key);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();
			int count;
         // This path does not analyse the timeline; a false return means the channel was missing
         // or the data was too short, and the action aborts with an exception.
         if (!csv.GetValidDataRowsForChannel(ch.Definition, context, out count))
				throw new TestScriptActionException(this, Context, string.Format("Could not count valid data-rows for channel {0}. Channel doesn't exist or not enough logged data.", Key));

         SetResult(count);
      }
   }

   [XmlType("getLoggerTimelineMaxSegmentAddress")]
   public class GetLoggerTimelineMaxSegmentAddressAction : TestScriptAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();
         if (csv.Timeline == null) csv.AnalyseTimeline(Context);

         // Same upper-16-bit reduction as the minimum, applied to the last address.
         SetResult(csv.Timeline.LastAddress >> 16);
      }
   }

   /// <summary>
   /// Base for actions that report one statistic of a single logged channel, optionally limited to
   /// a time window measured in seconds from the timeline start.
   /// </summary>
   public abstract class GetLoggerChannelDataBaseAction : TestScriptAction
   {
      [XmlAttribute("key")]
      public string varKey { get; set; }
      public string Key { get { return GetString(varKey); } }

      [XmlAttribute("starttime")]
      public string varStartTime { get; set; }
      /// <summary>
      /// A missing attribute gives null, which leaves that side of the window open.
      /// </summary>
      public double? StartTime { get { return varStartTime != null ? GetDouble(varStartTime) : (double?)null; } }

      [XmlAttribute("endtime")]
      public string varEndTime { get; set; }
      public double? EndTime { get { return varEndTime != null ? GetDouble(varEndTime) : (double?)null; } }

      protected LoggerAnalysisNumberChannel getNumberAnalysis()
      {
         EldaRix.Test.Equipment.TestECUSystem device = getdevicekeyasECU();
         EldaRix.EC3.Data.Channel ch = getecuchannel(device, Key);

         LoggerAnalysisCSVFile csv = getcurrentloggeddata();

         TimeSpan? startTime = StartTime != null ? TimeSpan.FromSeconds(StartTime.Value) : (TimeSpan?)null;
         TimeSpan? endTime = EndTime != null ? TimeSpan.FromSeconds(EndTime.Value) : (TimeSpan?)null;
         // The timeline is needed only when a window is set, because filtering turns each row's
         // time into an offset from the timeline start.
         if ((startTime != null) || (endTime != null))
         {
            if (csv.Timeline == null) csv.AnalyseTimeline(Context);
         }

         // A false return from AnalyseChannel means the channel's column was not found, and the
         // action aborts.
         if (!csv.AnalyseChannel(ch.Definition, Context, startTime, endTime))
            throw new TestScriptActionException(this, Context, string.Format("Failed to find channel {0} in the logged data.", Key));

         // The same key and window passed to AnalyseChannel select the matching analysed channel.
         return csv.GetNumberChannel(Key, startTime, endTime);
      }

      public override void Execute(TestContext context)
      {
         base.Execute(context);
      }
   }

   [XmlType("getLoggerChannelMin")]
   public class GetLoggerChannelMinAction : GetLoggerChannelDataBaseAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         // If no value fell inside the window, Min is still its double.MaxValue seed.
         SetResult(getNumberAnalysis().Min);
      }
   }

   [XmlType("getLoggerChannelMax")]
   public class GetLoggerChannelMaxAction : GetLoggerChannelDataBaseAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         SetResult(getNumberAnalysis().Max);
      }
   }

   [XmlType("getLoggerChannelMinInterval")]
   public class GetLoggerChannelMinIntervalAction : GetLoggerChannelDataBaseAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         // MinInterval is the smallest difference between consecutive values, not between their
         // times.
         SetResult(getNumberAnalysis().MinInterval);
      }
   }

   [XmlType("getLoggerChannelMaxInterval")]
   public class GetLoggerChannelMaxIntervalAction : GetLoggerChannelDataBaseAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         SetResult(getNumberAnalysis().MaxInterval);
      }
   }

   [XmlType("getLoggerChannelWaveform")]
   public class GetLoggerChannelWaveformAction : GetLoggerChannelDataBaseAction
   {
      public override void Execute(TestContext context)
      {
         base.Execute(context);

         // The waveform classification is returned as the enum member's name.
         SetResult(getNumberAnalysis().Waveform.ToString());
      }
   }
}
