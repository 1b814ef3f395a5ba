/*
 * Converts one SETUP DEFINITIONS block between structured text and objects. EC2SetupDefinition
 * reads the block label as Key and the Source value, then hands each list line to a new
 * EC2SetupDefinitionItem and keeps only the items whose Read succeeds. Write does the reverse: it
 * emits Source only when it is set, then each item in list order, then a blank line after the
 * block. Problems found while reading go into the shared EC2DocumentErrorList as warnings or
 * file-level errors instead of stopping the read, so a block with no source or no usable items
 * still returns true.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A block of the SETUP DEFINITIONS section: <c>Source</c>, the chip file the setup copies
  /// from, then one line per item copied,
  /// <c>target, page, segment, address[, target start, target end, source start, source end]</c>.
  /// Page, segment and address are hex; the cell numbers are decimal.
  /// </summary>
  public class EC2SetupDefinition : EC2KeyedElement, IEC2ReadWritable
  {
    public string Source;
    public LinkedList<EC2SetupDefinitionItem> Items;

    public EC2SetupDefinition()
      : base()
    {
      // Reset runs here so that Items is an empty list, not null, before any Read or Write.
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      Source = null;
      // Items gets a new list rather than being cleared, so a list taken from Items before Reset
      // keeps its old contents.
      Items = new LinkedList<EC2SetupDefinitionItem>();
    }

    public bool Read(StructuredTextBlock setup, EC2DocumentErrorList errors)
    {
      // Resetting first means a failed or repeated Read never keeps values from an earlier read.
      Reset();
      if ((setup == null) || (errors == null))
      {
        return false;
      }
      Key = setup.GetBlockLabel();
      Source = getvalue(setup, "Source");
      // A missing Source is only a warning, and the definition is kept with Source null; Write
      // then leaves out the Source line.
      if (Source == null)
      {
        errors.AddWarning(EC2DocumentErrorType.SetupDefinitionHasNoSourceChipfile, setup.LineNumber);
      }
      for (StructuredTextList line = setup.GetFirstList(); line != null; line = setup.GetNextList())
      {
        EC2SetupDefinitionItem item = new EC2SetupDefinitionItem();
        // Lines that fail to parse are dropped here, because item.Read has already reported why.
        if (item.Read(line, errors))
        {
          Items.AddLast(item);
        }
      }
      // The count is taken after filtering, so this warning also fires when every line of the
      // block was rejected.
      if (Items.Count == 0)
      {
        errors.AddWarning(EC2DocumentErrorType.SetupDefinitionContainsNoItems, setup.LineNumber);
      }
      // The method returns true whatever warnings were raised; only null arguments give false.
      return true;
    }

    public bool Write(StructuredTextBlock setups)
    {
      if (setups == null)
      {
        return false;
      }
      StructuredTextBlock setup = new StructuredTextBlock(Key);
      if (Source != null) writevalue(setup, "Source", Source);
      foreach (EC2SetupDefinitionItem item in Items)
      {
        item.Write(setup);
      }
      setup.AddBlankLine();
      setups.Add(setup);
      return true;
    }
  }

  /// <summary>
  /// One item of a setup definition. The cell numbers are -1 when the line gives none, meaning the
  /// whole item is copied.
  /// </summary>
  public class EC2SetupDefinitionItem
  {
    public string Target;
    public UInt16 Page;
    public UInt16 Segment;
    public UInt16 Address;
    /// <summary>
    /// The value -1 means no cell range. Write checks only TargetStartCell to decide whether to
    /// emit all four cell numbers.
    /// </summary>
    public int TargetStartCell = -1;
    public int TargetEndCell = -1;
    public int SourceStartCell = -1;
    public int SourceEndCell = -1;

    public bool Read(StructuredTextList item, EC2DocumentErrorList errors)
    {
      // Four values is the minimum: target, page, segment and address.
      if (item.Values.Count < 4)
      {
        errors.AddWarning(EC2DocumentErrorType.SetupDefinitionItemNotEnoughItems, item.LineNumber);
        return false;
      }
      // More than eight values is only a warning, and anything after the eighth is ignored.
      if (item.Values.Count > 8)
      {
        errors.AddWarning(EC2DocumentErrorType.SetupDefinitionItemTooManyItems, item.LineNumber);
      }
      string[] values = new string[item.Values.Count];
      item.Values.CopyTo(values, 0);
      UInt64 page, segment, address;
      // Each hex value must fit in 16 bits. For example, a page that parses to 0x1FFFF is above
      // UInt16.MaxValue, so good becomes false and the whole line is rejected.
      bool good = EC2KeyedElement.parsehex(values[1], out page) && page <= UInt16.MaxValue;
      // The right side of &= is always evaluated, so every field is still parsed and checked after
      // an earlier one fails, and the result is one combined flag.
      good &= EC2KeyedElement.parsehex(values[2], out segment) && segment <= UInt16.MaxValue;
      good &= EC2KeyedElement.parsehex(values[3], out address) && address <= UInt16.MaxValue;
      // Cell numbers are read only when there are at least eight values. A line of five to seven
      // values keeps all four cells at -1 and ignores the extra values.
      if (values.Length >= 8)
      {
        // TryParse writes straight into the fields and sets them to 0 on failure; the item is then
        // rejected anyway.
        good &= Int32.TryParse(values[4], out TargetStartCell);
        good &= Int32.TryParse(values[5], out TargetEndCell);
        good &= Int32.TryParse(values[6], out SourceStartCell);
        good &= Int32.TryParse(values[7], out SourceEndCell);
      }
      // A bad number is a file-level error, which is stronger than the count warnings, and the
      // item is not added.
      if (!good)
      {
        errors.AddFileLevelError(EC2DocumentErrorType.ListBadlyFormed, item.LineNumber);
        return false;
      }
      // Target and the three hex fields are set only after every check passes, so a rejected line
      // leaves them at their defaults.
      Target = values[0];
      // These casts cannot truncate, because each value was checked against UInt16.MaxValue above.
      Page = (UInt16)page;
      Segment = (UInt16)segment;
      Address = (UInt16)address;
      return true;
    }

    public bool Write(StructuredTextBlock setup)
    {
      StructuredTextList item = new StructuredTextList();
      item.Values.AddLast(Target);
      item.Values.AddLast(EC2KeyedElement.tohex(Page));
      item.Values.AddLast(EC2KeyedElement.tohex(Segment));
      item.Values.AddLast(EC2KeyedElement.tohex(Address));
      // The four cell numbers are written together or not at all, which matches Read, where they
      // are taken only as a set of four.
      if (TargetStartCell >= 0)
      {
        item.Values.AddLast(TargetStartCell.ToString());
        item.Values.AddLast(TargetEndCell.ToString());
        item.Values.AddLast(SourceStartCell.ToString());
        item.Values.AddLast(SourceEndCell.ToString());
      }
      setup.Add(item);
      return true;
    }
  }
}
