/*
 * Describes one typed, possibly multi-dimensional array of cells at a 16-bit address inside an
 * address space. From the data type and dimensions it derives the cell size, byte count, end
 * address, numeric range and signedness. Items are either built through a constructor, which
 * validates dimensions and access type in construct, or loaded by XmlSerializer and then finished
 * by PostRead, which prepares their bitfields. The static helpers map between data types, byte
 * widths and signedness, and GetBlob and GetAddressRange turn the layout into a buffer and an
 * address range. The access-type properties decide whether the item may serve as a static source,
 * a channel source, or is read-only.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;
using EldaRix.IO;
using EldaRix.Data;

namespace EldaRix.EC3
{
    [XmlRootAttribute("Ec3DataItem")]
    public class Ec3DataItem : Ec3DocumentKeyedElement, IEc3BindingSource, IComparable<Ec3DataItem>
    {
        [XmlIgnore]
        public Ec3AddressSpace AddressSpace { get; internal set; }
        [XmlAttribute("addr")]
        public string AddressString { get => ((Address)).ToString("X04"); set => Address = Convert.ToUInt16(value, 16); }
        [XmlIgnore]
        public ushort Address { get; set; }
        [XmlAttribute("datatype")]
        public Ec3DataItemDataType DataType { get; set; }
        [XmlAttribute("accesstype")]
        public Ec3DataItemAccessType AccessType { get; set; }
        [XmlAttribute("w")]
        public int ArrayWidth { get; set; }
        [XmlAttribute("h")]
        public int ArrayHeight { get; set; }
        [XmlAttribute("d")]
        public int ArrayDepth { get; set; }
        [XmlArray("Bitfields")]
        [XmlArrayItem("Bitfield")]
        public KeyedList<Ec3Bitfield> Bitfields { get; set; }
        /// <summary>
        /// Zero for any data type the helper does not list, which then makes BitsPerCell and
        /// NumberBytes zero as well.
        /// </summary>
        [XmlIgnore]
        public byte BytesPerCell { get => GetBytesPerCellForType(DataType); }
        [XmlIgnore]
        public int BitsPerCell { get => (BytesPerCell * 8); }
        [XmlIgnore]
        public bool IsSigned { get => IsSignedType(DataType); }
        [XmlIgnore]
        public bool IsFloatingPoint {
            get {
                if (DataType == Ec3DataItemDataType.Float_32 || DataType == Ec3DataItemDataType.Float_64) return true;
                return false;
            }
        }
        [XmlIgnore]
        public int NumberCells { get => ((ArrayWidth * ArrayHeight) * ArrayDepth); }
        [XmlIgnore]
        public int NumberBytes { get => (BytesPerCell * NumberCells); }
        /// <summary>
        /// Address of the last byte: a Sign_16 item of 4 by 2 cells at 0x0100 spans 16 bytes and
        /// ends at 0x010F. The ushort cast wraps the sum past 0xFFFF.
        /// </summary>
        [XmlIgnore]
        public ushort EndAddress { get => (ushort)(Address + (NumberBytes - 1)); }
        /// <summary>
        /// Lower bound of the storable integer range. Unsigned and unlisted types give 0, and both
        /// float types report the whole Int64 range.
        /// </summary>
        [XmlIgnore]
        public long DecimalMinimum {
            get {
                switch (DataType) {
                    case Ec3DataItemDataType.Sign_8:
                        return -128;
                    case Ec3DataItemDataType.Sign_16:
                        return -32768;
                    case Ec3DataItemDataType.Sign_24:
                        return -8388608;
                    case Ec3DataItemDataType.Sign_32:
                        return -2147483648;
                    case Ec3DataItemDataType.Sign_64:
                        return Int64.MinValue;
                    case Ec3DataItemDataType.Float_32:
                    case Ec3DataItemDataType.Float_64:
                        return Int64.MinValue;
                    default:
                        return 0;
                }
            }
        }
        /// <summary>
        /// Upper bound matching DecimalMinimum; for example, Unsign_24 gives 2^24 - 1 = 16777215,
        /// and unlisted types give 0.
        /// </summary>
        [XmlIgnore]
        public long DecimalMaximum {
            get {
                switch (DataType) {
                    case Ec3DataItemDataType.Unsign_8:
                        return 255;
                    case Ec3DataItemDataType.Unsign_16:
                        return 65535;
                    case Ec3DataItemDataType.Unsign_24:
                        return 16777215;
                    case Ec3DataItemDataType.Unsign_32:
                        return 4294967295;
                    case Ec3DataItemDataType.Sign_8:
                        return 127;
                    case Ec3DataItemDataType.Sign_16:
                        return 32767;
                    case Ec3DataItemDataType.Sign_24:
                        return 8388607;
                    case Ec3DataItemDataType.Sign_32:
                        return 2147483647;
                    case Ec3DataItemDataType.Sign_64:
                        return Int64.MaxValue;
                    case Ec3DataItemDataType.Float_32:
                    case Ec3DataItemDataType.Float_64:
                        return Int64.MaxValue;
                    default:
                        return 0;
                }
            }
        }
        [XmlIgnore]
        public UInt32 VirtualClassAddress { get => (UInt32)((AddressSpace.VirtualClassAddress << 16) + Address); }
        /// <summary>
        /// Same packing with the segment number: segment 3 with address 0x0040 gives 0x00030040.
        /// </summary>
        [XmlIgnore]
        public UInt32 AbsoluteAddress { get => (UInt32)((AddressSpace.Segment << 16) + Address); }

        [XmlIgnore]
        public int Width { get { if (ArrayHeight > 1) return ArrayHeight; return ArrayWidth; } }// This propery determines the width of a plot in gridworksheets. It is somewhat complex because it takes into account user-perceived dimension when arrays are rotated due to being very tall for example.
        /// <summary>
        /// Swapped with Width whenever ArrayHeight exceeds 1. A 4 wide by 3 high array reports
        /// Width 3 and Height 4, while a 10 by 1 array reports Width 10 and Height 1.
        /// </summary>
        [XmlIgnore]
        public int Height { get { if (ArrayHeight > 1) return ArrayWidth; return ArrayHeight; } }
        [XmlIgnore]
        public int Depth { get => ArrayDepth; }

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer; AddressSpace stays null until the
        /// owning Ec3AddressSpace.PostRead sets it, and members that read it will throw until then.
        /// </summary>
        public Ec3DataItem()
        {

        }

        /// <summary>
        /// Each overload runs construct before assigning the address space, so invalid dimensions
        /// or a missing access type are reported before a null address space is. By then base(root,
        /// key) has already run.
        /// </summary>
        public Ec3DataItem(Ec3Document root, Ec3AddressSpace addressspace, string key, ushort address, Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype, int w, int h, int d) : base(root, key)
        {
            construct(address, datatype, accesstype, w, h, d);            
            AddressSpace = addressspace;
            if (AddressSpace == null) throw new Exception("Ec3DataItem() - Address-space cannot be null");
        }

        /// <summary>
        /// The overloads with fewer dimensions fill each missing one with 1 before the same
        /// validation.
        /// </summary>
        public Ec3DataItem(Ec3Document root, Ec3AddressSpace addressspace, string key, ushort address, Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype, int w, int h) : base(root, key)
        {
            construct(address, datatype, accesstype, w, h, 1);
            AddressSpace = addressspace;
            if (AddressSpace == null) throw new Exception("Ec3DataItem() - Address-space cannot be null");
        }

        public Ec3DataItem(Ec3Document root, Ec3AddressSpace addressspace, string key, ushort address, Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype, int w) : base(root, key)
        {
            construct(address, datatype, accesstype, w, 1, 1);
            AddressSpace = addressspace;
            if (AddressSpace == null) throw new Exception("Ec3DataItem() - Address-space cannot be null");
        }

        public Ec3DataItem(Ec3Document root, Ec3AddressSpace addressspace, string key, ushort address, Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype) : base(root, key)
        {
            construct(address, datatype, accesstype, 1, 1, 1);
            AddressSpace = addressspace;
            if (AddressSpace == null) throw new Exception("Ec3DataItem() - Address-space cannot be null");
        }

        /// <summary>
        /// Rejects any dimension below 1 and the None access type, then stores the values. The
        /// channel check comes last because CanBeChannelSource and NumberCells read the fields just
        /// assigned. For example, access type Channel with w = 4 yields four cells and throws,
        /// while a single-cell Channel item passes.
        /// </summary>
        protected void construct(ushort address, Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype, int w, int h, int d)
        {
            if (w < 1 || h < 1 || d < 1) throw new Exception("Ec3DataItem.construct() - Invalid array dimensions");
            if (accesstype == Ec3DataItemAccessType.None) throw new Exception("Ec3DataItem.construct() - Must supply an access type");
            Address = address;
            DataType = datatype;
            AccessType = accesstype;
            ArrayWidth = w;
            ArrayHeight = h;
            ArrayDepth = d;
            if (CanBeChannelSource && NumberCells > 1) throw new Exception("Ec3DataItem.constuct() - Data item incompatiable with it's access type. Multi-cell data items cannot be channel sources.");
        }

        /// <summary>
        /// Completes an instance loaded by XmlSerializer: it stores the document, lets the keyed
        /// bitfield list synchronize, then runs PostRead on each bitfield so that its mask is
        /// rebuilt. A null Bitfields list is skipped.
        /// </summary>
        public override void PostRead(Ec3Document root)
        {
            m_root = root;
            if (Bitfields != null)
            {
                Bitfields.Synchronize();
                foreach (Ec3Bitfield bf in Bitfields) bf.PostRead(root);
            }
        }

        /// <summary>
        /// Only the five Sign types count as signed; Float_32 and Float_64 return false.
        /// </summary>
        public static bool IsSignedType(Ec3DataItemDataType type)
        {
            switch (type)
            {
                case Ec3DataItemDataType.Sign_8:
                case Ec3DataItemDataType.Sign_16:
                case Ec3DataItemDataType.Sign_24:
                case Ec3DataItemDataType.Sign_32:
                case Ec3DataItemDataType.Sign_64:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Size in bytes of one cell, from 1 for the 8-bit types up to 8 for Sign_64 and Float_64.
        /// None and any other value give 0.
        /// </summary>
        public static byte GetBytesPerCellForType(Ec3DataItemDataType type)
        {
            switch (type)
            {
                case Ec3DataItemDataType.Unsign_8:
                case Ec3DataItemDataType.Sign_8:
                    return 1;
                case Ec3DataItemDataType.Unsign_16:
                case Ec3DataItemDataType.Sign_16:
                    return 2;
                case Ec3DataItemDataType.Unsign_24:
                case Ec3DataItemDataType.Sign_24:
                    return 3;
                case Ec3DataItemDataType.Unsign_32:
                case Ec3DataItemDataType.Sign_32:
                case Ec3DataItemDataType.Float_32:
                    return 4;
                case Ec3DataItemDataType.Sign_64:
                case Ec3DataItemDataType.Float_64:
                    return 8;
                default:
                    return 0;
            }
        }

        public static int GetBitsPerCellForType(Ec3DataItemDataType type)
        {
            return GetBytesPerCellForType(type) * 8;
        }

        /// <summary>
        /// Inverse of the size mapping, for integers only. Unsigned widths 1 to 4 and signed widths
        /// 1, 2, 3, 4 and 8 map to a type; anything else, including unsigned 8, returns None.
        /// </summary>
        public static Ec3DataItemDataType GetIntegerTypeForCell(bool signed, byte bytespercell)
        {
            if (!signed)
            {
                switch (bytespercell)
                {
                    case 1:
                        return Ec3DataItemDataType.Unsign_8;
                    case 2:
                        return Ec3DataItemDataType.Unsign_16;
                    case 3:
                        return Ec3DataItemDataType.Unsign_24;
                    case 4:
                        return Ec3DataItemDataType.Unsign_32;
                    default:
                        return Ec3DataItemDataType.None;
                }
            }
            else
            {
                switch (bytespercell)
                {
                    case 1:
                        return Ec3DataItemDataType.Sign_8;
                    case 2:
                        return Ec3DataItemDataType.Sign_16;
                    case 3:
                        return Ec3DataItemDataType.Sign_24;
                    case 4:
                        return Ec3DataItemDataType.Sign_32;
                    case 8:
                        return Ec3DataItemDataType.Sign_64;
                    default:
                        return Ec3DataItemDataType.None;
                }
            }
        }

        /// <summary>
        /// Allocates a buffer shaped like the array. Integer types pass the cell size and
        /// signedness to Create, and float types go through CreateFloatingPoint with false for
        /// Float_32 and true for Float_64. Returns null when the type is not listed or when the
        /// allocation call reports failure.
        /// </summary>
        public Blob GetBlob()
        {
            Blob blob = new Blob();
            switch (DataType)
            {
                case Ec3DataItemDataType.Unsign_8: if (!blob.Create(1, (uint)ArrayWidth, (uint)ArrayHeight, (uint)ArrayDepth, false)) return null; break;
                case Ec3DataItemDataType.Unsign_16: if (!blob.Create(2, (uint)ArrayWidth, (uint)ArrayHeight, (uint)ArrayDepth, false)) return null; break;
                case Ec3DataItemDataType.Unsign_24: if (!blob.Create(3, (uint)ArrayWidth, (uint)ArrayHeight, (uint)ArrayDepth, false)) return null; break;
                case Ec3DataItemDataType.Unsign_32: if (!blob.Create(4, (uint)ArrayWidth, (uint)ArrayHeight, (uint)ArrayDepth, false)) return null; break;
                case Ec3DataItemDataType.Sign_8: if (!blob.Create(1, (uint)ArrayWidth, (uint)ArrayHeight, (uint)ArrayDepth, true)) return null; break;
                case Ec3DataItemDataType.Sign_16: if (!blob.Create(2, (uint)ArrayWidth, (uint)ArrayHeight, (uint)ArrayDepth, true)) return null; break;
                case Ec3DataItemDataType.Sign_24: if (!blob.Create(3, (uint)ArrayWidth, (uint)ArrayHeight, (uint)ArrayDepth, true)) return null; break;
                case Ec3DataItemDataType.Sign_32: if (!blob.Create(4, (uint)ArrayWidth, (uint)ArrayHeight, (uint)ArrayDepth, true)) return null; break;
                case Ec3DataItemDataType.Sign_64: if (!blob.Create(8, (uint)ArrayWidth, (uint)ArrayHeight, (uint)ArrayDepth, true)) return null; break;
                case Ec3DataItemDataType.Float_32: if (!blob.CreateFloatingPoint((uint)ArrayWidth, (uint)ArrayHeight, (uint)ArrayDepth, false)) return null; break;
                case Ec3DataItemDataType.Float_64: if (!blob.CreateFloatingPoint((uint)ArrayWidth, (uint)ArrayHeight, (uint)ArrayDepth, true)) return null; break;
                default: return null;
            }
            return blob;
        }

        /// <summary>
        /// Builds a range from the address space's class and segment, the start address and the
        /// total byte count cast to ushort, passing hasdata through. Returns null when the range
        /// cannot be formed.
        /// </summary>
        public AddressRange GetAddressRange(bool hasdata)
        {
            AddressRange ar = new AddressRange();
            if (!ar.FromStartAndSize(AddressSpace.Class, AddressSpace.Segment, Address, (ushort)NumberBytes, hasdata)) return null;
            return ar;
        }

        /// <summary>
        /// True for every access type except Static and StaticOrChannel, so Channel and
        /// ReadOnlyStaticOrChannel items are read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (AccessType != Ec3DataItemAccessType.Static && AccessType != Ec3DataItemAccessType.StaticOrChannel) return true;
                return false;
            }
        }

        /// <summary>
        /// Any access type other than Channel can act as a static source.
        /// </summary>
        public bool CanBeStaticSource
        {
            get
            {
                if (AccessType != Ec3DataItemAccessType.Channel) return true;
                return false;
            }
        }

        /// <summary>
        /// Only Channel, ReadOnlyStaticOrChannel and StaticOrChannel qualify; construct relies on
        /// this to reject multi-cell channel items.
        /// </summary>
        public bool CanBeChannelSource
        {
            get
            {
                if (AccessType != Ec3DataItemAccessType.Channel && AccessType != Ec3DataItemAccessType.ReadOnlyStaticOrChannel && AccessType != Ec3DataItemAccessType.StaticOrChannel) return false;
                return true;
            }
        }

        /// <summary>
        /// Compares layout and access fields only; key, address space and bitfields are ignored.
        /// Items in different address spaces at the same address with an equal shape therefore
        /// count as the same.
        /// </summary>
        public bool IsSame(Ec3DataItem other)
        {
            if (other == null) return false;
            if (Address != other.Address) return false;
            if (ArrayDepth != other.ArrayDepth) return false;
            if (ArrayHeight != other.ArrayHeight) return false;
            if (ArrayWidth != other.ArrayWidth) return false;
            if (BytesPerCell != other.BytesPerCell) return false;
            if (DataType != other.DataType) return false;
            if (AccessType != other.AccessType) return false;
            return true;
        }

        /// <summary>
        /// Orders by descending address: an item at 0x0200 sorts before one at 0x0100. Equal
        /// addresses compare as 0 whatever their address spaces.
        /// </summary>
        public int CompareTo(Ec3DataItem other)
        {
            if (other.Address < Address) return -1;
            if (other.Address > Address) return 1;
            return 0;
        }
    }
}
