/*
 * Number channel that takes values one at a time from the base Analyse pass and tracks minimum,
 * maximum, the smallest and largest step between consecutive values, and a waveform shape. The
 * shape moves from Init to Constant, a linear ramp or a sawtooth based on consecutive steps, and
 * falls to Unknown when the pattern breaks. AbsoluteMin and AbsoluteMax are the range limits that
 * mark a sawtooth wrap.
 */
using System;
using System.Linq;


using EldaRix.EC3;

namespace EldaRix.Test.Script
{
   public class LoggerAnalysisNumberChannel : LoggerAnalysisChannelBase
   {
      public readonly Ec3DataFormat Format;
      public double Min { get; protected set; }
      public double Max { get; protected set; }
      public double MaxInterval { get; protected set; }
      public double MinInterval { get; protected set; }
      public double AbsoluteMin { get; protected set; }
      public double AbsoluteMax { get; protected set; }
      public LoggerAnalysisWaveform Waveform { get; protected set; }

      private double? m_lastValue = null;
      private double? m_lastInterval = null;

      public LoggerAnalysisNumberChannel(LoggerAnalysisCSVFile parent, string key, string title, Ec3DataFormat format, double absMin, double absMax, TimeSpan? mintime, TimeSpan? maxtime) : base(parent, key, title, mintime, maxtime)
      {
         Format = format;
         // The seeds are inverted so the first value sets both bounds; with no values they stay at
         // the extreme seeds.
         Min = double.MaxValue;
         Max = double.MinValue;
         MinInterval = double.MaxValue;
         MaxInterval = double.MinValue;
         // The limits are ordered whatever order the arguments come in, so the wrap checks below
         // can compare against them directly.
         AbsoluteMin = Math.Min(absMin, absMax);
         AbsoluteMax = Math.Max(absMin, absMax);
      }

      protected override void analyseValue(string text)
      {
         try
         {
            double thisValue;
            // Decimal format goes through long.Parse, so text like "1.5" fails and aborts; every
            // other format accepts fractions.
            switch (Format)
            {
               case Ec3DataFormat.Decimal:
                  thisValue=(double)long.Parse(text);
                  break;
               default:
                  thisValue=double.Parse(text);
                  break;
            }

            if (thisValue < Min) Min = thisValue;
            if (thisValue > Max) Max = thisValue;
            if (m_lastValue != null)
            {
               // The interval is the change in value between consecutive kept rows, not a time
               // difference.
               double thisInterval=thisValue-m_lastValue.Value;

               if (thisInterval < MinInterval)
               {
                  MinInterval = thisInterval;
               }
               if (thisInterval > MaxInterval)
               {
                  MaxInterval = thisInterval;
               }

               // A fresh channel starts at Init, the enum's zero value; once Unknown, it stays so.
               if (Waveform != LoggerAnalysisWaveform.Unknown)
               {
                  if (m_lastInterval != null)
                  {
                     // Two equal steps in a row confirm or keep a shape; a steady step that
                     // changes direction sets the shape to Unknown.
                     if (m_lastInterval.Value == thisInterval)
                     {
                        if (thisInterval == 0)
                           if ((Waveform == LoggerAnalysisWaveform.Init) || (Waveform == LoggerAnalysisWaveform.Constant))
                              Waveform = LoggerAnalysisWaveform.Constant;
                           else
                              Waveform = LoggerAnalysisWaveform.Unknown;
                        else if (thisInterval > 0)
                        {
                           if ((Waveform == LoggerAnalysisWaveform.Init) || (Waveform == LoggerAnalysisWaveform.LinearRampUp) || (Waveform == LoggerAnalysisWaveform.LinearSawtoothUp))
                           {
                              if (Waveform == LoggerAnalysisWaveform.Init) Waveform = LoggerAnalysisWaveform.LinearRampUp;
                           }
                           else
                              Waveform = LoggerAnalysisWaveform.Unknown;
                        }
                        else
                        {
                           if ((Waveform == LoggerAnalysisWaveform.Init) || (Waveform == LoggerAnalysisWaveform.LinearRampDown) || (Waveform == LoggerAnalysisWaveform.LinearSawtoothDown))
                           {
                              if (Waveform == LoggerAnalysisWaveform.Init) Waveform = LoggerAnalysisWaveform.LinearRampDown;
                           }
                           else
                              Waveform = LoggerAnalysisWaveform.Unknown;
                        }
                     }
                     else
                     {
                        // A wrap from one limit to the other turns a ramp into a sawtooth: with
                        // limits 0 and 3, the values 0,1,2,3 set LinearRampUp, and a following 0
                        // sets LinearSawtoothUp; any other unequal step leaves the shape as it is.
                        if (((Waveform == LoggerAnalysisWaveform.LinearRampUp) && (m_lastValue == AbsoluteMax) && (thisValue == AbsoluteMin)) ||
                            ((Waveform == LoggerAnalysisWaveform.LinearRampDown) && (m_lastValue == AbsoluteMin) && (thisValue == AbsoluteMax)))
                        {
                           if (Waveform == LoggerAnalysisWaveform.LinearRampUp)
                              Waveform = LoggerAnalysisWaveform.LinearSawtoothUp;
                           else
                              Waveform = LoggerAnalysisWaveform.LinearSawtoothDown;
                        }
                     }
                  }
               }

               // The last step is recorded even after the shape becomes Unknown, so the step
               // comparison always uses the latest pair.
               m_lastInterval = thisInterval;
            }
            m_lastValue = thisValue;
         }
         catch (Exception ex)
         {
            // Any parse failure aborts the whole test with the offending text and the parser's
            // message.
            throw new TestAbortException(string.Format("Failed to convert logged data value {0} to number with message {1}", text, ex.Message));
         }
      }

      /// <summary>
      /// Parses as an integer when the item has no output scaling and as a double when it does,
      /// returning null on failure instead of throwing.
      /// </summary>
      public static double? GetValue(string text, Ec3UserItem def)
      {
         try
         {
            if (!def.OutputAxis.IsScalingDefined)
               return (double)long.Parse(text);
            else 
               return double.Parse(text);
         }
         catch
         {
            return null;
         }
      }
   }
}
