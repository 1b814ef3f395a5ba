/*
 * Reads a logger CSV export and checks its rows against what the logged channels are expected to
 * contain. Every public analysis opens the file again through openFile, which counts the lines
 * once so that progress can be reported against a total. Each one then skips lines until
 * findChannelColumn finds the header row, whose first field contains "Time". From there it maps
 * each channel definition to a column index and checks each later row. Results are given as error
 * and match counts, a min/max range, or channel objects cached in Channels. The timeline analysis
 * is handed to a LoggerAnalysisTimelineBase subclass chosen by the parent data set's Timebase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using EldaRix;
using EldaRix.Collections;
using EldaRix.EC3;
using EldaRix.Logging.Onboard;

namespace EldaRix.Test.Script
{
  /// <summary>
  /// Wraps one CSV file of a LoggerAnalysisDataSet. Each analysis method re-reads the whole file
  /// from the start, so they may be called in any order, and each call costs a full pass over the
  /// file.
  /// </summary>
  public class LoggerAnalysisCSVFile
  {
    /// <summary>
    /// Owning data set; AnalyseTimeline reads its Timebase to pick the timeline implementation.
    /// </summary>
    public readonly LoggerAnalysisDataSet Parent;
    public readonly string Pathname;

    /// <summary>
    /// Total line count of the file, filled in by the first openFile call and reused as the
    /// progress total. It stays 0 for an empty file, so such a file is recounted on every open.
    /// </summary>
    public int LineCount { get; protected set; }
    public LoggerAnalysisTimelineBase Timeline { get; protected set; }
    /// <summary>
    /// Cache of analysed channels, keyed by LoggerAnalysisChannelBase.GetKey over the channel key
    /// and time window. The same channel with a different window is a separate entry.
    /// </summary>
    public Dictionary<string, LoggerAnalysisChannelBase> Channels { get; protected set; }

    public LoggerAnalysisCSVFile(LoggerAnalysisDataSet parent, string pathName)
    {
      Parent = parent;
      Pathname = pathName;
      Channels = new Dictionary<string, LoggerAnalysisChannelBase>();
    }//LoggerAnalysisCSVFile

    /// <summary>
    /// Opens Pathname for reading and rewinds it to the start. A missing or unopenable file ends
    /// the test with a TestAbortException instead of returning null.
    /// </summary>
    private StreamReader openFile()
    {
      string filepath = Pathname;

      if (!File.Exists(filepath))
      {
        throw new TestAbortException(string.Format("Path {0} doesn't exist for opening text file.", filepath));
      }

      StreamReader reader = null;

      try
      {
        reader = File.OpenText(filepath);
      }
      catch (Exception ex)
      {
        throw new TestAbortException(string.Format("Cannot open text file {0} with exception {1}.", filepath, ex.Message));
      }

      // The first open reads the whole file to count lines. Later opens skip the count because
      // LineCount is then non-zero.
      if (this.LineCount == 0)
      {
        while (reader.ReadLine() != null)
          this.LineCount++;
      }

      // Rewinds the underlying stream after the counting pass so the caller reads from the first
      // line.
      reader.BaseStream.Seek(0, SeekOrigin.Begin);

      return reader;
    }//openFile

    /// <summary>
    /// Builds the timeline object for the parent's timebase and lets it read the whole file. The
    /// reader is disposed when Analyse returns, so the timeline must finish reading inside that
    /// call.
    /// </summary>
    public void AnalyseTimeline(TestContext context)
    {
      switch (this.Parent.Timebase)
      {
        // Both session-time and power-on timebases log plain numeric times, so both use the number
        // timeline. RTC uses the timestamp timeline.
        case DataLoggerTimebase.SessionTime:
        case DataLoggerTimebase.ECUPowerOn:
          Timeline = new LoggerAnalysisNumberTimeline(this);
          break;
        case DataLoggerTimebase.RTC:
          Timeline = new LoggerAnalysisRTCTimeline(this);
          break;
      }

      using (StreamReader reader = this.openFile())
      {
        Timeline.Analyse(reader, context);
      }
    }//AnalyseTimeline

    /// <summary>
    /// Decides whether a split line is the header row and, if it is, finds the column for one
    /// channel. It returns false with a null column for a non-header line, and true with a null
    /// column for a header that lacks the channel. It returns true with the index when the channel
    /// is found. Callers keep feeding lines until it returns true, so any preamble before the
    /// header is skipped.
    /// </summary>
    protected bool findChannelColumn(Ec3UserItem channeldef, LinkedList<string> parts, LoggerSampleMode samplemode, out int? column)
    {
      bool identified = false;

      column = null;

      // A line counts as the header when its first field contains "Time". This test depends only
      // on the line, never on the channel, so repeated calls on the same line agree.
      if (parts.Count > 0 && parts.First.Value.IndexOf("Time") >= 0)
      {
        identified = true;

        string timeitem = channeldef.Identity.Title;
        string scalingitem = timeitem;

        // With scaling the header name gains the unit symbol. For example, a title "Session Time
        // Low" with unit "ms" gives "Session Time Low ms".
        if (channeldef.OutputAxis.IsScalingDefined)
        {
          scalingitem = string.Format("{0} {1}", channeldef.Identity.Title, channeldef.OutputAxis.Scaling.Unit.Symbol);
        }

        string loggeritem = scalingitem;

        // Non-instant modes add a suffix. For example, Average turns "Session Time Low ms" into
        // "Session Time Low ms (AVG)", as in the sample header above CheckLoggedNumberTimeline.
        // Instant leaves loggeritem equal to scalingitem.
        switch (samplemode)
        {
          case LoggerSampleMode.Average:
            loggeritem = string.Format("{0} (AVG)", scalingitem);
            break;
          case LoggerSampleMode.MinSeen:
            loggeritem = string.Format("{0} (MIN)", scalingitem);
            break;
          case LoggerSampleMode.MaxSeen:
            loggeritem = string.Format("{0} (MAX)", scalingitem);
            break;
        }

        bool found = false;
        int column0 = 0;

        foreach (string part0 in parts)
        {
          string part = part0.Trim();

          // Column 0 holds the row time, so it is never matched as a channel even if its text
          // equals a channel name.
          if (column0 > 0)
          {
            // In Instant mode a header is accepted with or without the unit suffix. Average,
            // MinSeen and MaxSeen accept only the exact suffixed name.
            if (samplemode == LoggerSampleMode.Instant && (part == timeitem || part == scalingitem))
            {
              found = true;
              break;
            }
            else if (part == loggeritem)
            {
              found = true;
              break;
            }
          }

          column0++;
        }//foreach

        // column0 is the index at which the loop stopped; it is only meaningful when found is
        // true.
        if (found)
        {
          column = column0;
          return true;
        }
      }//if( parts.Count > 0 )

      return identified;
    }//findChannelColumn

    /// <summary>
    /// Analyses one channel over an optional time window and caches the result in Channels. A null
    /// definition gives false. A key that is already cached gives true at once without reading the
    /// file, so repeat calls are cheap.
    /// </summary>
    public bool AnalyseChannel(Ec3UserItem channeldef, TestContext context, TimeSpan? mintime, TimeSpan? maxtime)
    {
      if (channeldef == null)
        return false;

      string key = LoggerAnalysisChannelBase.GetKey(channeldef.Key, mintime, maxtime);

      if (Channels.ContainsKey(key))
        return true;

      LoggerAnalysisChannelBase channel;

      // Numeric channels get a range and format. Unscaled items use the decimal limits, and scaled
      // ones use the scaling's Y1 and Y2 as min and max. Text channels carry neither.
      if (!channeldef.IsTextBased)
      {
        double min;
        double max;

        Ec3DataFormat format = Ec3DataFormat.Scaled;

        if (!channeldef.OutputAxis.IsScalingDefined)
        {
          format = Ec3DataFormat.Decimal;
          min = channeldef.DecimalMinimum;
          max = channeldef.DecimalMaximum;
        }
        else
        {
          format = Ec3DataFormat.Scaled;
          min = channeldef.OutputAxis.Scaling.Y1;
          max = channeldef.OutputAxis.Scaling.Y2;
        }

        channel = new LoggerAnalysisNumberChannel(this, channeldef.Key, channeldef.Identity.Title, format, min, max, mintime, maxtime);
      }
      else
      {
        channel = new LoggerAnalysisTextChannel(this, channeldef.Key, channeldef.Identity.Title, mintime, maxtime);
      }

      using (StreamReader reader = this.openFile())
      {
        if (context != null)
          context.Procedure.NotifyTestProgress("Analysing logged data channels...", this.LineCount, 0);

        string dataline;
        int currentLine = 0;
        bool subscribed = false;
        int? column = null;

        while ((dataline = reader.ReadLine()) != null)
        {
          // Fields are split on commas; the meaning of the last two Split flags rests with
          // StringUtility.
          LinkedList<string> parts = StringUtility.Split(dataline, new string[] { "," }, false, true);

          if (!subscribed)
          {
            subscribed = findChannelColumn(channeldef, parts, LoggerSampleMode.Instant, out column);

            // A header that lacks this channel ends the analysis with false, and nothing is added
            // to the cache.
            if (subscribed && !column.HasValue)
            {
              return false;
            }
          }
          else
          {
            // Once the header is known, the open reader is handed to the channel, positioned after
            // the line this loop just read. The channel reads further rows from it itself, and
            // this loop then carries on from wherever the channel left the reader.
            channel.Analyse(reader, column.Value, context);
          }

          currentLine++;

          // Progress is reported every 10 lines read by this loop, against the LineCount total.
          if (context != null && currentLine % 10 == 0)
            context.Procedure.NotifyTestProgress("Analysing logged data channels...", this.LineCount, currentLine);
        }//while
      }//using

      // The channel is cached only after a full pass. An early false return leaves no entry, so a
      // later call tries again.
      Channels.Add(key, channel);

      return true;
    }//AnalyseChannel

    /// <summary>
    /// Fetches a cached numeric channel for the same key and window passed to AnalyseChannel. An
    /// unanalysed key throws KeyNotFoundException. A text channel stored under that key gives null
    /// through the as cast.
    /// </summary>
    public LoggerAnalysisNumberChannel GetNumberChannel(string key, TimeSpan? start, TimeSpan? end)
    {
      string fixedkey = LoggerAnalysisChannelBase.GetKey(key, start, end);

      return Channels[fixedkey] as LoggerAnalysisNumberChannel;
    }//GetNumberChannel

    /// <summary>
    /// Same lookup as GetNumberChannel for text channels. A number channel under the key gives
    /// null, and a missing key throws.
    /// </summary>
    public LoggerAnalysisTextChannel GetTextChannel(string key, TimeSpan? start, TimeSpan? end)
    {
      string fixedkey = LoggerAnalysisChannelBase.GetKey(key, start, end);

      return Channels[fixedkey] as LoggerAnalysisTextChannel;
    }//GetTextChannel

    /// <summary>
    /// Combination applied to each row of two numeric channels by Analyse2Channels.
    /// </summary>
    public enum TwoChannelFunction
    {
      Sum = 0,
      Phase16bit = 1
    }//TwoChannelFunction

    /// <summary>
    /// Combines two numeric channels row by row and reports the range of the results in minvalue
    /// and maxvalue. It returns false for null or text definitions, a missing column, or any value
    /// that does not decode. If no data row qualifies, it still returns true and the outputs stay
    /// at double.MaxValue and double.MinValue.
    /// </summary>
    public bool Analyse2Channels(TwoChannelFunction function, Ec3UserItem channeldef1, Ec3UserItem channeldef2, 
                                 TestContext context, TimeSpan? mintime, TimeSpan? maxtime, out double minvalue, out double maxvalue)
    {
      // The range starts inverted so that the first combined value becomes both the minimum and
      // the maximum.
      minvalue = double.MaxValue;
      maxvalue = double.MinValue;

      if (channeldef1 == null || channeldef2 == null)
        return false;

      if (channeldef1.IsTextBased || channeldef2.IsTextBased)
        return false;

      using (StreamReader reader = this.openFile())
      {
        if (context != null)
          context.Procedure.NotifyTestProgress("Summing logged data channels...", this.LineCount, 0);

        string dataline;
        int currentLine = 0;
        bool subscribed = false;
        int? column1 = null;
        int? column2 = null;

        while ((dataline = reader.ReadLine()) != null)
        {
          LinkedList<string> parts = StringUtility.Split(dataline, new string[] { "," }, false, true);

          if (!subscribed)
          {
            subscribed = findChannelColumn(channeldef1, parts, LoggerSampleMode.Instant, out column1);
            // The second call overwrites subscribed, which is harmless because header detection
            // depends only on the line. A missing column for either channel is caught by the check
            // that follows.
            subscribed = findChannelColumn(channeldef2, parts, LoggerSampleMode.Instant, out column2);

            if (subscribed && (!column1.HasValue || !column2.HasValue))
            {
              return false;
            }
          }
          else if (parts.Count > column1 && parts.Count > column2)
          {
            // Reached only for rows that have both columns. Shorter rows are skipped, and a null
            // column compares as false.
            string strValue1 = parts.ElementAt(column1.Value);
            string strValue2 = parts.ElementAt(column2.Value);

            double? value1 = LoggerAnalysisNumberChannel.GetValue(strValue1, channeldef1);
            double? value2 = LoggerAnalysisNumberChannel.GetValue(strValue2, channeldef2);

            // A single undecodable value aborts the whole analysis with false, discarding the
            // range found so far.
            if (!value1.HasValue || !value2.HasValue)
              return false;

            switch (function)
            {
              case TwoChannelFunction.Sum:
                {
                  double sum = value1.Value + value2.Value;

                  if (sum < minvalue)
                    minvalue = sum;

                  if (sum > maxvalue)
                    maxvalue = sum;
                }
                break;
              case TwoChannelFunction.Phase16bit:
                {
                  // Phase16bit treats both values as 16-bit counters and takes the shorter
                  // distance around the 65536 circle. diff1 is the forward gap and diff2 its
                  // two's-complement negation, the backward gap. For example, us1 = 65530 and us2
                  // = 4 give diff1 = 10 and diff2 = 65526, so diff is 10.
                  ushort us1 = (ushort)value1.Value;
                  ushort us2 = (ushort)value2.Value;

                  ushort diff1 = (ushort)(us2 - us1);
                  ushort diff2 = (ushort)(~diff1 + 1);

                  ushort diff = Math.Min(diff1, diff2);

                  if (diff < minvalue)
                    minvalue = diff;

                  if (diff > maxvalue)
                    maxvalue = diff;
                }
                break;
            }
          }//else

          currentLine++;

          if (context != null && currentLine % 10 == 0)
            context.Procedure.NotifyTestProgress("Summing logged data channels...", this.LineCount, currentLine);
        }//while
      }//using

      return true;
    }//Analyse2Channels

    //                                                                                    0             ms               Session Time Low                 32
    //                                                                                    1             ms               Session Time High                32
    //                                                                                    2             ms               Session Time Sec                 32
    //                                                                                    3             ms               Session Time Min                 32
    //                                                                                    4             ms               Session Time Hour                32
    //                                                                                    5             ms               Session Time Day                 32
    //                                                                                    6             ms               Session Time Month            32
    //                                                                                    7             ms               Session Time Year                  32
    //Time (h~min:s:ms),TimeRaw (ms),Session Time Low ms (AVG),Session Time High ms (AVG),Session Time Sec (AVG),Session Time Min (AVG),Session Time Hour (AVG),Session Time Day (AVG),Session Time Month (AVG),Session Time Year (AVG)
    //------------- from Time -----------,------ from Session Time Low --,------ from Session Time High --,--------------------------- RTC Equivalents ----------------------------------
    public bool CheckLoggedNumberTimeline(Ec3UserItem sessionTickHigh, Ec3UserItem sessionTickLow, TestContext context, out int nerrors)
    {
      // Checks that the logged time in column 0 matches elapsed session time rebuilt from a high
      // and a low 16-bit tick channel. nerrors counts the rows that disagree. It returns false for
      // null or text items, a missing column, or an unparsable value.
      nerrors = 0;

      if (sessionTickHigh == null || sessionTickLow == null)
        return false;

      if (sessionTickHigh.IsTextBased || sessionTickLow.IsTextBased)
        return false;

      using (StreamReader reader = this.openFile())
      {
        if (context != null)
          context.Procedure.NotifyTestProgress("Verifying logged timeline...", this.LineCount, 0);

        string dataline;
        int currentLine = 0;
        bool subscribed = false;
        int? columnHigh = null;
        int? columnLow = null;
        double? owninterval = null;

        while ((dataline = reader.ReadLine()) != null)
        {
          LinkedList<string> parts = StringUtility.Split(dataline, new string[] { "," }, false, true);

          if (!subscribed)
          {
            subscribed = findChannelColumn(sessionTickHigh, parts, LoggerSampleMode.Instant, out columnHigh);
            // As in Analyse2Channels, the last call's result stands for both because header
            // detection ignores the channel. Both columns are then required.
            subscribed = findChannelColumn(sessionTickLow, parts, LoggerSampleMode.Instant, out columnLow);

            if (subscribed && (!columnHigh.HasValue || !columnLow.HasValue))
            {
              return false;
            }
          }
          else if (parts.Count > columnHigh && parts.Count > columnLow )
          {
            string strValueHigh = parts.ElementAt(columnHigh.Value);
            string strValueLow = parts.ElementAt(columnLow.Value);
            // Column 0 is the row time, parsed below as an invariant-culture number of seconds.
            string strValueT1 = parts.ElementAt(0);

            double? tickHighValue = LoggerAnalysisNumberChannel.GetValue(strValueHigh, sessionTickHigh);
            double? tickLowValue = LoggerAnalysisNumberChannel.GetValue(strValueLow, sessionTickLow);

            if (!tickHighValue.HasValue || !tickLowValue.HasValue)
              return false;

            double dt1;
            if (!double.TryParse(strValueT1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dt1))
              return false;

            // Joins the two 16-bit halves into a 32-bit millisecond count and converts it to
            // seconds. For example, high 1 and low 500 give 65536 + 500 = 66036 ms, or 66.036 s.
            ushort ushortHigh = (ushort)tickHighValue.Value;
            ushort ushortLow = (ushort)tickLowValue.Value;
            uint uintFormed = ((uint)ushortHigh << 16) + ushortLow;
            double sessionT1 = (double)uintFormed / (double)1000.0;

            // owninterval holds the session time of the first data row, which only sets this
            // baseline and is never checked. Each later row compares its elapsed time since that
            // baseline, cut to 3 decimals by Maths.Truncate, exactly with column 0. For example, a
            // baseline of 66.036 and a row at 67.536 expect column 0 to read 1.5.
            if (owninterval.HasValue)
            {
              double roughDifference = Maths.Truncate(sessionT1 - owninterval.Value, 3, true);

              if (dt1 != roughDifference)
                nerrors++;
            }
            else
              owninterval = sessionT1;

          }//else

          currentLine++;

          if (context != null && currentLine % 10 == 0)
            context.Procedure.NotifyTestProgress("Verifying logged timeline...", this.LineCount, currentLine);
        }//while
      }//using

      return true;
    }//CheckLoggedNumberTimeline

    /// <summary>
    /// Checks that the row timestamp in column 0 agrees, field by field, with seven logged clock
    /// channels from milliseconds up to year. Each data row adds one to either nerrors or nmatches.
    /// It returns false for any null item, a missing column, an undecodable value, or an unparsable
    /// timestamp.
    /// </summary>
    public bool CheckLoggedRTCTimeline(Ec3UserItem ms, Ec3UserItem sec, Ec3UserItem min, Ec3UserItem hour, Ec3UserItem day, Ec3UserItem month, Ec3UserItem year, 
                                       TestContext context, out int nerrors, out int nmatches)
    {
      nerrors = 0;
      nmatches = 0;

      if (ms == null || sec == null || min == null || hour == null || day == null || month == null || year == null)
        return false;

      using (StreamReader reader = this.openFile())
      {
        if (context != null)
          context.Procedure.NotifyTestProgress("Verifying logged timeline...", this.LineCount, 0);

        string dataline;
        int currentLine = 0;
        bool subscribed = false;
        int? columnms = null;
        int? columnsec = null;
        int? columnmin = null;
        int? columnhour = null;
        int? columnday = null;
        int? columnmonth = null;
        int? columnyear = null;

        DateTime? initialDateTime = null;

        while ((dataline = reader.ReadLine()) != null)
        {
          LinkedList<string> parts = StringUtility.Split(dataline, new string[] { "," }, false, true);

          if (!subscribed)
          {
            subscribed = findChannelColumn(ms, parts, LoggerSampleMode.Instant, out columnms);
            subscribed = findChannelColumn(sec, parts, LoggerSampleMode.Instant, out columnsec);
            subscribed = findChannelColumn(min, parts, LoggerSampleMode.Instant, out columnmin);
            subscribed = findChannelColumn(hour, parts, LoggerSampleMode.Instant, out columnhour);
            subscribed = findChannelColumn(day, parts, LoggerSampleMode.Instant, out columnday);
            subscribed = findChannelColumn(month, parts, LoggerSampleMode.Instant, out columnmonth);
            // Only the last call's result is kept, which is enough because every call sees the
            // same line. All seven columns must still be found.
            subscribed = findChannelColumn(year, parts, LoggerSampleMode.Instant, out columnyear);

            if (subscribed && (!columnms.HasValue || !columnsec.HasValue || !columnmin.HasValue || !columnhour.HasValue ||
                               !columnday.HasValue || !columnmonth.HasValue || !columnyear.HasValue))
            {
              return false;
            }
          }
          else if (parts.Count > columnms && parts.Count > columnsec && parts.Count > columnmin && parts.Count > columnhour &&
                   parts.Count > columnday && parts.Count > columnmonth && parts.Count > columnyear)
          {
            // Only rows that hold all seven columns are checked; shorter rows are skipped
            // silently.
            string strValuems = parts.ElementAt(columnms.Value);
            string strValuesec = parts.ElementAt(columnsec.Value);
            string strValuemin = parts.ElementAt(columnmin.Value);
            string strValuehour = parts.ElementAt(columnhour.Value);
            string strValueday = parts.ElementAt(columnday.Value);
            string strValuemonth = parts.ElementAt(columnmonth.Value);
            string strValueyear = parts.ElementAt(columnyear.Value);

            string strValueT1 = parts.ElementAt(0);

            double? msValue = LoggerAnalysisNumberChannel.GetValue(strValuems, ms);
            double? secValue = LoggerAnalysisNumberChannel.GetValue(strValuesec, sec);
            double? minValue = LoggerAnalysisNumberChannel.GetValue(strValuemin, min);
            double? hourValue = LoggerAnalysisNumberChannel.GetValue(strValuehour, hour);
            double? dayValue = LoggerAnalysisNumberChannel.GetValue(strValueday, day);
            double? monthValue = LoggerAnalysisNumberChannel.GetValue(strValuemonth, month);
            double? yearValue = LoggerAnalysisNumberChannel.GetValue(strValueyear, year);

            if (!msValue.HasValue || !secValue.HasValue || !minValue.HasValue || !hourValue.HasValue ||
                !dayValue.HasValue || !monthValue.HasValue || !yearValue.HasValue)
            {
              return false;
            }

            DateTime valueD0;
            // Column 0 must match this exact pattern, for example "2021-03-04 05:06:07.089". A
            // null provider means the current culture's formatting rules apply.
            if (!DateTime.TryParseExact(strValueT1, "yyyy-MM-dd HH:mm:ss.fff", null, System.Globalization.DateTimeStyles.None, out valueD0))
              return false;

            // A row matches only if all seven decoded values equal the timestamp's parts. Any
            // single difference makes the whole row one error.
            if (msValue.Value != valueD0.Millisecond || secValue.Value != valueD0.Second || minValue.Value != valueD0.Minute ||
                hourValue.Value != valueD0.Hour || dayValue.Value != valueD0.Day || monthValue.Value != valueD0.Month ||
                yearValue.Value != valueD0.Year)
            {
              nerrors++;
            }
            else
              nmatches++;

            if (!initialDateTime.HasValue)
              initialDateTime = valueD0;

          }//else

          currentLine++;

          if (context != null && currentLine % 10 == 0)
            context.Procedure.NotifyTestProgress("Verifying logged timeline...", this.LineCount, currentLine);
        }//while
      }//using

      return true;
    }//CheckLoggedRTCTimeline

    //Saw Tooth channel samples (Group C CAL Items)
    //idx   Internal         Channel Item           Min      Max Req  Act  xinc yinc Logging Format 
    //0     uint8_t          Saw T Calibration 1     28   65508 110  277  68   446  1099                   
    //1     uint8_t          Saw T Calibration 2     928  65308 110  715  447  553  1099                 
    //2     uint8_t          Saw T Calibration 3     101  55100 110  98   163  794  1099                  
    //3     uint8_t          Saw T Calibration 4     512  31824 110  866  4    70   1099                 
    //4     uint8_t          Saw T Calibration 5     2    60202 110  350  497  961  1099                 
    //5     uint8_t          Saw T Calibration 6     70   39366 110  680  223  559  1099                 
    //6     uint8_t          Saw T Calibration 7     34   40010 110  539  249  207  1099                 
    //7     uint8_t          Saw T Calibration 8     424  16127 110  296  170  110  1099                 
    //8     uint8_t          Saw T Calibration 9     257  56936 110  62   13   459  1099                 
    //9     uint8_t          Saw T Calibration 10    391  59055 110  631  243  189  1099                

    public bool GetSawToothArrayMismatchCount(Ec3UserItem firstchannel, int nchannels, int? firstvalue, int xstep, int ystep, int min, int max,
                                              TestContext context, out int nerrors, out int nmatch)
    {
      nerrors = 0;
      nmatch = 0;

      if (firstchannel == null || nchannels < 1)
        return false;

      int currentLine = 0;
      int nlines = 0;

      using (StreamReader reader = this.openFile())
      {
        if (context != null)
          context.Procedure.NotifyTestProgress("Verifying logged timeline...", this.LineCount, 0);

        string dataline;
        bool subscribed = false;
        int? columnStart = null;
        double[] lastValues = null;
        double[] thisValues = null;

        while ((dataline = reader.ReadLine()) != null)
        {
          LinkedList<string> parts = StringUtility.Split(dataline, new string[] { "," }, false, true);

          if (!subscribed)
          {
            // Only the first channel is looked up; the others are taken to sit in the nchannels -
            // 1 columns right after it.
            subscribed = findChannelColumn(firstchannel, parts, LoggerSampleMode.Instant, out columnStart);
            if (subscribed && !columnStart.HasValue)
            {
              return false;
            }
          }
          else if (parts.Count > columnStart + nchannels - 1)
          {
            // A row is checked only if it reaches the last column of the block.
            thisValues = new double[nchannels];

            for (int jch = 0; jch < nchannels; jch++)
            {
              string strValue = parts.ElementAt(columnStart.Value + jch);

              // Every column in the block is decoded with the first channel's definition, so all
              // are assumed to share its format and scaling.
              double? value = LoggerAnalysisNumberChannel.GetValue(strValue, firstchannel);

              // An undecodable value counts as an error and is stored as 0.0. That zero then also
              // takes part in the step checks below.
              if (!value.HasValue)
              {
                thisValues[jch] = 0.0;
                nerrors++;
              }
              else
              {
                thisValues[jch] = value.Value;

                if (thisValues[jch] < min || thisValues[jch] > max)
                  nerrors++;
              }
            }//for

            // Across columns: each neighbour must be exactly xstep higher, or be the wrap from max
            // to min. For example, with xstep 68, 28 then 96 matches, and max then min also
            // matches. Any other gap is an error. A row gives nchannels - 1 such checks.
            for (int jch = 0; jch < nchannels - 1; jch++)
            {
              if ((thisValues[jch + 1] - thisValues[jch]) != xstep)
              {
                if (thisValues[jch + 1] != min || thisValues[jch] != max)
                  nerrors++;
                else
                  nmatch++;
              }
              else
              {
                nmatch++;
              }
            }//for

            // Down rows, from the second data row on: each column must rise by ystep from the row
            // before, or wrap from max to min. This gives nchannels checks per row.
            if (lastValues != null)
            {
              for (int jch = 0; jch < nchannels; jch++)
              {
                if ((thisValues[jch] - lastValues[jch]) != ystep)
                {
                  if (thisValues[jch] != min || lastValues[jch] != max)
                    nerrors++;
                  else
                    nmatch++;
                }
                else
                {
                  nmatch++;
                }
              }
            }//if( lastValues != null )

            // The current row becomes the reference for the next row's vertical check.
            lastValues = thisValues;
            nlines++;

          }//else

          currentLine++;

          if (context != null && currentLine % 10 == 0)
            context.Procedure.NotifyTestProgress("Verifying logged timeline...", this.LineCount, currentLine);

        }//while
      }//using

      if (nlines < 100) // Would be 10,000 if logging 12.5ms, but during code debug could be 30 sec = 2400 -- 100 should allow code debugging shorter time
        return false;

      return true;
    }//GetSawToothArrayMismatchCount

    /// <summary>
    /// Counts the data rows where a channel's column holds a usable value. Numeric items count when
    /// the value decodes, and text items count when the field is non-empty. It returns false for a
    /// null channel or when fewer than 100 data rows follow the header.
    /// </summary>
    public bool GetValidDataRowsForChannel(Ec3UserItem channel, TestContext context, out int nitems)
    {
      nitems = 0;

      if (channel == null )
        return false;

      int currentLine = 0;
      int nlines = 0;

      using (StreamReader reader = this.openFile())
      {
        if (context != null)
          context.Procedure.NotifyTestProgress("Counting logged data rows...", this.LineCount, 0);

        string dataline;
        bool subscribed = false;
        int? column = null;

        while ((dataline = reader.ReadLine()) != null)
        {
          LinkedList<string> parts = StringUtility.Split(dataline, new string[] { "," }, false, true);

          if (!subscribed)
          {
            subscribed = findChannelColumn(channel, parts, LoggerSampleMode.Instant, out column);
            if (subscribed && !column.HasValue)
            {
              // Unlike the other checks, a header without this channel returns true with zero
              // items, not false.
              nitems = 0;
              return true;
            }
          }
          else 
          {
            // The row-count check below uses nlines, which counts every row after the header. Rows
            // too short to reach the column still count there, but never toward nitems.
            if (parts.Count > column.Value)
            {
              string strValue = parts.ElementAt(column.Value);

              if (!channel.IsTextBased)
              {
                double? value = LoggerAnalysisNumberChannel.GetValue(strValue, channel);

                if (value.HasValue)
                {
                  nitems++;
                }
              }
              else if (!string.IsNullOrEmpty(strValue))
              {
                nitems++;
              }
            }
            nlines++;
          }

          currentLine++;

          // Progress is reported less often here, every 200 lines instead of 10.
          if (context != null && currentLine % 200 == 0)
            context.Procedure.NotifyTestProgress("Counting logged data rows...", this.LineCount, currentLine);

        }//while
      }//using

      if (nlines < 100) // Would be 10,000 if logging 12.5ms, but during code debug could be 30 sec = 2400 -- 100 should allow code debugging shorter time
        return false;

      return true;
    }//GetValidDataRowsForChannel

    //5 Min 5 Sec Saw Tooth samples (Group D CAL Items)
    //CAL Item            Min   Max    Req Act xinc yinc hex min hex max  hex min    hex max better
    //5 Min Saw Tooth     28*8  65508  110 277 96   446  0000     FFFC     fffc or 019c
    //5 Sec Saw Tooth     0     44     44  45  30   15   0          DC       00 or DC or EE  
    public bool GetSawToothFunctionMismatchCount(Ec3UserItem channel, int firstvalue, int ystep, int min, int max, 
                                                 LoggerSampleMode samplemode, int interval, TestContext context, out int nerrors, out int nmatch)
    {
      nerrors = 0;
      nmatch = 0;

      if (channel == null)
        return false;

      int currentLine = 0;
      int nlines = 0;

      using (StreamReader reader = this.openFile())
      {
        if (context != null)
          context.Procedure.NotifyTestProgress("Verifying logged timeline...", this.LineCount, 0);

        string dataline;
        bool subscribed = false;
        int? column = null;

        // expectedValue is the saw tooth value for the current row. It starts at firstvalue and
        // moves on by ystep every data row, even rows whose value fails to decode.
        int expectedValue = firstvalue;
        int rowsSinceLastValue = 0;
        // Accumulates the expected values since the last boundary row in the way that matches the
        // sample mode. It is reset to null after each boundary comparison.
        int? expectedValueAverage = null;
        // Previous row's logged value, used to check that the log holds steady between boundaries.
        // It starts at 0.
        double lastValue = 0;

        while ((dataline = reader.ReadLine()) != null)
        {
          LinkedList<string> parts = StringUtility.Split(dataline, new string[] { "," }, false, true);

          if (!subscribed)
          {
            // The header is searched with the real sample mode, so for example Average needs the
            // "(AVG)" suffixed column.
            subscribed = findChannelColumn(channel, parts, samplemode, out column);
            if (subscribed && !column.HasValue)
            {
              return false;
            }
          }
          else if (parts.Count > column.Value)
          {
            string strValue = parts.ElementAt(column.Value);

            double? value = LoggerAnalysisNumberChannel.GetValue(strValue, channel);

            if (!value.HasValue)
            {
              nerrors++;
            }
            else
            {
              switch (samplemode)
              {
                // Each row halves the sum of the accumulator and the current expected value with
                // integer division. For example, from null with expected 10 it becomes 5, and then
                // with expected 25 it becomes (5 + 25) / 2 = 15.
                case LoggerSampleMode.Average:
                  expectedValueAverage = expectedValueAverage == null ? expectedValue : expectedValueAverage + expectedValue;
                  expectedValueAverage = expectedValueAverage / 2;
                  break;
                // MinSeen and MaxSeen keep the smallest or largest expected value since the last
                // reset.
                case LoggerSampleMode.MinSeen:
                  expectedValueAverage = expectedValueAverage == null ? expectedValue : (expectedValue < expectedValueAverage.Value && expectedValueAverage.HasValue ? expectedValue : expectedValueAverage);
                  break;
                case LoggerSampleMode.MaxSeen:
                  expectedValueAverage = expectedValueAverage == null ? expectedValue : (expectedValue > expectedValueAverage.Value && expectedValueAverage.HasValue ? expectedValue : expectedValueAverage);
                  break;
                // Instant mode takes the expected value only on boundary rows, so the comparison
                // below sees just that row's sample.
                default:
                  if ((rowsSinceLastValue % interval) == 0)
                    expectedValueAverage = expectedValue;
                  break;
              }

              // Rows where rowsSinceLastValue is a multiple of interval are boundaries, and the
              // first data row is always one. For example, with interval 3, data rows 0, 3, 6 are
              // compared with the accumulated expectation. Rows 1, 2, 4 and 5 must equal the value
              // logged on the row before.
              if (((rowsSinceLastValue % interval) == 0) && expectedValueAverage.HasValue)
              {
                if (value.Value != expectedValueAverage)
                {
                  nerrors++;
                }
                else
                  nmatch++;
                expectedValueAverage = null;
              }
              else
              {
                if (value.Value != lastValue)
                {
                  nerrors++;
                }
                else
                  nmatch++;
              }

              lastValue = value.Value;
            }//else

            // Wraps the saw tooth. A rising step past max subtracts max + 1, and a falling step
            // below min adds max + 1. For example, with max 44 and ystep 15, expected 40 becomes
            // 55 and then 10.
            expectedValue += ystep;

            if (ystep >= 0 )
            {
              if (expectedValue > max)
                expectedValue -= max + 1;
            }
            else if (expectedValue < min)
              expectedValue += max + 1;

            nlines++;
            rowsSinceLastValue++;
          }//else if (parts.Count > column)

          currentLine++;

          if (context != null && currentLine % 10 == 0)
            context.Procedure.NotifyTestProgress("Verifying logged timeline...", this.LineCount, currentLine);

        }//while

      }//using

      // Five data rows is the minimum for a pass here; rows skipped as too short do not count.
      if (nlines < 5)
        return false;

      return true;
    }//GetSawToothFunctionMismatchCount

  }//class LoggerAnalysisCSVFile

  /// <summary>
  /// A suspend/resume interval; either end may be unknown.
  /// </summary>
  public class LoggerAnalysisSuspendResumeEvent
  {
    public TimeSpan? Start;
    public TimeSpan? End;

    /// <summary>
    /// Gives End minus Start, or null when either end is missing.
    /// </summary>
    public TimeSpan? Duration
    {
      get
      {
        if (!Start.HasValue || !End.HasValue)
          return null;

        var end = End;
        var start = Start;

        if( end == null || start == null )
          return null;

        return end.GetValueOrDefault() - start.GetValueOrDefault();
      }
    }//Duration

    public LoggerAnalysisSuspendResumeEvent(TimeSpan? start, TimeSpan? end)
    {
      Start = start;
      End = end;
    }
  }//class LoggerAnalysisSuspendResumeEvent

  /// <summary>
  /// Shared state for timeline analysers. A subclass reads the file in Analyse and records
  /// intervals, suspend/resume events, errors, the address range and the row count.
  /// </summary>
  public abstract class LoggerAnalysisTimelineBase
  {
    public readonly LoggerAnalysisCSVFile Parent;

    public int Discontinuities { get; protected set; }
    public TimeSpan MinInterval { get; protected set; }
    public TimeSpan MaxInterval { get; protected set; }
    public TimeSpan Duration { get; protected set; }
    public LinkedList<LoggerAnalysisSuspendResumeEvent> SuspendResumeEvents { get; protected set; }
    public int ErrorCount { get; protected set; }
    public UInt64 FirstAddress { get; protected set; }
    public UInt64 LastAddress { get; protected set; }
    public int RowCount { get; protected set; }

    public LoggerAnalysisTimelineBase(LoggerAnalysisCSVFile parent)
    {
      Parent = parent;
      SuspendResumeEvents = new LinkedList<LoggerAnalysisSuspendResumeEvent>();
      // The interval limits start at opposite extremes, so the first measured interval can replace
      // both.
      MinInterval = TimeSpan.MaxValue;
      MaxInterval = TimeSpan.MinValue;
      // FirstAddress starts at UInt32.MaxValue and LastAddress at 0. If no address is parsed, they
      // stay at these values.
      FirstAddress = UInt32.MaxValue;
      LastAddress = 0;
      RowCount = 0;
    }

    /// <summary>
    /// Called by AnalyseTimeline with a reader rewound to the start of the file. The reader is
    /// disposed as soon as this returns.
    /// </summary>
    public abstract void Analyse(StreamReader reader, TestContext context);

    public abstract TimeSpan? GetTimeFromStart(string timeStr);

    /// <summary>
    /// Widens the FirstAddress/LastAddress range with one address field. Only text starting with "h
    /// " or "0x" is read as hex. For example, "h 1A2B" becomes 1A2B, which is 6699.
    /// </summary>
    protected void updateAddress(string text)
    {
      text = text.Trim();

      if (text.StartsWith("h ") || text.StartsWith("0x"))
      {
        // Replace strips every occurrence of both prefixes, not only the leading one, before the
        // hex conversion.
        text = text.Replace("h ", "");
        text = text.Replace("0x", "");

        // A malformed or overflowing hex value throws in Convert.ToUInt64. The empty catch drops
        // that address and leaves the range unchanged.
        try
        {
          UInt64 val = Convert.ToUInt64(text, 16);

          if (val < this.FirstAddress)
            FirstAddress = val;
          if (val > this.LastAddress)
            LastAddress = val;
        }
        catch
        {
        }
      }//if( text.StartsWith("h ") || text.StartsWith("0x") )
    }//updateAddress
  }//class LoggerAnalysisTimelineBase
}//namespace EldaRix.Test.Script
