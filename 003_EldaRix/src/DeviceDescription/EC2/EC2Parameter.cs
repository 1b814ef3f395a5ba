#region Using Directives

using System;
using System.Collections.Generic;

using EldaRix.Collections;
using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A block of the PARAMETER DEFINITIONS section. Number Of Dimensions gives the kind: 0 a
  /// realtime variable, 1 a setting, 2 a map with one axis, 3 a map with two axes. Bytes Per Cell,
  /// Address, Page, Sector (the segment) and Data Class are hex, Signed is TRUE or FALSE.
  /// <c>0 =</c> names the numeric or string scale of the value, <c>1 =</c> to <c>3 =</c> the
  /// numeric scales of the map axes; Parameter 1 to 3 name the realtime variables read on each
  /// axis, Index 1 to 3 the maps holding the axis points, Main and Trim the output variables.
  /// </summary>
  public class EC2Parameter : EC2KeyedElement, IEC2ReadWritable, IEC2MetaDataContainer
  {
    public const int MaximumDimensions = 3;
    // The error types for the primary, secondary and tertiary axis.
    protected static readonly EC2DocumentErrorType[] m_noaxisscaling = {
      EC2DocumentErrorType.ParameterNoPrimaryAxisScaling, EC2DocumentErrorType.ParameterNoSecondaryAxisScaling, EC2DocumentErrorType.ParameterNoTertiaryAxisScaling };
    protected static readonly EC2DocumentErrorType[] m_noaxisvariable = {
      EC2DocumentErrorType.ParameterNoPrimaryAxisVariable, EC2DocumentErrorType.ParameterNoSecondaryAxisVariable, EC2DocumentErrorType.ParameterNoTertiaryAxisVariable };
    protected static readonly EC2DocumentErrorType[] m_axisscalingnotfound = {
      EC2DocumentErrorType.ParameterPrimaryAxisScalingNotFound, EC2DocumentErrorType.ParameterSecondaryAxisScalingNotFound, EC2DocumentErrorType.ParameterTertiaryAxisScalingNotFound };
    protected static readonly EC2DocumentErrorType[] m_axisscalingzero = {
      EC2DocumentErrorType.ParameterPrimaryAxisScalingZero, EC2DocumentErrorType.ParameterSecondaryAxisScalingZero, EC2DocumentErrorType.ParameterTertiaryAxisScalingZero };
    protected static readonly EC2DocumentErrorType[] m_axisindexmismatch = {
      EC2DocumentErrorType.ParameterPrimaryAxisScalingMismatchWithIndex, EC2DocumentErrorType.ParameterSecondaryAxisScalingMismatchWithIndex, EC2DocumentErrorType.ParameterTertiaryAxisScalingMismatchWithIndex };

    public int NumberDimensions;
    public int BytesPerCell;
    public UInt16 Address;
    public UInt16 Page;
    public UInt16 Sector;
    /// <summary>
    /// The data class as given in the file, or null when the file does not give one.
    /// </summary>
    public Byte? DataClass;
    public bool Signed;
    /// <summary>
    /// The scale of the value (<c>0 =</c>).
    /// </summary>
    public string OutputScaling;
    /// <summary>
    /// The axis scales (<c>1 =</c>, <c>2 =</c>, <c>3 =</c>).
    /// </summary>
    public string[] AxisScaling;
    /// <summary>
    /// The realtime variables of the axes (Parameter 1 to 3).
    /// </summary>
    public string[] AxisVariable;
    /// <summary>
    /// The index maps of the axes (Index 1 to 3).
    /// </summary>
    public string[] AxisIndex;
    public string Main;
    public string Trim;
    public bool DummyVariable;
    public bool UseCheckbox;
    public string VariantTitle;
    public bool Proteaus;
    public UInt32 ProteausColour;

    // Links made by PostRead.
    public EC2NumericScale OutputNumericScale;
    public EC2StringScale OutputStringScale;
    public EC2NumericScale[] AxisNumericScales;
    /// <summary>
    /// The prototypes that show this parameter, added by the prototypes when they are linked.
    /// </summary>
    public LinkedList<EC2ParameterPrototype> Prototypes;
    /// <summary>
    /// The collections holding this parameter, added by the collections when they are linked.
    /// </summary>
    public KeyedList<EC2Collection> Collections;

    public EC2Parameter()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      NumberDimensions = 0;
      BytesPerCell = 0;
      Address = 0;
      Page = 0;
      Sector = 0;
      DataClass = null;
      Signed = false;
      OutputScaling = null;
      AxisScaling = new string[MaximumDimensions];
      AxisVariable = new string[MaximumDimensions];
      AxisIndex = new string[MaximumDimensions];
      Main = null;
      Trim = null;
      DummyVariable = false;
      UseCheckbox = false;
      VariantTitle = null;
      Proteaus = false;
      ProteausColour = 0;
      OutputNumericScale = null;
      OutputStringScale = null;
      AxisNumericScales = new EC2NumericScale[MaximumDimensions];
      Prototypes = new LinkedList<EC2ParameterPrototype>();
      Collections = new KeyedList<EC2Collection>();
    }

    /// <summary>
    /// The number of map axes: none for realtime variables and settings, then one less than the
    /// number of dimensions.
    /// </summary>
    public int NumberAxes
    {
      get
      {
        if (NumberDimensions < 2) return 0;
        return Math.Min(NumberDimensions - 1, MaximumDimensions);
      }
    }

    /// <summary>
    /// True when the value is shown through a string scale.
    /// </summary>
    public bool IsTextBased
    {
      get
      {
        return (OutputStringScale != null);
      }
    }

    /// <summary>
    /// The number of cells: the product of the axis point counts of a map, or 1.
    /// </summary>
    public int GetNumberCells(EC2Document root)
    {
      int cells = 1;
      for (int i = 0; i < NumberAxes; i++)
      {
        EC2NumericScale scale = root.NumericScales.Get(AxisScaling[i]);
        if (scale != null && scale.ScalePoints > 0) cells *= scale.ScalePoints;
      }
      return cells;
    }

    #region Read / Write

    public virtual bool Read(StructuredTextBlock parameter, EC2DocumentErrorList errors)
    {
      Reset();
      if ((parameter == null) || (errors == null))
      {
        return false;
      }
      Key = parameter.GetBlockLabel();
      int line = parameter.LineNumber;

      if (!readint(parameter, "Number Of Dimensions", errors, ref NumberDimensions))
      {
        errors.AddLowLevelError(EC2DocumentErrorType.ParameterNumberDimensionsMissing, line);
      }
      else if (NumberDimensions > MaximumDimensions || NumberDimensions < 0)
      {
        errors.AddLowLevelError(EC2DocumentErrorType.ParameterNumberDimensionsTooLarge, line);
      }

      UInt64 value = 0;
      if (!readhex(parameter, "Bytes Per Cell", errors, ref value))
      {
        errors.AddLowLevelError(EC2DocumentErrorType.ParmaeterBytesPerCellMissing, line);
      }
      else if (value == 0 || value > 8)
      {
        errors.AddLowLevelError(EC2DocumentErrorType.ParameterBytesPerCellInvalid, line);
      }
      else
      {
        BytesPerCell = (int)value;
      }

      if (!readhex(parameter, "Address", errors, ref Address))
      {
        errors.AddLowLevelError(EC2DocumentErrorType.ParameterAddressMissing, line);
      }
      readhex(parameter, "Page", errors, ref Page);
      if (NumberDimensions == 0 && Page == 0)
      {
        errors.AddNote(EC2DocumentErrorType.ParameterPageZeroOrMissing, line);
      }
      readhex(parameter, "Sector", errors, ref Sector);
      value = 0;
      if (readhex(parameter, "Data Class", errors, ref value))
      {
        DataClass = (Byte)value;
      }
      Signed = readbool(parameter, "Signed");

      OutputScaling = getvalue(parameter, "0");
      if (OutputScaling == null)
      {
        errors.AddWarning(EC2DocumentErrorType.ParameterBaseScalingMissing, line);
      }
      for (int i = 0; i < MaximumDimensions; i++)
      {
        AxisScaling[i] = getvalue(parameter, (i + 1).ToString());
        AxisVariable[i] = getvalue(parameter, "Parameter " + (i + 1).ToString());
        AxisIndex[i] = getvalue(parameter, "Index " + (i + 1).ToString());
      }
      Main = getvalue(parameter, "Main");
      Trim = getvalue(parameter, "Trim");
      DummyVariable = readbool(parameter, "Dummy Variable");
      if (DummyVariable)
      {
        errors.AddNote(EC2DocumentErrorType.ParameterDummyVariablesNotAdvised, line);
      }
      UseCheckbox = readbool(parameter, "Use Checkbox");
      VariantTitle = getvalue(parameter, "Variant Title");
      Proteaus = readbool(parameter, "Proteaus");
      value = 0;
      if (readhex(parameter, "Proteaus Colour", errors, ref value))
      {
        ProteausColour = (UInt32)value;
      }

      // Maps need the scale of each axis; the variables are only advised.
      if (NumberDimensions >= 2)
      {
        if (Main == null)
        {
          errors.AddNote(EC2DocumentErrorType.ParameterNoOutputVariable, line);
        }
        if (Trim == null)
        {
          errors.AddNote(EC2DocumentErrorType.ParameterNoTrimVariable, line);
        }
        for (int i = 0; i < NumberAxes; i++)
        {
          if (AxisScaling[i] == null)
          {
            errors.AddLowLevelError(m_noaxisscaling[i], line);
          }
          if (AxisVariable[i] == null)
          {
            errors.AddNote(m_noaxisvariable[i], line);
          }
        }
      }
      return true;
    }

    public bool Write(StructuredTextBlock parameters)
    {
      if (parameters == null)
      {
        return false;
      }
      StructuredTextBlock parameter = new StructuredTextBlock(blocklabel());
      writeattributes(parameter);
      parameter.AddBlankLine();
      parameters.Add(parameter);
      return true;
    }

    /// <summary>
    /// The label the block is written with.
    /// </summary>
    protected virtual string blocklabel()
    {
      return Key;
    }

    protected virtual void writeattributes(StructuredTextBlock parameter)
    {
      writeint(parameter, "Number Of Dimensions", NumberDimensions);
      writehex(parameter, "Bytes Per Cell", (UInt64)BytesPerCell);
      writehex(parameter, "Address", Address);
      if (Page != 0) writehex(parameter, "Page", Page);
      if (Sector != 0) writehex(parameter, "Sector", Sector);
      if (DataClass != null) writehex(parameter, "Data Class", DataClass.Value);
      if (Signed) writebool(parameter, "Signed", true);
      if (OutputScaling != null) writevalue(parameter, "0", OutputScaling);
      for (int i = 0; i < MaximumDimensions; i++)
      {
        if (AxisScaling[i] != null) writevalue(parameter, (i + 1).ToString(), AxisScaling[i]);
      }
      if (Main != null) writevalue(parameter, "Main", Main);
      if (Trim != null) writevalue(parameter, "Trim", Trim);
      for (int i = 0; i < MaximumDimensions; i++)
      {
        if (AxisVariable[i] != null) writevalue(parameter, "Parameter " + (i + 1).ToString(), AxisVariable[i]);
        if (AxisIndex[i] != null) writevalue(parameter, "Index " + (i + 1).ToString(), AxisIndex[i]);
      }
      if (DummyVariable) writebool(parameter, "Dummy Variable", true);
      if (UseCheckbox) writebool(parameter, "Use Checkbox", true);
      if (VariantTitle != null) writevalue(parameter, "Variant Title", VariantTitle);
      if (Proteaus) writebool(parameter, "Proteaus", true);
      if (ProteausColour != 0) writehex(parameter, "Proteaus Colour", ProteausColour);
    }

    #endregion
    #region PostRead

    /// <summary>
    /// Links the value and axis scales. An axis scale that does not exist, that has no points, or
    /// whose point count differs from the cells of its index map is reported against the key.
    /// </summary>
    public virtual bool PostRead(EC2Document root)
    {
      if (root == null)
      {
        return false;
      }
      // The collections link themselves after the parameters, so they are rebuilt here.
      Collections.Clear();
      OutputNumericScale = null;
      OutputStringScale = null;
      if (OutputScaling != null)
      {
        OutputNumericScale = root.NumericScales.Get(OutputScaling);
        if (OutputNumericScale == null)
        {
          OutputStringScale = root.StringScales.Get(OutputScaling);
        }
      }
      for (int i = 0; i < MaximumDimensions; i++)
      {
        AxisNumericScales[i] = null;
        if (i >= NumberAxes || AxisScaling[i] == null)
        {
          continue;
        }
        EC2NumericScale scale = root.NumericScales.Get(AxisScaling[i]);
        AxisNumericScales[i] = scale;
        if (scale == null)
        {
          root.Errors.AddHighLevelError(m_axisscalingnotfound[i], Key);
          continue;
        }
        if (scale.ScalePoints == 0)
        {
          root.Errors.AddHighLevelError(m_axisscalingzero[i], Key);
          continue;
        }
        if (AxisIndex[i] != null)
        {
          EC2Parameter index = root.Parameters.Get(AxisIndex[i]);
          if (index != null && index.GetNumberCells(root) != scale.ScalePoints)
          {
            root.Errors.AddHighLevelError(m_axisindexmismatch[i], Key);
          }
        }
      }
      return true;
    }

    #endregion
  }
}
