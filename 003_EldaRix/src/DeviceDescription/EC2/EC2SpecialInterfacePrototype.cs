/*
 * Maps one SPECIAL INTERFACE PROTOTYPES line of exactly four text values to the four fields, and
 * writes them back in the same order. No value is converted or checked beyond the count.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// One line of the SPECIAL INTERFACE PROTOTYPES section:
  /// <c>language, menu path, target item, title</c>.
  /// </summary>
  public class EC2SpecialInterfacePrototype : RENTEVANObject
  {
    public string Language;
    public string MenuPath;
    public string TargetItem;
    public string Title;

    public EC2SpecialInterfacePrototype()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Language = null;
      MenuPath = null;
      TargetItem = null;
      Title = null;
    }

    public bool Read(StructuredTextList prototype, EC2DocumentErrorList errors)
    {
      // Resetting first means a rejected line leaves all four fields null.
      Reset();
      if ((prototype == null) || (errors == null))
      {
        return false;
      }
      // Three values and five values are both rejected with a warning, because this line has no
      // optional field.
      if (prototype.Values.Count != 4)
      {
        errors.AddWarning(EC2DocumentErrorType.SpecialPrototypeWrongNumberOfItems, prototype.LineNumber);
        return false;
      }
      LinkedListNode<string> value = prototype.Values.First;
      Language = value.Value;
      value = value.Next;
      MenuPath = value.Value;
      value = value.Next;
      TargetItem = value.Value;
      value = value.Next;
      Title = value.Value;
      return true;
    }

    public bool Write(StructuredTextBlock prototypes)
    {
      // The fields are written unchanged, in the order Read takes them, so a line that was read is
      // written back the same way.
      StructuredTextList prototype = new StructuredTextList();
      prototype.Values.AddLast(Language);
      prototype.Values.AddLast(MenuPath);
      prototype.Values.AddLast(TargetItem);
      prototype.Values.AddLast(Title);
      prototypes.Add(prototype);
      return true;
    }
  }
}
