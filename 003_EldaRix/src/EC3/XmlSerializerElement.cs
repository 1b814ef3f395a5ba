/*
 * Defines the XML-serialised elements of an EC3 document. A two-point linear scale converts raw
 * integer (decimal) readings to real values and back, with an optional reciprocal step, multiplier
 * and offset, and carries the unit it is measured in. A state map sorts decimal or scaled values
 * into named states by range or bit mask. The remaining classes hold user item lists, worksheet
 * tables, command functions, scripts and default data sets. Every class overrides PostRead, which
 * must be called after deserialization to set m_root again and, in some classes, to pass it to
 * child elements. Several computed string properties write numbers to XML as hexadecimal text and
 * parse them back on read.
 */
using System;
using System.Linq;
using System.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using EldaRix;
using EldaRix.EC3;
using EldaRix.Data;
using EldaRix.Collections;
namespace EldaRix.EC3
{
	//----------------------------------------------------------------------
	// DECIMAL->SCALED VALUE RELATION.

	[XmlRoot("Ec3Scale")]
	public class Ec3Scale : Ec3DocumentElement
	{
		/// <summary>
		/// Used for deserialization; the points then come from the x1/y1/x2/y2 attributes, and
		/// PostRead must be called afterwards to restore the root.
		/// </summary>
		protected Ec3Scale() {}

		/// <summary>
		/// Builds the scale from two (decimal, scaled) points. Equal decimal coordinates are
		/// refused because the conversions divide by X2-X1. The unit may be empty only when custom
		/// is true, in which case it becomes the abbreviated title of a custom unit.
		/// </summary>
		public Ec3Scale(Ec3Document root, long x1, double y1, long x2, double y2,
		                string unit, bool custom) : base(root)
		{
			// points cannot be the same.

			if (x1==x2)
			{
				throw new Exception("Ec3Scale() - Decimal scale points are the same.");
			}

			// must supply a unit.

			if ((String.IsNullOrEmpty(unit))&&(!custom))
			{
				throw new Exception("Ec3Scale() - Must supply a unit for the scale.");
			}

			// defaults;

			ScaleType = Ec3ScaleType.Linear;
			Unit = new Ec3ScalingUnit(root,unit,custom);

			X1 = x1;
			Y1 = y1;
			X2 = x2;
			Y2 = y2;
		}

		/// <summary>
		/// Builds the scale from one point and a slope per decimal step by placing the second point
		/// one step further on. For example, x=10, y=5, gradient=0.5 gives (10,5) and (11,5.5). A
		/// zero gradient is refused because it would make Y2 equal Y1, which InverseScaleValue
		/// divides by.
		/// </summary>
		public Ec3Scale(Ec3Document root, long x, double y, double gradient,
		                string unit, bool custom) : base(root)
		{
			// gradient cannot be zero.

			if (gradient==0)
			{
				throw new Exception("Ec3Scale() - Gradient cannot be zero.");
			}

			// must supply a unit.

			if ((String.IsNullOrEmpty(unit))&&(!custom))
			{
				throw new Exception("Ec3Scale() - Must supply a unit for the scale.");
			}

			// defaults;

			ScaleType = Ec3ScaleType.Linear;
			Unit = new Ec3ScalingUnit(root,unit,custom);

			X1 = x;
			Y1 = y;

			X2 = x+1;
			Y2 = y+gradient;
		}

		/// <summary>
		/// Same as the point-and-gradient form with the point fixed at decimal 0, so y is the
		/// intercept: y=2, gradient=3 gives (0,2) and (1,5).
		/// </summary>
		public Ec3Scale(Ec3Document root, double y, double gradient,
		                string unit, bool custom) : base(root)
		{
			// gradient cannot be zero.

			if (gradient==0)
			{
				throw new Exception("Ec3Scale() - Gradient cannot be zero.");
			}

			// must supply a unit.

			if ((String.IsNullOrEmpty(unit))&&(!custom))
			{
				throw new Exception("Ec3Scale() - Must supply a unit for the scale.");
			}

			// defaults;

			ScaleType = Ec3ScaleType.Linear;
			Unit = new Ec3ScalingUnit(root,unit,custom);

			X1 = 0;
			Y1 = y;

			X2 = 1;
			Y2 = y+gradient;
		}

		/// <summary>
		/// Identity scale through (0,0) and (1,1), so ScaleValue returns the decimal value
		/// unchanged until ScaleType, Multiplier or Offset are set.
		/// </summary>
		public Ec3Scale(Ec3Document root, string unit, bool custom) : base(root)
		{
			// must supply a unit.

			if ((String.IsNullOrEmpty(unit))&&(!custom))
			{
				throw new Exception("Ec3Scale() - Must supply a unit for the scale.");
			}

			// defaults;

			ScaleType = Ec3ScaleType.Linear;
			Unit = new Ec3ScalingUnit(root,unit,custom);

			X1 = 0;
			Y1 = 0;

			X2 = 1;
			Y2 = 1;
		}

