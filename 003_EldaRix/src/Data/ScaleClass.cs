using System;
using EldaRix.EC3;

namespace EldaRix.Data
    {
	
	/// <summary>
	/// Implements state string concept
	/// </summary>
	public class StateString
		{
		/// <summary>
		/// A colour for display, stored as a packed unsigned value.
		/// </summary>
		public uint HighlightColour;
		public uint SecondaryColour;
		public string ValueText { get; set; }
		public string UnitText { get; set; }
		}


	/// <summary>
	/// Amalgamates the information from an ec3 scaling tag into a scaling object to use when reading data and storing in the system
	/// </summary>
	public class Scale
		{
		/// <summary>
		/// Used where maximum decimal places restricted by the unit.  -1 = no fixed restriction to maximum decimal places
		/// </summary>
		public const int MaximumValidDecimalPlaces = -1;

		#region Unit-related members

		// references to original definition
		protected readonly Ec3Scale Definition;
		/// <summary>
		/// One dictionary is shared by every Scale instance.
		/// </summary>
		protected static UnitDictionary Dictionary = new UnitDictionary();

		public readonly long X1;
		public readonly long X2;

		protected UnitDictionary.StandardUnits m_standardunit;
		protected UnitDictionary.StandardUnits m_definingstandardunit;
		protected string m_unitsymbol;
		protected int m_maximumdecimalplaces;
		protected int m_definingdecimalplaces;
		protected int m_decimalplaces;

		protected double m_scalestart;
		protected double m_scaleend;
		#endregion

		#region Accessors

		/// <summary>
		/// A standard unit the user wants the value to be presented in
		/// </summary>
		public UnitDictionary.StandardUnits StandardUnit 
			{
			get 
				{
				return m_standardunit;
				}
			set
				{
				// Ignored for custom units, because their values cannot be converted.
				if(Definition.Unit.UnitType == Ec3ScalingUnitType.Standard)
					updateunit(value);
				}
			}

		/// <summary>
		/// The standard unit that is being used by the scale definition
		/// </summary>
		public UnitDictionary.StandardUnits DefiningStandardUnit
			{
			get 
				{
				return m_definingstandardunit;
				}
			}

		/// <summary>
		/// A unit symbol the user wants to be used for presenting values
		/// </summary>
		public string UnitSymbol
			{
			get 
				{
				return m_unitsymbol;
				}
			set
				{
				if (Definition.Unit.UnitType == Ec3ScalingUnitType.Custom)
					{
					// if we are using a custom unit, we dont acutally know what unit is being used, and do not want to 
					// convert any of the scaling values.  The user can specify a unit symbol to use, so lets use that
					m_unitsymbol = value;
					}
				else
					{
					// A symbol that matches no standard unit is ignored and the current symbol is
					// kept.
					UnitDictionary.StandardUnits attemptedconversion = UnitDictionary.GetUnitFromSymbol(value);
					if (attemptedconversion != UnitDictionary.StandardUnits.None)
						updateunit(attemptedconversion);
					}
				}
			}

		public bool IsCustomUnit 
			{
			get 
				{
				return Definition.Unit.UnitType == Ec3ScalingUnitType.Custom;
				}
			}

		public string UnitSingularTitle
			{
			get
				{
				if (Definition.Unit.UnitType == Ec3ScalingUnitType.Custom)
					return Definition.Unit.CustomUnitDescription.Title;
				else
					return Dictionary.GetUnitSingularTitle(m_standardunit);
				}
			}

		public string UnitPluralTitle
			{
			get
				{
				if (Definition.Unit.UnitType == Ec3ScalingUnitType.Custom)
					return Definition.Unit.CustomUnitDescription.Title;
				else
					return Dictionary.GetUnitPluralTitle(m_standardunit);
				}
			}

		public int MaximumDecimalPlaces
			{
			get
				{
				return m_maximumdecimalplaces;
				}
			}

		/// <summary>
		/// The number of decimal places being used by the defining unit
		/// (That is, the unit defined in the scale object)
		/// </summary>
		public int DefiningDecimalPlaces
			{
			get
				{
				return m_definingdecimalplaces;
				}
			set
				{
				m_definingdecimalplaces = value;
				// Kept within -1..9, where -1 means no fixed number of places.
				if (m_definingdecimalplaces < -1)
					m_definingdecimalplaces = -1;
				if (m_definingdecimalplaces > 9)
					m_definingdecimalplaces = 9;
				if (Definition.Unit.UnitType == Ec3ScalingUnitType.Standard)
					{
					// Re-applies the current unit so the presented decimal places are derived
					// again from the new defining value.
					updateunit(m_standardunit);
					}
				}
			}

		/// <summary>
		/// Number of decimal places to show when displaying the scale in the current unit.
		/// Essentially adjusts DefiningDecimalPlaces according to the current unit.
		/// </summary>
		public int DecimalPlaces
			{
			get
				{
				// Unset places fall back to the unit's maximum; for example, -1 with a maximum of
				// 3 gives 3.
				if (m_decimalplaces == -1)
					return m_maximumdecimalplaces;
				return m_decimalplaces;
				}
			set
				{
				if (value < -1)
					value = -1;
				if (value > 9)
					value = 9;
				m_decimalplaces = value;
				}
			}

		public double ScaleStart 
			{
			get 
				{
				return m_scalestart;
				}
			}

		public double ScaleEnd
			{
			get
				{
				return m_scaleend;
				}
			}

		#endregion

		/// <summary>
		/// Scale constructor accepts a template Ec3Scale object.  
		/// </summary>
		/// <param name="definition">
		/// Template Ec3Scale object.
		/// </param>
		public Scale(Ec3Scale definition)
			{
			if(definition == null)
				throw new Exception("Attempt to initialise new Scale object with null template. Suspect EC2 content error.");
			Definition = definition;
			X1 = definition.X1;
			X2 = definition.X2;
			m_unitsymbol = Definition.Unit.Symbol;
			if(Definition.Unit.UnitType == Ec3ScalingUnitType.Standard)
				m_definingstandardunit = Definition.Unit.StandardType;
			else
				m_definingstandardunit = UnitDictionary.StandardUnits.None;
			// A new scale first presents values in its defining unit.
			m_standardunit = m_definingstandardunit;

			m_maximumdecimalplaces = Definition.MaximumDecimalPlaces;
			if(!Definition.DecimalPlaces.HasValue)
				{
				// -1 records that the definition gives no decimal places.
				m_definingdecimalplaces = m_decimalplaces = -1;
				}
			else
				{
				m_definingdecimalplaces = m_decimalplaces = Definition.DecimalPlaces.Value;
				}

			m_scalestart = Definition.Y1;
			m_scaleend = Definition.Y2;
			}

		/// <summary>
		/// Attempts to convert scale into the specified unit
		/// </summary>
		/// <param name="newunit">
		/// New unit to convert the scale to
		/// </param>
		/// <returns>
		/// True if units were successfully converted between, false otherwise
		/// </returns>
		protected bool updateunit(UnitDictionary.StandardUnits newunit)
			{
			// A custom unit leaves the defining unit as None, so scales with custom units are
			// never converted.
			if (m_definingstandardunit == UnitDictionary.StandardUnits.None)
				return false;
			// Incompatible units are refused and every field keeps its previous unit.
			if (!UnitDictionary.AreUnitsCompatible(m_definingstandardunit, newunit))
				return false;
			m_standardunit = newunit;
			m_unitsymbol = Dictionary.GetUnitSymbol(newunit);
			// Always derived from the definition's maximum rather than the current value, so
			// switching units back and forth never compounds the adjustment.
			m_maximumdecimalplaces = UnitDictionary.AdjustDecimalPlaces(m_definingstandardunit, newunit, (byte)Definition.MaximumDecimalPlaces);
			// -1 means the definition fixes no decimal places; it is left at -1 so the
			// DecimalPlaces getter falls back to the maximum for the new unit.
			if (m_definingdecimalplaces != -1)
				{
				m_decimalplaces = UnitDictionary.AdjustDecimalPlaces(m_definingstandardunit, newunit, (byte)m_definingdecimalplaces);
				}
			// Scale limits are rebuilt from the raw limits X1 and X2 scaled in the defining unit,
			// so each unit change starts from the definition and errors from earlier conversions
			// do not build up.
			UnitDictionary.Convert(m_definingstandardunit, Definition.ScaleValue(X1), newunit, out m_scalestart);
			UnitDictionary.Convert(m_definingstandardunit, Definition.ScaleValue(X2), newunit, out m_scaleend);
			return true;
			}

		/// <summary>
		/// Allows conversion of raw data from the system to a value that has been scaled and converted
		/// into the current unit.
		/// </summary>
		/// <param name="data">
		/// Raw system data
		/// </param>
		/// <param name="scaled">
		/// scaled value from the data
		/// </param>
		/// <returns>
		/// Result code for the attempted data scaling
		/// </returns>
		public ScaleDataResult ScaleData(long data, out double scaled)
			{
			scaled = Definition.ScaleValue(data);
			// With a custom unit, or with the presented unit equal to the defining one, the scaled
			// value is already in the presented unit.
			if (Definition.Unit.UnitType == Ec3ScalingUnitType.Custom || m_standardunit == m_definingstandardunit)
				return ScaleDataResult.Success;

			double interim = scaled;
			UnitDictionary.UnitConversionResult conversionresult = UnitDictionary.Convert(m_definingstandardunit, interim, m_standardunit, out scaled);
			// Infinite is reported separately from other conversion failures so callers can tell
			// the two apart.
			if (conversionresult == UnitDictionary.UnitConversionResult.Infinite) 
				return ScaleDataResult.Infinite;
			if (conversionresult != UnitDictionary.UnitConversionResult.Success)
				return ScaleDataResult.FailedToConvert;

			return ScaleDataResult.Success;
			}

		/// <summary>
		/// Allows conversion of a value in the current unit into raw data suitable for writing
		/// to the system.
		/// </summary>
		/// <param name="val">
		/// Value the user is trying to write (in current scale)
		/// </param>
		/// <param name="unscaled">
		/// Raw data resulting from conversion of val from current scale
		/// </param>
		/// <returns></returns>
		public ScaleDataResult InverseScaleData(double val, out long unscaled)
			{
			bool rounded;
			unscaled = Definition.InverseScaleValue(val, out rounded);
			// Correct only when no conversion is needed; in the other branch this value is
			// computed again after conversion.
			if (Definition.Unit.UnitType == Ec3ScalingUnitType.Custom || m_standardunit == m_definingstandardunit)
				{
				// no unit conversion
				if (unscaled < X1)
					return ScaleDataResult.BelowMinimum;
				// Raw limits X1 and X2 bound the values that may be written, whichever unit the
				// user sees.
				if (unscaled > X2)
					return ScaleDataResult.BelowMaximum;
				return ScaleDataResult.Success;
				}

			double interim = val;
			// Converts in the opposite direction to ScaleData: from the presented unit back to the
			// defining unit, because the raw inverse scaling works only in the defining unit.
			UnitDictionary.UnitConversionResult conversionresult = UnitDictionary.Convert(m_standardunit, interim, m_definingstandardunit, out val);
			if (conversionresult == UnitDictionary.UnitConversionResult.Infinite)
				{
				return ScaleDataResult.Infinite;
				}
			if (conversionresult != UnitDictionary.UnitConversionResult.Success)
				{
				return ScaleDataResult.FailedToConvert;
				}
			// Replaces the raw value from the first inverse scaling, which was computed from the
			// unconverted input and is meaningless here.
			unscaled = Definition.InverseScaleValue(val, out rounded);
			if (unscaled < X1)
				{
				return ScaleDataResult.BelowMinimum;
				}
			if (unscaled > X2)
				{
				return ScaleDataResult.BelowMaximum;
				}
			return ScaleDataResult.Success;
			}

		/// <summary>
		/// Takes the input double, and creates a double inside the Y1/Y2 range specified in the EC3 file.
		/// </summary>
		/// <param name="input">In-range double between 0 and 1</param>
		/// <returns>Double with Y1/Y2 range</returns>
		public double ReScaleData(double input)
			{
			return Definition.ReScaleValue(input);
			}

		/// <summary>
		/// Takes a double inside the Y1/Y2 range specified in the EC3 file, and creates a double between 0 and 1.
		/// </summary>
		/// <param name="input">In-range double between Y1 and Y2</param>
		/// <returns>In-range double between 0 and 1</returns>
		public double DeScaleData(double input)
			{
			return Definition.DeScaleValue(input);
			}

		} // class Scale

	} // namespace EldaRix.Data
