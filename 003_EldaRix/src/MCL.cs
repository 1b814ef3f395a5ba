/*
 * Collects small helpers: a string wrapper that is stored in XML as Base64, numeric routines that
 * choose tick spacing for value and time axes and format time spans, byte-order conversion for
 * float and double values, and a small matrix type with element-wise and product operators. The
 * axis and time routines read static lookup tables that are set once and never changed, and every
 * time conversion passes through microseconds via ConvertTimeUnitValue. Apart from those tables
 * there is no shared state, so the methods can be called in any order.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Management;
using System.Xml;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Media;
using EldaRix;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Drawing;

namespace EldaRix
{
	/// <summary>
	/// Holds a plain string, but through IXmlSerializable it is written as Base64 of the string's
	/// UTF-16 little-endian bytes (Encoding.Unicode). The static EncodeTo64 and DecodeFrom64
	/// helpers use the same encoding, so their output matches the XML content.
	/// </summary>
	public class Base64String : System.Xml.Serialization.IXmlSerializable
	{
    /// <summary>
    /// Null until set; ReadXml leaves it unchanged when the element has no content.
    /// </summary>
    private string value;

    public Base64String() {}

    public Base64String(string value)
    {
      this.value = value;
    }

    public string Value
    {
      get
      {
        return value;
      }
      set
      {
        this.value = value;
      }
    }

    // The XmlSerializer will use only System.String,
    // but instances can be assigned to Base64String variables.
    public static implicit operator string(Base64String x)
    {
      // Goes through ToString, which returns the held value as it is, including null.
      return x.ToString();
    }

    /// <summary>
    /// Lets a plain string be assigned wherever a Base64String is expected; each assignment creates
    /// a new wrapper.
    /// </summary>
    public static implicit operator Base64String(string x)
    {
      return new Base64String(x);
    }

    public override string ToString()
    {
      return value;
    }

    // The following methods are for interface System.Xml.Serialization.IXmlSerializable
    public System.Xml.Schema.XmlSchema GetSchema()
    {
      // Returning null from GetSchema is the usual convention for IXmlSerializable.
      return null;
    }

    /// <summary>
    /// Reads the element's Base64 content in chunks of up to 256 decoded bytes until
    /// ReadElementContentAsBase64 returns 0, which also moves the reader past the element. The
    /// chunks are joined and decoded as UTF-16 little-endian.
    /// </summary>
    public void ReadXml(System.Xml.XmlReader reader)
    {
      // The stream is created only once the first chunk arrives, so an empty element allocates
      // nothing and leaves value untouched.
      System.IO.MemoryStream bufstream = null;
      byte[] buf = new byte[256];
      int count;

      while ((count = reader.ReadElementContentAsBase64(buf, 0, buf.Length)) > 0)
      {
        if (bufstream == null)
        {
          bufstream = new System.IO.MemoryStream(count);
        }
        bufstream.Write(buf, 0, count);
      }

      if (bufstream != null)
      {
        value = System.Text.Encoding.Unicode.GetString(bufstream.ToArray());
      }
    }

    /// <summary>
    /// Writes nothing for a null or empty value, so both give an empty element. Reading that
    /// element back leaves the value null rather than "".
    /// </summary>
    public void WriteXml(System.Xml.XmlWriter writer)
    {
      if (!String.IsNullOrEmpty(value))
      {
        byte[] str = System.Text.Encoding.Unicode.GetBytes(value);
        writer.WriteBase64(str, 0, str.Length);
      }
    }

    /// <summary>
    /// Example: "A" becomes bytes 41 00 in UTF-16LE, which encode to "QQA=".
    /// </summary>
    public static string EncodeTo64(string toEncode)
    {
      byte[] toEncodeAsBytes = System.Text.Encoding.Unicode.GetBytes(toEncode);
      string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
      return returnValue;
    }


    /// <summary>
    /// Reverses EncodeTo64: Base64 text to UTF-16LE bytes to a string. Text that is not valid
    /// Base64 makes Convert.FromBase64String throw a FormatException.
    /// </summary>
    public static string DecodeFrom64(string encodedData)
    {
      byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
      string returnValue = System.Text.Encoding.Unicode.GetString(encodedDataAsBytes);
      return returnValue;
    }
  }

  /// <summary>
  /// Static helpers that choose axis tick spacing and format numbers and time spans for display.
  /// </summary>
  public class Maths
	{
    /// <summary>
    /// A closed range [Min, Max] paired with the tick step to use when a normalised step falls
    /// inside it.
    /// </summary>
    protected class NormalIntervalRange
    {
      public double Min;
      public double Max;
      public double Interval;

      public NormalIntervalRange(double min, double max, double interval)
      {
        Min = min;
        Max = max;
        Interval = interval;
      }

      /// <summary>
      /// Both ends are inclusive, so a value on a shared boundary, such as 75, matches whichever
      /// entry comes first in the table.
      /// </summary>
      public bool InRange(double value)
      {
        if ((value >= Min) && (value <= Max))
        {
          return true;
        }
        return false;
      }
    }

    public enum TimeAxisUnit
    {
      Microseconds,
      Milliseconds,
      Seconds,
      Minutes,
      Hours,
      Days,
      Weeks,
      Years
    }

    /// <summary>
    /// Searched in order by SelectAxisInterval with a step normalised into [10, 100). The first
    /// three exact entries come first so that a step of exactly 40 or 30 keeps that value;
    /// otherwise 40 would match 37.5–75 and give 50, and 30 would match 22.5–37.5 and give 25. The
    /// remaining ranges map a step up or down to 100, 50, 25, 20, 10, 5, 2 or 1.
    /// </summary>
    protected static NormalIntervalRange[] m_axisintervalmapping = new NormalIntervalRange[] { 
            new NormalIntervalRange( 40,40,40),
            new NormalIntervalRange( 30,30,30),
            new NormalIntervalRange( 4,4,4),

            new NormalIntervalRange( 75,100,100),
            new NormalIntervalRange( 37.5,75,50),
            new NormalIntervalRange( 22.5,37.5,25),
            new NormalIntervalRange( 15,22.5,20),
            new NormalIntervalRange( 7.5,15,10),
            new NormalIntervalRange( 2.5,7.5,5),
            new NormalIntervalRange( 1.5,2.5,2),
            new NormalIntervalRange( 0,1.5,1)
    };


    /// <summary>
    /// Ordered like TimeAxisUnit, so the enum value can index this array; "a" is the symbol for
    /// years.
    /// </summary>
    public static string[] TimeUnitSymbols = { "µs", "ms", "s", "min", "h", "d", "wk", "a" };

    /// <summary>
    /// One allowed time tick: the step in microseconds at which it becomes usable, and the same
    /// step in its display unit.
    /// </summary>
    private struct timeUnitInterval
    {
      public double MinIntervalInMicroseconds;
      public TimeAxisUnit Unit;
      public double IntervalInUnit;

      public timeUnitInterval(double minus, TimeAxisUnit unit, double value)
      {
        MinIntervalInMicroseconds = minus;
        Unit = unit;
        IntervalInUnit = value;
      }
    }

    /// <summary>
    /// Sorted by ascending microsecond threshold. SelectTimeAxisInterval keeps the last entry whose
    /// threshold does not exceed the wanted step, so the order must be kept when adding entries.
    /// Values from hours upward need the 1L factor because they overflow int.
    /// </summary>
    private static timeUnitInterval[] timeIntervalTable = {
                                                  new timeUnitInterval( 1*1,TimeAxisUnit.Microseconds,1),
                                                  new timeUnitInterval( 1*2,TimeAxisUnit.Microseconds,2),
                                                  new timeUnitInterval( 1*5,TimeAxisUnit.Microseconds,5),
                                                  new timeUnitInterval( 1*10,TimeAxisUnit.Microseconds,10),
                                                  new timeUnitInterval( 1*20,TimeAxisUnit.Microseconds,20),
                                                  new timeUnitInterval( 1*25,TimeAxisUnit.Microseconds,25),
                                                  new timeUnitInterval( 1*50,TimeAxisUnit.Microseconds,50),
                                                  new timeUnitInterval( 1*100,TimeAxisUnit.Microseconds,100),
                                                  new timeUnitInterval( 1*200,TimeAxisUnit.Microseconds,200),
                                                  new timeUnitInterval( 1*250,TimeAxisUnit.Microseconds,250),
                                                  new timeUnitInterval( 1*500,TimeAxisUnit.Microseconds,500),
                                                  new timeUnitInterval( 1*1000,TimeAxisUnit.Milliseconds,1),
                                                  new timeUnitInterval( 1*2000,TimeAxisUnit.Milliseconds,2),
                                                  new timeUnitInterval( 1*5000,TimeAxisUnit.Milliseconds,5),
                                                  new timeUnitInterval( 1*10000,TimeAxisUnit.Milliseconds,10),
                                                  new timeUnitInterval( 1*20000,TimeAxisUnit.Milliseconds,20),
                                                  new timeUnitInterval( 1*25000,TimeAxisUnit.Milliseconds,25),
                                                  new timeUnitInterval( 1*50000,TimeAxisUnit.Milliseconds,50),
                                                  new timeUnitInterval( 1*100000,TimeAxisUnit.Milliseconds,100),
                                                  new timeUnitInterval( 1*200000,TimeAxisUnit.Milliseconds,200),
                                                  new timeUnitInterval( 1*250000,TimeAxisUnit.Milliseconds,250),
                                                  new timeUnitInterval( 1*500000,TimeAxisUnit.Milliseconds,500),
                                                  new timeUnitInterval( 1*1000000,TimeAxisUnit.Seconds,1),
                                                  new timeUnitInterval( 1*2000000,TimeAxisUnit.Seconds,2),
                                                  new timeUnitInterval( 1*4000000,TimeAxisUnit.Seconds,4),
                                                  new timeUnitInterval( 1*5000000,TimeAxisUnit.Seconds,5),
                                                  new timeUnitInterval( 1*10000000,TimeAxisUnit.Seconds,10),
                                                  new timeUnitInterval( 1*15000000,TimeAxisUnit.Seconds,15),
                                                  new timeUnitInterval( 1*20000000,TimeAxisUnit.Seconds,20),
                                                  new timeUnitInterval( 1*30000000,TimeAxisUnit.Seconds,30),
                                                  new timeUnitInterval( 1*60000000,TimeAxisUnit.Minutes,1),
                                                  new timeUnitInterval( 1*120000000,TimeAxisUnit.Minutes,2),
                                                  new timeUnitInterval( 1*240000000,TimeAxisUnit.Minutes,4),
                                                  new timeUnitInterval( 1*300000000,TimeAxisUnit.Minutes,5),
                                                  new timeUnitInterval( 1*600000000,TimeAxisUnit.Minutes,10),
                                                  new timeUnitInterval( 1*900000000,TimeAxisUnit.Minutes,15),
                                                  new timeUnitInterval( 1*1200000000,TimeAxisUnit.Minutes,20),
                                                  new timeUnitInterval( 1*1800000000,TimeAxisUnit.Minutes,30),
                                                  new timeUnitInterval( 1L*3600000000,TimeAxisUnit.Hours,1),
                                                  new timeUnitInterval( 1L*7200000000,TimeAxisUnit.Hours,2),
                                                  new timeUnitInterval( 1L*14400000000,TimeAxisUnit.Hours,4),
                                                  new timeUnitInterval( 1L*28800000000,TimeAxisUnit.Hours,8),
                                                  new timeUnitInterval( 1L*43200000000,TimeAxisUnit.Hours,12),
                                                  new timeUnitInterval( 1L*86400000000,TimeAxisUnit.Days,1),
                                                  new timeUnitInterval( 1L*604800000000,TimeAxisUnit.Weeks,1),
                                                  new timeUnitInterval( 1L*1209600000000,TimeAxisUnit.Weeks,2),
                                                  new timeUnitInterval( 1L*2419200000000,TimeAxisUnit.Weeks,4),
                                                  new timeUnitInterval( 1L*7862400000000,TimeAxisUnit.Weeks,13),
                                                  new timeUnitInterval( 1L*15724800000000,TimeAxisUnit.Weeks,26),
                                                  new timeUnitInterval( 1L*31449600000000,TimeAxisUnit.Years,1)};


    
    /// <summary>
    /// Chooses a tidy tick step for a span of about maxintervals intervals, then widens the span
    /// outwards to whole multiples of that step. Example: maxintervals 5, range 0 to 100: t = 20, r
    /// = 1, q = 1, k = 20, which matches 15–22.5 and gives step 20; start = 0, end = 100,
    /// ndivisions = 6 tick positions.
    /// </summary>
    public static void SelectAxisInterval(long maxintervals, double targetstart, double targetend, out double start, out double end, out double interval, out long ndivisions, out byte maxdp)
    {
      double targetrange = (double)(targetend - targetstart);
      if (targetrange < 0)
      {
        targetrange *= -1;
      }
      // The raw step is the absolute span divided by the wanted interval count; a maxintervals of
      // 0 gives an infinite step.
      double t = targetrange / (double)maxintervals;
      double l = Math.Log10( t );
      double r = Math.Floor(l);	

			// q = 10^(1 − floor(log10 t)) scales the raw step so that k lies in [10, 100), the
			// range the mapping table covers. Example: t = 0.37 gives r = −1, q = 100, k = 37.
			double m = 1.0-r;
			double q = Math.Pow(10,m);
      double k = (double)t * q;
			double i = 1;
			
			// If nothing matches, i stays 1 and the step falls back to one power of ten.
			for(int c=0; c<m_axisintervalmapping.Length; c++)
			{ 
        if(m_axisintervalmapping[c].InRange(k))
				{ 
          i = (double)m_axisintervalmapping[c].Interval;
          break;
        } 
      } 

      // Undoes the scaling to get the step in real units, e.g. 25 / 100 = 0.25.
      double g = (double)i / (double)q;
      // A reversed span gets a negative step, so the floor and ceiling below still move start and
      // end outwards along the axis direction.
      if (targetend < targetstart) // its backwards
      {
        g *= -1;
      }

      // Decimal places are judged from the step alone, not from start or end.
      maxdp = GetMaximumDecimalPlaces(g);

      interval = g;
      // Start is floored and end is ceilinged to multiples of the step, so the span returned
      // always covers the span requested.
      t = targetstart / interval;
      t = Math.Floor(t);
      start = t * interval;
      t = targetend / interval;
      t = Math.Ceiling(t);
      end = t * interval;
      // Counts tick positions, not gaps, hence the +1; the result is truncated to int before it is
      // stored as long.
      double numberdivisions = ((end - start) / interval) + 1;
      ndivisions = (int)numberdivisions;
    } 

    /// <summary>
    /// The same step selection for time axes. The span is converted to microseconds, the table
    /// entry is picked, start and end are snapped to it, and the results are converted back to
    /// baseunit. Example: base Seconds, 0 to 600, maxintervals 10: the wanted step is 60,000,000
    /// µs, the last entry not above it is 1 minute, so interval = 60 (seconds), unit = Minutes,
    /// start = 0, end = 600, ndivisions = 11.
    /// </summary>
    public static void SelectTimeAxisInterval(long maxintervals, TimeAxisUnit baseunit, double targetstartbase, double targetendbase, out double start, out double end, out double interval, out long ndivisions, out TimeAxisUnit unit)
    {
      // Working in microseconds lets one table serve every base unit.
      ConvertTimeUnitValue(baseunit, targetstartbase, TimeAxisUnit.Microseconds, out double targetstart);
      ConvertTimeUnitValue(baseunit, targetendbase, TimeAxisUnit.Microseconds, out double targetend);

      double targetrange = (double)(targetend - targetstart);
      if (targetrange < 0.0)
      {
        targetrange *= -1;
      }
      // If this is below 1 µs, no table entry is reached and the defaults of 1 microsecond stay.
      double microdiv = targetrange / (double)maxintervals;
      interval = 1;
      unit = TimeAxisUnit.Microseconds;

      // Stops at the first threshold above the wanted step. The entry chosen is therefore the
      // largest step not exceeding it, which can give more intervals than maxintervals.
      for (int x = 0; x < timeIntervalTable.Length; x++)
      {
        if (microdiv < timeIntervalTable[x].MinIntervalInMicroseconds)
        {
          break;
        }
        interval = timeIntervalTable[x].IntervalInUnit;
        unit = timeIntervalTable[x].Unit;
      }

      // convert back to microsecs for selection
      ConvertTimeUnitValue(unit, interval, TimeAxisUnit.Microseconds, out microdiv);

      // microdiv now holds the chosen step in microseconds; the snapping below mirrors
      // SelectAxisInterval but never makes the step negative for reversed spans.
      double t = targetstart / microdiv;
      t = Math.Floor(t);
      start = t * microdiv;
      t = targetend / microdiv;
      t = Math.Ceiling(t);
      end = t * microdiv;
      double numberdivisions = ((end - start) / microdiv) + 1;
      ndivisions = (int)numberdivisions;

      // convert back to base units
      ConvertTimeUnitValue(TimeAxisUnit.Microseconds, start, baseunit, out start);
      // The returned interval is in baseunit, while the out parameter unit names the table unit
      // for labels; callers must not mix the two.
      ConvertTimeUnitValue(TimeAxisUnit.Microseconds, end, baseunit, out end);
      ConvertTimeUnitValue(TimeAxisUnit.Microseconds, microdiv, baseunit, out interval);
    }

    private const double usperMilliSecond = 1000;
    private const double usperSecond = 1000000;
    private const double usperMinute = 60000000;
    private const double usperHour = 3600000000;
    private const double usperDay = 86400000000;
    private const double usperWeek = 604800000000;
    /// <summary>
    /// Fixed at 52 weeks (52 × 604,800,000,000 µs), which is 364 days, so years here are not
    /// calendar years.
    /// </summary>
    private const double usperYear = 31449600000000;	




    /// <summary>
    /// Converts by first scaling invalue to microseconds and then dividing by the microsecond size
    /// of outunit. Example: 2 Minutes to Seconds gives 2 × 60,000,000 / 1,000,000 = 120.
    /// </summary>
    public static void ConvertTimeUnitValue(TimeAxisUnit inunit, double invalue, TimeAxisUnit outunit, out double outvalue)
    {
      double tmp;
      // Microseconds, and any value outside the enum, fall to default and are treated as already
      // being in microseconds.
      switch (inunit)
      {
        case TimeAxisUnit.Milliseconds: tmp = (double)invalue * usperMilliSecond; break;
        case TimeAxisUnit.Seconds: tmp = (double)invalue * usperSecond; break;
        case TimeAxisUnit.Minutes: tmp = (double)invalue * usperMinute; break;
        case TimeAxisUnit.Hours: tmp = (double)invalue * usperHour; break;
        case TimeAxisUnit.Days: tmp = (double)invalue * usperDay; break;
        case TimeAxisUnit.Weeks: tmp = (double)invalue * usperWeek; break;
        case TimeAxisUnit.Years: tmp = (double)invalue * usperYear; break;
        default: tmp = (double)invalue; break;
      }
      switch (outunit)
      {
        case TimeAxisUnit.Milliseconds: outvalue = (double)tmp / usperMilliSecond; break;
        case TimeAxisUnit.Seconds: outvalue = (double)tmp / usperSecond; break;
        case TimeAxisUnit.Minutes: outvalue = (double)tmp / usperMinute; break;
        case TimeAxisUnit.Hours: outvalue = (double)tmp / usperHour; break;
        case TimeAxisUnit.Days: outvalue = (double)tmp / usperDay; break;
        case TimeAxisUnit.Weeks: outvalue = (double)tmp / usperWeek; break;
        case TimeAxisUnit.Years: outvalue = (double)tmp / usperYear; break;
        default: outvalue = (double)tmp; break;
      }
    }

    /// <summary>
    /// Formats a duration as parts separated by spaces, from topunit down to bottomunit, such as
    /// "1min 30s". Only units inside the shown range are printed, but every unit in the range from
    /// topunit down to bottomunit still takes its whole count out of the remainder. Returns null
    /// when either range is inverted.
    /// </summary>
    public static string TimeValueAsString(TimeAxisUnit unit, double value, TimeAxisUnit bottomunit, TimeAxisUnit topunit, TimeAxisUnit shownbottomunit, TimeAxisUnit showntopunit)
    {
      StringBuilder t;
      string tstr;

      // first check bottom/top are consistent
      if (bottomunit > topunit)
      {
        return null;
      }
      if (shownbottomunit > showntopunit)
      {
        return null;
      }

      // The input may be in any unit; each part is taken from this single microsecond total.
      ConvertTimeUnitValue(unit, value, TimeAxisUnit.Microseconds, out double totalus);

      t = new StringBuilder();

      // Counts downwards through the enum, largest unit first. Anything smaller than bottomunit is
      // dropped, not rounded up.
      for (TimeAxisUnit ut = topunit; ut >= bottomunit; ut--)
      {
        // Rounded to whole microseconds on each pass, so fractional input such as 1.6 µs shows as
        // 2μs.
        totalus = Math.Round((double)totalus);
        tstr = null;
        
        
        long it;
        // Each case takes the whole count by truncating toward zero and subtracts it. Example: 90
        // s with top Minutes gives 1min, leaving 30,000,000 µs, which gives 30s.
        switch (ut)
        {
          case TimeAxisUnit.Years:
            it = (long)(totalus / usperYear);
            tstr = string.Format("{0}a", it);
            totalus -= it * usperYear;
            break;
          
          case TimeAxisUnit.Weeks:
            it = (long)(totalus / usperWeek);
            tstr = string.Format("{0}wk", it);
            totalus -= it * usperWeek;
            break;

          case TimeAxisUnit.Days:
            it = (long)(totalus / usperDay);
            tstr = string.Format("{0}d", it);
            totalus -= it * usperDay;
            break;

          case TimeAxisUnit.Hours:
            it = (long)(totalus / usperHour);
            tstr = string.Format("{0}h", it);
            totalus -= it * usperHour;
            break;

          case TimeAxisUnit.Minutes:
            it = (long)(totalus / usperMinute);
            tstr = string.Format("{0}min", it);
            totalus -= it * usperMinute;
            break;

          case TimeAxisUnit.Seconds:
            it = (long)(totalus / usperSecond);
            tstr = string.Format("{0}s", it);
            totalus -= it * usperSecond;
            break;

          case TimeAxisUnit.Milliseconds:
            it = (long)(totalus / usperMilliSecond);
            tstr = string.Format("{0}ms", it);
            totalus -= it * usperMilliSecond;
            break;

          // Microseconds is last, so it takes whatever is left and needs no subtraction.
          case TimeAxisUnit.Microseconds:
            it = (long)totalus;
            tstr = string.Format("{0}μs", it);
            break;
        }
        // A unit left out of the shown range still removes its share. With top Minutes but only
        // Seconds shown, 90 s prints "30s", not "90s".
        if ((ut >= shownbottomunit) && (ut <= showntopunit))
        {
          if (t.Length != 0)
          {
            t.Append(" ");
          }
          t.Append(tstr);
        }
      }

      return t.ToString();
    }

    /// <summary>
    /// Returns the largest unit that either endpoint reaches in size, e.g. Seconds for 0 to 5,000
    /// ms. Values are compared with their sign, so a negative endpoint counts as below every
    /// threshold.
    /// </summary>
    public static TimeAxisUnit GetLargestTimeUnitRequired(TimeAxisUnit baseunit, double start, double end)
    {
      ConvertTimeUnitValue(baseunit,start,TimeAxisUnit.Microseconds,out double mstart);
      ConvertTimeUnitValue(baseunit, end, TimeAxisUnit.Microseconds, out double mend);

      // Non-short-circuit | is used here; both operands are simple comparisons, so the result is
      // the same as with ||.
      if((mstart>=usperYear)|(mend>=usperYear))
      {
        return TimeAxisUnit.Years;
      } else
        if ((mstart >= usperWeek) | (mend >= usperWeek))
      {
        return TimeAxisUnit.Weeks;
      } 
      else
        if ((mstart >= usperDay) | (mend >= usperDay))
      {
        return TimeAxisUnit.Days;
      } 
      else
        if ((mstart >= usperHour) | (mend >= usperHour))
      {
        return TimeAxisUnit.Hours;
      } 
      else
        if ((mstart >= usperMinute) | (mend >= usperMinute))
      {
        return TimeAxisUnit.Minutes;
      } 
      else
        if ((mstart >= usperSecond) | (mend >= usperSecond))
      {
        return TimeAxisUnit.Seconds;
      } 
      else
        if ((mstart >= usperMilliSecond) | (mend >= usperMilliSecond))
      {
        return TimeAxisUnit.Milliseconds;
      } 
      else
      {
        return TimeAxisUnit.Microseconds;
      }
    }

    /// <summary>
    /// Builds a string of 9s as wide as the largest endpoint's integer part, with a leading "-" if
    /// either endpoint is negative and a fraction of decimalplaces 9s. Example: start −5, end 120,
    /// 2 places gives "-999.99".
    /// </summary>
    public static string GetMaximumTextForNumber(double start, double end, byte decimalplaces)
    {
      string maxtext = "";

      // An empty span returns "" at once, even for non-zero endpoints.
      if (start == end)
      {
        return maxtext;
      }

      if ((start < 0) || (end < 0))
      {
        maxtext += "-";
      }

      start = Math.Abs(start);
      end = Math.Abs(end);

      // Digit count is floor(log10) + 1, e.g. 120 gives 3. Values below 1 give a log below zero,
      // so their count can come out as 0 or less.
      long startlen = (long)Math.Log10(start) + 1;
      long endlen = (long)Math.Log10(end) + 1;

      long maxints = startlen;
      if (endlen > maxints)
      {
        maxints = endlen;
      }

      for (long x = 0; x < maxints; x++)
      {
        maxtext += "9";
      }

      if (decimalplaces == 0)
      {
        return maxtext;
      }

      maxtext += ".";
      for (long x = 0; x < decimalplaces; x++)
      {
        maxtext += "9";
      }

      return maxtext;
    }

    /// <summary>
    /// Returns the decimal position of the first non-zero digit in the fraction of n. Examples: 0.5
    /// gives 1, 0.05 gives 2, and whole numbers give 0. The result is clamped to the byte range.
    /// </summary>
    public static byte GetMaximumDecimalPlaces(double n)
    {
      n = Math.Abs( n );
      // Only the fractional part matters, so 12.05 and 0.05 give the same answer.
      double fr = n - Math.Truncate( n );
            
      if( fr == 0 )
      {
        return 0;
      }
      // Example: fr = 0.05, log10 = −1.30, floor = −2, so dp = 2.
      double dp = -1.0*Math.Floor( Math.Log10( fr ) );
      if( dp < 0 )
      {
        dp = 0;
      }
      if( dp > 255 )
      {
        dp = 255;
      }
      return (byte)dp;
    }


    
		
    /// <summary>
    /// Gives the power of ten at or below |interval|, e.g. 250 gives 100 and 0.03 gives 0.01.
    /// </summary>
    public static double GetCommonDivider(double interval)
    {
      double exp = Math.Floor( Math.Log10( Math.Abs( interval ) ) );
      return Math.Pow( 10, exp );
    }

    /// <summary>
    /// Euclid's algorithm using remainders. Example: (48, 18) becomes a = 12, then b = 6, then a =
    /// 0, returning 6. GCD(0, b) returns b.
    /// </summary>
    public static ulong GCD(ulong a, ulong b)
    {
      while ((a != 0) && (b != 0))
      {
        if (a > b)
        {
          a %= b;
        }
        else
        {
          b %= a;
        }
      }
      // One operand has reached zero; the other holds the divisor.
      return (a != 0) ? a : b;
    }

    /// <summary>
    /// Limits a value to decimalPlaces either by Math.Round, which by default rounds halves to
    /// even, or by cutting off toward zero. A negative place count returns the value unchanged.
    /// </summary>
    public static double Truncate(double value, int decimalPlaces, bool andRound)
    {
      if (decimalPlaces < 0)
      {
        return value;
      }

      if (andRound)
      {
        return Math.Round(value, decimalPlaces);
      }

      // Example: 2.789 to 2 places gives 278.9, truncated to 278, divided to 2.78; −2.789 gives
      // −2.78 because Math.Truncate moves toward zero.
      double dp = Math.Pow(10.0, (double)decimalPlaces);
      double tmp = Math.Truncate(dp * value) / dp;
      return tmp;
    }
  }

  /// <summary>
  /// Converts between float or double values and raw bytes in a chosen byte order, whatever the
  /// byte order of the host.
  /// </summary>
  public class ByteFloatConverter
	{
    /// <summary>
    /// Reads 4 bytes from startindex. Null or too-short input, or an index out of range, returns 0,
    /// which cannot be told apart from a stored 0.0f.
    /// </summary>
    public static float BytesToFloat(byte[] data, int startindex, bool bigendiandata)
    {
      int x;

      if (data == null)
      {
        return 0;
      }

      if (data.Length < 4)
      {
        return 0;
      }

      if ((startindex < 0) || ((startindex + 4) > data.Length))
      {
        return 0;
      }


      // Bytes are reversed only when the data's byte order differs from the host's. Otherwise
      // BitConverter reads them in place.
      if ((BitConverter.IsLittleEndian && bigendiandata) || (!BitConverter.IsLittleEndian && !bigendiandata))
      {
        byte[] reversed = new byte[4];
        
        for (x = 0; x < 4; x++)
        {
          // Copies the 4 bytes in reverse, so data[startindex] becomes the last byte of the value.
          reversed[x] = data[startindex + 3 - x];
        }
        return BitConverter.ToSingle(reversed, 0);
      }
      else
      {
        return BitConverter.ToSingle(data, startindex);
      }
    }

    public static float BytesToFloat(byte[] data, bool bigendiandata)
    {
      return ByteFloatConverter.BytesToFloat(data, 0, bigendiandata);
    }

    /// <summary>
    /// Same as BytesToFloat for 8-byte doubles, with the same 0 result for bad input.
    /// </summary>
    public static double BytesToDouble(byte[] data, int startindex, bool bigendiandata)
    {
      if (data == null)
      {
        return 0;
      }

      if (data.Length < 8)
      {
        return 0;
      }

      if ((startindex < 0) || ((startindex + 8) > data.Length))
      {
        return 0;
      }

      if ((BitConverter.IsLittleEndian && bigendiandata) || (!BitConverter.IsLittleEndian && !bigendiandata))
      {
        byte[] reversed = new byte[8];
        int x;
        for (x = 0; x < 8; x++)
        {
          reversed[x] = data[startindex + 7 - x];
        }
        return BitConverter.ToDouble(reversed, 0);

      }
      else
      {
        return BitConverter.ToDouble(data, startindex);
      }
    }

    public static double BytesToDouble(byte[] data, bool bigendiandata)
    {
      return ByteFloatConverter.BytesToDouble(data, 0, bigendiandata);
    }

    /// <summary>
    /// Writes 4 bytes at startindex in the requested byte order. Returns false, leaving data
    /// untouched, when the buffer or index cannot hold them.
    /// </summary>
    public static bool FloatToBytes(float value, byte[] data, int startindex, bool bigendiandata)
    {
      if (data == null)
      {
        return false;
      }

      if (data.Length < 4)
      {
        return false;
      }

      if ((startindex < 0) || ((startindex + 4) > data.Length))
      {
        return false;
      }

      int x;

      byte[] temp = BitConverter.GetBytes(value);

      // The same byte-order test as on reading, so a value written and then read with the same
      // flag comes back unchanged.
      if ((BitConverter.IsLittleEndian && bigendiandata) || (!BitConverter.IsLittleEndian && !bigendiandata))
      {
        for (x = 0; x < 4; x++)
        {
          data[startindex + x] = temp[3 - x];
        }
      }
      else
      {
        for (x = 0; x < 4; x++)
        {
          data[startindex + x] = temp[x];
        }
      }
      return true;
    }


    public static bool FloatToBytes(float value, byte[] data, bool bigendiandata)
    {
      return ByteFloatConverter.FloatToBytes(value, data, 0, bigendiandata);
    }


    /// <summary>
    /// The 8-byte version of FloatToBytes, with the same checks and false result.
    /// </summary>
    public static bool DoubleToBytes(double value, byte[] data, int startindex, bool bigendiandata)
    {
      if (data == null)
      {
        return false;
      }

      if (data.Length < 8)
      {
        return false;
      }

      if ((startindex < 0) || ((startindex + 8) > data.Length))
      {
        return false;
      }

      int x;
      byte[] temp = BitConverter.GetBytes(value);


      if ((BitConverter.IsLittleEndian && bigendiandata) || (!BitConverter.IsLittleEndian && !bigendiandata))
      {
        for (x = 0; x < 8; x++)
        {
          data[startindex + x] = temp[7 - x];
        }
      }
      else
      {
        for (x = 0; x < 8; x++)
        {
          data[startindex + x] = temp[x];
        }
      }
      return true;


    }
    public static bool DoubleToBytes(double value, byte[] data, bool bigendiandata)
    {
      return ByteFloatConverter.DoubleToBytes(value, data, 0, bigendiandata);
    }
  }

  /// <summary>
  /// Holds matrix dimensions shared by all matrix types. They are fixed at construction and are at
  /// least 1 × 1.
  /// </summary>
  public abstract class MatrixBase
	{
    public readonly int NumberColumns;
    public readonly int NumberRows;
    public readonly int NumberElements;

    /// <summary>
    /// Both arguments are dereferenced, so neither may be null.
    /// </summary>
    public static bool HaveSameDimensions(MatrixBase a, MatrixBase b)
    {
      if ((a.NumberColumns != b.NumberColumns) || (a.NumberRows != b.NumberRows))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// True when a's column count equals b's row count, the condition for a × b.
    /// </summary>
    public static bool CanMultiply(MatrixBase a, MatrixBase b)
    {
      if (a.NumberColumns == b.NumberRows)
      {
        return true;
      }
      return false;
    }

    public bool SingleValued
    {
      get
      {
        if (NumberElements == 1)
        {
          return true;
        }
        return false;
      }
    }
    /// <summary>
    /// The parameterless form builds a 1 × 1 matrix, the shape used for single values.
    /// </summary>
    public MatrixBase()
    {
      NumberColumns = NumberRows = NumberElements = 1;
    }

    /// <summary>
    /// Rejects zero or negative sizes with a plain Exception.
    /// </summary>
    public MatrixBase(int cols, int rows)
    {
      if ((cols < 1) || (rows < 1))
      {
        throw new Exception("Cannot create type derived from MatrixBase with rows < 1 or columns < 1");
      }

      NumberColumns = cols;
      NumberRows = rows;
      NumberElements = cols * rows;
    }
  }

  /// <summary>
  /// Stores elements in a two-dimensional array of size column count by row count.
  /// </summary>
  public class Matrix<T> : MatrixBase where T : IConvertible
	{
    /// <summary>
    /// The first index is the column and the second is the row, the reverse of the usual
    /// mathematical order.
    /// </summary>
    public readonly T[,] Values; // [column,row]

    public Matrix() : base()
    {
      Values = new T[1, 1];
    }

    /// <summary>
    /// Calls the parameterless base constructor, so the matrix is 1 × 1 holding singlevalue.
    /// </summary>
    public Matrix(T singlevalue)
    {
      Values = new T[1, 1];
      Values[0, 0] = singlevalue;
    }

    public Matrix(int cols,int rows) : base(cols,rows)
    {
      Values = new T[cols, rows];

    }

    /// <summary>
    /// Resets every element to default(T), zero for numeric types.
    /// </summary>
    public virtual void Default()
    {
      for (int c = 0; c < NumberColumns; c++)
      {
        for (int r = 0; r < NumberRows; r++)
        {
          Values[c, r] = default(T);
        }
      }
    }

    /// <summary>
    /// x is the column and y the row, matching Values.
    /// </summary>
    public T this[int x, int y]
    {
      get
      {
        return Values[x,y];
      }
      set
      {
        Values[x,y] = value;
      }
    }


  }

  /// <summary>
  /// A matrix of long values with arithmetic and bitwise operators. Each operator returns a new
  /// matrix and leaves its operands unchanged.
  /// </summary>
  public class LongMatrix : Matrix<long>
	{
    public LongMatrix() : base()
    {

    }

    public LongMatrix(long singlevalue) : base(singlevalue)
    {

    }

    public LongMatrix(int cols, int rows) : base(cols, rows)
    {

    }

    /// <summary>
    /// Turns a square matrix into the identity matrix in place.
    /// </summary>
    public void Identity()
    {
      // Only applicable to square matrices
      if (NumberColumns != NumberRows)
      {
        throw new Exception("Calling Identity on Matrix that isn't square");
      }
      // Zeroes everything first so only the diagonal holds 1.
      Default();
      for (int x = 0; x < NumberColumns; x++)
      {
        Values[x, x] = 1;
      }

    }

    /// <summary>
    /// Adds element by element. Two single values are added directly; otherwise the shapes must
    /// match.
    /// </summary>
    public static LongMatrix operator +(LongMatrix a, LongMatrix b)
    {
      if ((a.NumberElements == 1) && (b.NumberElements == 1))
      {
        return new LongMatrix(a.Values[0, 0] + b.Values[0, 0]);
      }

      if (!HaveSameDimensions(a, b))
      {
        throw new Exception("Addition of two Long Matrices that have different dimensions.");
      }

      // The shapes are equal at this point, so this is simply a's shape.
      LongMatrix ans = new LongMatrix(a.NumberColumns, b.NumberRows);
      for( int x=0;x<ans.NumberColumns;x++)
			{ 
        for (int y = 0; y < ans.NumberRows; y++)
				{ 
          ans.Values[x, y] = a.Values[x, y] + b.Values[x, y];
        } 
      } 
      return ans;
    }

    /// <summary>
    /// Subtracts element by element. Unlike +, the only check is for matching shapes.
    /// </summary>
    public static LongMatrix operator -(LongMatrix a, LongMatrix b)
    {
      if (!HaveSameDimensions(a, b))
      {
        throw new Exception("Subtraction of two Long Matrices that have different dimensions.");
      }

      LongMatrix ans = new LongMatrix(a.NumberColumns, b.NumberRows);
      for (int x = 0; x < ans.NumberColumns; x++)
      {
        for (int y = 0; y < ans.NumberRows; y++)
        {
          ans.Values[x, y] = a.Values[x, y] - b.Values[x, y];
        }
      }
      return ans;
    }

    /// <summary>
    /// The matrix product. Entry (x, y) is the sum over i of a[i, y] × b[x, i], meaning row y of a
    /// times column x of b.
    /// </summary>
    public static LongMatrix operator *(LongMatrix a, LongMatrix b)
    {
      if (!CanMultiply(a, b))
      {
        throw new Exception("Multiplication of two Long Matrices that have unmatched dimensions.");
      }
      // The result has b's column count and a's row count.
      LongMatrix ans = new LongMatrix(b.NumberColumns, a.NumberRows);

      for (int x = 0; x < ans.NumberColumns; x++)
      {
        for (int y = 0; y < ans.NumberRows; y++)
        {
          int i;
          // Each sum builds up as a double and is cast to long, which truncates toward zero. Above
          // 2^53 the exact long value is no longer kept.
          double t = 0;
          for (i = 0; i < a.NumberColumns; i++)
          {
            t += (double)a.Values[i, y] * (double)b.Values[x, i];
          }

          ans.Values[x, y] = (long)t;
        }
      }
      return ans;
    }

    /// <summary>
    /// Same shape rule and loop as the product, but each term is a[i, y] / b[x, i] in double
    /// arithmetic, and the total is truncated to long.
    /// </summary>
    public static LongMatrix operator /(LongMatrix a, LongMatrix b)
    {
      if (!CanMultiply(a, b))
      {
        throw new Exception("Division of two Long Matrices that have unmatched dimensions.");
      }
      LongMatrix ans = new LongMatrix(b.NumberColumns, a.NumberRows);

      for (int x = 0; x < ans.NumberColumns; x++)
      {
        for (int y = 0; y < ans.NumberRows; y++)
        {
          int i;
          double t = 0;
          for (i = 0; i < a.NumberColumns; i++)
          {
            t += (double)a.Values[i, y] / (double)b.Values[x, i];
          }

          ans.Values[x, y] = (long)t;
        }
      }
      return ans;
    }

    /// <summary>
    /// Element-wise bitwise AND of two matrices with the same shape.
    /// </summary>
    public static LongMatrix operator &(LongMatrix a, LongMatrix b)
    {
      if (!HaveSameDimensions(a, b))
      {
        throw new Exception("Bitwise AND of two Long Matrices that have different dimensions.");
      }

      LongMatrix ans = new LongMatrix(a.NumberColumns, b.NumberRows);
      for (int x = 0; x < ans.NumberColumns; x++)
      {
        for (int y = 0; y < ans.NumberRows; y++)
        {
          ans.Values[x, y] = a.Values[x, y] & b.Values[x, y];
        }
      }
      return ans;
    }

    /// <summary>
    /// Element-wise bitwise OR of two matrices with the same shape.
    /// </summary>
    public static LongMatrix operator |(LongMatrix a, LongMatrix b)
    {
      if (!HaveSameDimensions(a, b))
      {
        throw new Exception("Bitwise AND of two Long Matrices that have different dimensions.");
      }

      LongMatrix ans = new LongMatrix(a.NumberColumns, b.NumberRows);
      for (int x = 0; x < ans.NumberColumns; x++)
      {
        for (int y = 0; y < ans.NumberRows; y++)
        {
          ans.Values[x, y] = a.Values[x, y] | b.Values[x, y];
        }
      }
      return ans;
    }

    /// <summary>
    /// Element-wise bitwise XOR of two matrices with the same shape.
    /// </summary>
    public static LongMatrix operator ^(LongMatrix a, LongMatrix b)
    {
      if (!HaveSameDimensions(a, b))
      {
        throw new Exception("Bitwise XOR of two Long Matrices that have different dimensions.");
      }

      LongMatrix ans = new LongMatrix(a.NumberColumns, b.NumberRows);
      for (int x = 0; x < ans.NumberColumns; x++)
      {
        for (int y = 0; y < ans.NumberRows; y++)
        {
          ans.Values[x, y] = a.Values[x, y] ^ b.Values[x, y];
        }
      }
      return ans;
    }

    /// <summary>
    /// Bitwise NOT of each element; any shape is allowed.
    /// </summary>
    public static LongMatrix operator ~(LongMatrix a)
    {
      LongMatrix ans = new LongMatrix(a.NumberColumns, a.NumberRows);
      for (int x = 0; x < ans.NumberColumns; x++)
      {
        for (int y = 0; y < ans.NumberRows; y++)
        {
          ans.Values[x, y] = ~a.Values[x, y];
        }
      }
      return ans;
    }

    /// <summary>
    /// Same shape rule as the product, but each term is a[i, y] % b[x, i] with long remainder. A
    /// zero element in b throws DivideByZeroException.
    /// </summary>
    public static LongMatrix operator %(LongMatrix a, LongMatrix b)
    {
      if (!CanMultiply(a, b))
      {
        throw new Exception("Modulus division of two Long Matrices that have unmatched dimensions.");
      }

      LongMatrix ans = new LongMatrix(b.NumberColumns, a.NumberRows);
      for (int x = 0; x < ans.Values.GetLength(0); x++)
      {
        for (int y = 0; y < ans.Values.GetLength(1); y++)
        {
          int i;
          double t = 0.0;
          for (i = 0; i < a.NumberColumns; i++)
          {
            t += a.Values[i, y] % b.Values[x, i];
          }

          ans.Values[x, y] = (long)t;
        }
      }
      return ans;
    }

    /// <summary>
    /// Equal to another LongMatrix or DoubleMatrix with the same shape and equal elements, or to a
    /// long or double when this matrix has exactly one element. Any other object gives false.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is LongMatrix)
      {
        LongMatrix im = (LongMatrix)obj;
        if ((im.NumberColumns != NumberColumns) || (im.NumberRows != NumberRows))
        {
          return false;
        }
        for (int x = 0; x < NumberColumns; x++)
        {
          for (int y = 0; y < NumberRows; y++)
          {
            if (im.Values[x, y] != Values[x, y])
            {
              return false;
            }
          }
        }
        return true;
      }

      // Each long element is widened to double for comparison with the DoubleMatrix elements.
      if (obj is DoubleMatrix)
      {
        DoubleMatrix dm = (DoubleMatrix)obj;
        if ((dm.NumberColumns != NumberColumns) || (dm.NumberRows != NumberRows))
        {
          return false;
        }
        for (int x = 0; x < NumberColumns; x++)
        {
          for (int y = 0; y < NumberRows; y++)
          {
            if (dm.Values[x, y] != Values[x, y])
            {
              return false;
            }
          }
        }
        return true;
      }

      // A boxed long or double is compared with the single element only; a larger matrix never
      // equals a number.
      if (obj is long)
      {
        if (NumberElements != 1)
        {
          return false;
        }
        if (Values[0, 0] == (long)obj)
        {
          return true;
        }
        return false;
      }

      if (obj is double)
      {
        if (NumberElements != 1)
        {
          return false;
        }
        if (Values[0, 0] == (double)obj)
        {
          return true;
        }
        return false;
      }



      return false;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// b is typed as object, so a matrix can be compared with a number as well as with another
    /// matrix.
    /// </summary>
    public static bool operator ==(LongMatrix a, object b)
    {
      // The cast to object stops the null check from calling this operator again.
      if ((object)a == null)
      {
        return b == null;
      }
      return a.Equals(b);
    }

    /// <summary>
    /// The opposite of ==, with the same null handling: two nulls are equal, and null is unequal to
    /// anything else.
    /// </summary>
    public static bool operator !=(LongMatrix a, object b)
    {
      if ((object)a == null)
      {
        return b != null;
      }
      if (!a.Equals(b))
      {
        return true;
      }
      return false;
    }


  }
}