		public override void PostRead(Ec3Document root)
		{
			m_root = root;
		}

		// LIST OF POINTS.

		[XmlAttribute("x1")]
		public long X1;

		/// <summary>
		/// The points may lie in either order; a falling line such as (0,100) and (100,0) works in
		/// every conversion.
		/// </summary>
		[XmlAttribute("y1")]
		public double Y1;

		[XmlAttribute("x2")]
		public long X2;

		[XmlAttribute("y2")]
		public double Y2;

		// ADJUSTMENTS.

		[XmlAttribute("type")]
		public Ec3ScaleType ScaleType {get; set;}

		/// <summary>
		/// Optional adjustments applied after the linear step and any reciprocal, the multiplier
		/// first and then the offset; a null value skips that step.
		/// </summary>
		[XmlElement("Multiplier")]
		public Double? Multiplier;

		[XmlElement("Offset")]
		public Double? Offset;

		[XmlElement("Unit")]
		public Ec3ScalingUnit Unit {get; set;}

		[XmlElement("DecimalPlaces")]
		public Int32? DecimalPlaces;

		// CALULCATE MAXIMUM DECIMAL PLACES.

		[XmlIgnore]
		public int MaximumDecimalPlaces
		{
		get
			{
				// A zero-width decimal range would divide by zero below, so it reports 0 places.
				if (X1==X2)
				{return 0;}

				double ax=(double)X2-(double)X1;
				// Gradient in scaled units per single decimal step; for example, points (0,0) and
				// (4,1) give 0.25, and that gradient is what Maths.GetMaximumDecimalPlaces is
				// given.
				double by=(Y2-Y1)/ax;

				return Maths.GetMaximumDecimalPlaces(by);
			} // get
		}

		// FIND MINIMUM BITS REQUIRED TO STORE RESULTS.

		protected int getminimumnumberofbitsfordecimalrange()
		{
			long dx=Math.Abs(X2-X1);

			// Bits needed to span the decimal range: for X1=0 and X2=1000 the base-2 log is about
			// 9.97, rounded up to 10.
			int bits=(int)Math.Ceiling(Math.Log((double)dx,2));

			return bits;
		}

		// SCALE A LINEAR DECIMAL VALUE TO REAL VALUE.

		public double ScaleValue(long decimalvalue)
		{
			// find scaled value.

			double xf=((double)decimalvalue-X1)/(X2-X1);
			// Linear interpolation through the two points, which also extrapolates beyond them:
			// with (0,0) and (1000,100), decimal 250 gives xf 0.25 and scaled 25. The result is
			// then inverted for a reciprocal scale and finally multiplied and offset, in that
			// order, so Offset is in the final units.
			double scaled=Y1+(Y2-Y1)*xf;

			// RECIPROCAL.

			switch(ScaleType)
			{
			case Ec3ScaleType.Reciprocal:
				scaled=1/scaled;
				break;
			}

			// adjustments.

			if (Multiplier!=null)
			{scaled*=Multiplier.Value;}

			if (Offset!=null)
			{scaled+=Offset.Value;}

			return scaled;
		}

		// SCALE A REAL VALUE TO IT REAL VALUE.

		public double ReScaleValue(double s)
		{
			// RECIPROCAL.

			switch(ScaleType)
			{
			// Applies only the reciprocal and adjustment steps of ScaleValue to a value already on
			// the linear scale, in the same order: reciprocal, then multiplier, then offset.
			case Ec3ScaleType.Reciprocal:
				s=1/s;
				break;
			}

			// adjustments.

			if (Multiplier!=null)
			{s*=Multiplier.Value;}

			if (Offset!=null)
			{s+=Offset.Value;}

			return s;
		}

		// CALCULATE DECIMAL VALUE FROM SCALED VALUE.

