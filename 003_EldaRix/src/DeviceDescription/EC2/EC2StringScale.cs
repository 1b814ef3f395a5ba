#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A block of the STRING SCALES section: <c>Number Of States</c>, <c>Colour Coded</c>, then one
  /// line per state and language, <c>language, title, mask, result[, colour]</c>. A raw value is
  /// in a state when (value AND mask) equals result. Mask, result and colour are hex; the colour is
  /// a Windows COLORREF (red in the low byte).
  /// </summary>
  public class EC2StringScale : EC2KeyedElement, IEC2ReadWritable, IEC2MetaDataContainer
  {
    public int NumberOfStates;
    public bool ColourCoded;
    public LinkedList<EC2StringScaleItem> Items;

    public EC2StringScale()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      NumberOfStates = 0;
      ColourCoded = false;
      Items = new LinkedList<EC2StringScaleItem>();
    }

    /// <summary>
    /// The number of different mask and result pairs, which is the number of states whatever the
    /// number of languages.
    /// </summary>
    public int CountStates()
    {
      HashSet<string> states = new HashSet<string>();
      foreach (EC2StringScaleItem item in Items)
      {
        states.Add(tohex(item.Mask) + ":" + tohex(item.Target));
      }
      return states.Count;
    }

    public bool Read(StructuredTextBlock scale, EC2DocumentErrorList errors)
    {
      Reset();
      if ((scale == null) || (errors == null))
      {
        return false;
      }
      Key = scale.GetBlockLabel();
      readint(scale, "Number Of States", errors, ref NumberOfStates);
      ColourCoded = readbool(scale, "Colour Coded");

      for (StructuredTextList line = scale.GetFirstList(); line != null; line = scale.GetNextList())
      {
        EC2StringScaleItem item = new EC2StringScaleItem();
        if (item.Read(line, ColourCoded, errors))
        {
          Items.AddLast(item);
        }
      }

      if (Items.Count == 0)
      {
        errors.AddWarning(EC2DocumentErrorType.StringScaleZeroItems, scale.LineNumber);
      }
      else if (CountStates() != NumberOfStates)
      {
        errors.AddWarning(EC2DocumentErrorType.StringScaleWrongNumberOfItems, scale.LineNumber);
      }
      return true;
    }

    public bool Write(StructuredTextBlock scales)
    {
      if (scales == null)
      {
        return false;
      }
      StructuredTextBlock scale = new StructuredTextBlock(Key);
      writeint(scale, "Number Of States", NumberOfStates);
      writebool(scale, "Colour Coded", ColourCoded);
      foreach (EC2StringScaleItem item in Items)
      {
        item.Write(scale, ColourCoded);
      }
      scale.AddBlankLine();
      scales.Add(scale);
      return true;
    }

    /// <summary>
    /// A string scale refers to nothing else, so there is nothing to link.
    /// </summary>
    public bool PostRead(EC2Document root)
    {
      return (root != null);
    }
  }

  /// <summary>
  /// One state title of a string scale in one language.
  /// </summary>
  public class EC2StringScaleItem : RENTEVANObject
  {
    public string Language;
    public string Text;
    public UInt64 Mask;
    public UInt64 Target;
    public UInt32 Colour;

    public EC2StringScaleItem()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Language = null;
      Text = null;
      Mask = 0;
      Target = 0;
      Colour = 0;
    }

    public bool Read(StructuredTextList item, bool colourcoded, EC2DocumentErrorList errors)
    {
      Reset();
      if ((item == null) || (errors == null))
      {
        return false;
      }
      if (item.Values.Count < 4)
      {
        errors.AddWarning(EC2DocumentErrorType.StringScaleItemNotEnoughItems, item.LineNumber);
        return false;
      }
      if (item.Values.Count > 5)
      {
        errors.AddWarning(EC2DocumentErrorType.StringScaleItemTooManyItems, item.LineNumber);
      }
      if (colourcoded && item.Values.Count < 5)
      {
        errors.AddWarning(EC2DocumentErrorType.StringScaleItemExpectedColour, item.LineNumber);
      }
      LinkedListNode<string> value = item.Values.First;
      Language = value.Value;
      value = value.Next;
      Text = value.Value;
      value = value.Next;
      bool good = EC2KeyedElement.parsehex(value.Value, out Mask);
      value = value.Next;
      good &= EC2KeyedElement.parsehex(value.Value, out Target);
      value = value.Next;
      if (value != null && colourcoded)
      {
        UInt64 colour;
        good &= EC2KeyedElement.parsehex(value.Value, out colour);
        Colour = (UInt32)colour;
      }
      if (!good)
      {
        errors.AddFileLevelError(EC2DocumentErrorType.ListBadlyFormed, item.LineNumber);
        return false;
      }
      return true;
    }

    public bool Write(StructuredTextBlock scale, bool colourcoded)
    {
      StructuredTextList item = new StructuredTextList();
      item.Values.AddLast(Language);
      item.Values.AddLast(Text);
      item.Values.AddLast(EC2KeyedElement.tohex(Mask));
      item.Values.AddLast(EC2KeyedElement.tohex(Target));
      if (colourcoded)
      {
        item.Values.AddLast(EC2KeyedElement.tohex(Colour));
      }
      scale.Add(item);
      return true;
    }
  }
}
