using System;
using System.Collections.Generic;
using System.Globalization;

namespace EldaRix.EC3
{
    /// <summary>
    /// A binding between a data item in a packet and a user item from which it is accessed
    /// </summary>
    [System.Xml.Serialization.XmlRoot("Ec3Binding")]
    public class Ec3Binding : Ec3DocumentElement
    {
        protected string m_sourcekey;
        protected IEc3BindingSource m_source;
        
        /// <summary>
        /// This attribute is on a protected field, which XmlSerializer does not write. The source
        /// type round-trips only through the public SourceType property, which is serialized as an
        /// element.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("sourcetype")]
        protected Ec3BindingType m_sourcetype;
        protected Ec3BindingDataType m_datatype;
        protected string m_parentitemkey;
        protected string m_subitemkey;
        protected string m_variablename;

        [System.Xml.Serialization.XmlAttribute("source")]
        public string SourceKey
        {
            get { return m_sourcekey; }
            set { m_sourcekey = value; }
        }

        public Ec3BindingType SourceType
        {
            get { return m_sourcetype; }
            set { m_sourcetype = value; }
        }

        [System.Xml.Serialization.XmlAttribute("datatype")]
        public Ec3BindingDataType DataType
        {
            get { return m_datatype; }
            set { m_datatype = value; }
        }

        [System.Xml.Serialization.XmlAttribute("parent")]
        public string ParentItemKey
        {
            get { return m_parentitemkey; }
            set { m_parentitemkey = value; }
        }
        [System.Xml.Serialization.XmlAttribute("child")]
        public string SubItemKey
        {
            get { return m_subitemkey; }
            set { m_subitemkey = value; }
        }

        /// <summary>
        /// This property, if set, is a value that overrides the IsLive property
        /// derivation from the binding data binding type.
        /// </summary>

        [System.Xml.Serialization.XmlElement("IsLiveOverride")]
        public bool? IsLiveOverride { get; set; }

        /// <summary>
        /// Optionally limits the range of address space elements from which the source is drawn (for
        /// data item sources only).
        /// </summary>
        [System.Xml.Serialization.XmlElement("Range")]
        public Ec3BindingRange Range { get; set; }

        /// <summary>
        /// Gets or sets the beginning of address space sub-range of the source item. Not applicable to inline constant bindings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int? X1
        {
            get { if (this.Range == null) return null; return this.Range.X1; }
            set { if (Range == null) Range = new Ec3BindingRange(this.Root); Range.X1 = value; }
        }
        /// <summary>
        /// Gets or sets the beginning of address space sub-range of the source item. Not applicable to inline constant bindings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int? Y1
        {
            get { if (this.Range == null) return null; return this.Range.Y1; }
            set { if (Range == null) Range = new Ec3BindingRange(this.Root); Range.Y1 = value; }
        }
        /// <summary>
        /// Gets or sets the beginning of address space sub-range of the source item. Not applicable to inline constant bindings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int? Z1
        {
            get { if (this.Range == null) return null; return this.Range.Z1; }
            set { if (Range == null) Range = new Ec3BindingRange(this.Root); Range.Z1 = value; }
        }
        /// <summary>
        /// Gets or sets the end of address space sub-range of the source item. Not applicable to inline constant bindings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int? X2
        {
            get { if (this.Range == null) return null; return this.Range.X2; }
            set { if (Range == null) Range = new Ec3BindingRange(this.Root); Range.X2 = value; }
        }
        /// <summary>
        /// Gets or sets the end of address space sub-range of the source item. Not applicable to inline constant bindings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int? Y2
        {
            get { if (this.Range == null) return null; return this.Range.Y2; }
            set { if (Range == null) Range = new Ec3BindingRange(this.Root); Range.Y2 = value; }
        }
        /// <summary>
        /// Gets or sets the end of address space sub-range of the source item. Not applicable to inline constant bindings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int? Z2
        {
            get { if (this.Range == null) return null; return this.Range.Z2; }
            set { if (Range == null) Range = new Ec3BindingRange(this.Root); Range.Z2 = value; }
        }

