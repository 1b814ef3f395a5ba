/*
 * Text channel that passes through the base class's row walk and time filtering but records
 * nothing for each value, so it exposes no statistics.
 */
using System;


using EldaRix.EC3;

namespace EldaRix.Test.Script
{
   public class LoggerAnalysisTextChannel : LoggerAnalysisChannelBase
   {
      public LoggerAnalysisTextChannel(LoggerAnalysisCSVFile parent, string key, string title, TimeSpan? mintime, TimeSpan? maxtime) : base(parent, key, title, mintime, maxtime) { }

      protected override void analyseValue(string text)
      {
      }
   }
}
