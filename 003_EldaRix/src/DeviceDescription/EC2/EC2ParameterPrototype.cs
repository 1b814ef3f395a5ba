#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// One line of a parameter folder: <c>tag, title, abbreviated title, description[, DISABLED]</c>.
  /// The tag is the key of a parameter definition, or the tag of a variant.
  /// </summary>
  public class EC2ParameterPrototype : EC2KeyedElement, IEC2MetaDataContainer
  {
    public string Title;
    public string Abbreviated;
    public string Description;
    public bool Disabled;

    /// <summary>
    /// The folder holding this prototype; set when the folder reads or links it.
    /// </summary>
    public EC2ParameterFolder Folder;
    /// <summary>
    /// The parameter or variant named by the tag, linked by PostRead.
    /// </summary>
    public EC2Parameter Parameter;

    public EC2ParameterPrototype()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      Title = null;
      Abbreviated = null;
      Description = null;
      Disabled = false;
      Folder = null;
      Parameter = null;
    }

    /// <summary>
    /// Fewer than four parts is an error and the line is dropped. Parts beyond the fifth are
    /// reported and ignored, and a fifth part other than DISABLED is reported and ignored.
    /// </summary>
    public bool Read(StructuredTextList prototype, EC2DocumentErrorList errors)
    {
      Reset();
      if ((prototype == null) || (errors == null))
      {
        return false;
      }
      if (prototype.Values.Count < 4)
      {
        errors.AddLowLevelError(EC2DocumentErrorType.ParameterPrototypeNotEnoughItems, prototype.LineNumber);
        return false;
      }
      if (prototype.Values.Count > 5)
      {
        errors.AddWarning(EC2DocumentErrorType.ParameterPrototypeTooManyItems, prototype.LineNumber);
      }
      LinkedListNode<string> value = prototype.Values.First;
      Key = value.Value;
      value = value.Next;
      Title = value.Value;
      value = value.Next;
      Abbreviated = value.Value;
      value = value.Next;
      Description = value.Value;
      value = value.Next;
      if (value != null)
      {
        if (String.Compare(value.Value, "DISABLED", true) == 0)
        {
          Disabled = true;
        }
        else
        {
          errors.AddWarning(EC2DocumentErrorType.ParameterPrototypeExpectedDisabled, prototype.LineNumber);
        }
      }
      return (String.IsNullOrEmpty(Key) == false);
    }

    public bool Write(StructuredTextBlock folder)
    {
      if (folder == null)
      {
        return false;
      }
      StructuredTextList prototype = new StructuredTextList();
      prototype.Values.AddLast(Key);
      prototype.Values.AddLast(Title ?? "");
      prototype.Values.AddLast(Abbreviated ?? "");
      prototype.Values.AddLast(Description ?? "");
      if (Disabled)
      {
        prototype.Values.AddLast("DISABLED");
      }
      folder.Add(prototype);
      return true;
    }

    /// <summary>
    /// Links the parameter, or else the variant, that has the tag, and adds this prototype to its
    /// list of prototypes.
    /// </summary>
    public bool PostRead(EC2Document root)
    {
      if (root == null)
      {
        return false;
      }
      if (Folder == null)
      {
        root.Errors.AddHighLevelError(EC2DocumentErrorType.ParameterPrototypeHasNoFolder, Key);
      }
      Parameter = root.Parameters.Get(Key);
      if (Parameter == null)
      {
        Parameter = root.VariantsByOwnKey.Get(Key);
      }
      if (Parameter == null)
      {
        root.Errors.AddHighLevelError(EC2DocumentErrorType.ParameterPrototypeNoParameterDefinition, Key);
        return false;
      }
      if (!Parameter.Prototypes.Contains(this))
      {
        Parameter.Prototypes.AddLast(this);
      }
      return true;
    }
  }
}
