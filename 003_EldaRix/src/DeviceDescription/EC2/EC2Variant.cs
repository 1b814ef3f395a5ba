#region Using Directives

using System;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A block of the VARIANTS section: a parameter definition (same attributes) that stands for
  /// another form of the Base parameter. Tag is its own key, by which prototypes and
  /// VariantsByOwnKey find it, and English its title. Ref keeps the block label it is written
  /// with.
  /// </summary>
  public class EC2Variant : EC2Parameter
  {
    public string Ref;
    public string Base;
    public string Tag;
    public string English;

    // Links made by PostRead.
    public EC2Parameter BaseParameterLink;
    public EC2ParameterPrototype VariantPrototype;

    public EC2Variant()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      base.Reset();
      Ref = null;
      Base = null;
      Tag = null;
      English = null;
      BaseParameterLink = null;
      VariantPrototype = null;
    }

    /// <summary>
    /// Reads the parameter attributes, then Base, Tag and English. Without a tag the variant keeps
    /// its block label as key.
    /// </summary>
    public override bool Read(StructuredTextBlock variant, EC2DocumentErrorList errors)
    {
      if (!base.Read(variant, errors))
      {
        return false;
      }
      Ref = Key;
      Base = getvalue(variant, "Base");
      Tag = getvalue(variant, "Tag");
      English = getvalue(variant, "English");
      if (Tag == null)
      {
        errors.AddWarning(EC2DocumentErrorType.VariantNoTag, variant.LineNumber);
      }
      else
      {
        Key = Tag;
      }
      if (English == null)
      {
        errors.AddWarning(EC2DocumentErrorType.VariantNoTitle, variant.LineNumber);
      }
      return true;
    }

    protected override string blocklabel()
    {
      return Ref ?? Key;
    }

    protected override void writeattributes(StructuredTextBlock variant)
    {
      if (Base != null) writevalue(variant, "Base", Base);
      if (Tag != null) writevalue(variant, "Tag", Tag);
      if (English != null) writevalue(variant, "English", English);
      base.writeattributes(variant);
    }

    /// <summary>
    /// Links the scales as a parameter does, then the base parameter. The variant's prototype is
    /// made from its English title, or else is the first prototype that names its tag.
    /// </summary>
    public override bool PostRead(EC2Document root)
    {
      if (!base.PostRead(root))
      {
        return false;
      }
      BaseParameterLink = (Base != null) ? root.Parameters.Get(Base) : null;
      if (BaseParameterLink == null)
      {
        root.Errors.AddHighLevelError(EC2DocumentErrorType.VariantBaseParameterNotFound, Key);
      }
      VariantPrototype = null;
      if (English != null)
      {
        VariantPrototype = new EC2ParameterPrototype();
        VariantPrototype.Key = Key;
        VariantPrototype.Title = English;
        VariantPrototype.Parameter = this;
      }
      else if (Prototypes.Count > 0)
      {
        VariantPrototype = Prototypes.First.Value;
      }
      return true;
    }
  }
}