		public long InverseScaleValue(double scaledvalue, out bool outofrange)
		{
			// Undoes ScaleValue in reverse order: remove the offset, divide by the multiplier,
			// invert for a reciprocal scale, then solve the line for the decimal value. With
			// (0,0), (1000,100) and Offset 10, a scaled value of 35 becomes 25 and then decimal
			// 250.
			outofrange=false;

			// adjustments.

			if (Offset!=null)
			{scaledvalue-=Offset.Value;}

			if (Multiplier!=null)
			{scaledvalue/=Multiplier.Value;}

			// RECIPROCAL.

			switch(ScaleType)
			{
			case Ec3ScaleType.Reciprocal:
				scaledvalue=1/scaledvalue;
				break;
			}

			// find decimal value.
			
			double xf=(scaledvalue-Y1)/(Y2-Y1);
			// The result is rounded half away from zero by moving it one unit outward before the
			// cast truncates. So 3.6 becomes 4.6 and then 4, -3.6 becomes -4.6 and then -4, while
			// 3.4 is left alone and truncates to 3.
			double decimalvalue=X1+(X2-X1)*xf;

			// round.

			if ((decimalvalue-(long)decimalvalue)>=0.5)
			{decimalvalue+=1.0;}
			else if ((decimalvalue-(long)decimalvalue)<=-0.5)
			{decimalvalue-=1.0;}

			// check range.

			if (decimalvalue<Int64.MinValue)
			{
				// Values below the long range are clamped to its minimum and reported through
				// outofrange; the next check does the same for the maximum.
				outofrange=true;
				decimalvalue=Int64.MinValue;
			}
			
            if (decimalvalue > Int64.MaxValue)
			{
				outofrange=true;
				decimalvalue=Int64.MaxValue;
			}

			// return decimal value.

			return (long)decimalvalue;
		}

		// CALCULATE DECIMAL VALUE FROM SCALED VALUE.

		public double DeScaleValue(double s)
		{
			// adjustments.

			if (Offset!=null)
			{s-=Offset.Value;}

			// Reverse of ReScaleValue: removes the offset, divides by the multiplier, then inverts
			// for a reciprocal scale, leaving a value on the linear scale rather than a decimal.
			if (Multiplier!=null)
			{s/=Multiplier.Value;}
			
			// RECIPROCAL.

			switch(ScaleType)
			{
			case Ec3ScaleType.Reciprocal:
				s=1/s;
				break;
			}

			return s;
		}
	}

	//----------------------------------------------------------------------
	// SCALING UNIT.

	public class Ec3ScalingUnit : Ec3DocumentElement
	{
		protected Ec3ScalingUnit() {}

		/// <summary>
		/// A custom unit stores the given text as the abbreviated title of a new identity. A
		/// standard unit is looked up from its symbol through UnitDictionary, and UnitType is not
		/// assigned on that path.
		/// </summary>
		public Ec3ScalingUnit(Ec3Document root, string unit, bool custom)
			: base(root)
		{
			if (custom)
			{	
				UnitType=Ec3ScalingUnitType.Custom;
				CustomUnitDescription=new Ec3Identity(root);
				CustomUnitDescription.AbbreviatedTitle=unit;
			} // custom?
			else
			{
				StandardType=UnitDictionary.GetUnitFromSymbol(unit);
			} // standard?
		}

		/// <summary>
		/// Besides its own root, passes the root to the custom description, which is null for units
		/// built as standard.
		/// </summary>
		public override void PostRead(Ec3Document root)
		{
			m_root=root;

			if (CustomUnitDescription!=null)
			{CustomUnitDescription.PostRead(root);}
		}

		[XmlAttribute("type")]
		public Ec3ScalingUnitType UnitType {get; set;}

		[XmlAttribute("standard")]
		public UnitDictionary.StandardUnits StandardType {get; set;}

		[XmlElement("CustomUnit")]
		public Ec3Identity CustomUnitDescription {get; set;}

		[XmlIgnore]
		public string Symbol
		{
		// A custom unit returns its abbreviated title; any other type indexes
		// UnitDictionary.UnitSymbols by the numeric value of StandardType.
		get
			{
				switch(UnitType)
				{
				case Ec3ScalingUnitType.Custom:
					return CustomUnitDescription.AbbreviatedTitle;
				}

				return UnitDictionary.UnitSymbols[(int)StandardType];
			} // get;
		}

		[XmlIgnore]
		public bool IsStandard
		{
			get {return (UnitType==Ec3ScalingUnitType.Standard);}
		}

		[XmlIgnore]
		public bool IsCustom
		{
			get {return (UnitType==Ec3ScalingUnitType.Custom);}
		}
	}
}

//----------------------------------------------------------------------
namespace EldaRix.EC3
{
	//----------------------------------------------------------------------
	// DECIMAL VALUE <--> TEXTUAL IDENTITY CONVERSION.

	public class Ec3StateMapping : Ec3DocumentElement
	{
		protected Ec3StateMapping() {}

		/// <summary>
		/// Two integer forms and two real forms share the construct overloads; the forms without a
		/// colour leave HighlightColour null, so HasHighlightColour is false for them.
		/// </summary>
		public Ec3StateMapping(Ec3Document root, long int1, long int2, string text, UInt32 colour)
			: base(root)
		{
			construct(int1,int2,text,colour);
		}

		public Ec3StateMapping(Ec3Document root, long int1, long int2, string text)
			: base(root)
		{
			construct(int1,int2,text,null);
		}

		public Ec3StateMapping(Ec3Document root, double val1, double val2, string text, UInt32 colour)
			: base(root)
		{
			construct(val1,val2,text,colour);
		}

