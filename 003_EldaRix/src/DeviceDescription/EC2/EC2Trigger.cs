/*
 * Reads and writes one TRIGGERS block, whose label becomes Key, as a list of EC2TriggerCommand
 * values. Read accepts only six-value lines whose first value matches SpecialCode ignoring case.
 * It parses the decimal state index and the three hex codes, and appends the command only when all
 * of them parse; other lines are reported and skipped. Write emits each command with SpecialCode
 * exactly as declared, so a type word written in another case comes back in lower case.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A block of the TRIGGERS section, one line per command:
  /// <c>special code, state index, initial code, proceed code, command string, confirm code</c>.
  /// The state index is decimal and the codes hex.
  /// </summary>
  public class EC2Trigger : EC2KeyedElement, IEC2ReadWritable
  {
    /// <summary>
    /// Read compares against this without regard to case, and Write emits it exactly as written
    /// here.
    /// </summary>
    public const string SpecialCode = "special code";

    public LinkedList<EC2TriggerCommand> Commands;

    public EC2Trigger()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      Commands = new LinkedList<EC2TriggerCommand>();
    }

    public bool Read(StructuredTextBlock trigger, EC2DocumentErrorList errors)
    {
      Reset();
      if ((trigger == null) || (errors == null))
      {
        return false;
      }
      Key = trigger.GetBlockLabel();
      for (StructuredTextList line = trigger.GetFirstList(); line != null; line = trigger.GetNextList())
      {
        // A line with the wrong count is skipped with a warning, and reading continues with the
        // next line.
        if (line.Values.Count != 6)
        {
          errors.AddWarning(EC2DocumentErrorType.TriggerCommandWrongNumberOfItems, line.LineNumber);
          continue;
        }
        string[] values = new string[6];
        line.Values.CopyTo(values, 0);
        // The comparison ignores case, so "Special Code" also matches. Any other type word is a
        // warning, not an error.
        if (String.Compare(values[0], SpecialCode, true) != 0)
        {
          errors.AddWarning(EC2DocumentErrorType.TriggerCommandUnrecognisedType, line.LineNumber);
          continue;
        }
        EC2TriggerCommand command = new EC2TriggerCommand();
        // All four parse attempts run because the right side of &= is always evaluated. They write
        // straight into the new command, which is simply not added if any of them fails.
        bool good = Int32.TryParse(values[1], out command.StateIndex);
        // The codes are kept as UInt64 with no range check, so any value parsehex accepts passes.
        good &= parsehex(values[2], out command.InitialCode);
        good &= parsehex(values[3], out command.ProceedCode);
        good &= parsehex(values[5], out command.ConfirmCode);
        if (!good)
        {
          errors.AddFileLevelError(EC2DocumentErrorType.ListBadlyFormed, line.LineNumber);
          continue;
        }
        // The command string is taken as text, with no check.
        command.CommandString = values[4];
        Commands.AddLast(command);
      }
      // The count is taken after skipping, so this warning also fires when every line was
      // rejected; Read still returns true.
      if (Commands.Count == 0)
      {
        errors.AddWarning(EC2DocumentErrorType.TriggerDefinitionNoItems, trigger.LineNumber);
      }
      return true;
    }

    public bool Write(StructuredTextBlock triggers)
    {
      if (triggers == null)
      {
        return false;
      }
      StructuredTextBlock trigger = new StructuredTextBlock(Key);
      foreach (EC2TriggerCommand command in Commands)
      {
        StructuredTextList line = new StructuredTextList();
        line.Values.AddLast(SpecialCode);
        // The state index is written as decimal and the codes as hex, the forms Read parses.
        line.Values.AddLast(command.StateIndex.ToString());
        line.Values.AddLast(tohex(command.InitialCode));
        line.Values.AddLast(tohex(command.ProceedCode));
        line.Values.AddLast(command.CommandString);
        line.Values.AddLast(tohex(command.ConfirmCode));
        trigger.Add(line);
      }
      trigger.AddBlankLine();
      triggers.Add(trigger);
      return true;
    }
  }

  /// <summary>
  /// One command of a trigger.
  /// </summary>
  public class EC2TriggerCommand
  {
    public int StateIndex;
    public UInt64 InitialCode;
    public UInt64 ProceedCode;
    public string CommandString;
    public UInt64 ConfirmCode;
  }
}
