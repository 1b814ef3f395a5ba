#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// One entry of the HISTORY section: the block label (usually a version or date reference) and
  /// its free text lines. A line that contains commas is split by the reader, so its parts are
  /// joined again with ", ".
  /// </summary>
  public class EC2HistoryEntry : EC2KeyedElement, IEC2ReadWritable
  {
    public LinkedList<string> Lines;

    public EC2HistoryEntry()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      Lines = new LinkedList<string>();
    }

    public bool Read(StructuredTextBlock entry, EC2DocumentErrorList errors)
    {
      Reset();
      if ((entry == null) || (errors == null))
      {
        return false;
      }
      Key = entry.GetBlockLabel();
      for (StructuredTextList line = entry.GetFirstList(); line != null; line = entry.GetNextList())
      {
        Lines.AddLast(String.Join(", ", line.Values));
      }
      return true;
    }

    public bool Write(StructuredTextBlock history)
    {
      if (history == null)
      {
        return false;
      }
      StructuredTextBlock entry = new StructuredTextBlock(Key);
      foreach (string text in Lines)
      {
        StructuredTextList line = new StructuredTextList();
        line.Values.AddLast(text);
        entry.Add(line);
      }
      entry.AddBlankLine();
      history.Add(entry);
      return true;
    }
  }
}