		public Ec3StateMapping(Ec3Document root, double val1, double val2, string text)
			: base(root)
		{
			construct(val1,val2,text,null);
		}

		protected void construct(long int1, long int2, string text, UInt32? colour)
		{
			Integer1=int1;
			Integer2=int2;
			Identity=new Ec3Identity(m_root,text);
			HighlightColour=colour;
		}

		protected void construct(double val1, double val2, string text, UInt32? colour)
		{
			Value1=val1;
			Value2=val2;
			Identity=new Ec3Identity(m_root,text);
			HighlightColour=colour;
		}

		public override void PostRead(Ec3Document root)
		{
			m_root=root;

			if (Identity!=null)
			{Identity.PostRead(root);}
		}

		// STATES.

		[XmlIgnore]
		public double Value1;

		[XmlIgnore]
		public double Value2;

		/// <summary>
		/// The integer views round the stored doubles with Math.Round, which sends ties to even
		/// (2.5 gives 2); setting one stores the exact integer into the double.
		/// </summary>
		[XmlIgnore]
		public long Integer1
		{
			get {return (long)System.Math.Round(Value1);}
			set {Value1=value;}
		}

		[XmlIgnore]
		public long Integer2
		{
			get {return (long)System.Math.Round(Value2);}
			set {Value2=value;}
		}

		/// <summary>
		/// Mask and Target reinterpret the integer pair as unsigned for bit-mask states; in the
		/// default unchecked context a negative integer becomes a large unsigned value.
		/// </summary>
		[XmlIgnore]
		public UInt64 Mask
		{
			get {return (UInt64)Integer1;}
		}

		[XmlIgnore]
		public UInt64 Target
		{
			get {return (UInt64)Integer2;}
		}

		[XmlElement("Identity")]
		public Ec3Identity Identity {get; set;}

		[XmlElement("key")]
		public string Key {get; set;}

		/// <summary>
		/// Written to the value1 attribute: a whole number is written as uppercase hexadecimal with
		/// an h suffix, so 255 becomes FFh, and a fractional value uses the default double text.
		/// </summary>
		[XmlAttribute("value1")]
		public string Value1String
		{
			get
			{
				if (Integer1==Value1)
				{
					return String.Format("{0:X}h",Integer1);
				}

				return Value1.ToString();
			} // get
			set
			{
				// When StringUtility.EndsWithString reports the h suffix at a position above zero,
				// the text before it is parsed as base 16; otherwise the whole text is parsed as a
				// double using the current culture.
				int hpos=StringUtility.EndsWithString(value,"h",true);

				if (hpos>0)
				{
					Integer1=System.Convert.ToInt64(value.Substring(0,hpos),16);
				}
				else
				{
					Value1=System.Convert.ToDouble(value);
				}
			} // set
		}

		[XmlAttribute("value2")]
		public string Value2String
		{
			get
			{
				// When both values equal the first, the attribute is shortened to = so
				// single-value states write only one number.
				if ((Integer2==Integer1)&&(Value2==Value1))
				{
					return "=";
				}

				if (Integer2==Value2)
				{
					return String.Format("{0:X}h",Integer2);
				}

				return Value2.ToString();
			} // get
			set
			{
				// substitute version.

				if (value=="=")
				{
					// An = is expanded to the current value1 text, so this relies on Value1 having
					// been set before value2 is read.
					value=Value1String;
				}

				// convert.

				int hpos=StringUtility.EndsWithString(value,"h",true);

				if (hpos>0)
				{
					Integer2=System.Convert.ToInt64(value.Substring(0,hpos),16);
				}
				else
				{
					Value2=System.Convert.ToDouble(value);
				}
			} // set
		}

		[XmlIgnore]
		public bool HasHighlightColour
		{
			get {return (HighlightColour!=null);}
		}

		[XmlIgnore]
		public bool HasSecondaryColour
		{
			get {return (SecondaryColour!=null);}
		}

		/// <summary>
		/// Colours are nullable so a missing colour can be told apart from 0; the Ec3StateMap add
		/// methods without a colour still pass 0.
		/// </summary>
		[XmlElement("HighlightColour")]
		public UInt32? HighlightColour;

		[XmlElement("SecondaryColour")]
		public UInt32? SecondaryColour;

		[XmlElement("ControlFunction")]
		public string ControlFunction {get; set;}

		[XmlAttribute("alarm")]
		public bool IsAlarm {get; set;}
	}

	//----------------------------------------------------------------------
	// SCALE AS A COLLECTION OF SCALE RANGES.

	public class Ec3StateMap : Ec3DocumentElement
	{
		public Ec3StateMap() {}

		/// <summary>
		/// MappingType decides which add methods are allowed and how Match compares values.
		/// </summary>
		public Ec3StateMap(Ec3Document root, Ec3StateMappingType type)
			: base(root)
		{
			// initialise defaults.

			MappingType=type;

			// create collection.

			States=new SerializableLinkedList<Ec3StateMapping>();
		}


