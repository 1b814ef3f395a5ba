/*
 * Reads and writes a numeric scale block and checks its values against each other. Read resets the
 * scale and reads each key in turn. A missing optional value is recorded as a note, and a
 * contradictory one, such as equal ends or a zero interval, as a warning in the shared error list.
 * Read returns false only for null arguments. Write puts the values back into a new labelled block
 * appended to the section. EC2Parameter multiplies the Scale Points of its axis scales to count
 * map cells and reports an axis scale whose Scale Points is zero.
 */
#region Using Directives

using System;

using EldaRix.TextFile.Structured;

#endregion

namespace EldaRix.DeviceDescription.EC2
{
  /// <summary>
  /// A block of the NUMERIC SCALES section. Scale Minimum and Scale Maximum are the scaled values
  /// at the two ends of a cell's raw range; for a map axis, Scale Points is the number of axis
  /// points from Scale Minimum to Scale Maximum. The Display values and Precision describe how the
  /// value is shown. Units is a unit symbol or name.
  /// </summary>
  public class EC2NumericScale : EC2KeyedElement, IEC2ReadWritable, IEC2MetaDataContainer
  {
    public string Units;
    public double ScaleMinimum;
    public double ScaleMaximum;
    public double DisplayMinimum;
    public double DisplayMaximum;
    public int Precision;
    /// <summary>
    /// Zero when absent. EC2Parameter.GetNumberCells skips such a scale rather than multiplying by
    /// zero.
    /// </summary>
    public int ScalePoints;
    public int DisplayPoints;
    /// <summary>
    /// Read without any check, and written only when not zero.
    /// </summary>
    public double ScaleInterval;
    public double DisplayInterval;

    public EC2NumericScale()
      : base()
    {
      Reset();
    }

    public override void Reset()
    {
      Key = null;
      Units = null;
      ScaleMinimum = 0;
      ScaleMaximum = 0;
      DisplayMinimum = 0;
      DisplayMaximum = 0;
      Precision = 0;
      ScalePoints = 0;
      DisplayPoints = 0;
      ScaleInterval = 0;
      DisplayInterval = 0;
    }

    public bool Read(StructuredTextBlock scale, EC2DocumentErrorList errors)
    {
      Reset();
      if ((scale == null) || (errors == null))
      {
        return false;
      }
      Key = scale.GetBlockLabel();
      int line = scale.LineNumber;

      Units = getvalue(scale, "Units");
      if (Units == null)
      {
        errors.AddNote(EC2DocumentErrorType.NumericScaleNoUnit, line);
      }

      bool hasmin = readdouble(scale, "Scale Minimum", errors, ref ScaleMinimum);
      if (!hasmin)
      {
        errors.AddWarning(EC2DocumentErrorType.NumericScaleNoScaledMinimum, line);
      }
      bool hasmax = readdouble(scale, "Scale Maximum", errors, ref ScaleMaximum);
      if (!hasmax)
      {
        errors.AddWarning(EC2DocumentErrorType.NumericScaleNoScaledMaximum, line);
      }
      // Checked only when both ends were read. Equal ends give the scaled range a width of zero.
      if (hasmin && hasmax && ScaleMinimum == ScaleMaximum)
      {
        errors.AddWarning(EC2DocumentErrorType.NumericScaleMinEqualsMax, line);
      }

      string precision = getvalue(scale, "Precision");
      if (precision == null)
      {
        errors.AddNote(EC2DocumentErrorType.NumericScaleNoPrecision, line);
      }
      else if (!Int32.TryParse(precision, out Precision) || Precision < 0)
      {
        // TryParse already gives 0 on failure, but a parsed negative such as -2 must be set back
        // to 0 here.
        Precision = 0;
        errors.AddWarning(EC2DocumentErrorType.NumericScalePrecisionInvalid, line);
      }

      bool hasdmin = readdouble(scale, "Display Minimum", errors, ref DisplayMinimum);
      if (!hasdmin)
      {
        errors.AddNote(EC2DocumentErrorType.NumericScaleNoDisplayMinimum, line);
      }
      bool hasdmax = readdouble(scale, "Display Maximum", errors, ref DisplayMaximum);
      if (!hasdmax)
      {
        errors.AddNote(EC2DocumentErrorType.NumericScaleNoDisplayMaximum, line);
      }
      if (hasdmin && hasdmax && DisplayMinimum == DisplayMaximum)
      {
        errors.AddWarning(EC2DocumentErrorType.NumericScaleDisplayMinEqualsMax, line);
      }
      if (!readdouble(scale, "Display Interval", errors, ref DisplayInterval))
      {
        errors.AddNote(EC2DocumentErrorType.NumericScaleNoDisplayInterval, line);
      }
      else if (DisplayInterval == 0)
      {
        errors.AddWarning(EC2DocumentErrorType.NumericScaleDisplayIntervalZero, line);
      }
      else if ((DisplayMaximum - DisplayMinimum) * DisplayInterval < 0)
      {
        // A span and an interval of opposite signs step away from the maximum. For example,
        // minimum 0, maximum 100 and interval -5 give 100 × -5 = -500, which is below zero. A
        // missing display end is 0 from Reset, and the test uses that 0.
        errors.AddWarning(EC2DocumentErrorType.NumericScaleDisplayIntervalWrongSign, line);
      }

      // The note is only for a Scale Points given as 0. An absent one stays 0 without a message.
      if (readint(scale, "Scale Points", errors, ref ScalePoints) && ScalePoints == 0)
      {
        errors.AddNote(EC2DocumentErrorType.NumericScaleScalePointsZero, line);
      }
      if (readint(scale, "Display Points", errors, ref DisplayPoints) && DisplayPoints == 0)
      {
        errors.AddNote(EC2DocumentErrorType.NumericScaleDisplayPointsZero, line);
      }
      readdouble(scale, "Scale Interval", errors, ref ScaleInterval);
      return true;
    }

    public bool Write(StructuredTextBlock scales)
    {
      if (scales == null)
      {
        return false;
      }
      StructuredTextBlock scale = new StructuredTextBlock(Key);
      if (Units != null)
      {
        writevalue(scale, "Units", Units);
      }
      // The ends, precision and display values are written even when the block lacked them, so
      // reading and then writing a block adds them as 0.
      writedouble(scale, "Scale Minimum", ScaleMinimum);
      writedouble(scale, "Scale Maximum", ScaleMaximum);
      writeint(scale, "Precision", Precision);
      writedouble(scale, "Display Minimum", DisplayMinimum);
      writedouble(scale, "Display Maximum", DisplayMaximum);
      writedouble(scale, "Display Interval", DisplayInterval);
      if (ScalePoints != 0) writeint(scale, "Scale Points", ScalePoints);
      if (ScaleInterval != 0) writedouble(scale, "Scale Interval", ScaleInterval);
      if (DisplayPoints != 0) writeint(scale, "Display Points", DisplayPoints);
      scale.AddBlankLine();
      scales.Add(scale);
      return true;
    }

    /// <summary>
    /// A numeric scale refers to nothing else, so there is nothing to link.
    /// </summary>
    public bool PostRead(EC2Document root)
    {
      // Fails only for a null root.
      return (root != null);
    }
  }
}
