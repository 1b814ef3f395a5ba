/*
 * Holds one INCREMENTAL DEFAULTS block. Read fills the key, code version and items from a parsed
 * block and reports problems to the error list. Write builds a new block from these fields and
 * appends it to the section block. Reset clears every field before each Read, so nothing from an
 * earlier block carries over.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A block of the INCREMENTAL DEFAULTS section: <c>Code Version</c> (decimal), then the setup
  /// definitions to apply when upgrading to that code, listed one or more a line.
  /// </summary>
  public class EC2IncrementalDefault : EC2KeyedElement, IEC2ReadWritable
  {
    public int CodeVersion;
    public LinkedList<string> Items;

    public EC2IncrementalDefault()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      CodeVersion = 0;
      Items = new LinkedList<string>();
    }

    public bool Read(StructuredTextBlock incremental, EC2DocumentErrorList errors)
    {
      Reset();
      if ((incremental == null) || (errors == null))
      {
        return false;
      }
      Key = incremental.GetBlockLabel();
      // If Code Version is absent or cannot be parsed, CodeVersion keeps the 0 set by Reset; only
      // the unparsable case is reported.
      readint(incremental, "Code Version", errors, ref CodeVersion);
      for (StructuredTextList line = incremental.GetFirstList(); line != null; line = incremental.GetNextList())
      {
        // Each value becomes its own item, so a line "A, B" gives two items, and Write later puts
        // each one on a separate line.
        foreach (string item in line.Values)
        {
          Items.AddLast(item);
        }
      }
      if (Items.Count == 0)
      {
        errors.AddWarning(EC2DocumentErrorType.IncrementalDefaultNoItems, incremental.LineNumber);
      }
      return true;
    }

    public bool Write(StructuredTextBlock incrementals)
    {
      if (incrementals == null)
      {
        return false;
      }
      StructuredTextBlock incremental = new StructuredTextBlock(Key);
      writeint(incremental, "Code Version", CodeVersion);
      foreach (string item in Items)
      {
        StructuredTextList line = new StructuredTextList();
        line.Values.AddLast(item);
        incremental.Add(line);
      }
      incremental.AddBlankLine();
      incrementals.Add(incremental);
      return true;
    }
  }
}