		public override void PostRead(Ec3Document root)
		{
			m_root=root;

			foreach (Ec3StateMapping state in States)
			{
				state.PostRead(root);
			}
		}

		// DEFAULTS.

		[XmlElement("CatchAll")]
		public Ec3StateMapping CatchAllState=null;

		[XmlAttribute("type")]
		public Ec3StateMappingType MappingType {get; set;}

		// COLLECTION OF STATES.

		[XmlArray("States")]
		[XmlArrayItem("State")]
		public SerializableLinkedList<Ec3StateMapping> States {get; set;}

		/// <summary>
		/// Column labels for a state's two values: Mask and Target for mask maps, Minimum and
		/// Maximum for every other type.
		/// </summary>
		[XmlIgnore]
		public string Value1HeaderString
		{
			get
			{
				if (MappingType==Ec3StateMappingType.Mask)
				{
					return "Mask";
				}
				else
				{
					return "Minimum";
				}
			} // get
		}

		[XmlIgnore]
		public string Value2HeaderString
		{
			get
			{
				if (MappingType==Ec3StateMappingType.Mask)
				{
					return "Target";
				}
				else
				{
					return "Maximum";
				}
			} // get
		}

		// ADD A BINARY COMBINATION.

		public Ec3StateMapping AddMaskedState(long mask, long target, string text, UInt32 colour)
		{
			// check type.

			if (MappingType!=Ec3StateMappingType.Mask)
			{
				throw new Exception("Ec3StateMap.AddMaskedState() - Wrong MappingType for using this function.");
			}

			// create new state.

			var state=new Ec3StateMapping(m_root,mask,target,text,colour);

			// A 0/0 pair would match every input, since any value ANDed with 0 equals 0. It
			// therefore replaces the catch-all instead of joining the list, where it would match
			// ahead of later states.
			if ((mask==0)&&(target==0))
			{
				CatchAllState=state;
			}
			else
			{
				States.Add(state);
			}

			return state;
		}

		public Ec3StateMapping AddMaskedState(long mask, long target, string text)
		{
			return AddMaskedState(mask,target,text,0);
		}

		// ADD A RANGE OF DECIMAL VALUES.

		public Ec3StateMapping AddDecimalRange(long val1, long val2, string text, UInt32 colour)
		{
			// check type.

			if (MappingType!=Ec3StateMappingType.DecimalRange)
			{
				throw new Exception("Ec3StateMap.AddDecimalRange() - Wrong MappingType for using this function.");
			}

			// create new state.

			long level1=System.Math.Min(val1,val2);
			// The bounds are ordered so Match can test min <= data <= max whatever order the
			// caller passed them in.
			long level2=System.Math.Max(val1,val2);

			var state=new Ec3StateMapping(m_root,level1,level2,text,colour);
			States.Add(state);

			return state;
		}

		public Ec3StateMapping AddDecimalRange(long val1, long val2, string text)
		{
			return AddDecimalRange(val1,val2,text,0);
		}

		// ADD A SINGLE DECIMAL VALUE.

		public Ec3StateMapping AddDecimalValue(long val, string text, UInt32 colour)
		{
			// A single value is a range with equal bounds, which Value2String writes as =.
			return AddDecimalRange(val,val,text,colour);
		}

		public Ec3StateMapping AddDecimalValue(long val, string text)
		{
			return AddDecimalRange(val,val,text,0);
		}

		// ADD A SINGLE SCALED RANGE.

		public Ec3StateMapping AddScaledRange(double val1, double val2, string text, UInt32 colour)
		{
			// check type.

			if (MappingType!=Ec3StateMappingType.ScaledRange)
			{
				throw new Exception("Ec3StateMap.AddDecimalRange() - Wrong MappingType for using this function.");
			}

			// create new state.

			double level1=System.Math.Min(val1,val2);
			double level2=System.Math.Max(val1,val2);

			var state=new Ec3StateMapping(m_root,level1,level2,text,colour);
			States.Add(state);

			return state;
		}

		public Ec3StateMapping AddScaledRange(double val1, double val2, string text)
		{
			return AddScaledRange(val1,val2,text,0);
		}

		// ADD A SINGLE SCALED VALUE.

		public Ec3StateMapping AddScaledValue(double val, string text, UInt32 colour)
		{
			return AddScaledRange(val,val,text,colour);
		}

		public Ec3StateMapping AddScaledValue(double val, string text)
		{
			return AddScaledRange(val,val,text,0);
		}

		// CATCH ALL CASE.

