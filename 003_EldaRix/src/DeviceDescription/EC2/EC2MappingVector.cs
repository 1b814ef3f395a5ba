/*
 * Reads and writes one mapping vector block together with its mode lines. Read resets the vector
 * and fills the selection fields from the key and value lines. It then hands each list line of the
 * block to a new EC2MappingVectorMode and keeps, in file order, only those whose Read succeeds.
 * Problems go into the shared error list, and Read still returns true unless an argument is null.
 * Write puts the fields into a new labelled block and has each mode add its own line before the
 * block joins the section.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A block of the MAPPING VECTORS section: the map selection value of <c>Number Of Bytes</c> at
  /// Address (Page, Sector) with its Default Value, and optionally a mode value of
  /// <c>Mode Number Of Bytes</c> at Mode Address with one line per mode and language,
  /// <c>language, value, title</c>. Numbers are hex except the mode values, which are decimal.
  /// </summary>
  public class EC2MappingVector : EC2KeyedElement, IEC2ReadWritable
  {
    public string English;
    public int NumberOfBytes;
    public UInt16 Address;
    /// <summary>
    /// Hex like the other selection fields. If it is absent, that is only a warning, and the value
    /// stays 0.
    /// </summary>
    public UInt64 DefaultValue;
    public UInt16 Page;
    public UInt16 Sector;
    /// <summary>
    /// Kept between 0 and 8. Zero means the vector has no mode value, and Write then leaves out all
    /// the Mode keys.
    /// </summary>
    public int ModeNumberOfBytes;
    public UInt16 ModePage;
    public UInt16 ModeSector;
    public UInt16 ModeAddress;
    public UInt64 DefaultModeValue;
    /// <summary>
    /// The mode lines in file order, one per mode and language.
    /// </summary>
    public LinkedList<EC2MappingVectorMode> Modes;

    public EC2MappingVector()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      English = null;
      NumberOfBytes = 0;
      Address = 0;
      DefaultValue = 0;
      Page = 0;
      Sector = 0;
      ModeNumberOfBytes = 0;
      ModePage = 0;
      ModeSector = 0;
      ModeAddress = 0;
      DefaultModeValue = 0;
      // A fresh list each time, so a repeated Read does not keep modes from an earlier one.
      Modes = new LinkedList<EC2MappingVectorMode>();
    }

    public bool Read(StructuredTextBlock vector, EC2DocumentErrorList errors)
    {
      Reset();
      if ((vector == null) || (errors == null))
      {
        return false;
      }
      Key = vector.GetBlockLabel();
      int line = vector.LineNumber;
      English = getvalue(vector, "English");
      if (English == null)
      {
        errors.AddWarning(EC2DocumentErrorType.MappingVectorNoTitle, line);
      }
      UInt64 value = 0;
      if (!readhex(vector, "Number Of Bytes", errors, ref value))
      {
        errors.AddLowLevelError(EC2DocumentErrorType.MappingVectorNumberBytesMissing, line);
      }
      else if (value == 0 || value > 8)
      {
        errors.AddLowLevelError(EC2DocumentErrorType.MappingVectorNumberBytesInvalid, line);
      }
      else
      {
        NumberOfBytes = (int)value;
      }
      if (!readhex(vector, "Address", errors, ref Address))
      {
        errors.AddLowLevelError(EC2DocumentErrorType.MappingVectorAddressMissing, line);
      }
      if (!readhex(vector, "Default Value", errors, ref DefaultValue))
      {
        errors.AddWarning(EC2DocumentErrorType.MappingVectorDefaultValueMissing, line);
      }
      readhex(vector, "Page", errors, ref Page);
      readhex(vector, "Sector", errors, ref Sector);
      value = 0;
      if (readhex(vector, "Mode Number Of Bytes", errors, ref value))
      {
        // An oversized mode width is clamped rather than reported: 0xC reads as 12 and becomes 8.
        ModeNumberOfBytes = (int)Math.Min(value, 8);
      }
      readhex(vector, "Mode Page", errors, ref ModePage);
      readhex(vector, "Mode Sector", errors, ref ModeSector);
      readhex(vector, "Mode Address", errors, ref ModeAddress);
      readhex(vector, "Default Mode Value", errors, ref DefaultModeValue);

      // Every list line of the block is taken as a mode. Lines rejected by
      // EC2MappingVectorMode.Read have already reported themselves and are skipped.
      for (StructuredTextList mode = vector.GetFirstList(); mode != null; mode = vector.GetNextList())
      {
        EC2MappingVectorMode item = new EC2MappingVectorMode();
        if (item.Read(mode, errors))
        {
          Modes.AddLast(item);
        }
      }
      // A mode width with no accepted mode line gives only a warning.
      if (ModeNumberOfBytes > 0 && Modes.Count == 0)
      {
        errors.AddWarning(EC2DocumentErrorType.MappingVectorModeDefinitionsMissing, line);
      }
      return true;
    }

    public bool Write(StructuredTextBlock vectors)
    {
      if (vectors == null)
      {
        return false;
      }
      StructuredTextBlock vector = new StructuredTextBlock(Key);
      if (English != null) writevalue(vector, "English", English);
      writehex(vector, "Number Of Bytes", (UInt64)NumberOfBytes);
      writehex(vector, "Address", Address);
      writehex(vector, "Default Value", DefaultValue);
      if (Page != 0) writehex(vector, "Page", Page);
      if (Sector != 0) writehex(vector, "Sector", Sector);
      if (ModeNumberOfBytes > 0)
      {
        writehex(vector, "Mode Number Of Bytes", (UInt64)ModeNumberOfBytes);
        writehex(vector, "Mode Page", ModePage);
        writehex(vector, "Mode Sector", ModeSector);
        writehex(vector, "Mode Address", ModeAddress);
        writehex(vector, "Default Mode Value", DefaultModeValue);
      }
      // Modes are written even when ModeNumberOfBytes is 0.
      foreach (EC2MappingVectorMode mode in Modes)
      {
        mode.Write(vector);
      }
      vector.AddBlankLine();
      vectors.Add(vector);
      return true;
    }
  }

  /// <summary>
  /// One mode of a mapping vector in one language: <c>language, value, title</c>.
  /// </summary>
  public class EC2MappingVectorMode : RENTEVANObject
  {
    public string Language;
    public int Value;
    public string Title;

    public EC2MappingVectorMode()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Language = null;
      Value = 0;
      Title = null;
    }

    public bool Read(StructuredTextList mode, EC2DocumentErrorList errors)
    {
      Reset();
      // Exactly three items are required: language, value and title. Any other count is a warning,
      // and the line is dropped.
      if (mode.Values.Count != 3)
      {
        errors.AddWarning(EC2DocumentErrorType.MappingVectorModeWrongNumberOfItems, mode.LineNumber);
        return false;
      }
      LinkedListNode<string> value = mode.Values.First;
      Language = value.Value;
      value = value.Next;
      // The mode value is parsed as decimal, unlike the hex fields of the vector. Text that is not
      // a whole number is a file-level error.
      if (!Int32.TryParse(value.Value, out Value))
      {
        errors.AddFileLevelError(EC2DocumentErrorType.ListBadlyFormed, mode.LineNumber);
        return false;
      }
      value = value.Next;
      Title = value.Value;
      return true;
    }

    public bool Write(StructuredTextBlock vector)
    {
      StructuredTextList mode = new StructuredTextList();
      mode.Values.AddLast(Language);
      // Written in decimal to match the Int32 parse in Read.
      mode.Values.AddLast(Value.ToString());
      mode.Values.AddLast(Title);
      vector.Add(mode);
      return true;
    }
  }
}
