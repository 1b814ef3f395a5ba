/*
 * Base for analysing one column of a logged CSV file. Analyse streams the rows, keeps only those
 * whose time offset from the parent timeline's start lies inside the optional MinTime/MaxTime
 * bounds, and passes each kept cell's text to the subclass's analyseValue, which accumulates its
 * own statistics. The parent's Timeline must already be analysed, since every row's time is
 * converted through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

namespace EldaRix.Test.Script
{
   public abstract class LoggerAnalysisChannelBase
   {
      public readonly LoggerAnalysisCSVFile Parent;
      public readonly string Key;
      public readonly string Title;
      public readonly TimeSpan? MinTime;
      public readonly TimeSpan? MaxTime;
      public int Column { get; protected set; }

      public LoggerAnalysisChannelBase(LoggerAnalysisCSVFile parent, string key, string title, TimeSpan? mintime, TimeSpan? maxtime)
      {
         Parent = parent;
         Key = key;
         Title = title;

         MinTime = mintime;
         MaxTime = maxtime;
      }
      /// <summary>
      /// Without a window the key is returned as is; otherwise string.Format renders a null bound
      /// as empty text, so "rpm" with start 1 s and no end gives "rpm_00:00:01_".
      /// </summary>
      public static string GetKey(string key, TimeSpan? start, TimeSpan? end)
      {
         if ((start == null) && (end == null)) return key;

         string startKey = start != null ? start.ToString() : "null";
         string endKey = end != null ? end.ToString() : "null";

         return string.Format("{0}_{1}_{2}", key, start, end);
      }

      public void Analyse(StreamReader reader, int column, TestContext context)
      {
         Column = column;

         if (context != null) context.Procedure.NotifyTestProgress("Analysing logged data channel...", Parent.LineCount, 0);

         string line;
         int count = 0;
         while ((line = reader.ReadLine()) != null)
         {
            LinkedList<string> parts = StringUtility.Split(line, new string[] { ",", }, false, true);
            // Rows with no field at the column index, such as marker lines, are skipped but still
            // count toward progress.
            if (parts.Count > column)
            {
               // A row whose time fails to parse gets a null offset and is not filtered out by
               // either bound.
               TimeSpan? time = Parent.Timeline.GetTimeFromStart(parts.First.Value);

               bool ok = true;
               if (time != null)
               {
                  if ((MinTime != null) && (time < MinTime)) ok = false;
                  if ((MaxTime != null) && (time > MaxTime)) ok = false;
               }

               // ElementAt walks the linked list from its head to reach the column.
               if (ok) analyseValue(parts.ElementAt(Column));
            }

            ++count;
            if ((context != null) && ((count % 10) == 0))
               context.Procedure.NotifyTestProgress("Analysing logged data channel...", Parent.LineCount, count);
         }
      }

      protected abstract void analyseValue(string text);
   }
}