		public Ec3StateMapping SetCatchAll(string text, UInt32 colour)
		{
			// Replaces any earlier catch-all, including one set by AddMaskedState with a 0/0 pair.
			CatchAllState=new Ec3StateMapping(m_root,0,0,text,colour);
			return CatchAllState;
		}

		public Ec3StateMapping SetCatchAll(string text)
		{
			CatchAllState=new Ec3StateMapping(m_root,0,0,text);
			return CatchAllState;
		}

		// CLASSIFY A DATA DECIMAL VALUE.

		public Ec3StateMapping Match(long data)
		{
			// States are tested in list order and the first hit wins, so overlapping ranges
			// resolve to the earliest added; ranges include both ends. A mask state matches when
			// data AND Integer1 equals Integer2: mask 0x0C and target 0x04 match data 0x15, since
			// 0x15 AND 0x0C is 0x04. For a ScaledRange map nothing listed matches here, so the
			// catch-all, possibly null, is returned.
			foreach (var state in States)
			{
				switch(MappingType)
				{
				case Ec3StateMappingType.DecimalRange:

					if ((data>=state.Integer1)&&(data<=state.Integer2))
					{
						return state;
					}
					break;

				case Ec3StateMappingType.Mask:

					var masked=data&state.Integer1;

					if (masked==state.Integer2)
					{
						return state;
					}
					break;
				}
			}

			// no more matches, use catch-all.

			return CatchAllState;
		}

		// CLASSIFY A DATA REAL VALUE BY SCALING.

		public Ec3StateMapping Match(double data)
		{
			// Only ScaledRange maps compare here, against the unrounded Value1 and Value2 bounds,
			// both ends included; other types fall through to the catch-all, which may be null.
			foreach (var state in States)
			{
				if (MappingType==Ec3StateMappingType.ScaledRange)
				{
					if ((data>=state.Value1)&&(data<=state.Value2))
					{
						return state;
					}
				}
			}

			// no more matches, use catch-all.

			return CatchAllState;
		}

		// REVERSE MATCHING.

		public Ec3StateMapping ReverseMatch(string text)
		{
			// Defaults to a case-insensitive search with a null language key.
			return ReverseMatch(text,true);
		}

		public Ec3StateMapping ReverseMatch(string text, bool ignorecase)
		{
			return ReverseMatch(text,ignorecase,null);
		}

		/// <summary>
		/// Finds the state whose identity title for the given language key equals the trimmed text.
		/// Listed states are searched in order before the catch-all, and null is returned when
		/// nothing matches. A null text throws at Trim.
		/// </summary>
		public Ec3StateMapping ReverseMatch(string text, bool ignorecase, string languagekey)
		{
			// remove white space.

			var stext=text.Trim();

			// iterate states.

			var node=States.First;
			
			while (node!=null)
			{
				var identity=node.Value.Identity[languagekey];

				// An identity that yields nothing for the language key is skipped rather than
				// ending the search.
				if (identity!=null)
				{
					if (String.Compare(identity.Title,stext,ignorecase)==0)
					{
						return node.Value;
					}
				} // identity?

				node=node.Next;
			} // foreach state.

			// check catch-all.

			if (CatchAllState!=null)
			{
				// check catch-all.

				var identity=CatchAllState.Identity[languagekey];

				if (identity!=null)
				{
					if (String.Compare(identity.Title,stext,ignorecase)==0)
					{
						return CatchAllState;
					}
				} // identity?
			}
			
			return null;
		}
	}

	//----------------------------------------------------------------------
	// USER ITEMS LIST.

	[XmlRoot("Ec3UserItemList")]
	public class Ec3UserItemList : Ec3DocumentElement, IStringKeyedObject
	{
		public Ec3UserItemList()
		{
			// Needs a constructor with no arguments for serializer.
		}

		public override void PostRead(Ec3Document root)
		{
			m_root=root;
		}

		[XmlElement("identity")]
		public Ec3Identity Identity;

		[XmlIgnore]
		protected string m_key;

		/// <summary>
		/// Raises KeyChanged with the previous key only when the value actually changes, so
		/// subscribers can still find the object under its old key; assigning the same key again
		/// raises nothing.
		/// </summary>
		public string Key
		{
		get
			{
				return m_key;
			}
		set
			{
				string oldkey=m_key;
				m_key=value;

				if ((oldkey!=m_key)&&(KeyChanged!=null))
				{
					KeyChanged(oldkey);
				}
			} // set
		}

		public event IStringKeyedObjectKeyChangeHandler KeyChanged;

		[XmlArray("Items")]
		[XmlArrayItem("Item")]
		public SerializableLinkedList<string> UserItems;
	}
}

//----------------------------------------------------------------------
namespace EldaRix.EC3
{
	//----------------------------------------------------------------------
	// TABLE BASED ON CELLS.

	public class Ec3WorksheetTable : Ec3DocumentElement, IStringKeyedObject
	{
		public Ec3WorksheetTable() {}

