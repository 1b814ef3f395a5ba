/*
 * Models an inclusive block of 16-bit addresses inside one segment, tagged with a device index and
 * data class, and optionally carrying one byte per address. Ranges are built through the
 * FromStartAndEnd and FromStartAndSize overloads, which all funnel into the six-argument
 * FromStartAndEnd, or from an Ec3DataItem definition. Data is read and written by zero-based index
 * or by absolute address; the address forms convert to an index and delegate. Compare classifies
 * another range's position relative to this one, and MergeWith, Exclude and the overlap helpers
 * all switch on its result. Fragment splits a range into size- or page-limited pieces, and
 * CompareTo orders ranges by device, class, segment, start and end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EldaRix.EC3;

namespace EldaRix.IO
    {
    public class AddressRange : RENTEVANObject, IComparable
        {
        /// <summary>
        /// Fill value NewData writes into every byte of a freshly allocated buffer.
        /// </summary>
        public const byte EmptyData = 0xFF;

        protected UInt16 Device;            // no standard meaning
        protected DataClass Class;
        protected ushort Segment;
        protected ushort Start;
        protected ushort End;                // this is inclusive
        protected byte[] Data;               // data is either null, or holds Length bytes

        public string Tag { get; set; }             // to record any association/source of this range
        public UInt16 SerialSegment { get; set; }   // consecutive segment (all RAM is built in this)

        //-------------------------------------------
        // read-only properties
        public int Length { get { return End - Start + 1; } }
        /// <summary>
        /// Segment goes in the upper 16 bits, e.g. Segment 2 with Start 1000h gives 00021000h;
        /// LongEnd is built the same way.
        /// </summary>
        public uint LongStart { get { return (uint)Start | ((uint)Segment<<16); } }
        public uint LongEnd { get { return (uint)End | ((uint)Segment<<16); } }
        public bool HasData { get { if (Data == null) return false; return true; } }
        //-- from Sector ----
        public byte[] DataBuffer { get { return Data; } }


        //-------------------------------------------
        //  CONSTRUCTION / INITIALISATION 
        //-------------------------------------------
        public AddressRange() { Reset(); }
        //--- construct from a template definition above ---
        public AddressRange(Ec3DataItem definition ) { constructfromdefinition( definition, 0, false ); }
        /// <summary>
        /// Rejects null and definitions of 64K bytes or more, because Start and End are 16-bit. The
        /// definition builds its own range, whose device and tag are overridden before CopyFrom
        /// takes it over whole. The public constructor passes device 0 and no data, so no buffer is
        /// allocated on that path.
        /// </summary>
        protected void constructfromdefinition( Ec3DataItem definition, ushort deviceindex, bool hasdata )
            {
            if (definition == null)
                throw new Exception( "Attempt to initialise a new AddressRange with null template definition." );
            if (definition.NumberBytes >= 65536)
                throw new Exception( "Attempt to initialise a new AddressRange from a template definition with size >= 64K. EC2/ECF high-level error suspected." );

            AddressRange ar = definition.GetAddressRange( hasdata );
            ar.SetDevice( deviceindex );
            ar.Tag = definition.Key;
            CopyFrom( ar );

            
            }
        //------------------------------
        public override void Reset()
            {
            Device = 0;
            Class = DataClass.RAM;
            Segment = 0;
            Start = 0; End = 0;
            Data = null;
            Tag = null;
            SerialSegment = 0;
            }
        //------------------------------
        public bool FromStartAndEnd( UInt16 dev, DataClass cls, ushort seg, ushort start, ushort end, bool hasdata )
            {
            // Reset comes first, so a rejected end below start leaves the default range (0 to 0,
            // RAM, no data) rather than the previous values.
            Reset();
            if (end < start)
                return false;
            Device = dev;
            Class = cls;
            Segment = seg;
            Start = start;
            End = end;
            // A requested buffer is allocated at the new length and filled with EmptyData.
            if (hasdata) NewData();
            return true;
            }
        //------------------------------
        public bool FromStartAndEnd( DataClass cls, ushort seg, ushort start, ushort end, bool hasdata )
            {
            return FromStartAndEnd( (UInt16)0, cls, seg, start, end, hasdata );
            }
        //------------------------------
        public bool FromStartAndEnd( ushort seg, ushort start, ushort end, bool hasdata )
            {
            return FromStartAndEnd( (UInt16)0, DataClass.RAM, seg, start, end, hasdata );
            }
        //------------------------------
        public bool FromStartAndEnd( ushort start, ushort end, bool hasdata )
            {
            return FromStartAndEnd( (UInt16)0, DataClass.RAM, 0, start, end, hasdata );
            }
        //------------------------------
        public bool FromStartAndSize( UInt16 dev, DataClass cls, ushort seg, ushort start, ushort size, bool hasdata )
            {
            // End is computed in 16-bit arithmetic and can wrap. Start FF00h with size 200h gives
            // end 00FFh, below start, so the call fails. Start 0 with size 0 wraps to end FFFFh
            // and yields the full 64K segment.
            return FromStartAndEnd( dev, cls, seg, start, (ushort)(start + size - 1), hasdata );
            }
        //------------------------------
        public bool FromStartAndSize( DataClass cls, ushort seg, ushort start, ushort size, bool hasdata )
            {
            return FromStartAndEnd( (UInt16)0, cls, seg, start, (ushort)(start + size - 1), hasdata );
            }
        //------------------------------
        public bool FromStartAndSize( ushort seg, ushort start, ushort size, bool hasdata )
            {
            return FromStartAndEnd( (UInt16)0, DataClass.RAM, seg, start, (ushort)(start + size - 1), hasdata );
            }
        //------------------------------
        public bool FromStartAndSize( ushort start, ushort size, bool hasdata )
            {
            return FromStartAndEnd( (UInt16)0, DataClass.RAM, 0, start, (ushort)(start + size - 1), hasdata );
            }
        //------------------------------
        // Getters / Setters -------------------------------
        public UInt16 GetDevice() { return Device; }
        public void SetDevice(UInt16 dev) { Device = dev; }
        public DataClass GetDataClass() { return Class; }
        public ushort GetSegment() { return Segment; }
        public ushort GetStartAddress() { return Start; }
        public ushort GetEndAddress() { return End; }
        /// <summary>
        /// High byte of the start address, e.g. 12ABh gives page 12h.
        /// </summary>
        public byte GetStartPage() { return (byte)((Start & 0xFF00) >> 8); }
        //------------------------------
        public void NewData()
            {
            // Any existing contents are discarded; callers that need the old bytes must copy them
            // first, as ForceEven does.
            Data = null;
            if (Length == 0)
                return;
            Data = new byte[Length];
            SetAllDataToValue( EmptyData );
            }
        //------------------------------
        public void ClearData() { Data = null; }
        public void SetAllDataToValue( byte b )
            {
            if (Data == null)
                return;
            for (int i = 0; i < Length; i++)
                Data[i] = b;
            }
        //------------------------------
        public bool SetDataAtIndex( ushort index, int nbytes, byte[] source )
            {
            return SetDataAtIndex( index, nbytes, source, 0 );
            }
        //------------------------------
        public bool SetDataAtIndex( ushort index, byte data )
            {
            byte[] d = new byte[1];
            d[0] = data;
            return SetDataAtIndex( index, 1, d, 0 );
            }
        //------------------------------
        public bool SetDataAtIndex( ushort index, int nbytes, byte[] source, uint sourceoffset )
            {
            // Returns true only if at least one byte actually changed, so false covers both
            // rejected arguments and writes that matched the existing content. Index 4 with 3
            // bytes needs Length of at least 7. A zero-byte write passes the checks but reports
            // false.
            if (index >= Length || Data == null || source == null)
                return false;
            if (source.Length < nbytes)
                return false;
            if (index+nbytes-1 >= Length)
                return false;
            if (sourceoffset+nbytes-1 >= source.Length)
                return false;
            bool changed = false;
            for (int i=0; i<nbytes; i++)
                {
                if (Data[index+i] != source[sourceoffset+i])
                    {
                    Data[index+i] = source[sourceoffset+i];
                    changed = true;
                    }
                }
            return changed;
            }
        //------------------------------
        public bool SetDataAtAddress( ushort address, ushort nbytes, byte[] source )
            {
            if (address < Start || address > End)
                return false;
            // Address is converted to a buffer index relative to Start; the other address-based
            // accessors convert the same way.
            ushort index = (ushort)(address - Start);
            return SetDataAtIndex( index, nbytes, source, 0 );
            }
        //------------------------------
        public bool SetDataAtAddress( ushort address, byte data )
            {
            if (address < Start || address > End)
                return false;
            ushort index = (ushort)(address - Start);
            return SetDataAtIndex( index, data );
            }
        //------------------------------
        public bool SetDataAtAddress( ushort start, ushort end, byte[] source, uint sourceoffset )
            {
            // Both ends must lie inside this range and be in order; the byte count is end-start+1
            // and the source is read from sourceoffset.
            if (start < Start || start > End || end < Start || end > End)
                return false;
            if (end < start)
                return false;
            ushort index = (ushort)(start - Start);
            ushort nbytes = (ushort)(end-start+1);
            return SetDataAtIndex( index, nbytes, source, sourceoffset );
            }
        //------------------------------
        public bool GetDataAtIndex( ushort index, ushort nbytes, byte[] target )
            {
            // Copies into target from its position 0; unlike the setter it reports true whenever
            // the bounds checks pass.
            if (index >= Length || Data == null || target == null)
                return false;
            if (target.Length < nbytes)
                return false;
            if (index+nbytes-1 >= Length)
                return false;
            for (ushort i=0; i<nbytes; i++)
                target[i] = Data[index+i];
            return true;
            }
        //------------------------------
        public bool GetDataAtIndex( ushort index, ref byte data )
            {
            // data is zeroed first, so a failed read always leaves 0.
            data = 0;
            byte[] bs = new byte[1];
            if (!GetDataAtIndex( index, 1, bs ))
                return false;
            data = bs[0];
            return true;
            }
        //------------------------------
        public bool GetOffsetDataAtIndex( ushort index, ushort nbytes, byte[] target, uint targetoffset )
            {
            if (index >= Length || Data == null || target == null)
                return false;
            if (target.Length < nbytes)
                return false;
            if (index+nbytes-1 >= Length)
                return false;
            // Also checks that the slice fits in target starting at targetoffset.
            if (targetoffset+nbytes-1 >= target.Length)
                return false;
            for (ushort i=0; i<nbytes; i++)
                target[targetoffset+i] = Data[index+i];
            return true;
            }
        //------------------------------
        public bool GetDataAtAddress( ushort address, ushort nbytes, byte[] target )
            {
            if (address < Start || address > End)
                return false;
            ushort index = (ushort)(address - Start);
            return GetDataAtIndex( index, nbytes, target );
            }
        //------------------------------
        public bool GetDataAtAddress( ushort address, ref byte data )
            {
            data = 0;
            if (address < Start || address > End)
                return false;
            ushort index = (ushort)(address - Start);
            return GetDataAtIndex( index, ref data );
            }
        //------------------------------
        public bool GetDataFromAddress( ushort start, ushort end, byte[] target )
            {
            if (start < Start || start > End || end < Start || end > End)
                return false;
            if (end < start)
                return false;
            ushort index = (ushort)(start - Start);
            ushort nbytes = (ushort)(end-start+1);
            return GetDataAtIndex( index, nbytes, target );
            }
        //------------------------------
        public bool CopyDataFrom( AddressRange source )
            {
            // Only lengths are compared, not addresses, so equal-sized ranges anywhere can
            // exchange data; a missing buffer here is allocated first.
            if (this.Length == 0 || source.Length == 0 || !source.HasData)
                return false;
            if (this.Length != source.Length)
                return false;
            if (!HasData)
                NewData();
            for (ushort i = 0; i < Length; i++)
                Data[i] = source.Data[i];
            return true;
            }
        //------------------------------
        public bool CopyDataIndex( AddressRange source, ushort sourcestartindex, ushort targetstartindex, ushort nbytes )
            {
            if (source == null)
                return false;
            if (this.Length == 0 || source.Length == 0 || !source.HasData)
                return false;
            // Both slices must fit; with a source Length of 16 and start index 10, six bytes
            // (indexes 10..15) pass but seven fail.
            if (sourcestartindex+nbytes-1 >= source.Length)
                return false;
            if (targetstartindex+nbytes-1 >= Length)
                return false;
            if (!HasData)
                NewData();
            for (ushort i = 0; i < nbytes; i++)
                Data[targetstartindex+i] = source.Data[sourcestartindex+i];
            return true;
            }
        //------------------------------
        public bool CopyDataAddresses( AddressRange source, ushort sourcestartaddress, ushort targetstartaddress, ushort nbytes )
            {
            if (source == null)
                return false;
            if (sourcestartaddress < source.Start || sourcestartaddress > source.End)
                return false;
            if (targetstartaddress < Start || targetstartaddress > End)
                return false;
            ushort sourcestartindex = (ushort)(sourcestartaddress - source.Start);
            ushort targetstartindex = (ushort)(targetstartaddress - Start);
            return CopyDataIndex( source, sourcestartindex, targetstartindex, nbytes );
            }
        //------------------------------
        public void CopyFrom(AddressRange source)
            {
            // Reset drops this range's old buffer, so afterwards data exists only if the source
            // had data; CopyDataFrom then allocates a fresh array.
            Reset();
            Device = source.Device;
            Class = source.Class;
            Segment = source.Segment;
            Start = source.Start;
            End = source.End;
            Tag = source.Tag;
            SerialSegment = source.SerialSegment;
            CopyDataFrom( source );
            }
        //------------------------------
        public AddressRange Clone()
            {
            // Because CopyFrom resets before copying, the clone always owns a separate buffer
            // rather than sharing this one.
            AddressRange ar = new AddressRange();
            ar.CopyFrom( this );
            return ar;
            }
        //------------------------------
        public ComparedRange Compare( AddressRange comparedrange )
            {
            // Results describe comparedrange relative to this range. Device and class differences
            // win before any position test, and a different segment counts as wholly before or
            // after regardless of addresses.
            if (comparedrange == null)
                return ComparedRange.IsIllegal;

            // Compare major partitions of this object

            if (this.Device != comparedrange.Device)
                return ComparedRange.HasDifferentDevice;
            if (Class != comparedrange.Class)
                return ComparedRange.HasDifferentClass;

            if (comparedrange.Segment < Segment)
                return ComparedRange.IsBeforeThis;
            if (comparedrange.Segment > Segment)
                return ComparedRange.IsAfterThis;

            if ((comparedrange.Start == Start) && (comparedrange.End == End))
                return ComparedRange.IsSame;


            // With this range at 100h..1FFh, 80h..FFh is contiguous with the start, while 80h..FEh
            // is only before it; the end case mirrors this.
            if ((comparedrange.Start < Start) && (comparedrange.End < Start))
                {
                if ((comparedrange.End+1 == Start) && Start != 0)
                    return ComparedRange.IsContigousWithStart;
                return ComparedRange.IsBeforeThis;
                }
            if ((comparedrange.Start > End) && (comparedrange.End > End))
                {
                if ((End+1 == comparedrange.Start) && End != 65535)
                    return ComparedRange.IsContigousWithEnd;
                return ComparedRange.IsAfterThis;
                }
            // Contains means comparedrange encloses this range. Among the partial cases,
            // 180h..27Fh against 100h..1FFh starts inside, giving HasStartOverlap, and 80h..17Fh
            // gives HasEndOverlap.
            if ((comparedrange.Start <= Start) && (comparedrange.End >= End))
                return ComparedRange.Contains;
            if ((comparedrange.Start >= Start) && (comparedrange.End <= End))
                return ComparedRange.IsContained;
            if ((comparedrange.Start >= Start) && (comparedrange.Start <= End))
                return ComparedRange.HasStartOverlap;
            if ((comparedrange.End >= Start) && (comparedrange.End <= End))
                return ComparedRange.HasEndOverlap;
            return ComparedRange.IsIllegal;
            }
        //------------------------------
        public ComparedRange Compare( ushort dev, DataClass cls, ushort seg, ushort start, ushort end )
            {
            AddressRange ar = new AddressRange();
            ar.FromStartAndEnd( dev, cls, seg, start, end, false );
            return Compare( ar );
            }
        //-------------------------------
        public bool IsIdentical( AddressRange other )
            {
            if (Device != other.Device)
                return false;
            if (Class != other.Class)
                return false;
            if (Segment != other.Segment)
                return false;
            if (Start != other.Start)
                return false;
            if (End != other.End)
                return false;
            if (Tag != other.Tag)
                return false;
            if (SerialSegment != other.SerialSegment)
                return false;
            if ((HasData && !other.HasData) || (!HasData && other.HasData))
                return false;
            if (HasData)
                {
                for (ushort i=0; i<Length; i++)         // both of same length - HasData covers this
                    {
                    if (Data[i] != other.Data[i])
                        return false;
                    }
                }
            return true;
            }


        //------------------------------
        public bool MergeWith(AddressRange other)
            {
            if (other == null)
                return false;

            // Merging succeeds only for overlapping, contained, identical or adjacent ranges in
            // the same device, class and segment; anything else returns false and leaves this
            // range unchanged. The merged extent is the union of both ranges.
            AddressRange merged = new AddressRange();
            int i;

            // Create the merged range
            string tag = Tag;
            // Saved because merged carries no tag or serial segment, and CopyFrom would otherwise
            // overwrite this range's values.
            ushort serialsegment = SerialSegment;

			bool hasData = false;
			if ( HasData || other.HasData )
				{
				hasData = true;
				}

            // For this 100h..1FFh and other 180h..27Fh, Compare gives HasStartOverlap and the
            // merged range becomes 100h..27Fh.
            switch (Compare(other))
                {
                case ComparedRange.HasStartOverlap:
                    merged.FromStartAndEnd( Device, Class, Segment, Start, other.End, hasData );
                    break;
                case ComparedRange.HasEndOverlap:
                    merged.FromStartAndEnd( Device, Class, Segment, other.Start, End, hasData);
                    break;
                case ComparedRange.IsContigousWithStart:
                    merged.FromStartAndEnd( Device, Class, Segment, other.Start, End, hasData );
                    break;
                case ComparedRange.IsContigousWithEnd:
                    merged.FromStartAndEnd( Device, Class, Segment, Start, other.End, hasData );
                    break;
                case ComparedRange.Contains:
                    merged.FromStartAndEnd( Device, Class, Segment, other.Start, other.End, hasData );
                    break;
                case ComparedRange.IsSame:
                case ComparedRange.IsContained:
                    merged.FromStartAndEnd( Device, Class, Segment, Start, End, hasData );
                    break;
                default:
                    return false;
                }
            if (HasData)
                {
                i = Start;
                while (i <= End)        // this Length may range from 0..65536
                    {
                    merged.Data[ i - merged.Start ] = Data[ i - Start ];
                    i++;
                    }
                }
            // Other's bytes are copied after this range's, so where the two overlap the other
            // range's values win; addresses only one side covers keep that side's bytes.
            if (other.HasData)
                {
                i = other.Start;
                while (i <= other.End)        // this Length may range from 0..65535
                    {
                    merged.Data[ i - merged.Start ] = other.Data[ i - other.Start ];
                    i++;
                    }
                }
            // Takes over the merged bounds and buffer, then restores this range's saved tag and
            // serial segment.
            CopyFrom( merged );
            Tag = tag;
            SerialSegment = serialsegment;
            return true;
            }
        //------------------------------
        // Force range to be even sized with even offset
        //  - preserve data
        public void ForceEven()
            {
            // Start is rounded down to even and End up to odd, so the length becomes even, e.g.
            // 101h..104h becomes 100h..105h.
            ushort oldstart = Start;
            ushort oldend = End;
            if (Start % 2 == 1)
                Start--;
            if (End % 2 == 0)
                End++;

            if (Data != null)
                {
                // Old bytes are saved first because NewData discards the buffer. They land one
                // index later when Start moved down, and any added byte keeps EmptyData.
                byte[] olddata = new byte[oldend-oldstart+1];
                ushort i;
                for (i=0; i<oldend-oldstart+1; i++)
                    olddata[i] = Data[i];
                NewData();
                for (i=0; i<oldend-oldstart+1; i++)
                    {
                    if (oldstart == Start)
                        Data[i] = olddata[i];
                    else
                        Data[1+i] = olddata[i];
                    }
                }
            }
        //------------------------------
        public bool Fragment( ushort maxsize, bool splitpages, LinkedList<AddressRange> fragments )
            {
            //   Fragment the range into subranges with oprtional max size & page restriction
            //  - return true if fragmentation ok (always fragments if needed?), false if not needed / not ok
            // maxsize = non zero, size to limit each range to
            // splitpages = if true, also force splitting along page boundaries

            // Clear the linked list of fragments
            if (fragments == null) return false;
            // Returns false with an empty list when no split is needed, that is when the range
            // fits maxsize and either page splitting is off or Start and End share a page.
            fragments.Clear();
            if (maxsize == 0 || Length <= maxsize)
                {
                if (!splitpages)
                    return false;
                if ( (Start & 0xFF00) == (End & 0xFF00) )
                    return false;
                }

            int remaining = Length;
            ushort rangelength;
            ushort rangestart = Start;
            ushort currentpageend;

            ushort copyoffset = 0;

            while (remaining > 0)
                {
                // Length can reach 65536, which does not fit the 16-bit piece length, hence the
                // cap before the maxsize and page limits.
                rangelength = (ushort)Math.Min( remaining, (int)ushort.MaxValue );
                if (maxsize > 0 && rangelength > maxsize)
                    rangelength = maxsize;
                if (splitpages)
                    {
                    // Pieces may not cross a 256-byte page. Start F0h, length 40h, maxsize 20h
                    // gives F0h..FFh (cut at the page end), 100h..11Fh, then 120h..12Fh.
                    currentpageend = (ushort)( (rangestart&0xFF00) | 0xFF );
                    if (rangelength > currentpageend-rangestart+1)
                        rangelength = (ushort)(currentpageend-rangestart+1);
                    }
                AddressRange ar = new AddressRange();
                // Fragments keep this range's device, class and segment.
                ar.FromStartAndSize( Device, Class, Segment, rangestart, rangelength, HasData );
                ar.Tag = Tag;                               // propagate tag and serial segment
                ar.SerialSegment = SerialSegment;
                fragments.AddLast(ar);
                if (HasData)
                    ar.CopyDataIndex(this, copyoffset, 0, rangelength);
                // copyoffset tracks the same position as a source index, so each piece copies its
                // own slice of this buffer.
                rangestart += rangelength;
                copyoffset += rangelength;
                remaining -= rangelength;
                }

            return true;
            }
        //------------------------------
        public static LinkedList<AddressRange> Exclude( AddressRange source, AddressRange exclude )
            {
            // Returns the source object itself (not a copy) when it does not overlap exclude, or
            // when exclude is null. Any overlapping result, partial ones included, yields an empty
            // list.
            LinkedList<AddressRange> remaining = new LinkedList<AddressRange>();
            if (source == null)
                return remaining;
            if (exclude == null)
                {
                remaining.AddLast( source );   // same case as if there was no overlap anyway
                return remaining;
                }
            switch (source.Compare(exclude))
                {
                case ComparedRange.IsSame:
                case ComparedRange.HasStartOverlap:
                case ComparedRange.HasEndOverlap:
                case ComparedRange.Contains:
                case ComparedRange.IsContained:
                    break;
                default:
                    remaining.AddLast(source);
                    break;
                }
            
            return remaining;
            }
        //------------------------------
        public bool GetOverlappingAddresses(AddressRange other, out ushort overlapstart, out ushort overlapend )
            {
            // Out values stay 0 when there is no overlap or other is null. For this 100h..1FFh and
            // other 180h..27Fh, HasStartOverlap gives an overlap of 180h..1FFh.
            overlapstart = overlapend = 0;
            if (other == null)
                return false;
            ComparedRange c = Compare( other );
            bool overlaps = false;
            switch ( c )
                {
                case ComparedRange.IsSame:
                    overlaps = true;
                    overlapstart = Start;
                    overlapend = End;
                    break;
                case ComparedRange.HasStartOverlap:
                    overlaps = true;
                    overlapstart = other.Start;
                    overlapend = End;
                    break;
                case ComparedRange.HasEndOverlap:
                    overlaps = true;
                    overlapstart = Start;
                    overlapend = other.End;
                    break;
                case ComparedRange.Contains:
                    overlaps = true;
                    overlapstart = Start;
                    overlapend = End;
                    break;
                case ComparedRange.IsContained:
                    overlaps = true;
                    overlapstart = other.Start;
                    overlapend = other.End;
                    break;
                }
            return overlaps;
            }
        //------------------------------
        public bool GetOverlappingOffsets( AddressRange other, out ushort thisstartoffset, out ushort thisendoffset,
                                                               out ushort otherstartoffset, out ushort otherendoffset )
            {
            thisstartoffset = thisendoffset = 0;
            otherstartoffset = otherendoffset = 0;
            if (other == null)
                return false;
            ushort osa, oea;
            osa = 0; oea = 0;
            if (!GetOverlappingAddresses( other, out osa, out oea))
                return false;
            // Converts the shared addresses into indexes in each buffer; the 180h..1FFh example
            // becomes 80h..FFh in this range and 0..7Fh in the other.
            thisstartoffset = (ushort)(osa - Start);
            thisendoffset = (ushort)(oea - Start);
            otherstartoffset = (ushort)(osa - other.Start);
            otherendoffset = (ushort)(oea - other.Start);
            return true;
            }
        //------------------------------
        public int CompareTo(object obj)
            {
            // Exact type match is required, so instances of derived types and other objects all
            // compare as -1. Otherwise ordering is by device, class, segment, start and end, in
            // that order.
            if (obj.GetType() != typeof(AddressRange))
                return -1;
            AddressRange ar = (AddressRange)obj;
            if (Device < ar.Device)
                return -1;
            if (Device > ar.Device)
                return 1;
            if (Class < ar.Class)
                return -1;
            if (Class > ar.Class)
                return 1;
            if (Segment < ar.Segment)
                return -1;
            if (Segment > ar.Segment)
                return 1;
            if (Start < ar.Start)
                return -1;
            if (Start > ar.Start)
                return 1;
            if (End < ar.End)
                return -1;
            if (End > ar.End)
                return 1;
            return 0;
            }
        //-------------------------------
        public string ToString(bool data)
            {
            // The hex dump is appended only when requested and a buffer exists; the header fields
            // print in hex with four digits.
            string s = "";
            s = String.Format( "Device={0} Class={1} Seg={2:X04}h Start={3:X04}h End={4:X04}h", Device, Class, Segment, Start, End );
            if (Data != null)
                if (data)
                    s += EldaRix.StringUtility.DumpByteData( Data, 16, true );
            return s;
            }
        }
    }
