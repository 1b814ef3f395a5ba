/*
 * Timeline for logs whose first field is a time in seconds as a plain number. Analyse makes one
 * pass over the file and collects the time bounds, the gaps between rows, backward steps,
 * suspend/resume events, lines marked with "E!", the count of parsed rows and the address range.
 * GetTimeFromStart then turns a row's time into an offset from Start, which the channel analysis
 * uses to apply its window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using System.IO;

namespace EldaRix.Test.Script
{
   public class LoggerAnalysisNumberTimeline : LoggerAnalysisTimelineBase
   {
      public double Start;
      public double End;

      public LoggerAnalysisNumberTimeline(LoggerAnalysisCSVFile parent) : base(parent) { }

      public override void Analyse(StreamReader reader, TestContext context)
      {
         string line;
         int count=0;

         // Seeded so the first parsed row sets both bounds; with no parsed rows the bounds stay
         // crossed and the duration is zero.
         Start = double.MaxValue;
         End = double.MinValue;

         if (context != null) context.Procedure.NotifyTestProgress("Analysing logged data time-line...", Parent.LineCount, 0);

         bool suspended = false;
         double? prevDT = null;
         while ((line = reader.ReadLine()) != null)
         {
            LinkedList<string> parts = StringUtility.Split(line, new string[] { ",", }, false, true);
            // Lines with at least two fields are data rows; anything else is checked for markers.
            if (parts.Count > 1)
            {
               string timestr = parts.First.Value;
               double dt;
               // Parsed with the invariant culture, as the log writes seconds with a dot decimal.
               if (double.TryParse(timestr, NumberStyles.Float, CultureInfo.InvariantCulture, out dt))
               {
                  if (dt < Start) Start = dt;
                  if (dt > End) End = dt;

                  if (prevDT.HasValue)
                  {
                     TimeSpan interval = TimeSpan.FromSeconds(dt - prevDT.Value);
                     if (interval < MinInterval) MinInterval = interval;
                     if (interval > MaxInterval) MaxInterval = interval;

                     // A row that does not move forward in time counts as a discontinuity, but the
                     // gap still goes into MinInterval.
                     if (dt <= prevDT.Value) Discontinuities += 1;
                  }

                  if (suspended)
                  {
                     // The first parsed row after a marker closes the event, which runs from the
                     // previous row's time to this row's time, both relative to Start: rows 10.0,
                     // marker, 12.5 with Start 10.0 give 0 s to 2.5 s.
                     SuspendResumeEvents.AddLast(new LoggerAnalysisSuspendResumeEvent((prevDT - Start) != null ? TimeSpan.FromSeconds(prevDT.Value - Start) : (TimeSpan?)null, TimeSpan.FromSeconds(dt - Start)));
                     suspended = false;
                  }

                  if (parts.Count > 2)
                  {
                     // The second field is treated as an address only when a third field follows
                     // it.
                     updateAddress(parts.First.Next.Value);
                  }

                  prevDT = dt;
                  ++RowCount;
               }
            }
            else
            {
               // Either keyword sets the flag, so several marker lines in a row make a single
               // event.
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

         Duration = (Start <= End) ? TimeSpan.FromSeconds(End - Start) : TimeSpan.Zero;

         if (suspended)
         {
            // A log that ends suspended gets an event with no end; its start is null if no row was
            // ever parsed.
            SuspendResumeEvents.AddLast(new LoggerAnalysisSuspendResumeEvent(prevDT != null ? TimeSpan.FromSeconds(prevDT.Value - Start) : (TimeSpan?)null, null));
         }
      }

      public override TimeSpan? GetTimeFromStart(string timeStr)
      {   
         double v;
         bool ok = double.TryParse(timeStr, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
         // The offset is measured from the Start found by Analyse, so 12.5 with Start 10.0 gives
         // 2.5 s.
         if (ok) return TimeSpan.FromSeconds(v - Start);
         return null;
      }
   }
}