		public override void PostRead(Ec3Document root)
		{
			m_root=root;
		}

		[XmlElement("Identity")]
		public Ec3Identity Identity;

		[XmlIgnore]
		protected string m_key;

		/// <summary>
		/// Same key-change rule as Ec3UserItemList.Key.
		/// </summary>
		public string Key
		{
		get
			{
				return m_key;
			}
		set
			{
				string oldkey=m_key;
				m_key=value;

				if ((oldkey!=m_key)&&(KeyChanged!=null))
				{
					KeyChanged(oldkey);
				}
			} // set
		}

		public event IStringKeyedObjectKeyChangeHandler KeyChanged;

		/// <summary>
		/// A table is a list of rows, each row a list of cells; no layout rule such as span totals
		/// is checked in these classes.
		/// </summary>
		[XmlArray("Rows")]
		[XmlArrayItem("Row")]
		public SerializableLinkedList<Ec3WorksheetTableRow> Rows;
	}

	//----------------------------------------------------------------------

	public class Ec3WorksheetTableRow : Ec3DocumentElement
	{
		public Ec3WorksheetTableRow() {}

		public override void PostRead(Ec3Document root)
		{
			m_root=root;
		}

		/// <summary>
		/// Carries no XML attribute, so the serializer names this element after the field.
		/// </summary>
		public SerializableLinkedList<Ec3WorksheetTableCell> Cells;
	}

	//----------------------------------------------------------------------

	public class Ec3WorksheetTableCell : Ec3DocumentElement
	{
		public Ec3WorksheetTableCell() {}

		public override void PostRead(Ec3Document root)
		{
			m_root=root;
		}

		[XmlAttribute("type")]
		public Ec3WorksheetTableCellType CellType;

		[XmlAttribute("span")]
		public Int32 Span;

		/// <summary>
		/// Cell content is stored as text whatever the cell type.
		/// </summary>
		[XmlAttribute("value")]
		public string Value;
	}
}

namespace EldaRix.EC3
{
	//----------------------------------------------------------------------
	// COMMAND INTERFACE.

	[XmlRoot("Ec3CommandFunctionInterface")]
	public class Ec3CommandFunctionInterface : Ec3DocumentElement
	{
		public Ec3CommandFunctionInterface()
		{
			// Starts with an empty function list so a new interface can be filled without a null
			// check; the serializer uses this same constructor.
			Functions=new KeyedList<Ec3CommandFunction>();
		}

		public override void PostRead(Ec3Document root)
		{
			m_root=root;
		}

		[XmlElement("Tree")]
		public Ec3TreeNode FunctionTree;

		[XmlArray("Functions")]
		[XmlArrayItem("Function")]
		public KeyedList<Ec3CommandFunction> Functions;

		public bool IsSame(Ec3CommandFunctionInterface other)
		{
			if (other==null)
			{return false;}

			return true;
		}
	}

	//----------------------------------------------------------------------
	// COMMAND FUNCTION.

	public class Ec3CommandFunction : Ec3DocumentNamedElement
	{
		public Ec3CommandFunction() {}

		/// <summary>
		/// Key and document root go to the named base; in this form ProceedByte and ConfirmByte
		/// stay null.
		/// </summary>
		public Ec3CommandFunction(Ec3Document root, string key, UInt16 code, string command) : base(root,key) 
		{
			CommandCode=code;
			CommandString=command;
		}

		public Ec3CommandFunction(Ec3Document root, string key,
		                          UInt16 code, byte proceed, string command, byte confirm) : base(root,key)
		{
			CommandCode=code;

			ProceedByte=proceed;

			CommandString=command;

			ConfirmByte=confirm;
		}

		public override void PostRead(Ec3Document root)
		{
			m_root=root;
		}

		[XmlAttribute("code")]
		public string CommandCodeString
		{
			// Stored as a 16-bit number but written as four uppercase hex digits, so 26 becomes
			// 001A. Reading parses the text as base 16, and a value above FFFF throws an
			// OverflowException.
			get {return CommandCode.ToString("X04");}
			set {CommandCode=System.Convert.ToUInt16(value,16);}
		}

		[XmlIgnore]
		public UInt16 CommandCode {get; set;}

		[XmlElement("ProceedByte")]
		public byte? ProceedByte;

		[XmlAttribute("string")]
		public string CommandString;

		[XmlElement("ConfirmByte")]
		public byte? ConfirmByte;

		[XmlElement("Timeout")]
		public int? Timeout;

		[XmlElement("resetCommand")]
		public string ResetCommand;

		//==============================================================================
		// COMPARISON.

