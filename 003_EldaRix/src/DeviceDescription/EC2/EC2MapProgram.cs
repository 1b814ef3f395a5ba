/*
 * Holds one MAP PROGRAMS block. Read takes the title and checks each list line against the table
 * of known instructions and their operand counts, keeping only the lines that pass and warning
 * about the rest. Write turns the title and the kept instructions back into a block and appends it
 * to the section block. Problems are only warnings, so Read returns false only when the block or
 * the error list is null.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A block of the MAP PROGRAMS section: <c>English</c>, the title, then one line per
  /// instruction, the instruction name followed by its operands, for example
  /// <c>Rescale X To, 0, 100</c>.
  /// </summary>
  public class EC2MapProgram : EC2KeyedElement, IEC2ReadWritable
  {
    /// <summary>
    /// The instructions known to this version with their least and greatest operand counts.
    /// </summary>
    protected static readonly Dictionary<string, int[]> m_instructions = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase)
    {
      { "X Equals", new int[] { 1, 1 } },
      { "Rescale X To", new int[] { 2, 2 } },
      { "Multiply X By", new int[] { 1, 1 } },
      { "Store X As", new int[] { 1, 1 } },
      { "Set Contents Of X To", new int[] { 1, 1 } },
      { "X Equals Average Of", new int[] { 1, Int32.MaxValue } },
      { "Add Value To X", new int[] { 1, 1 } },
      { "Subtract Value From X", new int[] { 1, 1 } },
      { "Multiply X By Value", new int[] { 1, 1 } },
      { "Divide X By Value", new int[] { 1, 1 } },
      { "Interpolate X With", new int[] { 2, 2 } },
      { "Get Map Selection", new int[] { 1, 1 } },
      { "X Equals Average Of Map Selection", new int[] { 0, 1 } },
      { "Add To X", new int[] { 1, 1 } },
      { "X Equals Minimum Of Map Selection", new int[] { 0, 0 } },
      { "X Equals Maximum Of Map Selection", new int[] { 0, 0 } },
      { "Upload Map", new int[] { 1, 1 } },
      { "Upload Map And Shade", new int[] { 1, 1 } },
    };

    public string English;
    /// <summary>
    /// Each instruction as read: its name first, then its operands.
    /// </summary>
    public LinkedList<LinkedList<string>> Instructions;

    public EC2MapProgram()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      English = null;
      Instructions = new LinkedList<LinkedList<string>>();
    }

    public bool Read(StructuredTextBlock program, EC2DocumentErrorList errors)
    {
      Reset();
      if ((program == null) || (errors == null))
      {
        return false;
      }
      Key = program.GetBlockLabel();
      // getvalue returns null for a missing or blank English value, so both cases give the
      // no-title warning.
      English = getvalue(program, "English");
      if (English == null)
      {
        errors.AddWarning(EC2DocumentErrorType.MapProgramHasNoTitle, program.LineNumber);
      }
      for (StructuredTextList line = program.GetFirstList(); line != null; line = program.GetNextList())
      {
        int[] operands;
        // The lookup ignores case, but the name is stored as written in the file, so Write
        // reproduces its original spelling.
        if (!m_instructions.TryGetValue(line.Values.First.Value, out operands))
        {
          errors.AddWarning(EC2DocumentErrorType.MapProgramInstructionNotRecognised, line.LineNumber);
          // A skipped line is dropped for good, because Write only emits what is in Instructions.
          continue;
        }
        // The operands are the values after the name. For "Rescale X To, 0, 100" the count is 2,
        // inside the bounds 2..2, while "X Equals Average Of Map Selection" accepts 0 or 1
        // operands.
        int count = line.Values.Count - 1;
        if (count < operands[0] || count > operands[1])
        {
          errors.AddWarning(EC2DocumentErrorType.MapProgramInstructionWrongNumberOfItems, line.LineNumber);
          continue;
        }
        // The values are copied into a new list, so the stored instruction does not share the
        // parsed line's list.
        Instructions.AddLast(new LinkedList<string>(line.Values));
      }
      if (Instructions.Count == 0)
      {
        errors.AddWarning(EC2DocumentErrorType.MapProgramHasNoInstructions, program.LineNumber);
      }
      return true;
    }

    public bool Write(StructuredTextBlock programs)
    {
      if (programs == null)
      {
        return false;
      }
      StructuredTextBlock program = new StructuredTextBlock(Key);
      // A null title is left out rather than written as an empty attribute.
      if (English != null) writevalue(program, "English", English);
      foreach (LinkedList<string> instruction in Instructions)
      {
        StructuredTextList line = new StructuredTextList();
        foreach (string value in instruction)
        {
          line.Values.AddLast(value);
        }
        program.Add(line);
      }
      program.AddBlankLine();
      programs.Add(program);
      return true;
    }
  }
}
