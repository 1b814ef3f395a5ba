/*
 * Reads and writes one mapping control block. Read resets every field, fills the fields from the
 * block's key and value lines, and records warnings and low-level errors in the shared error list
 * instead of stopping. Write puts the same keys into a new labelled block and appends it to the
 * section. Reset runs from the constructor and at the start of Read, so a field the block lacks
 * keeps its zero or null default.
 */
#region Using Directives

using System;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A block of the MAPPING CONTROLS section: the control value of <c>Number Of Bytes</c> at
  /// Address (Page, Sector) and the mapping vector it selects by default.
  /// </summary>
  public class EC2MappingControl : EC2KeyedElement, IEC2ReadWritable
  {
    public string English;
    public int NumberOfBytes;
    public UInt16 Address;
    public UInt16 Page;
    public UInt16 Sector;
    public string DefaultVector;

    public EC2MappingControl()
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
      Page = 0;
      Sector = 0;
      DefaultVector = null;
    }

    public bool Read(StructuredTextBlock control, EC2DocumentErrorList errors)
    {
      Reset();
      if ((control == null) || (errors == null))
      {
        // Only null arguments make Read fail. Every problem in the block itself is recorded in
        // errors, and Read still returns true.
        return false;
      }
      Key = control.GetBlockLabel();
      int line = control.LineNumber;
      English = getvalue(control, "English");
      if (English == null)
      {
        errors.AddWarning(EC2DocumentErrorType.MappingControlNoTitle, line);
      }
      UInt64 value = 0;
      // Number Of Bytes must be 1 to 8. A value outside that range, such as 9, is reported, and
      // NumberOfBytes stays 0 from Reset.
      if (!readhex(control, "Number Of Bytes", errors, ref value))
      {
        errors.AddLowLevelError(EC2DocumentErrorType.MappingControlNumberBytesMissing, line);
      }
      else if (value == 0 || value > 8)
      {
        errors.AddLowLevelError(EC2DocumentErrorType.MappingControlNumberBytesInvalid, line);
      }
      else
      {
        NumberOfBytes = (int)value;
      }
      if (!readhex(control, "Address", errors, ref Address))
      {
        errors.AddLowLevelError(EC2DocumentErrorType.MappingControlAddressMissing, line);
      }
      // Page and Sector are optional and stay 0 when absent, without any message.
      readhex(control, "Page", errors, ref Page);
      readhex(control, "Sector", errors, ref Sector);
      DefaultVector = getvalue(control, "Default Vector");
      if (DefaultVector == null)
      {
        errors.AddWarning(EC2DocumentErrorType.MappingControlDefaultVectorMissing, line);
      }
      return true;
    }

    public bool Write(StructuredTextBlock controls)
    {
      if (controls == null)
      {
        return false;
      }
      StructuredTextBlock control = new StructuredTextBlock(Key);
      if (English != null) writevalue(control, "English", English);
      writehex(control, "Number Of Bytes", (UInt64)NumberOfBytes);
      writehex(control, "Address", Address);
      // Zero Page and Sector are left out; reading the block back gives 0 again, so the round trip
      // keeps them.
      if (Page != 0) writehex(control, "Page", Page);
      if (Sector != 0) writehex(control, "Sector", Sector);
      if (DefaultVector != null) writevalue(control, "Default Vector", DefaultVector);
      control.AddBlankLine();
      controls.Add(control);
      return true;
    }
  }
}