        /// <summary>
        /// Gets or sets the variable name, if any, applicable to this binding (only used by scripts)
        /// </summary>
        [System.Xml.Serialization.XmlElement("VariableName")]
        public string VariableName
        {
            get { return m_variablename; }
            set { m_variablename = value; }
        }

        /// <summary>
        /// Gets or sets the source from which the bound data item is accessed
        /// </summary>

        [System.Xml.Serialization.XmlIgnore]
        public IEc3BindingSource Source
        {
            get { return m_source; }
            set
            {
                // Every previous key, type, range key and variable name is cleared first, so
                // switching the source kind leaves no stale parent or child key behind.
                // VariableName is cleared as well.
                init();

                m_source = value;

                // The keys recorded here are the ones PostRead uses to find the source again after
                // loading. Data items and bitfields need their address space key as the parent
                // key.
                if (m_source is Ec3DataItem)
                {
                    Ec3DataItem item = m_source as Ec3DataItem;
                    m_sourcekey = item.Key;
                    m_sourcetype = Ec3BindingType.DataItem;
                    m_parentitemkey = item.AddressSpace.Key;

                    m_datatype = Ec3BindingDataType.Decimal;
                }
                else if (m_source is Ec3Bitfield)
                {
                    Ec3Bitfield item = m_source as Ec3Bitfield;
                    m_sourcekey = item.DataItem.Key;
                    m_sourcetype = Ec3BindingType.Bitfield;
                    m_subitemkey = item.Key;
                    m_parentitemkey = item.DataItem.AddressSpace.Key;

                    // A single-bit field binds as Boolean, and a wider field binds as a decimal
                    // integer.
                    m_datatype = item.IsSingleBit ? Ec3BindingDataType.Boolean : Ec3BindingDataType.Decimal;
                }
                else if (m_source is Ec3UserItem)
                {
                    Ec3UserItem item = m_source as Ec3UserItem;
                    m_sourcekey = item.Key;
                    m_sourcetype = Ec3BindingType.UserItem;

                    m_datatype = Ec3BindingDataType.Real;
                }
                else if (m_source is Ec3VirtualItem)
                {
                    Ec3VirtualItem item = m_source as Ec3VirtualItem;
                    m_sourcekey = item.Key;
                    m_sourcetype = Ec3BindingType.VirtualItem;
                    m_datatype = Ec3BindingDataType.Real;
                }
                else if (m_source is Ec3ConstantItem)
                {
                    Ec3ConstantItem item = m_source as Ec3ConstantItem;
                    m_sourcekey = item.Key;
                    m_sourcetype = Ec3BindingType.ConstantItem;
                    m_datatype = item.DataType;
                }
                else throw new Exception("Ec3Binding() - Attempt to set source of binding with unsupported object type.");
            }
        }

        /// <summary>
        /// Gets or sets the source, which if not null is also inferred to indicate binding to a data item
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Ec3DataItem SourceDataItem
        {
            get
            {
                // A bitfield binding reports its owning data item, which lets callers treat
                // bitfield and data item sources alike.
                if (m_sourcetype == Ec3BindingType.Bitfield)
                {
                    return (m_source as Ec3Bitfield).DataItem;
                }
                else
                {
                    return m_source as Ec3DataItem;
                }
            }
            set { Source = value; }
        }

        /// <summary>
        /// Gets or sets the user item source, which if not null is also inferred to indicate binding from a user item
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Ec3UserItem SourceUserItem
        {
            get { return m_source as Ec3UserItem; }
            set { Source = value; }
        }

        /// <summary>
        /// Gets or sets the source, which if not null is also inferred to indicate binding to a bitfield
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Ec3Bitfield SourceBitfield
        {
            get { return m_source as Ec3Bitfield; }
            set { Source = value; }
        }

        /// <summary>
        /// Gets or sets the source, which if not null is also inferred to indicate binding to a virtual item
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Ec3VirtualItem SourceVirtualItem
        {
            get { return m_source as Ec3VirtualItem; }
            set { Source = value; }
        }