		public bool IsSame(Ec3CommandFunction other)
		{
			if (other==null)
			{return false;}

			// The identities must be both null or both present before IsSame is asked to compare
			// them.
			if (Identity==null!=(other.Identity==null))
			{return false;}

			if (Identity!=null)
			{
				if (!Identity.IsSame(other.Identity))
				{return false;}
			}

			if (CommandCode!=other.CommandCode)
			{return false;}

			// Nullable comparisons treat two nulls as equal and a null against any value as
			// different, so an absent byte or timeout differs from a present one.
			if (ProceedByte!=other.ProceedByte)
			{return false;}

			if (CommandString!=other.CommandString)
			{return false;}

			if (ConfirmByte!=other.ConfirmByte)
			{return false;}

			if (Timeout!=other.Timeout)
			{return false;}

			if (ResetCommand!=other.ResetCommand)
			{return false;}

			return true;
		}
	}
}

namespace EldaRix.EC3
{
	//----------------------------------------------------------------------
	// SCRIPT INTERFACE.

	[XmlRoot("Ec3ScriptInterface")]
	public class Ec3ScriptInterface : Ec3DocumentElement
	{
		[XmlElement("Tree")]
		public Ec3TreeNode ScriptTree;

		[XmlArray("Scripts")]
		[XmlArrayItem("Script")]
		public KeyedList<Ec3Script> Scripts;

		public override void PostRead(Ec3Document root)
		{
			m_root=root;
		}
	}

	//----------------------------------------------------------------------
	// SCRIPT OPERAND.

	public class Ec3ScriptOperand : Ec3DocumentElement
	{
		public override void PostRead(Ec3Document root)
		{
			m_root=root;
		}

		/// <summary>
		/// The operand kind and its text; the text is kept as written and not converted here.
		/// </summary>
		[XmlAttribute("type")]
		public Ec3ScriptOperandType OperandType;

		[XmlAttribute("value")]
		public string Value;
	}

	//----------------------------------------------------------------------
	// SCRIPT INSTRUCTION.

	public class Ec3ScriptInstruction : Ec3DocumentElement
	{
		public override void PostRead(Ec3Document root)
		{
			m_root=root;
		}

		/// <summary>
		/// The operation is free text with an ordered operand list, and nothing in these classes
		/// checks either.
		/// </summary>
		[XmlAttribute("operation")]
		public string Operation;

		[XmlArray("Operands")]
		[XmlArrayItem("Operand")]
		public SerializableLinkedList<Ec3ScriptOperand> Operands;
	}

	//----------------------------------------------------------------------
	// SCRIPT BUILDING BLOCK.

	public class Ec3Script : Ec3DocumentNamedElement
	{
		public Ec3Script() {}

		/// <summary>
		/// The keyed constructor creates an empty instruction list, while the parameterless one
		/// used by the serializer leaves Instructions for the XML to supply.
		/// </summary>
		public Ec3Script(Ec3Document root, string key) : base(root,key) 
		{
			Instructions=new SerializableLinkedList<Ec3ScriptInstruction>();
		}

		public override void PostRead(Ec3Document root)
		{
			m_root=root;
		}

		[XmlArray("Instructions")]
		[XmlArrayItem("Instruction")]
		public SerializableLinkedList<Ec3ScriptInstruction> Instructions;
	}
}

namespace EldaRix.EC3
{
	//----------------------------------------------------------------------
	// DEFAULT DATA INTERFACE.

	[XmlRoot("Ec3DefaultDataInterface")]
	public class Ec3DefaultDataInterface : Ec3DocumentElement
	{
		public override void PostRead(Ec3Document root)
		{
			m_root=root;
		}

		[XmlElement("Tree")]
		public Ec3TreeNode ScriptTree;

		/// <summary>
		/// Default data sets kept in a keyed list; each set carries its own key.
		/// </summary>
		[XmlArrayItem("Set")]
		[XmlArray("Sets")]
		public KeyedList<Ec3DefaultDataSet> Sets;
	}

	//----------------------------------------------------------------------
	// DEFAULT DATA SET.

	public class Ec3DefaultDataSet : Ec3DocumentElement, IStringKeyedObject
	{
		public override void PostRead(Ec3Document root)
		{
			m_root=root;
		}

		[XmlElement("Identity")]
		public Ec3Identity Identity;

		[XmlIgnore]
		protected string m_key;

		/// <summary>
		/// Same key-change rule as the other keyed elements: KeyChanged fires with the old key only
		/// on a real change.
		/// </summary>
		public string Key
		{
			get
			{
				return m_key;
			}
			set
			{
				string oldkey=m_key;
				m_key=value;

				if ((oldkey!=m_key)&&(KeyChanged!=null))
				{
					KeyChanged(oldkey);
				}
			} // set
		}

		public event IStringKeyedObjectKeyChangeHandler KeyChanged;

		[XmlArray("Items")]
		[XmlArrayItem("Item")]
		public SerializableLinkedList<Ec3ConstantItem> Items;
	}
}
