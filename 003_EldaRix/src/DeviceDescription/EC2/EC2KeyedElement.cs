#region Using Directives

using System;
using System.Globalization;
using System.Xml.Serialization;

using EldaRix.Collections;
using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// Common part of the keyed EC2 section entries: the key (the label of the entry's block) and the
  /// readers and writers for the values inside a block. Numbers marked as hex are written without a
  /// prefix, as in the PROPERTIES section; decimals use the invariant culture.
  /// </summary>
  public abstract class EC2KeyedElement : RENTEVANObject, IStringKeyedObject
  {
    #region Key

    public event IStringKeyedObjectKeyChangeHandler KeyChanged;

    [XmlIgnore]
    protected string m_key = null;
    public String Key
    {
      get
      {
        return m_key;
      }
      set
      {
        string oldKey = m_key;
        m_key = value;
        if (oldKey != m_key && KeyChanged != null)
        {
          KeyChanged(oldKey);
        }
      }
    }

    #endregion
    #region Reading values

    /// <summary>
    /// The value of the first attribute with the label, or null when it is absent or empty.
    /// </summary>
    protected internal static string getvalue(StructuredTextBlock block, string label)
    {
      StructuredTextAttribute attribute = block.GetFirstAttributeWithLabel(label);
      if (attribute == null) return null;
      string value = attribute.GetValue();
      if (value == null) return null;
      value = value.Trim();
      if (value == "") return null;
      return value;
    }

    /// <summary>
    /// Reports a value that cannot be parsed as a badly formed attribute at its line.
    /// </summary>
    protected internal static void addbadvalue(StructuredTextBlock block, string label, EC2DocumentErrorList errors)
    {
      StructuredTextAttribute attribute = block.GetFirstAttributeWithLabel(label);
      errors.AddFileLevelError(EC2DocumentErrorType.AttributeBadlyFormed, (attribute != null) ? attribute.LineNumber : block.LineNumber);
    }

    /// <summary>
    /// Reads a hex value into value. False when the attribute is absent or badly formed; value is
    /// then left as it was.
    /// </summary>
    protected internal static bool readhex(StructuredTextBlock block, string label, EC2DocumentErrorList errors, ref UInt64 value)
    {
      string text = getvalue(block, label);
      if (text == null) return false;
      UInt64 result;
      if (!parsehex(text, out result))
      {
        addbadvalue(block, label, errors);
        return false;
      }
      value = result;
      return true;
    }

    protected internal static bool readhex(StructuredTextBlock block, string label, EC2DocumentErrorList errors, ref UInt16 value)
    {
      UInt64 result = value;
      if (!readhex(block, label, errors, ref result)) return false;
      if (result > UInt16.MaxValue)
      {
        addbadvalue(block, label, errors);
        return false;
      }
      value = (UInt16)result;
      return true;
    }

    protected internal static bool readint(StructuredTextBlock block, string label, EC2DocumentErrorList errors, ref int value)
    {
      string text = getvalue(block, label);
      if (text == null) return false;
      int result;
      if (!Int32.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
      {
        addbadvalue(block, label, errors);
        return false;
      }
      value = result;
      return true;
    }

    protected internal static bool readdouble(StructuredTextBlock block, string label, EC2DocumentErrorList errors, ref double value)
    {
      string text = getvalue(block, label);
      if (text == null) return false;
      double result;
      if (!parsedouble(text, out result))
      {
        addbadvalue(block, label, errors);
        return false;
      }
      value = result;
      return true;
    }

    /// <summary>
    /// Only TRUE, in any case, is true, as for the properties. Absent gives false.
    /// </summary>
    protected internal static bool readbool(StructuredTextBlock block, string label)
    {
      string text = getvalue(block, label);
      if (text == null) return false;
      return (String.Compare(text, "TRUE", true) == 0);
    }

    /// <summary>
    /// Parses hex digits, with or without a 0x prefix.
    /// </summary>
    protected internal static bool parsehex(string text, out UInt64 value)
    {
      value = 0;
      if (text == null) return false;
      text = text.Trim();
      if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) text = text.Substring(2);
      return UInt64.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
    }

    protected internal static bool parsedouble(string text, out double value)
    {
      return Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    #endregion
    #region Writing values

    protected internal static void writevalue(StructuredTextBlock block, string label, string value)
    {
      StructuredTextAttribute attribute = new StructuredTextAttribute(label);
      attribute.SetValue(value);
      block.Add(attribute);
    }

    protected internal static void writehex(StructuredTextBlock block, string label, UInt64 value)
    {
      writevalue(block, label, tohex(value));
    }

    protected internal static void writeint(StructuredTextBlock block, string label, int value)
    {
      writevalue(block, label, value.ToString(CultureInfo.InvariantCulture));
    }

    protected internal static void writedouble(StructuredTextBlock block, string label, double value)
    {
      writevalue(block, label, todouble(value));
    }

    protected internal static void writebool(StructuredTextBlock block, string label, bool value)
    {
      writevalue(block, label, value ? "TRUE" : "FALSE");
    }

    /// <summary>
    /// Upper-case hex without leading zeros, so 0x0A gives "A".
    /// </summary>
    protected internal static string tohex(UInt64 value)
    {
      return value.ToString("X", CultureInfo.InvariantCulture);
    }

    protected internal static string todouble(double value)
    {
      return value.ToString("R", CultureInfo.InvariantCulture);
    }

    #endregion
  }
}
