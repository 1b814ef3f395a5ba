/*
 * Reads and writes one SETUP PROTOTYPES folder. The block label becomes Key, and every list line
 * of exactly three values becomes an EC2SetupPrototype holding a setup definition reference, a
 * title and a description, kept in file order. Write emits the prototypes back as three-value
 * lines inside a new block, followed by a blank line, and adds that block to the given section.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A folder of the SETUP PROTOTYPES section, holding one line per setup:
  /// <c>setup definition, title, description</c>.
  /// </summary>
  public class EC2SetupFolder : EC2KeyedElement, IEC2ReadWritable
  {
    public LinkedList<EC2SetupPrototype> Prototypes;

    public EC2SetupFolder()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      // Prototypes gets a new list rather than being cleared, so a list taken from Prototypes
      // earlier keeps its old contents.
      Prototypes = new LinkedList<EC2SetupPrototype>();
    }

    public bool Read(StructuredTextBlock folder, EC2DocumentErrorList errors)
    {
      Reset();
      if ((folder == null) || (errors == null))
      {
        return false;
      }
      Key = folder.GetBlockLabel();
      for (StructuredTextList line = folder.GetFirstList(); line != null; line = folder.GetNextList())
      {
        // A line of any other length is reported and skipped, and the folder still reads
        // successfully.
        if (line.Values.Count != 3)
        {
          errors.AddWarning(EC2DocumentErrorType.SetupPrototypeWrongNumberOfItems, line.LineNumber);
          continue;
        }
        EC2SetupPrototype prototype = new EC2SetupPrototype();
        LinkedListNode<string> value = line.Values.First;
        // Ref is stored as text only; nothing here checks that a setup definition with that key
        // exists.
        prototype.Ref = value.Value;
        value = value.Next;
        prototype.Title = value.Value;
        value = value.Next;
        prototype.Description = value.Value;
        Prototypes.AddLast(prototype);
      }
      // This returns true even when every line was skipped, and no warning is raised for an empty
      // folder.
      return true;
    }

    public bool Write(StructuredTextBlock folders)
    {
      if (folders == null)
      {
        return false;
      }
      StructuredTextBlock folder = new StructuredTextBlock(Key);
      foreach (EC2SetupPrototype prototype in Prototypes)
      {
        StructuredTextList line = new StructuredTextList();
        line.Values.AddLast(prototype.Ref);
        line.Values.AddLast(prototype.Title);
        line.Values.AddLast(prototype.Description);
        folder.Add(line);
      }
      folder.AddBlankLine();
      folders.Add(folder);
      return true;
    }
  }

  /// <summary>
  /// One setup shown in a setup folder.
  /// </summary>
  public class EC2SetupPrototype
  {
    public string Ref;
    public string Title;
    public string Description;
  }
}
