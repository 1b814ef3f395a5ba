/*
 * Parses and writes one SPECIAL FUNCTIONS line. Read accepts six or seven values and converts the
 * three hex codes with range checks: 16 bits for the initial code and 8 bits for the proceed and
 * confirm codes. A seventh value is read as a decimal timeout. The fields are stored only after
 * every value parses, so a rejected line leaves the object reset. Write puts the values back in
 * the same order and adds the timeout only when it is set.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// One line of the SPECIAL FUNCTIONS section:
  /// <c>language, path, initial code, proceed code, command string, confirm code[, timeout]</c>.
  /// The path is a menu path split by '|'; the codes are hex and the timeout is in milliseconds.
  /// </summary>
  public class EC2SpecialFunction : RENTEVANObject
  {
    public string Language;
    public string Path;
    public UInt16 InitialCode;
    public Byte ProceedCode;
    public string CommandString;
    public Byte ConfirmCode;
    /// <summary>
    /// The timeout, or null when the line gives none.
    /// </summary>
    public int? Timeout;

    public EC2SpecialFunction()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Language = null;
      Path = null;
      InitialCode = 0;
      ProceedCode = 0;
      CommandString = null;
      ConfirmCode = 0;
      Timeout = null;
    }

    public bool Read(StructuredTextList function, EC2DocumentErrorList errors)
    {
      Reset();
      if ((function == null) || (errors == null))
      {
        return false;
      }
      // Any other count is reported with a warning and the line is dropped; there is no partial
      // read.
      if (function.Values.Count != 6 && function.Values.Count != 7)
      {
        errors.AddWarning(EC2DocumentErrorType.SpecialFunctionWrongNumberOfItems, function.LineNumber);
        return false;
      }
      string[] values = new string[function.Values.Count];
      function.Values.CopyTo(values, 0);
      UInt64 initial, proceed, confirm;
      // This starts at 0 because TryParse runs only when there is a seventh value, and the
      // variable must be assigned before it is used below.
      int timeout = 0;
      bool good = EC2KeyedElement.parsehex(values[2], out initial) && initial <= UInt16.MaxValue;
      // For example, a proceed code that parses to 0x100 is above Byte.MaxValue and rejects the
      // line, while 0xFF is the largest value accepted.
      good &= EC2KeyedElement.parsehex(values[3], out proceed) && proceed <= Byte.MaxValue;
      good &= EC2KeyedElement.parsehex(values[5], out confirm) && confirm <= Byte.MaxValue;
      if (values.Length == 7)
      {
        // The timeout is read as decimal, unlike the codes, which are hex.
        good &= Int32.TryParse(values[6], out timeout);
      }
      if (!good)
      {
        // A parse failure is a file-level error, while a wrong value count is only a warning.
        errors.AddFileLevelError(EC2DocumentErrorType.ListBadlyFormed, function.LineNumber);
        return false;
      }
      Language = values[0];
      Path = values[1];
      InitialCode = (UInt16)initial;
      ProceedCode = (Byte)proceed;
      CommandString = values[4];
      ConfirmCode = (Byte)confirm;
      // Timeout stays null for a six-value line, which makes Write emit six values again.
      if (values.Length == 7)
      {
        Timeout = timeout;
      }
      return true;
    }

    public bool Write(StructuredTextBlock functions)
    {
      StructuredTextList function = new StructuredTextList();
      function.Values.AddLast(Language);
      function.Values.AddLast(Path);
      // tohex writes the codes back as hex text, the form Read parses.
      function.Values.AddLast(EC2KeyedElement.tohex(InitialCode));
      function.Values.AddLast(EC2KeyedElement.tohex(ProceedCode));
      function.Values.AddLast(CommandString);
      function.Values.AddLast(EC2KeyedElement.tohex(ConfirmCode));
      if (Timeout != null)
      {
        function.Values.AddLast(Timeout.Value.ToString());
      }
      functions.Add(function);
      return true;
    }
  }
}
