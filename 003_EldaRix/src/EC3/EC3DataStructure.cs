/*
 * Keeps the document's memory layout as a keyed list of address spaces, each identified by a data
 * class and a 16-bit segment and each holding keyed data items at 16-bit offsets. Ec3DataStructure
 * creates spaces under default keys built from class and segment, splits a chip file range across
 * 64 KiB segments, and finds spaces and items by key, by class and segment, or by a 32-bit
 * absolute address split into segment and offset. Ec3AddressSpace writes its segment and bounds as
 * four-digit hex strings, and it creates or finds data items, reusing an existing match unless
 * duplicates are allowed. After XML deserialization PostRead must run so the keyed lists are
 * synchronized and every space and item gets the document root and its back-references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EldaRix.Collections;
using EldaRix.UI;
using System.Windows.Forms;
using EldaRix.IO;


namespace EldaRix.EC3
{
    [XmlRoot("Ec3DataStructure")]
    public class Ec3DataStructure : Ec3DocumentElement
    {
        /// <summary>
        /// Spaces are stored under the keys from getdefaultkey, in creation order because
        /// CreateAddressSpace appends with AddLast.
        /// </summary>
        [XmlArray("AddressSpaces")]
        [XmlArrayItem("AddressSpace")]
        public KeyedList<Ec3AddressSpace> AddressSpaces { get; set; }
        [XmlElement("ReservedFieldFormat")]
        public String ReservedFieldFormat;

        /// <summary>
        /// Parameterless constructor for deserialization; m_root is only set later by PostRead.
        /// </summary>
        protected Ec3DataStructure()
        {
        }

        public Ec3DataStructure(Ec3Document root)
            : base(root)
        {
            AddressSpaces = new KeyedList<Ec3AddressSpace>();
        }

        /// <summary>
        /// Returns false when a RAM space for segment 0 already exists, because CreateAddressSpace
        /// refuses an existing class and segment pair.
        /// </summary>
        public bool CreateRAMSpace()
        {
            Ec3AddressSpace s = CreateAddressSpace(DataClass.RAM, 0);
            if (s == null) return false;
            return true;
        }

        /// <summary>
        /// Returns false for zero length or when a needed segment already has a chip file space;
        /// spaces created before that point stay in the list. Example: start 0x1FFF0, length 0x30
        /// gives space Chipfile_01h covering 0xFFF0 to 0xFFFF, then Chipfile_02h covering 0x0000 to
        /// 0x001F.
        /// </summary>
        public bool CreateChipfile(UInt64 start, UInt64 length)
        {
            if (length == 0) return false;
            UInt64 l = length;
            UInt64 subl;
            // Bits 0 to 15 of start are the offset and bits 16 to 31 the segment; the casts
            // discard anything higher.
            UInt16 addr = (UInt16)(start & 0xffff);
            UInt16 seg = (UInt16)(start >> 16);
            do
            {
                subl = l;
                // Clips the piece at the end of the current 64 KiB segment, so addr + subl - 1
                // never exceeds 0xFFFF.
                if (subl > (0x10000UL - addr)) subl = 0x10000UL - addr;
                Ec3AddressSpace s = CreateAddressSpace(DataClass.Chipfile, seg);
                if (s == null) return false;
                s.StartAddress = addr;
                s.EndAddress = (UInt16)(addr + subl - 1);
                // Only the first piece starts at the given offset; every following segment starts
                // at 0.
                addr = 0;
                l -= subl;
                seg++;
            } while (l > 0);
            return true;
        }

        /// <summary>
        /// The list is synchronized first, then each space receives the root and wires up its own
        /// data items.
        /// </summary>
        public override void PostRead(Ec3Document root)
        {
            m_root = root;
            AddressSpaces.Synchronize();
            foreach (Ec3AddressSpace s in AddressSpaces) s.PostRead(root);
        }

        /// <summary>
        /// Example keys: RAM segment 0 gives "RAM", segment 0x12 gives "RAM_12h", and segment
        /// 0x1234 gives "RAM_1234h"; segments up to 255 use two hex digits, larger ones four.
        /// </summary>
        protected string getdefaultkey(DataClass cls, UInt16 segment)
        {
            string key = null;
            if (segment == 0)
            {
                key = cls.ToString();
            }
            else if (segment <= 255)
            {
                key = string.Format("{0}_{1:X02}h", cls.ToString(), (Byte)segment);
            }
            else
            {
                key = string.Format("{0}_{1:X04}h", cls.ToString(), segment);
            }
            return key;
        }
        public Ec3AddressSpace CreateAddressSpace(DataClass cls, UInt16 segment)
        {
            // Returns null instead of the existing space, so callers can tell "already present"
            // apart from a new space.
            if (GetAddressSpace(cls, segment, false) != null) return null;
            String key = getdefaultkey(cls, segment);
            Ec3AddressSpace s = new Ec3AddressSpace(m_root, key, cls, segment);
            // A null result from AddLast is treated as the key already being taken, and it is
            // raised as an exception.
            if (AddressSpaces.AddLast(key, s, true) == null)
            {
                throw new System.Exception("Ec3DataStructure.CreateAddressSpace() - Duplicate key.");
            }
            return s;
        }

        /// <summary>
        /// Returns the first space in list order with the given class and segment; with create set,
        /// a missing space is made through CreateAddressSpace.
        /// </summary>
        public Ec3AddressSpace GetAddressSpace(DataClass cls, UInt16 segment, bool create)
        {
            var x = from Ec3AddressSpace e in AddressSpaces
                    where e.Class == cls
                        && e.Segment == segment
                    select e;
            if (x.Count() > 0)
            {
                return x.First();
            }

            if (create == false) return null;

            return this.CreateAddressSpace(cls, segment);
        }

        public Ec3AddressSpace GetAddressSpace(string key)
        {
            // Checks the key first so a missing key returns null rather than reaching the indexer.
            if (AddressSpaces.ContainsKey(key) == false) return null;
            return AddressSpaces[key];
        }

        /// <summary>
        /// Sums DefinedSize over every space of the class; the result is 0 when there are none. Two
        /// spaces of 0x10 and 0x20 bytes give 0x30.
        /// </summary>
        public UInt64 GetTotalSizeOfDataClass(DataClass cls)
        {
            UInt64 s = 0;
            var x = from Ec3AddressSpace e in AddressSpaces
                    where e.Class == cls
                    select e;
            foreach (Ec3AddressSpace a in x)
            {
                s += a.DefinedSize;
            }
            return s;
        }

        /// <summary>
        /// After a successful CreateChipfile on an empty list, this equals the length that was
        /// passed in.
        /// </summary>
        public UInt64 ChipfileLength
        {
            get
            {
                return GetTotalSizeOfDataClass(DataClass.Chipfile);
            }
        }

        /// <summary>
        /// The cell width and sign are turned into an integer data type; access type None lets an
        /// item with any access type match, while the dimensions must match exactly.
        /// </summary>
        public Ec3DataItem GetDataItem(DataClass cls, UInt16 segment, UInt16 address, byte bytespercell, bool signed, int w, int h, int d)
        {
            Ec3AddressSpace addrspace = GetAddressSpace(cls, segment, false);
            if (addrspace == null) return null;

            return addrspace.GetDataItem(address,
                Ec3DataItem.GetIntegerTypeForCell(signed, bytespercell), Ec3DataItemAccessType.None,
                w, h, d);
        }

        /// <summary>
        /// Returns null when the address space key is unknown; otherwise it returns the item lookup
        /// result unchanged.
        /// </summary>
        public Ec3DataItem GetDataItem(string addressspacekey, string key)
        {
            Ec3AddressSpace addrspace = this.AddressSpaces.Get(addressspacekey);
            if (addrspace == null) return null;
            return addrspace.DataItems.Get(key);
        }

        /// <summary>
        /// Returns the first item in list order at this offset, whatever its type or dimensions.
        /// </summary>
        public Ec3DataItem GetFirstDataItemAtAddress(DataClass cls, UInt16 segment, UInt16 address)
        {
            Ec3AddressSpace addrspace = GetAddressSpace(cls, segment, false);
            if (addrspace == null) return null;
            var x = from Ec3DataItem e in addrspace.DataItems
                    where e.Address == address
                    select e;

            if (x.Count() == 0) return null;

            return x.First();
        }

        /// <summary>
        /// Example: 0x00021234 splits into segment 0x0002 and offset 0x1234.
        /// </summary>
        public Ec3DataItem GetFirstDataItemAtAddress(DataClass cls, UInt32 absaddress)
        {
            UInt16 seg = (UInt16)(absaddress >> 16);
            UInt16 addr = (UInt16)(absaddress & 0xffff);
            return GetFirstDataItemAtAddress(cls, seg, addr);
        }

        public Ec3DataItem GetFirstRamItemAtAbsoluteAddress(UInt32 absaddress)
        {
            return this.GetFirstDataItemAtAddress(DataClass.RAM, absaddress);
        }
    }

    [XmlRoot("Ec3AddressSpace")]
    public class Ec3AddressSpace : Ec3DocumentKeyedElement
    {
        [XmlAttribute("class")]
        public DataClass Class { get; set; }
        /// <summary>
        /// Hex text round trip: segment 0x12 is written as "0012"; on read, text that is not valid
        /// hex or exceeds FFFF makes Convert.ToUInt16 throw.
        /// </summary>
        [XmlAttribute("segment")]
        public string SegmentString
        {
            get
            {
                return Segment.ToString("X04");
            }
            set
            {
                Segment = Convert.ToUInt16(value, 16);
            }
        }
        [XmlIgnore]
        public UInt16 Segment { get; set; }
        [XmlAttribute("serialSegment")]
        public string SerialSegmentString
        {
            get
            {
                return SerialSegment.ToString("X04");
            }
            set
            {
                SerialSegment = Convert.ToUInt16(value, 16);
            }
        }
        [XmlIgnore]
        public UInt16 SerialSegment { get; set; }
        [XmlAttribute("startAddress")]
        public string StartAddressString
        {
            get
            {
                return StartAddress.ToString("X04");
            }
            set
            {
                StartAddress = Convert.ToUInt16(value, 16);
            }
        }
        [XmlIgnore]
        public UInt16 StartAddress { get; set; }
        [XmlAttribute("endAddress")]
        public string EndAddressString
        {
            get
            {
                return EndAddress.ToString("X04");
            }
            set
            {
                EndAddress = Convert.ToUInt16(value, 16);
            }
        }
        [XmlIgnore]
        public UInt16 EndAddress { get; set; }

        [XmlAttribute("supplemental")]
        public bool Supplemental { get; set; }

        [XmlArray("DataItems")]
        [XmlArrayItem("DataItem")]
        public KeyedList<Ec3DataItem> DataItems { get; set; }

        /// <summary>
        /// The bounds are inclusive and widened to 64 bits, so a full segment from 0x0000 to 0xFFFF
        /// gives 0x10000.
        /// </summary>
        [XmlIgnore]
        public UInt64 DefinedSize
        {
            get
            {
                return (UInt64)EndAddress - (UInt64)StartAddress + 1;
            }
        }

        /// <summary>
        /// Chip file spaces are the only class that cannot be supplemental.
        /// </summary>
        [XmlIgnore]
        public bool CanBeSupplemental
        {
            get
            {
                if (this.Class == DataClass.Chipfile) return false;
                return true;
            }
        }

        /// <summary>
        /// Puts the class's numeric value in the high byte and the low byte of the segment in the
        /// low byte. Only 8 segment bits are kept, so segments 0x0034 and 0x0134 of the same class
        /// give the same value.
        /// </summary>
        public UInt16 VirtualClassAddress
        {
            get
            {
                return (ushort)(((byte)Class << 8) + (Segment & 0xff));
            }
        }
        public Ec3AddressSpace()
        {
        }

        public Ec3AddressSpace(Ec3Document root, String key, DataClass cls, UInt16 segment)
            : base(root, key)
        {
            Class = cls;
            Segment = segment;
            StartAddress = 0;
            // New spaces cover the whole segment; CreateChipfile narrows the bounds afterwards.
            EndAddress = 0xffff;
            DataItems = new KeyedList<Ec3DataItem>();
            SerialSegment = Segment;
            if (Class == DataClass.RAM)
            {
                // RAM spaces get a serial segment offset from 0xFFF8, for example segment 0 gives
                // 0xFFF8 and segment 3 gives 0xFFFB.
                SerialSegment = (UInt16)(0xfff8 + Segment);
            }
        }

        /// <summary>
        /// Each item gets its AddressSpace back-reference before its own PostRead runs.
        /// </summary>
        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;
            DataItems.Synchronize();
            foreach (Ec3DataItem di in DataItems)
            {
                di.AddressSpace = this;
                di.PostRead(root);
            }
        }

        /// <summary>
        /// When duplicates are not allowed, an existing item with the same offset, type, access and
        /// dimensions is returned as is, even if its key differs. Otherwise the key is made unique
        /// within this space, and null is returned if that fails.
        /// </summary>
        public Ec3DataItem CreateDataItem(string key, UInt16 address,
            Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype,
            int w, int h, int d, bool allowduplicates)
        {

            if (allowduplicates == false)
            {
                Ec3DataItem e = GetDataItem(address, datatype, accesstype, w, h, d);
                if (e != null)
                {
                    return e;
                }
            }

            key = DataItems.MakeUniqueKey(key);
            if (key == null) return null;
            Ec3DataItem dataitem = new Ec3DataItem(m_root, this, key,
                address, datatype, accesstype,
                w, h, d);
            DataItems.AddLast(key, dataitem, true);
            return dataitem;
        }

        /// <summary>
        /// Overloads fill any omitted dimensions with 1, so a scalar is a 1 by 1 by 1 array.
        /// </summary>
        public Ec3DataItem CreateDataItem(string key, UInt16 address,
            Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype,
            int w, int h, bool allowduplicates)
        {
            return CreateDataItem(key, address, datatype, accesstype, w, h, 1, allowduplicates);
        }

        public Ec3DataItem CreateDataItem(string key, UInt16 address,
            Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype,
            int w, bool allowduplicates)
        {
            return CreateDataItem(key, address, datatype, accesstype, w, 1, 1, allowduplicates);
        }

        public Ec3DataItem CreateDataItem(string key, UInt16 address,
            Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype, bool allowduplicates)
        {
            return CreateDataItem(key, address, datatype, accesstype, 1, 1, 1, allowduplicates);
        }

        /// <summary>
        /// Access type None acts as a wildcard; offset, data type and all three dimensions must
        /// match exactly.
        /// </summary>
        public Ec3DataItem GetDataItem(UInt16 address,
            Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype,
            int w, int h, int d)
        {
            var x = from Ec3DataItem e in DataItems
                    where e.Address == address
                        && e.DataType == datatype
                        && (e.AccessType == accesstype || accesstype == Ec3DataItemAccessType.None)
                        && e.ArrayWidth == w
                        && e.ArrayHeight == h
                        && e.ArrayDepth == d
                    select e;

            if (x.Count() == 0) return null;

            return x.First();
        }

        /// <summary>
        /// Always returns a new list, empty when nothing matches, so callers can change it without
        /// touching DataItems.
        /// </summary>
        public LinkedList<Ec3DataItem> GetDataItemsAtAddress(UInt16 address)
        {
            var x = from Ec3DataItem e in DataItems
                    where e.Address == address
                    select e;

            if (x.Count() == 0)
            {
                return new LinkedList<Ec3DataItem>();
            }

            return new LinkedList<Ec3DataItem>(x);
        }

        public Ec3DataItem GetDataItem(UInt16 address,
            Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype,
            int w, int h)
        {
            return GetDataItem(address, datatype, accesstype, w, h, 1);
        }

        public Ec3DataItem GetDataItem(UInt16 address,
            Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype,
            int w)
        {
            return GetDataItem(address, datatype, accesstype, w, 1, 1);
        }

        public Ec3DataItem GetDataItem(UInt16 address,
            Ec3DataItemDataType datatype, Ec3DataItemAccessType accesstype)
        {
            return GetDataItem(address, datatype, accesstype, 1, 1, 1);
        }

        public Ec3DataItem GetDataItem(string key)
        {
            return DataItems.Get(key);
        }

        /// <summary>
        /// Compares only the layout fields; key, Supplemental and data items are not compared.
        /// </summary>
        public bool IsSame(Ec3AddressSpace other)
        {
            if (other == null) return false;
            if (this.Class != other.Class) return false;
            if (this.Segment != other.Segment) return false;
            if (this.SerialSegment != other.SerialSegment) return false;
            if (this.StartAddress != other.StartAddress) return false;
            if (this.EndAddress != other.EndAddress) return false;
            return true;
        }
    }


}
