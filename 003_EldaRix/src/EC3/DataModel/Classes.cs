/*
 * Builds the live data model behind configured user items. Each class wraps a definition object
 * and creates ECUDataBinding children for the values it reads from the virtual ECU. Load and save
 * requests fan out from a node to its bindings and child axes, and each returns whether any child
 * reported busy. OnUpdate calls travel upward from ranges, axes and conditions to the owning
 * UserItemModel. Axis classes turn raw cells into display cells by scaling, unit conversion,
 * state-map lookup or radix and character rendering, and cache one graph scale per formatter
 * object until a range update clears it. CalculatedItem gathers bindings to its sources, while
 * ConstantItem serves values held in its definition as a flat three-dimensional array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Concurrent;
using System.Data;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Presentation;

using EldaRix.VirtualECUManagement;
using EldaRix.Data;

namespace EldaRix.EC3.DataModel
{
    /// <summary>
    /// Binds a trigger value, plus an optional alternate source and alternate axes, for one user
    /// item; its triggered state follows the trigger binding and each change is pushed to the
    /// parent item.
    /// </summary>
    public class UserItemCondition : ECUDataNode
    {
        public    UserItemModel                 Parent                  { get; protected set; }
        public    Ec3UserItemCondition          Definition              { get; protected set; }
        /// <summary>
        /// Starts false and changes only in OnUpdate, and only when the trigger cell actually holds
        /// data.
        /// </summary>
        public    bool                          IsTriggered             { get; protected set; }

        public    ECUDataBinding         Trigger                 { get; protected set; }
        public    Ec3Identity            AlternateIdentity       { get; protected set; }
        public    ECUDataBinding         AlternateSource         { get; protected set; }
        /// <summary>
        /// The alternate axes are built with the owning user item as their parent, not this
        /// condition, so their own updates go straight to that item.
        /// </summary>
        public    UserItemRealAxis              AlternateOutputAxis     { get; protected set; }
        public    UserItemTableAxis             AlternateFirstInputAxis { get; protected set; }
        public    UserItemTableAxis             AlternateSecondInputAxis{ get; protected set; }
        public    UserItemTableAxis             AlternateThirdInputAxis { get; protected set; }

        /// <summary>
        /// Throws on a missing parent or definition; build() runs last because it reads Parent and
        /// Definition as well as the Owner and CopyIndex set by the base constructor.
        /// </summary>
        public UserItemCondition(VirtualECU owner, int copyindex, UserItemModel parent,  Ec3UserItemCondition definition)
            : base(owner, copyindex)
        {
            if (parent == null || definition == null)
                throw new Exception("UserItemCondition() - Will null parent user item or definition.");

            Parent       = parent;
            Definition   = definition;
            IsTriggered  = false;

            build();
        }

        /// <summary>
        /// The trigger binding is always created, while each alternate part exists only when its
        /// definition is present and stays null otherwise, which is why the load and save requests
        /// test each one before calling it.
        /// </summary>
        protected void build()
        {
            Trigger = new ECUDataBinding(Owner, this, Definition.Trigger, CopyIndex);
            
            if (Definition.Source != null)
                AlternateSource = new ECUDataBinding(Owner, this, Definition.Source, CopyIndex);

            if (Definition.OutputAxis != null)
                AlternateOutputAxis = new UserItemRealAxis(Owner, CopyIndex, Parent, Definition.OutputAxis);

            if (Definition.FirstInputAxis != null)
                AlternateFirstInputAxis = new UserItemTableAxis(Owner, CopyIndex, Parent, Definition.FirstInputAxis);

            if (Definition.SecondInputAxis != null)
                AlternateSecondInputAxis = new UserItemTableAxis(Owner, CopyIndex, Parent, Definition.SecondInputAxis);

            if (Definition.ThirdInputAxis != null)
                AlternateThirdInputAxis = new UserItemTableAxis(Owner, CopyIndex, Parent, Definition.ThirdInputAxis);
        }

        public override bool RequestToLoad()
        {
            Boolean busy = false;

            LoadPending = true;

            // busy starts from the trigger's result and each optional child ORs in its own;
            // because |= evaluates its right side every time, every child gets the request even
            // after an earlier one has reported busy.
            busy  = Trigger.RequestToLoad();

            if (AlternateSource != null)
                busy |= AlternateSource.RequestToLoad();

            if (AlternateOutputAxis != null)
                busy |= AlternateOutputAxis.RequestToLoad();

            if (AlternateFirstInputAxis != null)
                busy |= AlternateFirstInputAxis.RequestToLoad();

            if (AlternateSecondInputAxis != null)
                busy |= AlternateSecondInputAxis.RequestToLoad();

            if (AlternateThirdInputAxis != null)
                busy |= AlternateThirdInputAxis.RequestToLoad();

            return busy;
        }

        /// <summary>
        /// Marks this node as waiting for a save and then asks the trigger and every alternate part
        /// that exists; the result is true when at least one of them reported busy.
        /// </summary>
        public override bool RequestToSave()
        {
            Boolean busy = false;
            SavePending = true;

            busy |= Trigger.RequestToSave();
            
            if (AlternateSource != null)
                 busy |= AlternateSource.RequestToSave();

            if (AlternateOutputAxis != null)
                busy |= AlternateOutputAxis.RequestToSave();

            if (AlternateFirstInputAxis != null)
                busy |= AlternateFirstInputAxis.RequestToSave();

            if (AlternateSecondInputAxis != null)
                busy |= AlternateSecondInputAxis.RequestToSave();

            if (AlternateThirdInputAxis != null)
                busy |= AlternateThirdInputAxis.RequestToSave();

            return busy;
        }

        /// <summary>
        /// base.OnUpdate runs first, then the trigger cell is read to refresh IsTriggered.
        /// </summary>
        public override void OnUpdate(DateTime updatetime)
        {
            base.OnUpdate(updatetime);

            Boolean oldstate = this.IsTriggered;
            ECURawDataCell cell = Trigger.GetCell();

            // A trigger cell with no data leaves the previous IsTriggered in place, so a missing
            // read never flips the state.
            if (ECURawDataCell.ContainsData(cell)) 
                IsTriggered = cell.AsBoolean;

            // The parent is told only on a change, for example false to true, not on every update
            // of the trigger.
            if (IsTriggered != oldstate)
                Parent.OnUpdate(updatetime);
        }

        
    }

    /// <summary>
    /// Holds optional lower and upper bound bindings for one range of an axis; a change in either
    /// bound invalidates the axis's cached scale.
    /// </summary>
    public class UserItemAxisRange : ECUDataNode
    {
        public    UserItemAxisBase    Parent          { get; protected set; }
        public    Ec3AxisRange           Definition  { get; protected set; }
        public    ECUDataBinding  LowerBound      { get; protected set; }
        public    ECUDataBinding  UpperBound      { get; protected set; }

        /// <summary>
        /// With a null parent or definition the constructor returns early: Parent, Definition and
        /// both bounds stay null and build() is not run.
        /// </summary>
        public UserItemAxisRange(VirtualECU owner, int copyindex, UserItemAxisBase parent, Ec3AxisRange definition)
            : base(owner, copyindex)
        {
            if (parent == null || definition == null)
                return;

            Parent     = parent;
            Definition = definition;
            
            build();
        }

        /// <summary>
        /// Each bound is optional, so either binding may stay null.
        /// </summary>
        protected void build()
        {
            if (Definition.LowerBound != null)
                LowerBound = new ECUDataBinding(Owner, this, Definition.LowerBound, CopyIndex);

            if (Definition.UpperBound != null)
                UpperBound = new ECUDataBinding(Owner, this, Definition.UpperBound, CopyIndex);
        }

        /// <summary>
        /// Only the bounds that exist are asked to load; a range with neither bound returns false.
        /// </summary>
        public override bool RequestToLoad()
        {
            Boolean busy = false;
            LoadPending = true;

            if (LowerBound != null)
                busy |= LowerBound.RequestToLoad();

            if (UpperBound != null)
                busy |= UpperBound.RequestToLoad();

            return busy;
        }

        public override void OnUpdate(DateTime updatetime)
        {
            base.OnUpdate(updatetime);

            // Clearing the parent's cached scale before updating it makes the next
            // GetCurrentScaling recompute the graph limits from the changed bound values.
            Parent.ClearCurrentScaling();
            Parent.OnUpdate(updatetime);
        }
    }

    /// <summary>
    /// Common part of real and table axes: owns the axis ranges and converts raw ECU cells into
    /// scaled, unit-converted or state-mapped display values using the axis definition.
    /// </summary>
    public abstract class UserItemAxisBase : ECUDataNode
    {
        /// <summary>
        /// Cache for GetCurrentScaling, valid only while m_lastscaleformatter is the very same
        /// formatter object that produced it.
        /// </summary>
        protected ECUDataCellScale  m_currentscaling;
        protected ECUDataFormatter  m_lastscaleformatter;

        public    UserItemModel          Parent                  { get; protected set; }
        public    Ec3AxisBase         Definition              { get; protected set; }
        public    UserItemAxisRange   DefaultRange            { get; protected set; }
        public    LinkedList<UserItemAxisRange>   Ranges       { get; protected set; }
        
        /// <summary>
        /// Builds a fresh formatter on every get, carrying the scaling's standard unit and decimal
        /// places when scaling is defined. Because each call returns a new object, a formatter made
        /// here never passes the reference check in GetCurrentScaling.
        /// </summary>
        public    ECUDataFormatter    DefaultFormatter 
        {
            get
            {
                ECUDataFormatter df;

                if (Definition.IsScalingDefined)
                {
                    df = new ECUDataFormatter(Definition.DefaultDataFormat, Definition.Scaling.Unit.StandardType);
                    df.DecimalPlaces = Definition.Scaling.DecimalPlaces;
                }
                else
                    df = new ECUDataFormatter(Definition.DefaultDataFormat);

                return df; 
            }
        }

        /// <summary>
        /// Throws on a missing parent or definition. build() is not called here; each derived
        /// constructor calls it after this body, so the override and the base ranges are built once
        /// with Definition already set.
        /// </summary>
        public  UserItemAxisBase(VirtualECU owner, int copyindex, UserItemModel parent, Ec3AxisBase definition)
            : base(owner, copyindex)
        {
            if (parent == null || definition == null)
                throw new Exception("UserItemAxisBase() - Must supply parent user item and definition.");

            // Owner is taken from the parent item, replacing whatever owner argument was passed to
            // the base constructor.
            Owner      = parent.Owner;
            Parent     = parent;
            Definition = definition;

            Ranges = new LinkedList<UserItemAxisRange>();
        }

        /// <summary>
        /// DefaultRange is optional; every entry in Definition.Ranges gets its own range node,
        /// appended in the same order.
        /// </summary>
        protected virtual void build()
        {
            if (Definition.DefaultRange != null)
                DefaultRange = new UserItemAxisRange(Owner, CopyIndex, this, Definition.DefaultRange);

            for (LinkedListNode<Ec3AxisRange> node = Definition.Ranges.First; node != null; node = node.Next)
                Ranges.AddLast(new UserItemAxisRange(Owner, CopyIndex, this, node.Value));
        }

        /// <summary>
        /// Sends the load request to the default range and then to each range in order; the result
        /// is the OR of their busy flags.
        /// </summary>
        public override bool RequestToLoad()
        {
            Boolean busy = false;
            LoadPending = true;

            if (DefaultRange != null)
                busy |= DefaultRange.RequestToLoad();

            for (LinkedListNode<UserItemAxisRange> node = Ranges.First; node != null; node = node.Next)
                busy |= node.Value.RequestToLoad();

            return busy;
        }

        /// <summary>
        /// Same fan-out as RequestToLoad, for saving.
        /// </summary>
        public override bool RequestToSave()
        {
            Boolean busy = false;
            SavePending = true;

            if (DefaultRange != null)
                busy |= DefaultRange.RequestToSave();

            for (LinkedListNode<UserItemAxisRange> node = Ranges.First; node != null; node = node.Next)
                busy |= node.Value.RequestToSave();

            return busy;
        }

        /// <summary>
        /// Converts a raw cell into a numeric cell in engineering units, without text. Integer raw
        /// values go through ScaleValue and real values through ReScaleValue; without scaling the
        /// value is copied as a double.
        /// </summary>
        public ECURawDataCell PreFormatCell(ECURawDataCell input)
        {
            ECURawDataCell output;
            Double         value;

            if (input == null)
                return null;

            // String cells cannot be scaled and give null, while an empty input gives an empty
            // cell rather than null.
            if (input.Format == ECURawDataCell.DataFormat.String)
                return null;

            if (input.Format == ECURawDataCell.DataFormat.None)
                return new ECURawDataCell();
 
            value = 0;

            if (Definition.IsScalingDefined)
            {
                if (input.IsIntegerType)
                    value = Definition.Scaling.ScaleValue(input.AsInteger);
                else
                    value = Definition.Scaling.ReScaleValue(input.AsDouble);
            }
            else
                value = input.AsDouble;

            output = new ECURawDataCell(value);

            // The state map is matched against the raw input, not the scaled value.
            if (Definition.StateMap != null)
            {
                if (input.IsIntegerType)
                    output.State = Definition.StateMap.Match(input.AsInteger);
                else
                    output.State = Definition.StateMap.Match(input.AsDouble);
            }
            
            return output;
        }

        /// <summary>
        /// Produces the display cell for one raw cell. String input gives null, and so does
        /// non-integer input to the ASCII and radix formats; an empty input gives a cell with value
        /// 0 and no text.
        /// </summary>
        public ECUDataCell FormatCell(ECURawDataCell input, ECUDataFormatter formatter)
        {
            int                           decimalplaces = 0;
            ECUDataCell                   output;
            
            output = null;

            if (input == null)
                return null;

            // With no formatter a new default one is used, built from the axis scaling.
            if (formatter == null)
                formatter = this.DefaultFormatter;

            if (input.Format == ECURawDataCell.DataFormat.String)
                return null;

            if (input.Format == ECURawDataCell.DataFormat.None)
                return new ECUDataCell(this, input, 0.0, null);
            
            switch (formatter.Format)
            {
                case Ec3DataFormat.Ascii:
                case Ec3DataFormat.ReverseAscii:

                    // Character rendering needs an integer bit pattern, so real values are
                    // refused.
                    if (input.IsIntegerType == false)
                        return null;

                    // BitWidth / 8 is passed as the byte count. getdatavalueasascii caps it at 8,
                    // so only the cell's own bytes are shown.
                    output = new ECUDataCell(this, input, input.AsDouble, getdatavalueasascii(input.AsInteger, input.BitWidth / 8, formatter.Format == Ec3DataFormat.ReverseAscii));
                   
                    break;

                case Ec3DataFormat.Decimal:
                case Ec3DataFormat.Binary:
                case Ec3DataFormat.Hexadecimal:
                case Ec3DataFormat.Octal:
                    
                    if (input.IsIntegerType == false)
                        return null;
                    
                    // Chooses the radix for getdatavalueasbase from the display format.
                    int frombase;

                    switch (formatter.Format)
                    {
                        case Ec3DataFormat.Binary:
                           
                            frombase = 2;
                            break;

                        case Ec3DataFormat.Hexadecimal:
                           
                            frombase = 16;
                            break;

                        case Ec3DataFormat.Octal:
                           
                            frombase = 8;
                            break;

                        case Ec3DataFormat.Decimal:
                        default:
                         
                            frombase = 10;
                            break;
                    }

                    // Pads to the input's byte width, so a 4-byte cell in hex becomes 8 digits.
                    // The divide by 8 treats BitWidth as a bit count, as the ASCII branch
                    // above does.
                    output = new ECUDataCell(this, input, input.AsDouble, getdatavalueasbase(input.AsInteger, input.BitWidth / 8, frombase, true));                
                    break;

                // Scaled applies the axis scaling but not the state map, Text applies the state
                // map to the unscaled value, and any other format that reaches this branch applies
                // both.
                case Ec3DataFormat.Scaled:
                case Ec3DataFormat.Text:
                default:
                {
                    String                    text;
                    double                    value;
                    Ec3StateMapping           map;
                    UnitDictionary.StandardUnits unitused;
                    String                    unitsymbol;

                    // Values kept when no scaling applies: the raw integer as text and the raw
                    // double as value, with decimalplaces left at 0.
                    text  = input.AsInteger.ToString();
                    value = input.AsDouble;

                    if (formatter.Format != Ec3DataFormat.Text && Definition.IsScalingDefined)
                    {
                        // For NaN or infinity scaledata still sets text to a symbol, and that
                        // symbol becomes the cell text.
                        if (input.IsIntegerType)
                            scaledata(input.AsInteger, 0.0, true, formatter.DecimalPlaces, formatter.StandardUnit, out value, out text, out unitused, out decimalplaces);
                        else
                            scaledata(0, input.AsDouble, false, formatter.DecimalPlaces, formatter.StandardUnit, out value, out text, out unitused, out decimalplaces);

                        if (Definition.Scaling.Unit.IsCustom || (Definition.Scaling.Unit.IsStandard && formatter.StandardUnit == unitused))
                            unitsymbol = Definition.Scaling.Unit.Symbol;
                        else
                            unitsymbol = UnitDictionary.UnitSymbols[(int)unitused];
                    }

                    // Reset so that a Scaled format, or an axis without a state map, leaves the
                    // cell without a state.
                    map = null;
                    
                    if (formatter.Format != Ec3DataFormat.Scaled && Definition.IsStateMapDefined)
                    {
                        if (input.IsIntegerType)
                        {
                            map = Definition.StateMap.Match(input.AsInteger);
                        }
                        else
                        {
                            map = Definition.StateMap.Match(input.AsDouble);
                        }

                        // A matched mapping's title replaces any numeric text; with no match the
                        // numeric text stays.
                        if (map != null)
                        {
                            text = map.Identity.Title;
                        }
                    }

                    output = new ECUDataCell(this, input, value, text);
                    output.DecimalPlaces = decimalplaces;
                    
                    // State and colours are copied only when a mapping matched.
                    if (map != null)
                    {
                        output.State            = map;
                        output.HighlightColour  = map.HighlightColour;
                        output.SecondaryColour  = map.SecondaryColour;
                    }

                    break;
                }
            }

            return output;
        }

        /// <summary>
        /// Turns one raw value into a scaled value and its text, converting to the requested unit
        /// when needed. Returns false, with text set to a symbol, when the result is NaN or
        /// infinite; otherwise the text is the value formatted to dp places.
        /// </summary>
        protected Boolean scaledata(long intdata, double dbldata, bool isint, int? decimalplaces, UnitDictionary.StandardUnits unit, out double  value, out String text, out UnitDictionary.StandardUnits unitused, out int dp)
        {
            dp = 0;

            // Decimal places start from the scaling's fixed count or, when that is unset, its
            // maximum.
            if (Definition.Scaling.DecimalPlaces != null)
                dp = Definition.Scaling.DecimalPlaces.Value;
            else
                dp = Definition.Scaling.MaximumDecimalPlaces;

            if (isint)
                value = Definition.Scaling.ScaleValue(intdata);
            else
                value = Definition.Scaling.ReScaleValue(dbldata);

            unitused = unit;

            // Converts only when the scaling uses a standard unit, the requested unit differs from
            // it and a unit was actually requested; None keeps the scaling's own unit.
            // Incompatible units throw instead of returning an unconverted value.
            if (Definition.Scaling.Unit.UnitType == Ec3ScalingUnitType.Standard &&
                Definition.Scaling.Unit.StandardType != unit &&
                unit != EldaRix.Data.UnitDictionary.StandardUnits.None)
            {
                if (EldaRix.Data.UnitDictionary.AreUnitsCompatible(Definition.Scaling.Unit.StandardType, unit))
                {
                    double converted;

                    EldaRix.Data.UnitDictionary.Convert(Definition.Scaling.Unit.StandardType, value, unit, out converted);
                    value = converted;

                    dp = EldaRix.Data.UnitDictionary.AdjustDecimalPlaces(Definition.Scaling.Unit.StandardType, unit, (byte)dp);
                }
                else
                    throw new Exception("UnitItemAxisBase.scaledata() - Attempt to scale data with incompatiable units.");
            }

            // A non-null caller value replaces the decimal places worked out above, including any
            // unit adjustment.
            if (decimalplaces != null)
                dp = decimalplaces.Value;

            // NaN and infinities skip number formatting, so text never holds a formatted NaN.
            if (Double.IsNaN(value) || Double.IsInfinity(value))
            {
                if (Double.IsNaN(value))
                    text = "NaN";
                else if (Double.IsPositiveInfinity(value))
                    text = "∞";
                else
                    text = "-∞";
                
                return false;
            }

            text = EldaRix.StringUtility.FormatDouble(value, dp);

            return true;
        }

        /// <summary>
        /// Shows bytes of a 64-bit value as characters, with bytes below 32 shown as '.'. Negative
        /// nbytes gives null and counts above 8 are capped at 8.
        /// </summary>
        protected String getdatavalueasascii(long data, int nbytes, bool reverse)
        {
            if (nbytes < 0)
                return null;

            if (nbytes > 8)
                nbytes = 8;

            // After the optional reverse the array is least-significant byte first when reverse is
            // false and most-significant first when true, on either machine byte order.
            Byte [] array = BitConverter.GetBytes(data);

            if (!BitConverter.IsLittleEndian && reverse == false || BitConverter.IsLittleEndian && reverse == true)
                Array.Reverse(array);

            StringBuilder sb = new StringBuilder();

            // Both start offsets pick the nbytes most significant bytes, and reverse only changes
            // their order; for example with nbytes 8 and data 0x4142, false gives "BA......" and
            // true gives "......AB".
            int start = reverse ? 0 : 8 - nbytes;

            for (int i = 0; i < nbytes; i++)
            {
                if (array[start + i] < 32)
                    sb.Append('.');
                else
                    sb.Append((char)array[start + i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Renders data in base 2, 8, 10 or 16, upper-cased, optionally zero-padded to the digits
        /// nbytes bytes need in that base: 8 per byte in binary, 3 in octal, 2 in hex. Any other
        /// base, or any exception from the conversion, yields null.
        /// </summary>
        protected String getdatavalueasbase(long data, int nbytes, int tobase, bool pad)
        {
            String output;

            try
            {
                output = Convert.ToString(data, tobase);

                if (pad == true)
                { 
                    int npad;

                    switch (tobase)
                    {
                        case  2: npad = nbytes * 8; break;
                        case  8: npad = nbytes * 3; break;
                        case 16: npad = nbytes * 2; break;
                        // Decimal uses 5 digits per byte pair plus 3 for an odd byte, so 1 byte
                        // pads to 3 digits, 2 to 5, 3 to 8 and 4 to 10.
                        case 10: npad = (nbytes / 2) * 5 + (nbytes % 2) * 3; break;
                        default: throw new Exception();
                    }

                    // A negative decimal keeps its sign ahead of the padding, so -5 with 1 byte
                    // becomes -005. In the other bases Convert.ToString gives negatives as
                    // two's-complement digits with no sign, so plain left padding applies; PadLeft
                    // never shortens a longer string.
                    if (tobase == 10 && data < 0)
                        output = "-" + output.Substring(1).PadLeft(npad, '0');
                    else
                        output = output.PadLeft(npad, '0');
                }

                output = output.ToUpper();
            }
            catch
            {
                // Any failure, including the unsupported-base exception above, is reported as a
                // null string.
                output = null;
            }

            return output;
        }

        /// <summary>
        /// Returns the state-map match for an integer value, or null when the axis has no state
        /// map; the overload below does the same for a real value.
        /// </summary>
        protected Ec3StateMapping gettextmapping(long data)
        {
            if (Definition.StateMap == null)
                return null;

            return Definition.StateMap.Match(data);
        }

        protected Ec3StateMapping gettextmapping(double data)
        {
            if (Definition.StateMap == null)
                return null;

            return Definition.StateMap.Match(data);
        }

        /// <summary>
        /// Builds the value range, graph range, unit symbol and decimal places for this axis as
        /// shown through formatter, then caches the result.
        /// </summary>
        public virtual ECUDataCellScale GetCurrentScaling(ECUDataFormatter formatter)
        {
            Double                      min;
            Double                      max;
            ECUDataCellScale   scaling;
            System.Nullable<Double>     limit;
            
            if (formatter == null)
                formatter = this.DefaultFormatter;

            // A cached scale is reused only when the same formatter object is passed again and the
            // cache has not been cleared since.
            if (Object.ReferenceEquals(formatter, m_lastscaleformatter) == true)
            {
                if (m_currentscaling != null)
                    return m_currentscaling;
            }

            scaling = new ECUDataCellScale();
            scaling.DecimalPlaces = 0;

            if (Definition.IsScalingDefined)
            {
                if (Definition.Scaling.DecimalPlaces != null)
                    scaling.DecimalPlaces = Definition.Scaling.DecimalPlaces.Value;
                else
                    scaling.DecimalPlaces = Definition.Scaling.MaximumDecimalPlaces;
            }

            // For a non-virtual item the range comes from its data item's decimal minimum and
            // maximum, passed through ScaleValue when scaling is defined.
            if (Parent.Definition.IsVirtual == false)
            {
                scaling.IsVirtual       = false;

                scaling.DecimalMinimum  = Parent.Definition.DataItem.DecimalMinimum;
                scaling.DecimalMaximum  = Parent.Definition.DataItem.DecimalMaximum;

                if (Definition.IsScalingDefined == false)
                {
                    scaling.UnitSymbol = null;
                    scaling.Minimum    = Parent.Definition.DataItem.DecimalMinimum;
                    scaling.Maximum    = Parent.Definition.DataItem.DecimalMaximum;
                }
                else
                {
                    scaling.UnitSymbol   = Definition.Scaling.Unit.Symbol;
                    scaling.Minimum      = Definition.Scaling.ScaleValue(scaling.DecimalMinimum);
                    scaling.Maximum      = Definition.Scaling.ScaleValue(scaling.DecimalMaximum);

                    // When the formatter asks for a different standard unit, both ends of the
                    // range are converted, the symbol is taken from the unit table and the decimal
                    // places are adjusted; incompatible units throw.
                    if (Definition.Scaling.Unit.IsStandard && formatter.StandardUnit != Definition.Scaling.Unit.StandardType)
                    {
                        if (UnitDictionary.AreUnitsCompatible(Definition.Scaling.Unit.StandardType, formatter.StandardUnit) == false)
                            throw new Exception("UserItemAxisBase.GetCurrentScaling() - Attempt to rescale with incompatiable units.");

                        UnitDictionary.Convert(Definition.Scaling.Unit.StandardType, scaling.Minimum, formatter.StandardUnit, out min);
                        UnitDictionary.Convert(Definition.Scaling.Unit.StandardType, scaling.Maximum, formatter.StandardUnit, out max);

                        scaling.Minimum = min;
                        scaling.Maximum = max;
                        scaling.UnitSymbol = UnitDictionary.UnitSymbols[(int)formatter.StandardUnit];
                        scaling.DecimalPlaces = UnitDictionary.AdjustDecimalPlaces(Definition.Scaling.Unit.StandardType, formatter.StandardUnit, (byte)scaling.DecimalPlaces);
                    }
                }
            }
            else
            {
                // For a virtual item only the unit symbol is set here; Minimum and Maximum keep
                // the values a new ECUDataCellScale starts with.
                scaling.UnitSymbol = Definition.IsScalingDefined ? Definition.Scaling.Unit.Symbol : null;

                if (Definition.IsScalingDefined && Definition.Scaling.Unit.IsStandard && formatter.StandardUnit != Definition.Scaling.Unit.StandardType)
                {
                    scaling.UnitSymbol = UnitDictionary.UnitSymbols[(int)formatter.StandardUnit];
                }
            }

            // Graph limits start at the value range. The default range's bounds then replace them,
            // and the formatter's custom limits replace those, so the formatter wins when both are
            // set.
            scaling.GraphMinimum = scaling.Minimum;
            scaling.GraphMaximum = scaling.Maximum;

            // Set any graph limits defined on the axis or in the formatter.

            if (DefaultRange != null)
            {
                if (DefaultRange.LowerBound != null)
                {
                    // A bound whose source has no value leaves the earlier graph limit in place.
                    limit = DefaultRange.LowerBound.GetSourceValue(formatter);

                    if (limit != null)
                    {
                        scaling.GraphMinimum = limit.Value;

                        if (Definition.IsScalingDefined && Definition.Scaling.Unit.IsStandard && formatter.StandardUnit != Definition.Scaling.Unit.StandardType)
                        {
                            // The scaled graph limits are defined for the standard unit of the variable.

                            UnitDictionary.Convert(Definition.Scaling.Unit.StandardType, limit.Value, formatter.StandardUnit, out min);
                            scaling.GraphMinimum = min;
                        }
                    }
                }

                if (DefaultRange.UpperBound != null)
                {
                    limit = DefaultRange.UpperBound.GetSourceValue(formatter);

                    if (limit != null)
                    {
                        scaling.GraphMaximum = limit.Value;

                        if (Definition.IsScalingDefined && Definition.Scaling.Unit.IsStandard && formatter.StandardUnit != Definition.Scaling.Unit.StandardType)
                        {
                            // The scaled graph limits are defined for the standard unit of the variable.

                            UnitDictionary.Convert(Definition.Scaling.Unit.StandardType, limit.Value, formatter.StandardUnit, out min);
                            scaling.GraphMaximum = min;
                        }
                    }
                }
            }

            // The formatter's custom limits are given in the scaling's own standard unit and get
            // the same conversion as the range bounds.
            limit = formatter.CustomDefiningUnitGraphMinimum;

            if (limit != null)
            {
                scaling.GraphMinimum = formatter.CustomDefiningUnitGraphMinimum.Value;

                if (Definition.IsScalingDefined && Definition.Scaling.Unit.IsStandard && formatter.StandardUnit != Definition.Scaling.Unit.StandardType)
                {
                    // The scaled graph limits are defined for the standard unit of the variable.

                    UnitDictionary.Convert(Definition.Scaling.Unit.StandardType, formatter.CustomDefiningUnitGraphMinimum.Value, formatter.StandardUnit, out min);
                    scaling.GraphMinimum = min;
                }
            }

            limit = formatter.CustomDefiningUnitGraphMaximum;

            if (limit != null)
            {
                scaling.GraphMaximum = formatter.CustomDefiningUnitGraphMaximum.Value;

                // The scaled graph limits are defined for the standard unit of the variable.

                if (Definition.IsScalingDefined && Definition.Scaling.Unit.IsStandard && formatter.StandardUnit != Definition.Scaling.Unit.StandardType)
                {
                    UnitDictionary.Convert(Definition.Scaling.Unit.StandardType, formatter.CustomDefiningUnitGraphMaximum.Value, formatter.StandardUnit, out max);
                    scaling.GraphMaximum = max;
                }
            }

            // Cached against this formatter object until ClearCurrentScaling runs or a different
            // formatter object is passed.
            m_currentscaling = scaling;
            m_lastscaleformatter = formatter;

            return scaling;
        }

        /// <summary>
        /// Called from a range's OnUpdate, so the next GetCurrentScaling rebuilds from the current
        /// bound values.
        /// </summary>
        public void ClearCurrentScaling()
        {
            m_currentscaling = null;
            m_lastscaleformatter = null;
        }
    }

    /// <summary>
    /// An axis whose extra bindings are a target variable and a trimmed target variable, both
    /// optional.
    /// </summary>
    public class UserItemRealAxis : UserItemAxisBase
    {
        public    Ec3RealAxis         AxisDefinition               { get { return Definition as Ec3RealAxis; } }
        public    ECUDataBinding      TargetVariable               { get; protected set; }
        public    ECUDataBinding      TargetTrimmedVariable        { get; protected set; }

        /// <summary>
        /// build() runs here, after the base constructor has set Parent, Definition and an empty
        /// Ranges list.
        /// </summary>
        public UserItemRealAxis(VirtualECU owner, int copyindex, UserItemModel parent, Ec3RealAxis definition)
            : base(owner, copyindex, parent, definition)
        {
            build();
        }

        /// <summary>
        /// Ranges are built by base.build() before the target bindings are added.
        /// </summary>
        protected override void build()
        {
            base.build();

            if (AxisDefinition.TargetVariable != null)
                TargetVariable = new ECUDataBinding(Owner, this, AxisDefinition.TargetVariable, CopyIndex);

            if (AxisDefinition.TargetTrimmedVariable != null)
                TargetTrimmedVariable = new ECUDataBinding(Owner, this, AxisDefinition.TargetTrimmedVariable, CopyIndex);
        }

        /// <summary>
        /// Asks the ranges through base.RequestToLoad and then each target binding that exists; any
        /// busy child makes the result true.
        /// </summary>
        public override bool RequestToLoad()
        {
            Boolean busy = false;
            LoadPending = true;

            busy |= base.RequestToLoad();

            if (TargetVariable != null)
                busy |= TargetVariable.RequestToLoad();

            if (TargetTrimmedVariable != null)
                busy |= TargetTrimmedVariable.RequestToLoad();

            return busy;
        }

        public override bool RequestToSave()
        {
            Boolean busy = false;
            SavePending = true;

            busy |= base.RequestToSave();

            if (TargetVariable != null)
                busy |= TargetVariable.RequestToSave();

            if (TargetTrimmedVariable != null)
                busy |= TargetTrimmedVariable.RequestToSave();

            return busy;
        }

        /// <summary>
        /// Every update of this axis is forwarded to the owning user item.
        /// </summary>
        public override void OnUpdate(DateTime updatetime)
        {
            base.OnUpdate(updatetime);

            Parent.OnUpdate(updatetime);
        }

        /// <summary>
        /// Uses the base computation unchanged, including its cache.
        /// </summary>
        public override ECUDataCellScale GetCurrentScaling(ECUDataFormatter formatter)
        {
            return base.GetCurrentScaling(formatter);
        }
    }

    /// <summary>
    /// An axis that also binds an index map and an index variable, both optional.
    /// </summary>
    public class UserItemTableAxis : UserItemAxisBase
    {
        public    Ec3TableAxis            AxisDefinition              { get { return Definition as Ec3TableAxis; } }
        public    ECUDataBinding   SourceAxisIndexMap          { get; protected set; }
        public    ECUDataBinding   SourceAxisIndexVariable     { get; protected set; }

        /// <summary>
        /// build() runs here, after the base constructor has set Parent, Definition and Ranges.
        /// </summary>
        public UserItemTableAxis(VirtualECU owner, int copyindex, UserItemModel parent, Ec3TableAxis definition)
            : base(owner, copyindex, parent, definition)
        {
            build();
        }

        /// <summary>
        /// Ranges come first through base.build(), then the two optional index bindings.
        /// </summary>
        protected override void build()
        {
            base.build();

            if (AxisDefinition.SourceAxisIndexMap != null)
                SourceAxisIndexMap = new ECUDataBinding(Owner, this, AxisDefinition.SourceAxisIndexMap, CopyIndex);

            if (AxisDefinition.SourceAxisIndexVariable != null)
                SourceAxisIndexVariable = new ECUDataBinding(Owner, this, AxisDefinition.SourceAxisIndexVariable, CopyIndex);
        }

        /// <summary>
        /// Asks the ranges, then each index binding that exists; the result is the OR of every busy
        /// flag.
        /// </summary>
        public override bool RequestToLoad()
        {
            Boolean busy = false;
            LoadPending = true;

            busy |= base.RequestToLoad();

            if (SourceAxisIndexMap != null)
                busy |= SourceAxisIndexMap.RequestToLoad();

            if (SourceAxisIndexVariable != null)
                busy |= SourceAxisIndexVariable.RequestToLoad();

            return busy;
        }

        public override bool RequestToSave()
        {
            Boolean busy = false;
            SavePending = true;

            busy |= base.RequestToSave();

            if (SourceAxisIndexMap != null)
                busy |= SourceAxisIndexMap.RequestToSave();

            if (SourceAxisIndexVariable != null)
                busy |= SourceAxisIndexVariable.RequestToSave();

            return busy;
        }

        /// <summary>
        /// Every update of this axis is forwarded to the owning user item.
        /// </summary>
        public override void OnUpdate(DateTime updatetime)
        {
            base.OnUpdate(updatetime);

            Parent.OnUpdate(updatetime);
        }

        /// <summary>
        /// Table axes report no scale: this always returns null and never fills the cache.
        /// </summary>
        public override ECUDataCellScale GetCurrentScaling(ECUDataFormatter formatter)
        { 
            return null;
        }
    }

    /////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// 
    /// CALCULATED ITEM
    /// 
    /////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// 
    public class CalculatedItem : BindableECUDataProvider
    {
        /// <summary>
        /// Stored in the base's binding-source field; reading it returns null if that field holds
        /// an object of another type.
        /// </summary>
        public        Ec3VirtualItem               Definition      { get { return m_bindingsourcedefinition as Ec3VirtualItem; }  protected set { m_bindingsourcedefinition = value; } }
        public        LinkedList<ECUDataBinding>   Sources         { get;  protected set; }

        /// <summary>
        /// True only when there is at least one source and every source binding is initialized.
        /// </summary>
        public override bool IsInitialized
        {
            get
            {
                // An item with no sources counts as not initialized.
                if (Sources.Count == 0)
                    return false;

                Boolean t = true;

                for (LinkedListNode<ECUDataBinding> node = Sources.First; node != null; node = node.Next)
                    t &= node.Value.IsInitialized;

                return t;
            }
        }

        /// <summary>
        /// Leaves Definition and Sources unset; members that walk Sources need the other
        /// constructor.
        /// </summary>
        public CalculatedItem()
        {
        }

        /// <summary>
        /// Sources is created empty here and then filled by build().
        /// </summary>
        public CalculatedItem(VirtualECU owner, Ec3VirtualItem definition, int copyindex)
            : base(owner, copyindex)
        {
            if (definition == null)
                throw new Exception("ECUDataProvider derived type - Attempt to construct with no definition.");

            Definition = definition;
            
            Sources = new LinkedList<ECUDataBinding>();

            build();
        }

        protected void build()
        {
            // One binding per source, in definition order, sharing this item's owner and copy
            // index.
            for (LinkedListNode<Ec3Binding> node = Definition.Sources.First; node != null; node = node.Next)
            {
                ECUDataBinding b = new ECUDataBinding(this.Owner, this, node.Value, CopyIndex);
                Sources.AddLast(b);
            }
        }

        /// <summary>
        /// Requests a load from every source binding; returns true if any reported busy.
        /// </summary>
        public override bool RequestToLoad()
        {
            Boolean busy = false;

            LoadPending = true;

            for (LinkedListNode<ECUDataBinding> node = Sources.First; node != null; node = node.Next)
                busy |= node.Value.RequestToLoad();
            
            return busy;
        }

        /// <summary>
        /// Requests a save from every source binding; returns true if any reported busy.
        /// </summary>
        public override bool RequestToSave()
        {
            Boolean busy = false;

            SavePending = true;

            for (LinkedListNode<ECUDataBinding> node = Sources.First; node != null; node = node.Next)
                busy |= node.Value.RequestToSave();
            
            return busy;
        }

        /// <summary>
        /// Clears only the source bindings, since this item keeps no data of its own here.
        /// </summary>
        public override void ClearData()
        {
            for (LinkedListNode<ECUDataBinding> node = Sources.First; node != null; node = node.Next)
                node.Value.ClearData();
        }
    }

    /// <summary>
    /// Adds no members and behaves exactly as CalculatedItem.
    /// </summary>
    public class Flag : CalculatedItem
    {
        public Flag() 
        {
        }

        public Flag(VirtualECU owner, Ec3VirtualItem definition, int copyindex)
            : base(owner, definition, copyindex)
        {
        }
    }

    /// <summary>
    /// Serves fixed values held in its definition; it always uses copy index 0 and has no bindings
    /// to load.
    /// </summary>
    public class ConstantItem : BindableECUDataProvider
    {
        public        Ec3ConstantItem        Definition      { get { return m_bindingsourcedefinition as Ec3ConstantItem; }  protected set { m_bindingsourcedefinition = value; } }

        /// <summary>
        /// Always initialized, because its values come straight from the definition.
        /// </summary>
        public override bool  IsInitialized
        {
            get
            {
                return true;
            }
        }

        public ConstantItem()
        {
        }

        /// <summary>
        /// Throws when no definition is given, as CalculatedItem does.
        /// </summary>
        public ConstantItem(VirtualECU owner, Ec3ConstantItem definition)
            : base(owner, 0)
        {
            if (definition == null)
                throw new Exception("ECUDataProvider derived type - Attempt to construct with no definition.");

            Definition = definition;
        
            build();
        }

        protected void build()
        {
        }

        /// <summary>
        /// Returns null for any coordinate outside Width by Height by Depth.
        /// </summary>
        public override ECURawDataCell GetCell(int x, int y, int z)
        {
            if (x < 0 || y < 0 || z < 0 || x >= Width || y >= Height || z >= Depth)
                return null;

            // A definition with no data type has no array to read, so every cell is null.
            if (Definition.DataType == Ec3BindingDataType.None)
                return null;

            int               index;
            ECURawDataCell    cell;

            // Flat index with x varying fastest, then y, then z; for example with Width 4 and
            // Height 3, cell (1, 2, 1) gives 1·12 + 2·4 + 1 = 21.
            index = z * (Width * Height) + y * Width + x;

            // The data type selects which array of the definition is read, and that array must
            // hold at least Width·Height·Depth entries for the index to stay in range.
            switch (Definition.DataType)
            {
                case Ec3BindingDataType.Boolean:

                    cell = new ECURawDataCell(Definition.BooleanData[index]);
                    break;

                case Ec3BindingDataType.Decimal:

                    cell = new ECURawDataCell(Definition.DecimalData[index]);
                    break;

                case Ec3BindingDataType.Real:

                    cell = new ECURawDataCell(Definition.DoubleData[index]);
                    break;

                // State keys and any unknown data type both read from StringData.
                case Ec3BindingDataType.StateKey:
                default:

                    cell = new ECURawDataCell(Definition.StringData[index]);
                    break;
            }

            return cell;
        }

        /// <summary>
        /// Nothing to clear: every GetCell reads its value afresh from the definition.
        /// </summary>
        public override void ClearData()
        {
           
        }
    }   
}
