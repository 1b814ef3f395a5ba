/*
 * Reads and writes a matrix block as a list of rows, each row holding the items of one list line
 * of the block, in file order. Write rebuilds one list line per row in a new labelled block and
 * appends it to the section.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A block of the MATRICES section: one line per row, each row a list of items.
  /// </summary>
  public class EC2Matrix : EC2KeyedElement, IEC2ReadWritable
  {
    public LinkedList<LinkedList<string>> Rows;

    public EC2Matrix()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      Rows = new LinkedList<LinkedList<string>>();
    }

    public bool Read(StructuredTextBlock matrix, EC2DocumentErrorList errors)
    {
      Reset();
      if ((matrix == null) || (errors == null))
      {
        return false;
      }
      Key = matrix.GetBlockLabel();
      for (StructuredTextList line = matrix.GetFirstList(); line != null; line = matrix.GetNextList())
      {
        // Each row is a copy of the line's values, so Rows does not share a list with the parsed
        // block.
        Rows.AddLast(new LinkedList<string>(line.Values));
      }
      // An empty matrix only gets a warning; Read still returns true.
      if (Rows.Count == 0)
      {
        errors.AddWarning(EC2DocumentErrorType.MatrixNoItems, matrix.LineNumber);
      }
      return true;
    }

    public bool Write(StructuredTextBlock matrices)
    {
      if (matrices == null)
      {
        return false;
      }
      StructuredTextBlock matrix = new StructuredTextBlock(Key);
      foreach (LinkedList<string> row in Rows)
      {
        StructuredTextList line = new StructuredTextList();
        foreach (string item in row)
        {
          line.Values.AddLast(item);
        }
        matrix.Add(line);
      }
      matrix.AddBlankLine();
      matrices.Add(matrix);
      return true;
    }
  }
}