        /// <summary>
        /// Gets or sets the source, which if not null is also inferred to indicate binding to a constant item
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Ec3ConstantItem SourceConstantItem
        {
            get { return m_source as Ec3ConstantItem; }
            set { Source = value; }
        }

        /// <summary>
        /// Gets a value indicating whether or not the binding live, that is, the bound item can change in real
        /// time. If false, indicates binding is to an inline constant, a user setting, or a virtual item composed
        /// of these.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsLive
        {
            get
            {
                // An explicit override wins over the value derived from the source kind.
                if (IsLiveOverride != null) return IsLiveOverride.Value;

                switch (SourceType)
                {
                    case Ec3BindingType.DataItem:
                        if (SourceDataItem.AccessType != Ec3DataItemAccessType.Channel) return false;
                        return true;
                    case Ec3BindingType.Bitfield:
                        if (SourceBitfield.DataItem.AccessType != Ec3DataItemAccessType.Channel) return false;
                        return true;
                    case Ec3BindingType.UserItem:
                        return SourceUserItem.IsChannel;
                    case Ec3BindingType.VirtualItem:
                        return SourceVirtualItem.HasLiveSources;
                    // Inline constants, constant items and unset bindings are never live unless
                    // overridden.
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Simplifies setting up inline constant bindings to state keys
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string StateKeyConstant
        {
            get { return m_sourcekey; }
            set 
            {
                init();
                m_sourcetype = Ec3BindingType.InlineConstant;
                m_datatype = Ec3BindingDataType.StateKey;

                // State keys are stored in upper case, matching how IsKeyValid compares keys. A
                // null value throws here after init has already cleared the binding.
                m_sourcekey = value.ToUpper();
            }
        }

        /// <summary>
        /// Simplifies setting up inline double constant bindings
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public double DoubleConstant
        {
            // The getters parse the source key back from text. Calling one on a binding of another
            // kind, or with a non-numeric key, throws. Text written earlier with the current
            // culture (e.g. "1,5") still reads as it did.
            get
            {
                double value;
                if (double.TryParse(m_sourcekey, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    return value;
                return Convert.ToDouble(m_sourcekey);
            }
            set
            {
                init();
                m_sourcetype = Ec3BindingType.InlineConstant;
                m_datatype = Ec3BindingDataType.Real;

                // Stored with the invariant culture, so the text parses the same under any culture.
                m_sourcekey = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Sets up inline long constant bindings
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public long LongConstant
        {
            get { return Convert.ToInt64(m_sourcekey); }
            set
            {
                init();
                m_sourcetype = Ec3BindingType.InlineConstant;
                m_datatype = Ec3BindingDataType.Decimal;

                m_sourcekey = value.ToString();
            }
        }

        /// <summary>
        /// Sets up inline Boolean constant bindings
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool BooleanConstant
        {
            get { return Convert.ToBoolean(m_sourcekey); }
            set
            {
                init();
                m_sourcetype = Ec3BindingType.InlineConstant;
                m_datatype = Ec3BindingDataType.Boolean;

                m_sourcekey = value.ToString();
            }
        }

        /// <summary>
        /// Gets the width of the bound object, taking ranges into account. For inline constant bindings, value is always 1.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int Width
        {
            get
            {
                // Requires a resolved source for every non-inline kind. Called before PostRead,
                // this would throw on a null source.
                if (m_sourcetype == Ec3BindingType.InlineConstant) return 1;

                int w = m_source.Width;
                int xmin = (X1 == null) ? 0 : X1.Value;
                int xmax = (X2 == null) ? w - 1 : X2.Value;
                // An unset bound defaults to the full extent. For example, width 10 with only X1=3
                // gives 3..9, which is 7. With X1=2 and X2=5 it gives 4.
                return (xmax - xmin) + 1;
            }
        }

        /// <summary>
        /// Gets the height of the bound object, taking ranges into account. For inline constant bindings, value is always 1.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int Height
        {
            get
            {
                if (m_sourcetype == Ec3BindingType.InlineConstant) return 1;

                // Same rule as Width, applied to the Y bounds and the source's Height.
                int w = m_source.Height;
                int xmin = (Y1 == null) ? 0 : Y1.Value;
                int xmax = (Y2 == null) ? w - 1 : Y2.Value;
                return (xmax - xmin) + 1;
            }
        }

        /// <summary>
        /// Gets the depth of the bound object, taking ranges into account. For inline constant bindings, value is always 1.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int Depth
        {
            get
            {
                if (m_sourcetype == Ec3BindingType.InlineConstant) return 1;

                // Same rule as Width, applied to the Z bounds and the source's Depth.
                int w = m_source.Depth;
                int xmin = (Z1 == null) ? 0 : Z1.Value;
                int xmax = (Z2 == null) ? w - 1 : Z2.Value;
                return (xmax - xmin) + 1;
            }
        }

        /// <summary>
        /// Used by the XML serializer, and leaves the root unset until PostRead.
        /// </summary>
        protected Ec3Binding()
        {
        }


        public Ec3Binding(Ec3Document root, Ec3DataItem dataitem)
            : base(root)
        {
            init();
            SourceDataItem = dataitem;
        }

        /// <summary>
        /// Unlike the data item constructor, this and the constructors below do not pass root to
        /// the base class, so Root stays unset until PostRead.
        /// </summary>
        public Ec3Binding(Ec3Document root, Ec3UserItem useritem)
        {
            init();
            SourceUserItem = useritem;
        }

        public Ec3Binding(Ec3Document root, Ec3ConstantItem constantitem)
        {
            init();
            SourceConstantItem = constantitem;
        }

        public Ec3Binding(Ec3Document root, Ec3VirtualItem virtualitem)
        {
            init();
            SourceVirtualItem = virtualitem;
        }

        public Ec3Binding(Ec3Document root, Ec3Bitfield bitfield)
        {
            init();
            SourceBitfield = bitfield;
        }

        public Ec3Binding(Ec3Document root, double value)
        {
            init();
            DoubleConstant = value;
        }

        public Ec3Binding(Ec3Document root, long value)
        {
            init();
            LongConstant = value;
        }

        protected void init()
        {
            m_sourcetype = Ec3BindingType.None;
            m_datatype = Ec3BindingDataType.None;
            m_parentitemkey = null;
            m_sourcekey = null;
            m_subitemkey = null;
            m_variablename = null;

        }

        public override void PostRead(Ec3Document root)
        {
            m_root = root;

            // Every source except an inline constant is resolved from its stored keys, and the null
            // check below throws for one that cannot be.
            if (m_sourcetype != Ec3BindingType.InlineConstant)
            {
                switch (m_sourcetype)
                {
                    case Ec3BindingType.UserItem:
                        // Every source is looked up by its stored key. Data items and bitfields
                        // also need the parent address space key, and bitfields the child key.
                        m_source = m_root.UserInterface.UserItems[m_sourcekey];
                        break;
                    case Ec3BindingType.DataItem:
                        Ec3AddressSpace addressspace = 
                            m_root.DataStructure.AddressSpaces[m_parentitemkey];

                        m_source = addressspace.DataItems[m_sourcekey];
                        break;
                    case Ec3BindingType.Bitfield:
                        addressspace = m_root.DataStructure.AddressSpaces[m_parentitemkey];
                        Ec3DataItem dataitem = addressspace.DataItems[m_sourcekey];
                        m_source = dataitem.Bitfields[m_subitemkey];
                        break;
                    case Ec3BindingType.VirtualItem:
                        // Virtual items are kept as calculated items or as flags.
                        if (m_root.UserInterface.CalculatedItems.ContainsKey(m_sourcekey))
                            m_source = m_root.UserInterface.CalculatedItems[m_sourcekey];
                        else
                            m_source = m_root.UserInterface.Flags[m_sourcekey];
                        break;
                    case Ec3BindingType.ConstantItem:
                        m_source = m_root.UserInterface.ConstantItems[m_sourcekey];
                        break;
                }

                if (m_source == null)
                {
                    throw new Exception("Ec3Binding.PostRead - failed to resolve the source.");
                }
            }
        }

        /// <summary>
        /// Sources are compared by reference, so bindings from two separately loaded documents only
        /// match if they share the same source objects.
        /// </summary>
        public bool IsSame(Ec3Binding other)
        {
            if (other == null) return false;

            if (this.SourceType != other.SourceType) return false;
            if (this.DataType != other.DataType) return false;
            if (this.ParentItemKey != other.ParentItemKey) return false;
            if (this.SubItemKey != other.SubItemKey) return false;
            if (this.SourceKey != other.SourceKey) return false;
            if (this.Source != other.Source) return false;
            // Nullable.Compare treats null as equal only to null, so an unset bound differs from a
            // bound set to 0.
            if (Nullable.Compare<int>(this.X1, other.X1) != 0) return false;
            if (Nullable.Compare<int>(this.Y1, other.Y1) != 0) return false;
            if (Nullable.Compare<int>(this.Z1, other.Z1) != 0) return false;
            if (Nullable.Compare<int>(this.X2, other.X2) != 0) return false;
            if (Nullable.Compare<int>(this.Y2, other.Y2) != 0) return false;
            if (Nullable.Compare<int>(this.Z2, other.Z2) != 0) return false;
            return true;
        }

        /// <summary>
        /// Adds the data items that give this binding its content. Bitfields add their owning data
        /// item, and virtual and user items recurse into their own sources.
        /// </summary>
        public override void GetDescendantDataItemsForContent(LinkedList<Ec3DataItem> list)
        {
            if (list == null) return;

            switch (this.SourceType)
            {
                case Ec3BindingType.DataItem:
                case Ec3BindingType.Bitfield:
                    list.AddLast(this.SourceDataItem);
                    break;
                case Ec3BindingType.VirtualItem:
                    this.SourceVirtualItem.GetDescendantDataItemsForContent(list);
                    break;
                case Ec3BindingType.UserItem:
                    this.SourceUserItem.GetDescendantDataItemsForContent(list);
                    break;
				default:
					break;
            }
        }

        /// <summary>
        /// Direct data item and bitfield sources add nothing here. Only virtual and user items pass
        /// the request on to their sources.
        /// </summary>
        public override void GetDescendantDataItemsForPresentation(LinkedList<Ec3DataItem> list)
        {
            if (list == null) return;

            switch (this.SourceType)
            {
                case Ec3BindingType.VirtualItem:
                    this.SourceVirtualItem.GetDescendantDataItemsForPresentation(list);
                    break;
                case Ec3BindingType.UserItem:
                    this.SourceUserItem.GetDescendantDataItemsForPresentation(list);
                    break;
				default:
					break;
            }
        }
    }

    /// <summary>
    /// Range constraint applied to an Ec3Binding
    /// </summary>
    [System.Xml.Serialization.XmlRoot("Ec3BindingRange")]
    public class Ec3BindingRange : Ec3DocumentElement
    {
        /// <summary>
        /// Each bound is nullable. Null means the range is open to that edge of the source.
        /// </summary>
        protected int? m_x1, m_y1, m_z1, m_x2, m_y2, m_z2;

        [System.Xml.Serialization.XmlElement("X1")]
        public int? X1
        {
            get { return m_x1; }
            set { m_x1 = value; }
        }

        [System.Xml.Serialization.XmlElement("Y1")]
        public int? Y1
        {
            get { return m_y1; }
            set { m_y1 = value; }
        }

        [System.Xml.Serialization.XmlElement("Z1")]
        public int? Z1
        {
            get { return m_z1; }
            set { m_z1 = value; }
        }

        [System.Xml.Serialization.XmlElement("X2")]
        public int? X2
        {
            get { return m_x2; }
            set { m_x2 = value; }
        }

        [System.Xml.Serialization.XmlElement("Y2")]
        public int? Y2
        {
            get { return m_y2; }
            set { m_y2 = value; }
        }

        [System.Xml.Serialization.XmlElement("Z2")]
        public int? Z2
        {
            get { return m_z2; }
            set { m_z2 = value; }
        }

        protected Ec3BindingRange()
        {
        }

        public Ec3BindingRange(Ec3Document root)
            : base(root)
        {
        }

        public override void PostRead(Ec3Document root)
        {
            m_root = root;
        }
    }
}
