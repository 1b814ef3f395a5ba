#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.Collections;
using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A folder of the PARAMETER PROTOTYPES section. Its block holds
  /// <c>Information = language|path|...|title</c>, for example <c>English|Engine|Fuel</c>, and
  /// then one prototype line per parameter: <c>tag, title, abbreviated title, description[, DISABLED]</c>.
  /// </summary>
  public class EC2ParameterFolder : EC2KeyedElement, IEC2ReadWritable, IEC2MetaDataContainer
  {
    /// <summary>
    /// The Information value as read; Language, FolderPath, SubPath and Title are split from it.
    /// </summary>
    public string Information;
    public string Language;
    /// <summary>
    /// The folder path below the language, parts separated by '|', the last part being Title.
    /// </summary>
    public string FolderPath;
    /// <summary>
    /// FolderPath without its last part (Title), or empty for a top level folder.
    /// </summary>
    public string SubPath;
    public string Title;
    public KeyedList<EC2ParameterPrototype> Prototypes;

    public EC2ParameterFolder()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      Information = null;
      Language = null;
      FolderPath = null;
      SubPath = null;
      Title = null;
      Prototypes = new KeyedList<EC2ParameterPrototype>();
    }

    public bool Read(StructuredTextBlock folder, EC2DocumentErrorList errors)
    {
      Reset();
      if ((folder == null) || (errors == null))
      {
        return false;
      }
      Key = folder.GetBlockLabel();
      Information = getvalue(folder, "Information");
      if (!splitinformation())
      {
        errors.AddWarning(EC2DocumentErrorType.ParameterPrototypeFolderEmptyPath, folder.LineNumber);
      }

      for (StructuredTextList line = folder.GetFirstList(); line != null; line = folder.GetNextList())
      {
        EC2ParameterPrototype prototype = new EC2ParameterPrototype();
        if (!prototype.Read(line, errors))
        {
          continue;
        }
        // The first definition of a tag wins; later ones are reported and dropped.
        if (Prototypes.AddLast(prototype.Key, prototype, true) == null)
        {
          errors.AddWarning(EC2DocumentErrorType.ParameterPrototypeNotUnique, line.LineNumber);
          continue;
        }
        prototype.Folder = this;
      }
      return true;
    }

    /// <summary>
    /// Splits Information into the language and the path parts. False when no path is given.
    /// </summary>
    protected bool splitinformation()
    {
      if (String.IsNullOrEmpty(Information))
      {
        return false;
      }
      string[] parts = Information.Split(new char[] { '|' });
      for (int i = 0; i < parts.Length; i++)
      {
        parts[i] = parts[i].Trim();
      }
      Language = parts[0];
      if (parts.Length < 2)
      {
        return false;
      }
      FolderPath = String.Join("|", parts, 1, parts.Length - 1);
      Title = parts[parts.Length - 1];
      SubPath = String.Join("|", parts, 1, parts.Length - 2);
      if (FolderPath.Replace("|", "") == "")
      {
        FolderPath = null;
        return false;
      }
      return true;
    }

    public bool Write(StructuredTextBlock prototypes)
    {
      if (prototypes == null)
      {
        return false;
      }
      StructuredTextBlock folder = new StructuredTextBlock(Key);
      if (Information != null)
      {
        writevalue(folder, "Information", Information);
      }
      for (LinkedListNode<EC2ParameterPrototype> prototype = Prototypes.First; prototype != null; prototype = prototype.Next)
      {
        prototype.Value.Write(folder);
      }
      folder.AddBlankLine();
      prototypes.Add(folder);
      return true;
    }

    public bool PostRead(EC2Document root)
    {
      if (root == null)
      {
        return false;
      }
      for (LinkedListNode<EC2ParameterPrototype> prototype = Prototypes.First; prototype != null; prototype = prototype.Next)
      {
        prototype.Value.Folder = this;
        prototype.Value.PostRead(root);
      }
      return true;
    }
  }
}
