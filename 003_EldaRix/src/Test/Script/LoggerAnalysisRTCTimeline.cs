/*
 * Timeline for logs whose first field is a wall-clock timestamp in the exact form "yyyy-MM-dd
 * HH:mm:ss.fff". In one pass it gathers the same measures as the numeric timeline: time bounds,
 * gaps between rows, backward steps, suspend/resume events, "E!" lines, parsed row count and
 * address range. GetTimeFromStart gives a row's offset from the earliest timestamp, and channel
 * filtering uses it.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Globalization;

namespace EldaRix.Test.Script
{
   public class LoggerAnalysisRTCTimeline : LoggerAnalysisTimelineBase
   {
      public DateTime Start { get; protected set; }
      public DateTime End { get; protected set; }

      public LoggerAnalysisRTCTimeline(LoggerAnalysisCSVFile parent) : base(parent) { }

      public override void Analyse(StreamReader reader, TestContext context)
      {
         string line;
         int count=0;

         Start = DateTime.MaxValue;
         End = DateTime.MinValue;

         if (context != null) context.Procedure.NotifyTestProgress("Analysing logged data time-line...", Parent.LineCount, 0);

         bool suspended = false;
         DateTime? prevDT = null;
         while ((line = reader.ReadLine()) != null)
         {
            LinkedList<string> parts = StringUtility.Split(line, new string[] { ",", }, false, true);
            if (parts.Count > 1)
            {
               string timestr = parts.First.Value;
               DateTime dt;
               // With a null provider, TryParseExact uses the current culture; a row without
               // exactly three millisecond digits does not match and is neither counted nor
               // measured.
               if (DateTime.TryParseExact(timestr, "yyyy-MM-dd HH:mm:ss.fff", null, DateTimeStyles.None, out dt))
               {
                  if (dt < Start) Start = dt;
                  if (dt > End) End = dt;

                  if (prevDT.HasValue)
                  {
                     TimeSpan interval = dt - prevDT.Value;
                     if (interval < MinInterval)
                     {
                        MinInterval = interval;
                     }
                     if (interval > MaxInterval)
                     {
                        MaxInterval = interval;
                     }

                     // Repeated or backward timestamps count as discontinuities.
                     if (dt <= prevDT.Value) Discontinuities += 1;
                  }

                  if (suspended)
                  {
                     // Lifted subtraction gives a null event start when no timestamped row came
                     // before the marker.
                     SuspendResumeEvents.AddLast(new LoggerAnalysisSuspendResumeEvent(prevDT - Start, dt - Start));
                     suspended = false;
                  }

                  if (parts.Count > 2)
                  {
                     updateAddress(parts.First.Next.Value);
                  }

                  prevDT = dt;
                  ++RowCount;
               }
            }
            else
            {
               if (line.IndexOf("SUSPEND", 0, StringComparison.InvariantCultureIgnoreCase) >= 0 || line.IndexOf("RESUME", 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
               {
                  suspended = true;
               }

               if (line.StartsWith("E!")) ErrorCount += 1;
            }

            ++count;
            if ((context != null) && ((count % 10) == 0))
               context.Procedure.NotifyTestProgress("Analysing logged data time-line...", Parent.LineCount, count);
         }

         // Duration is the span between the earliest and the latest parsed timestamp, not between
         // the first and last rows.
         Duration = End - Start;

         if (suspended)
         {
            // The trailing open event has a null end, which the resume-time action reports as not
            // found.
            SuspendResumeEvents.AddLast(new LoggerAnalysisSuspendResumeEvent((prevDT - Start), null));
         }
      }

      public override TimeSpan? GetTimeFromStart(string timeStr)
      {
         DateTime dt;
         bool ok=DateTime.TryParseExact(timeStr, "yyyy-MM-dd HH:mm:ss.fff", null, DateTimeStyles.None, out dt);
         // A row at 12:00:01.500 with Start 12:00:00.000 gives 1.5 s.
         if (ok)
            return (dt - Start);
         return null;
      }
   }
}
