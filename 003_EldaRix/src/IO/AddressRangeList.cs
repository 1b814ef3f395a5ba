using System;
using System.Collections.Generic;
using System.Linq;
using EldaRix.Data;

namespace EldaRix.IO
{
    /// <summary>
    /// An ordered list of adress ranges, with methods to add new entries and check against existing segments
    /// for overlaps, containments etc.
    /// </summary>
    public class AddressRangeList : LinkedList<AddressRange>
    {
        protected bool Overlap;

        /// <summary>
        /// if>0, no segment longer than this can be added
        /// and adding longer segments will cause the longer segment
        /// to be broken into sizelimit sized sections.
        /// </summary>
        public ushort SizeLimit;

        /// <summary>
        /// True if the most recent addition of an AddressRange for this list
        /// failed because the addressrange would have overlapped two others
        /// in the same list.
        /// </summary>
        public bool HasOverlap
        {
            get { return Overlap; }
        }

        /// <summary>
        /// Constructor for the address range list
        /// </summary>
        public AddressRangeList()
            : base()
        {
            this.Reset();
        }

        /// <summary>
        /// Removes all ranges from the list and resets the list
        /// to the original state it was in when it was created
        /// </summary>
        public void Reset()
        {
            Clear();
            Overlap = false;
            SizeLimit = 0;
        }

        /// <summary>
        /// Adds one new address range to this list. The ranges are stored ordered
        /// based on device, class, segment and offset.
        /// </summary>
        /// <param name="address">The new addreess range to add to the list</param>
        /// <param name="flags">
        /// AddressRangeFlags value, flags can be combined: 
        /// Optimise means that overlapping and equal segments will not be stored twice, 
        /// if the overlap is not acceptable, the add is aborted.
        /// Split pages means that a segment that falls over a 64k page boundary is split
        /// in two contigous sections that lay entirely within the page boundary.
        /// AllocateData attempts to allocate data areas to each address range to hold
        /// appropriate data.
        /// </param>
        /// <returns>True if the address range was added, falses otherewise</returns>
        public bool Add(AddressRange address, AddressRangeFlags flags)
        {
            bool optimise;
            bool setdata;
            bool sort, forcewordaligned, mergeredundantonly, splitpages;

            AddressRange comp = null;
            AddressRange addrtoload;
            bool insertition;
            bool overlap;
            LinkedListNode<AddressRange> stopnode = null;
            LinkedListNode<AddressRange> startnode;

            if (address == null) return false;

            optimise = (flags & AddressRangeFlags.Optimise) == AddressRangeFlags.Optimise;
            setdata = (flags & AddressRangeFlags.AllocateData) == AddressRangeFlags.AllocateData;
            sort = (flags & AddressRangeFlags.Sort) == AddressRangeFlags.Sort;
            forcewordaligned = (flags & AddressRangeFlags.ForceWordAligned) == AddressRangeFlags.ForceWordAligned;
            mergeredundantonly = (flags & AddressRangeFlags.MergeRedundantOnly) == AddressRangeFlags.MergeRedundantOnly;
            splitpages = (flags & AddressRangeFlags.SplitPages) == AddressRangeFlags.SplitPages;

            addrtoload = new AddressRange();
            addrtoload.CopyFrom(address);
            if (forcewordaligned) addrtoload.ForceEven();

            insertition = false;
            overlap = false;

            // Without Optimise or Sort no comparison is made and the range is always appended at
            // the tail. stopnode then stays null, which is safe only because insert() is never
            // reached in that case.
            if (optimise || sort)
            {
                startnode = First;
                while (startnode != null)
                {
                    stopnode = startnode;
                    comp = startnode.Value;
                    startnode = startnode.Next;
                    // The scan stops at the first node that calls for an insertion or a merge.
                    // Lists built with Sort are in device, class, segment and offset order, so the
                    // first match is where the new range belongs.
                    switch (comp.Compare(addrtoload))
                    {
                        case ComparedRange.IsIllegal:
                            // The same false is returned for an illegal comparison and for a null
                            // argument. HasOverlap is left unchanged.
                            return false; //abort, a null adress range has been added by some programmer error
                        case ComparedRange.HasDifferentDevice:
                            // A different device or class only decides an insertion when Sort is
                            // set and the new value is lower. Otherwise the scan moves on, so
                            // lists stay grouped by device and then class.
                            if (sort && addrtoload.GetDevice() < comp.GetDevice()) insertition = true;
                            break;
                        case ComparedRange.HasDifferentClass:
                            if (sort && addrtoload.GetDataClass() < comp.GetDataClass()) insertition = true;
                            break;
                        case ComparedRange.IsSame:
                            if (optimise)
                            {
                                // A range that is equal to, or inside, an existing one is not
                                // stored again. The existing range only gets a buffer when data
                                // was asked for, and the call still reports success.
                                if (setdata && !comp.HasData) comp.NewData();
                                return true; //abort, equal entry exists
                            }
                            break;
                        case ComparedRange.IsContained:
                            if (optimise)
                            {
                                if (setdata && !comp.HasData) comp.NewData();
                                return true; //abort, contained in existing entry
                            }
                            break;
                        case ComparedRange.IsBeforeThis:
                            if (sort) insertition = true;
                            break;
                        case ComparedRange.HasStartOverlap:
                            // When MergeRedundantOnly is set, an overlapping or touching range is
                            // not merged. It is inserted as its own entry (where Sort allows), so
                            // only redundant duplicates are folded.
                            if (optimise && !mergeredundantonly) overlap = true;
                            break;
                        case ComparedRange.HasEndOverlap:
                            if (optimise && !mergeredundantonly) overlap = true;
                            else if (sort) insertition = true;
                            break;
                        case ComparedRange.IsContigousWithStart:
                            if (optimise && !mergeredundantonly) overlap = true;
                            else if (sort) insertition = true;
                            break;
                        case ComparedRange.IsContigousWithEnd:
                            if (optimise && !mergeredundantonly) overlap = true;
                            break;
                        case ComparedRange.Contains:
                            // A new range that swallows an existing one is merged when Optimise is
                            // set. Otherwise it is always inserted before that node, even without
                            // Sort.
                            if (optimise) overlap = true;
                            else insertition = true;
                            break;
                    }
                    if (insertition || overlap) break;
                }
            }
            if (!insertition && !overlap)
            {
                addtotail(addrtoload, setdata);
            }
            else if (insertition)
            {
                insert(addrtoload, setdata, stopnode);
            }
            else //overlap
            {
                // comp is the last node compared, the one that set overlap. A merge does not
                // reorder the list or check the merged range against the nodes after it.
                comp.MergeWith(addrtoload); //keep existing data, copy data from new available indexes only to the combined range
            }
            // Fragment runs after every successful add, including the merge path, so SizeLimit and
            // page splitting apply to ranges that were grown by merging.
            fragment(splitpages);

            return true;
        }

        /// <summary>
        /// Adds all address segments contined in another AddressRangeList to this list, subject
        /// to the limitations posed in the AddressRangeFlags value.
        /// </summary>
        /// <param name="list">The list of AddressRanges to be added to this list</param>
        /// <param name="flags">Seem the other Add method above for use of flags</param>
        /// <returns>True if any of the ranges from the passed list could be added</returns>
        public bool Add(AddressRangeList list, AddressRangeFlags flags)
        {
            LinkedListNode<AddressRange> start;
            bool result = false;

            if (list == null) return false;

            for (start = list.First; start != null; start = start.Next)
            {
                result |= this.Add(start.Value, flags);
            }

            return result;
        }

        /// <summary>
        /// Creates an address range list that covers an area starting at the provided 
        /// segment and adress, of the specified size.
        /// </summary>
        /// <param name="cls">The class for the resulting address range list content overage</param>
        /// <param name="seg">>The segment at which the coverage shall start</param>
        /// <param name="start">The start offset in the first segment of coverage</param>
        /// <param name="size">The size (in bytes) of the coverage requested</param>
        /// <param name="flags">As per the AddressRangeFlags</param>
        public bool FromStartAndSize(DataClass cls, ushort seg, ushort start, uint size, AddressRangeFlags flags)
        {
            uint sizeavailable;
            uint tocopy;
            ushort startaddress, endaddress;
            ushort segment;
            AddressRange range;

            if (size == 0) return false;

            sizeavailable = size;
            startaddress = start;
            segment = seg;

            do
            {
                tocopy = sizeavailable;
                // Each piece is capped at the end of its 64K segment. start 0xFFF0 with size 0x20
                // yields 0x10 bytes in seg and 0x10 bytes from offset 0 in seg+1.
                if (tocopy > (0x10000 - startaddress))
                {
                    tocopy = (uint)(0x10000 - startaddress);
                }
                // tocopy is at least 1 and at most 0x10000 - startaddress, so the inclusive end
                // stays within 0..0xFFFF.
                endaddress = (ushort)(startaddress + tocopy - 1);
                range = new AddressRange();
                range.FromStartAndEnd(cls, segment, startaddress, endaddress, false);
                // The result of Add is ignored, so this method returns true once size is non-zero,
                // even if some pieces were rejected.
                Add(range, flags);
                startaddress = 0;
                sizeavailable -= tocopy;
                // The segment counter is a ushort. A size that runs past segment 0xFFFF wraps
                // around to segment 0.
                ++segment;
            } while (sizeavailable > 0);

            return true;
        }

        protected void addtotail(AddressRange toadd, bool needsdata)
        {
            LinkedListNode<AddressRange> start;
            AddressRange address;
            AddressRange addrtoadd = new AddressRange();
            addrtoadd.CopyFrom(toadd);
            if (needsdata && !addrtoadd.HasData) addrtoadd.NewData();

            // Nothing is rejected here. An overlap with any existing entry only sets HasOverlap,
            // and the range is still appended. RealtimeRequest.Create refuses lists that have this
            // flag set.
            for (start = this.First; start != null; start = start.Next)
            {
                address = start.Value;
                switch (address.Compare(addrtoadd))
                {
                    case ComparedRange.IsSame:
                    case ComparedRange.HasStartOverlap:
                    case ComparedRange.HasEndOverlap:
                    case ComparedRange.Contains:
                    case ComparedRange.IsContained:
                        Overlap = true;
                        break;
                }
            }
            this.AddLast(addrtoadd);
        }

        protected void insert(AddressRange toadd, bool needsdata, LinkedListNode<AddressRange> insertpos)
        {
            AddressRange addrtoadd = new AddressRange();
            addrtoadd.CopyFrom(toadd);
            if (needsdata && !addrtoadd.HasData) addrtoadd.NewData();

            // insertpos must be a node of this list. Add passes the node whose comparison asked
            // for an insertion, so the new range goes in front of it.
            this.AddBefore(insertpos, addrtoadd);
        }

        protected void fragment(bool splitpages)
        {
            LinkedListNode<AddressRange> startnode, nextnode, putafterthis;
            AddressRange addr;
            LinkedList<AddressRange> splits = new LinkedList<AddressRange>();

            if ((SizeLimit == 0) && !splitpages) return;

            startnode = First;
            while (startnode != null)
            {
                nextnode = startnode;
                addr = startnode.Value;
                startnode = startnode.Next;
                // With SizeLimit 0 and page splitting on, every range is offered to Fragment,
                // because any Length is greater than zero.
                if ((addr.Length > SizeLimit) || splitpages)
                {
                    if (addr.Fragment(SizeLimit, splitpages, splits))
                    {
                        // The pieces are added after the original node from last to first, so they
                        // end up in ascending order. The original node is then removed. startnode
                        // already points past them, so the new pieces are not fragmented again.
                        for (putafterthis = splits.Last; putafterthis != null; putafterthis = putafterthis.Previous)
                        {
                            this.AddAfter(nextnode, putafterthis.Value);
                        }
                        this.Remove(nextnode);
                        splits.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Sums up the total number of bytes in all ranges within this list.
        /// </summary>
        /// <returns>(int)The sum of all (int)lenths of all ranges in this list</returns>
        public int GetSummedLength()
        {
            LinkedListNode<AddressRange> start;
            int sum = 0;
            // This is the length reported by the ranges themselves. It is used to size blobs and
            // realtime blocks, so merges or splits that change lengths change it too.
            for (start = First; start != null; start = start.Next) sum += start.Value.Length;
            return sum;
        }

        /// <summary>
        /// Fails if the list is empty.
        /// Otherwise checks if all address ranges in the list are of the same data class.
        /// </summary>
        /// <returns>True if the first item in the list and all others in the list have the same data class</returns>
        public bool SameDataClass()
        {
            if (Count == 0) return false;
            LinkedListNode<AddressRange> start;
            DataClass cls;
            cls = First.Value.GetDataClass();

            for (start = First; start != null; start = start.Next)
            {
                if (start.Value.GetDataClass() != cls) return false;
            }
            return true;
        }

        /// <summary>
        /// Fails if the list is empty.
        /// Otherwise checks if all address ranges in the list are: a) of the same data class and;
        /// b) are all in the same segment.
        /// </summary>
        /// <returns>True if all items in the list have the same data class and segment</returns>
        public bool SameDataClassAndSegment()
        {
            if (Count == 0) return false;
            LinkedListNode<AddressRange> start;
            DataClass cls; ushort seg;
            cls = First.Value.GetDataClass();
            seg = First.Value.GetSegment();

            for (start = First; start != null; start = start.Next)
            {
                if (start.Value.GetDataClass() != cls || start.Value.GetSegment() != seg) return false;
            }
            return true;
        }

        public void CopyFrom(AddressRangeList source)
        {
            LinkedListNode<AddressRange> srcnode;

            Reset();
            if (source == null) return;
            for (srcnode = source.First; srcnode != null; srcnode = srcnode.Next)
            {
                AddressRange copy = new AddressRange();
                copy.CopyFrom(srcnode.Value);
                this.AddLast(copy);
            }
            SizeLimit = source.SizeLimit;
            // The overlap flag is copied across along with the ranges, so a copy still reports an
            // overlap found in its source.
            Overlap = source.Overlap;
        }

        /// <summary>
        /// Clears all content from existing byte buffers, and allocates new byte
        /// buffers (of size 0 to match the address range of the addresses in the list,
        /// filled with zeros) for all elements within this list.
        /// </summary>
        public void NewData()
        {
            LinkedListNode<AddressRange> node;

            for (node = First; node != null; node = node.Next)
            {
                node.Value.NewData();
            }
        }

        /// <summary>
        /// Clears the content from all byte buffers attached to elements within
        /// this list. New buffers are not allocated once data has been cleared
        /// </summary>
        public void ClearData()
        {
            LinkedListNode<AddressRange> node;

            for (node = this.First; node != null; node = node.Next)
            {
                node.Value.ClearData();
            }
        }

        /// <summary>
        /// Sets all bytes in all segments contained in this list to a single value
        /// </summary>
        /// <param name="b">Byte to be copied to all data locations in all segments in this list</param>
        public void SetAllDataToValue(byte b)
        {
            LinkedListNode<AddressRange> node;

            for (node = this.First; node != null; node = node.Next)
            {
                node.Value.SetAllDataToValue(b);
            }
        }

        public bool Contains(AddressRange addr, bool forcewordaligned)
        {
            LinkedListNode<AddressRange> start;
            AddressRange addrcopy;
            ComparedRange comp;
            bool foundstart, foundend;
            ushort addrindex, tindex_s, rindex_s, tindex_e, rindex_e;
            ushort overlap;

            if (addr == null) return false;
            addrcopy = new AddressRange();
            addrcopy.CopyFrom(addr);
            if (forcewordaligned) addrcopy.ForceEven();

            foundstart = foundend = false;
            overlap = 0;
            for (start = First; start != null; start = start.Next)
            {
                comp = start.Value.Compare(addrcopy);
                switch (comp)
                {
                    case ComparedRange.IsBeforeThis:
                    case ComparedRange.IsAfterThis:
                        continue;
                    case ComparedRange.IsIllegal:
                        return false;
                    case ComparedRange.IsSame:
                    case ComparedRange.IsContained:
                        return true;
                    case ComparedRange.HasStartOverlap:
                        foundstart = true;
                        start.Value.GetOverlappingOffsets(addrcopy, out addrindex, out tindex_s, out rindex_s, out tindex_e);
                        // Lengths are added as ushort without a bounds check. Overlap pieces
                        // longer than 64K in total would wrap around.
                        overlap += (ushort)((tindex_e-rindex_s) + 1);
                        continue;
                    case ComparedRange.HasEndOverlap:
                        foundend = true;
                        start.Value.GetOverlappingOffsets(addrcopy, out addrindex, out tindex_s, out rindex_s, out tindex_e);
                        overlap += (ushort)((tindex_e-rindex_s) + 1);
                        continue;
                }
            }
            // A range that is not held by a single entry counts as contained only if one entry
            // covers its start, one covers its end, and the two overlaps add up to its full
            // length. A range spread over three or more entries is never treated as contained.
            if (foundstart)
            {
                if (foundend)
                {
                    if (overlap == addrcopy.Length) return true;
                }
            }
            return false;
        }

        public bool Contains(AddressRangeList list, bool forcewordaligned)
        {
            LinkedListNode<AddressRange> start;
            if (list == null) return false;
            for (start = list.First; start != null; start = start.Next)
            {
                // An empty list passed in is treated as contained, so this returns true.
                if (Contains(start.Value, forcewordaligned) == false) return false;
            }
            return true;
        }

        public string ToString(bool data)
        {
            LinkedListNode<AddressRange> node;
            string str;
            str = "";
            for (node = First; node != null; node = node.Next)
            {
                str += node.Value.ToString(data);
            }
            return str;
        }

        /// <summary>
        /// Loads the provided blob with data contained within the addressrangelist, the destination
        /// don't have to cover the same overall address range, the load takes place from/to data 
        /// within the addresses collected in both containers, the containers do however have to cover
        /// exactly the same size of data
        /// </summary>
        /// <param name="loadaddr">The address range(s) to load in the target blob</param>
        /// <param name="target">The blob in which all data in this list should be loaded</param>
        /// <param name="startcell">Start cell in Blob in which to load</param>
        /// <param name="littleendiansource">True, when data stored in the adress range buffers are stored in little endian order</param>
        /// <returns>True if all data in this list could be loaded to corresponding addresses on the provided blob, False otherwise</returns>
        public bool LoadToBlob(AddressRange loadaddr, Blob target, uint startcell, bool littleendiansource)
        {
            LinkedListNode<AddressRange> start;
            byte el;
            ushort chunkstartaddr;
            ushort chunkendaddr;
            ushort el_chunkstartaddr;
            ushort el_chunkendaddr;
            uint cellnum;
            uint chunksize;
            uint totcopied;

            if (loadaddr == null) return false;
            if (target == null) return false;

            el = target.BytesPerCell;
            if (el == 0) return false;
            totcopied = 0;

            for (start = First; start != null; start = start.Next)
            {
                if (start.Value.GetOverlappingOffsets(loadaddr, out chunkstartaddr, out chunkendaddr,
                                                                        out el_chunkstartaddr, out el_chunkendaddr))
                {
                    // A chunk is copied only when its start in this list, its start in the load
                    // range and its end plus one all fall on cell boundaries. A misaligned chunk
                    // is skipped, adds nothing to totcopied, and so makes the length check below
                    // fail.
                    if (chunkstartaddr % el == 0 && el_chunkstartaddr % el == 0 && (el_chunkendaddr + 1) % el == 0)
                    {
                        chunksize = ((((uint)chunkendaddr - (uint)chunkstartaddr) + 1));
                        cellnum = chunksize / el;
                        // The cell index is startcell plus the chunk's byte offset in the load
                        // range divided by the cell size. With 2 bytes per cell, startcell 10 and
                        // an offset of 6, the chunk starts at cell 13.
                        uint cellstart = startcell + (((uint)el_chunkstartaddr) / el);
                        bool didallcopies;
                        // SetCellData takes a flag that is the inverse of littleendiansource, so a
                        // little-endian source passes false. Its didallcopies result is not
                        // checked; success depends only on the byte count below.
                        target.SetCellData(start.Value.DataBuffer, cellstart, (uint)(chunkstartaddr / el), cellnum, littleendiansource ? false : true,out didallcopies);

                        totcopied += chunksize;
                    }
                }
            }

            // The result is true only when the aligned chunks add up to exactly the length of the
            // load range. Any gap, or a chunk skipped for misalignment, returns false even though
            // the other chunks were already written.
            if (totcopied != loadaddr.Length) return false;
            return true;
        }

        /// <summary>
        /// Loads important parts of the data in this AddressRangeList to the provided address range in the
        /// provided blob, as per AddressRangeList.Load(...) for single AddressRanges
        /// </summary>
        /// <param name="loadaddrs">List of all address ranges covered in this overall load of data</param>
        /// <param name="target">Target data blob into which to load data</param>
        /// <param name="startcell">Start cell in Blob in which to load</param>
        /// <param name="littleendiansource">True if the data in this list is stored in little endian order</param>
        /// <returns>True if all address ranges in this list are covered by the provided address range list</returns>
        public bool LoadToBlob(AddressRangeList loadaddrs, Blob target, uint startcell, bool littleendiansource)
        {
            LinkedListNode<AddressRange> start;
            uint currstartaddr;
            bool didall;

            if (loadaddrs == null) return false;
            if (target == null) return false;
            if (loadaddrs.Count == 0) return false;
            if (loadaddrs.GetSummedLength() == 0) return false;
            if(target.BytesPerCell == 0) return false;
            didall = true;
            currstartaddr = startcell;
            for (start = loadaddrs.First; start != null; start = start.Next)
            {
                // Every load range must hold a whole number of cells, because the cell position
                // for the next range advances by Length / BytesPerCell. A range with a part cell
                // stops the whole load at that point, and the ranges before it stay written.
                if ((start.Value.Length % target.BytesPerCell) != 0) return false;
                didall &= LoadToBlob(start.Value, target, currstartaddr, littleendiansource);
                // Load ranges are packed one after another into the blob. With 2 bytes per cell,
                // ranges of 4 and 6 bytes start at startcell and at startcell + 2.
                currstartaddr += (uint)(start.Value.Length / target.BytesPerCell);
            }
            return didall;
        }

  
        /// <summary>
        /// Saves data to the provided location in the provided blob, copies all 
        /// bytes covered in the address range from the blob.
        /// </summary>
        /// <param name="saveaddr">Address range from which to save</param>
        /// <param name="source">Source data blob from which to copy</param>
        /// <param name="startcell">The startcell in the blob where the save should take place</param>
        /// <param name="littleendiantarget">True if the data in this list is to be stored in little endian order</param>
        /// <returns>True if all data from the address range could be copied from matching addresses in the blob, False otherwise</returns>
        public bool SaveFromBlob(AddressRange saveaddr, Blob source, uint startcell, bool littleendiantarget)
        {
            LinkedListNode<AddressRange> start;
            byte el;
            ushort chunkstartaddr;
            ushort chunkendaddr;
            ushort el_chunkstartaddr;
            ushort el_chunkendaddr;
            uint cellnum;
            uint chunksize;
            uint totcopied;

            if (saveaddr == null) return false;
            if (source == null) return false;

            el = source.BytesPerCell;
            if (el == 0) return false;

            totcopied = 0;

            for (start = First; start != null; start = start.Next)
            {
                if (start.Value.GetOverlappingOffsets(saveaddr, out chunkstartaddr, out chunkendaddr,
                                                                        out el_chunkstartaddr, out el_chunkendaddr))
                {
                    // The alignment rule is the same as in LoadToBlob. Chunks that do not start
                    // and end on cell boundaries are not copied and make the call return false.
                    if (chunkstartaddr % el == 0 && el_chunkstartaddr % el == 0 && (el_chunkendaddr + 1) % el == 0)
                    {
                        chunksize = ((((uint)chunkendaddr - (uint)chunkstartaddr) + 1));
                        cellnum = chunksize / el;
                        uint cellstart = startcell + (((uint)el_chunkstartaddr) / el);
                        // GetCellData takes the destination byte offset before the blob cell,
                        // which is the reverse of the argument order passed to SetCellData in
                        // LoadToBlob.
                        source.GetCellData(start.Value.DataBuffer, (uint)(chunkstartaddr/el), cellstart, cellnum, littleendiantarget?false:true);
                        totcopied += chunksize;
                    }
                }
            }
            if (totcopied != saveaddr.Length) return false;
            return true;
        }

        /// <summary>
        /// Copies important parts of the data in the provided address range enties 
        /// to this AddressRangeList data buffers, as per AddreddRangeList.Save(...)
        /// </summary>
        /// <param name="saveaddrs">List of all address ranges covared in this overall save of data</param>
        /// <param name="source">Source data from which to copy/save</param>
        /// <param name="startcell">Startcel in blob from which address range data is to be copied</param>
        /// <param name="littleendiantarget">True if the data in this list is to be stored in little endian order</param>
        /// <returns>True if all address ranges in this list are covered by the provided address range list</returns>
        public bool SaveFromBlob(AddressRangeList saveaddrs, Blob source, uint startcell, bool littleendiantarget)
        {
            LinkedListNode<AddressRange> start;
            uint currstartaddr;
            bool didall;

            if (saveaddrs == null) return false;
            if (source == null) return false;
            if (saveaddrs.Count == 0) return false;
            if (saveaddrs.GetSummedLength() == 0) return false;
            if (source.BytesPerCell == 0) return false;
            didall = true;
            currstartaddr = startcell;
            for (start = saveaddrs.First; start != null; start = start.Next)
            {
                // As in LoadToBlob, a save range that is not a whole number of cells aborts the
                // loop, and ranges already processed keep their data.
                if ((start.Value.Length % source.BytesPerCell) != 0) return false;
                didall &= SaveFromBlob(start.Value, source, currstartaddr, littleendiantarget);
                currstartaddr += (uint)(start.Value.Length / source.BytesPerCell);
            }
            return didall;
        }
    }

    /// <summary>
    /// A client side request for a block of read-only realtime data on the service port
    /// The request contains a data blob with enough room to store all requested data ranges
    /// Realtime requests are registered with the system, so that a selection 
    /// of readonly requests can be grouped together to achieve a higher update frequency - 
    /// the update routines will copy data to all relevant requests when it is transmitted/received
    /// Finally, update priority indicator fields are associated with each RealtimeRequest, a higher relative pri value
    /// will cause a direct link to be read more often than one with fewer relative priority
    /// 
    /// Example: 
    /// 3000 rpm would max be pumped at approx 5700 ecu values accross the serial link at 19k2 bauds.
    /// If a set of twenty variables in the upper rpm range of interest are giving a CPS reading that
    /// spans 10KHz, then at best the resulting CPS reading would have milisecond accuracy - quite unacceptable 
    /// for diagnostic and tuning purposes.
    /// Requesting half the variables of range use scheduling values of eg. 0 and 1 instead of 1 and 2
    /// would allow the variables to be updated at 11.4KHz within ca. 95% of max possible 5700 updates per second.
    /// Scheduling values for realtime requests can be gradually changed while realtime values are being read, but
    /// an upper limit to how large the change is per second must be respected, large frame frequency changes
    /// will cause an abort, and only the basic 1 and 2 request would be left.
    /// RealtimeRequests are associated with a set of AddressRange structs that mark the memory in the slave from which to copy
    /// and the memory in the block into which to store the copied data.
    /// !!! WARNING: A RealtimeRequest MUST point to a Blob that remains valid for the entire length of the blocks use
    /// !!! ANY object pointed to by a request MUST NOT be modified while the system is running with that request in its schedule
    /// </summary>
    public class RealtimeRequest : RENTEVANObject
    {
        /// <summary>
        /// Callbacks when new realtime data has arrived in the copied block
        /// </summary>
        public event NewRealtimeDataHandler NewRealtimeData;

        /// <summary>
        /// The ECUSystem this request is made on behalf of
        /// </summary>
        protected ECUSystem Parent;

        public Blob Target;

        public AddressRangeList Addresses;

        public bool Active;

        /// <summary>
        /// Realtime data area request frequency priority weight, relative to other
        /// concurrent RealtimeRequests in the system. High value of CyclePriority
        /// causes fewer consecutive master requests of this block, a zero in CyclePriority
        /// indicates that particular request sequence has no effect on master polling
        /// NOTE: This field is read/only for client applications
        /// </summary>
        public ushort CyclePriority;

        /// <summary>
        /// The timestamp marks the last time new realtime data was received for all requested
        /// variables - never requested data cause the timestamp to be (the time when the request was created+1ms)
        /// ticks, to keep these old.
        /// </summary>
        public DateTime LastUpdate;


        public RealtimeRequest(ECUSystem sys)
        {
            Parent = sys;
            Reset();
        }

        public override void Reset()
        {
            base.Reset();
            NewRealtimeData = null;
            Addresses = new AddressRangeList();
            Target = null;
            Active = false;
            CyclePriority = 0;
            LastUpdate = DateTime.Now;
        }

        public void OnNewRealtimeData()
        {
            if (Target != null)
            {
                Target.Virgin = false;
            }
            if (NewRealtimeData != null)
            {
                NewRealtimeData(Parent, LastUpdate);
            }
        }

        /// <summary>
        /// Creates a realtime request from the provided AddressRangelist
        /// </summary>
        /// <param name="target">Target data blob for the copied data values from all AddressRanges in the provided addresses list</param>
        /// <param name="addresses">The list of address ranges to copy from the host/mapore/lancer/... memory to realtime client data blob destination</param>
        /// <param name="cyclepriority">The initial request frequency priority for this request</param>
        /// <param name="active">True if the request is started active, False otherwise</param>
        /// <returns>True if the addresses list contains valid addresses, and the blob is the exact size to fit all requested data</returns>
        public bool Create(Blob target, AddressRangeList addresses, ushort cyclepriority, bool active)
        {
            // Reset runs before the argument checks, so a failed Create still clears any earlier
            // state and subscribers.
            Reset();
            if (target == null || addresses == null) return false;
            // The blob must be exactly as large as the summed address lengths. One that is larger
            // or smaller is rejected.
            if (target.NumberBytes != addresses.GetSummedLength()) return false;
            if (addresses.HasOverlap) return false;
            Target = target;
            Addresses.CopyFrom(addresses);
            // The request keeps a copy of the address list with its buffers cleared. Values are
            // delivered into Target, not into these ranges.
            Addresses.ClearData();
            Active = active;
            CyclePriority = cyclepriority;
            return true;
        }

        /// <summary>
        /// Creates a realtime request from the provded AddressRange
        /// The TargetBlob is expected to be able to fit up to the size of the requested address data
        /// </summary>
        /// <param name="target">Target data blob for the copied data values from all AddressRanges in the provided addresses list</param>
        /// <param name="address">The adress range to copy from the host/mapore/lancer/... memory to realtime client data blob destination</param>
        /// <param name="cyclepriority">The initial request frequency priority for this request</param>
        /// <param name="active">True if the request is started active, False otherwise</param>
        /// <returns>True if the address is not null, and the blob is the exact size to fit all address data</returns>
        public bool Create(Blob target, AddressRange address, ushort cyclepriority, bool active)
        {
            AddressRangeList list;
            bool result;
            if (target == null || address == null) return false;
            list = new AddressRangeList();
            // The range is added with no flags, so it is stored unchanged without splitting or
            // alignment.
            list.Add(address, AddressRangeFlags.None);
            result = Create(target, list, cyclepriority, active);
            return result;
        }
    }

    /// <summary>
    /// Internal realtime read only data area, handled by system.
    /// Has its own schedule of how often it should participate in polls
    /// </summary>
    public class RealtimeData : RENTEVANObject
    {
        /// <summary>
        /// All data surrounded by and between the individual request address entries is also requested,
        /// this is normally only a few bytes of fragmentation per registered individual request
        /// </summary>
        public AddressRangeList Data;

        public bool Active;

        /// <summary>
        /// Realtime data area request frequency priority weight, relative to other
        /// concurrent RealtimeRequests in the system. High value of CyclePriority
        /// causes fewer consecutive master requests of this block, a zero in CyclePriority
        /// indicates that particular request sequence has no effect on master polling
        /// NOTE: This field is read/only for consumers of MCL
        /// </summary>
        protected ushort CyclePriority;

        /// <summary>
        /// A real time data area is requested when this value is 0,
        /// otherwise it is decremented for each new message frame available
        /// </summary>
        protected ushort CyclePriorityCount;

        protected LinkedList<RealtimeRequest> Clients;

        public uint Length;

        //----------------------------------------- indexed retrieval stuff

        protected LinkedListNode<AddressRange> AddressPosition;

        protected uint AddressOffset;

        //----------------- Data Updating Stuff

        protected bool Virgin;

        protected uint BytesSet;

        /// <summary>
        /// TRUE if this realtime data area has been updated with new realtime data
        /// from the ECU, in which case it should be transmitted to all clients when the
        /// schedule of transmission arrives (or now if reaching the schedule).
        /// FALSE if the ECU realtime data block has been untouched, in which case its
        /// data is still in sync with its client data and will remain unchanged, since 
        /// the same thing happens both before and after reading the data from 
        /// the ECU in addition to this flag being automatically cleared by the 
        /// transmitting functions following transmission of the entire data set
        /// </summary>
        public bool DataChanged;

        /// <summary>
        /// Default constructor, resets all values
        /// </summary>
        public RealtimeData()
            : base()
        {
            Data = new AddressRangeList();
            this.Reset();
        }

        public override void Reset()
        {
            base.Reset();
            Data.Clear();
            Active = false;
            CyclePriority = 0;
            CyclePriorityCount = 0;
            Clients = new LinkedList<RealtimeRequest>();
            Length = 0;
            AddressPosition = null;
            AddressOffset = 0;
            Virgin = true;
        }

        protected void updateschedule()
        {
            LinkedListNode<RealtimeRequest> request;
            bool first = true;

            Active = false;
            CyclePriority = 0;
            // The counter is reset to 0, so the block is polled on the very next frame after any
            // change in its subscribers.
            CyclePriorityCount = 0;

            for (request = Clients.First; request != null; request = request.Next)
            {
                // The first client sets Active and CyclePriority even if it is inactive. Later
                // clients lower CyclePriority only when they are active, and any active client
                // makes the block active.
                if (first)
                {
                    CyclePriority = request.Value.CyclePriority;
                    Active = request.Value.Active;
                    first = false;
                }
                else
                {
                    if (request.Value.Active)
                    {
                        if (request.Value.CyclePriority < CyclePriority) CyclePriority = request.Value.CyclePriority;
                    }
                    Active |= request.Value.Active;
                }
            }
        }

        /// <summary>
        /// Build a new realtime block of data, containing the addresses of the
        /// provided client Real time request.
        /// </summary>
        /// <param name="client">The RealTimeRequest for which to create a reuest block</param>
        /// <param name="forcewordaligned">Set TRUE if all addresses must be word aligned - even on both ends.</param>
        /// <returns>True if the RealTimeData block could be created for the provided RealtimeRequest, GFalseefore otherwise</returns>
        public bool Create(RealtimeRequest client, bool forcewordaligned)
        {
            AddressRangeFlags flags;
            this.Reset();
            if (client == null) return false;
            flags = AddressRangeFlags.Optimise | AddressRangeFlags.AllocateData | AddressRangeFlags.Sort;
            if (forcewordaligned)
            {
                flags |= AddressRangeFlags.ForceWordAligned;
                // With word alignment every range is cut into 2-byte pieces, and each piece stays
                // inside a single even-aligned word.
                Data.SizeLimit = 2;
            }
            // Optimise plus Sort builds a sorted list with duplicates removed, and AllocateData
            // gives each range a buffer to receive polled data.
            if (!this.Data.Add(client.Addresses, flags)) return false;
            Clients.AddLast(client);
            updateschedule();
            Length = (uint)Data.GetSummedLength();
            return true;
        }

        /// <summary>
        /// Attempts to add the provided RealtimeRequest to this existing request,
        /// If all addresses of the realtime request are already contained (fully included)
        /// in this block, then the block remains unchanged, and the RealtimeRequest is added to the
        /// list of clients subscribing to this block.
        /// If all addresses in this block are contained in the provided RealtimeRequest,
        /// a new data block is allocated which contains all data from the provided RealtimeRequest,
        /// and all data from this block. All data in the provided RealTimeRequest are copied in the
        /// new ranges, and the addition only succeeds if all data in this RealTimeData is present in
        /// the rquest (which would mean a "backward compatable" realtime request, except when the
        /// forcewordalinged requirements are different, or if(either of the two or both is true:)
        /// 1) The request overlaps this block (without containment)
        /// 2) The the block overlaps the request (without containment)
        /// 3) Some addresses of the block are not also found in the request
        /// </summary>
        /// <param name="client">The realtime request from which to find addresses to add</param>
        /// <param name="forcewordaligned">Set TRUE if all addresses in the request must be word aligned - even on both ends.</param>
        /// <returns>True if the RealtimeDataBlock could be joined with the provided RealtimeRequest, False otherwise</returns>
        public bool Join(RealtimeRequest client, bool forcewordaligned)
        {
            LinkedListNode<RealtimeRequest> query;
            LinkedList<RealtimeRequest> oldclients;
            if (client == null) return false;
            // If the block already covers all of the client's addresses, the block is left as is
            // and the client is added as a subscriber.
            if (Data.Contains(client.Addresses, forcewordaligned)) //already contained
            {
                Clients.AddLast(client);
                updateschedule();
                return true;
            }
            // If the client covers the whole block, the block is rebuilt from the client's
            // addresses. The earlier subscribers are kept aside and added back after the new
            // client, which becomes the first in Clients and so sets the Active base in
            // updateschedule.
            if (client.Addresses.Contains(Data, forcewordaligned))
            {
                //seems to be backward compat with this request, since all addresses of this REQUEST are already
                //part of this joined request - it will be a superset, and we should be able to join all former 
                //subscribers to the new request
                oldclients = new LinkedList<RealtimeRequest>();
                query = Clients.First;
                while (query != null)
                {
                    oldclients.AddLast(query.Value);
                    query = query.Next;
                }
                Clients.Clear();
                // If the rebuild fails, the old subscribers are dropped and the block has already
                // been reset.
                if (!Create(client, forcewordaligned)) return false;
                query = oldclients.First;
                while (query != null)
                {
                    Clients.AddLast(query.Value);
                    query = query.Next;
                }
                oldclients.Clear();
                updateschedule();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determine if other is positioned after this area in memory,
        /// or if this is positioned after other in memory
        /// 
        /// Note: does NOT check for overlap in data segments - if some
        /// segments have different class, dev and segment number, 
        /// and thus appear unaffected to one another, only the
        /// address ranges with lowest memory number will be checked
        /// for this method.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsAfter(RealtimeData other)
        {
            LinkedListNode<AddressRange> rng;
            AddressRange range;
            DataClass cls;
            ushort dev;
            ushort seg;
            ushort offset;
            if (other == null) return false;
            rng = Data.First;
            if (rng == null) return false;
            range = rng.Value;
            if (range == null) return false;

            rng = other.Data.First;
            if (rng == null) return false;
            if (rng.Value == null) return false;
            cls = rng.Value.GetDataClass();
            dev = rng.Value.GetDevice();
            seg = rng.Value.GetSegment();
            offset = rng.Value.GetStartAddress();

            // Only the first ranges are compared, one field after another, and each field returns
            // true only if it is greater. A lower device with a higher class still counts as
            // after.
            if (range.GetDevice() > dev) return true;
            if (range.GetDataClass() > cls) return true;
            if (range.GetSegment() > seg) return true;
            if (range.GetStartAddress() > offset) return true;

            return false;
        }

        /// <summary>
        /// Returns true if this data block is to be sent to a host right now
        /// </summary>
        public bool IsScheduledNow
        {
            get
            {
                if (CyclePriorityCount != 0) return false;
                return true;
            }
        }

        /// <summary>
        /// This function must be called when message framing detects that
        /// a new set of messages is to go out, to ensure a proper schedule
        /// of realtime data is kept
        /// </summary>
        public void NextScheduleLoop()
        {
            if (CyclePriorityCount == 0)
            {
                // A block with priority N is polled once every N+1 loops. Priority 0 polls it on
                // every loop, and priority 2 polls it on loops 0, 3, 6 and so on.
                CyclePriorityCount = CyclePriority;
            }
            else
            {
                --CyclePriorityCount;
            }
        }

        /// <summary>
        /// Updates all RealtimeRequests associated with this block
        /// to the latest received realtime data copies of all addresses
        /// </summary>
        /// <param name="timestamp">The timestamp of when the most recent data were received</param>
        /// <param name="notifywatchers">True if callback events for new data in requests should be sent</param>
        public void Update(DateTime timestamp, bool notifywatchers)
        {
            LinkedListNode<AddressRange> thisrange;
            LinkedListNode<AddressRange> targetrange;
            ushort thiss_addr, thise_addr;
            ushort tgts_addr, tgte_addr;
            byte[] cpy;
            LinkedListNode<RealtimeRequest> client;
            RealtimeRequest request;
            uint reqlen;
            uint tgtbase;

            for (client = Clients.First; client != null; client = client.Next)
            {
                request = client.Value;
                reqlen = request.Target.NumberBytes;
                for (thisrange = Data.First; thisrange != null; thisrange = thisrange.Next)
                {
                    tgtbase = 0;
                    for (targetrange = request.Addresses.First; targetrange != null; targetrange = targetrange.Next)
                    {
                        if (thisrange.Value.GetOverlappingOffsets(targetrange.Value,
                                                                    out thiss_addr, out thise_addr,
                                                                    out tgts_addr, out tgte_addr))
                        {
                            // Both offsets returned by GetOverlappingOffsets are inclusive, so the
                            // byte count is end minus start plus one: offsets 4 to 7 give 4 bytes.
                            cpy = new byte[thise_addr - thiss_addr + 1];
                            thisrange.Value.GetDataAtIndex(thiss_addr, (ushort)(thise_addr - thiss_addr + 1), cpy);
                            // Each client receives only the bytes where one of its ranges overlaps
                            // one of this block's ranges, placed at the client's own offset, so
                            // bytes in gaps that were only polled to bridge ranges never reach the
                            // client.
                            request.Target.SetByteData(cpy, 0, tgtbase + tgts_addr, (uint)thise_addr - (uint)thiss_addr + 1, true);
                        }
                        tgtbase += (uint)targetrange.Value.Length;
                    }
                }
                // The timestamp, LastWrite and Virgin are set for every client on each call, even
                // when none of its ranges overlapped this block's data.
                request.LastUpdate = timestamp;
                request.Target.LastWrite = timestamp;
                request.Target.Virgin = false;
                if (notifywatchers) request.OnNewRealtimeData();
            }
        }

        /// <summary>
        /// Provide data for all bytes in all internal ranges
        /// </summary>
        /// <param name="data">A byte array holding 'Length' number of bytes</param>
        /// <returns>True if the fields have been updated with new data, false if data is the same as existing</returns>
        public bool SetAllData(byte[] data)
        {
            LinkedListNode<AddressRange> range;
            bool diff;
            uint srcoffset;

            if (data == null) return false;
            if (data.Length != Length) return false;
            diff = false;
            range = Data.First;
            srcoffset = 0;
            while (range != null)
            {
                // The source is read in list order, so data must hold the ranges packed back to
                // back, in the order of the sorted list.
                diff |= range.Value.SetDataAtAddress(range.Value.GetStartAddress(),
                                                    (ushort)range.Value.Length,
                                                    data, srcoffset);
                srcoffset += (uint)range.Value.Length;
                range = range.Next;
            }
            // The first full set of data always counts as a change, so subscribers are notified
            // even when the bytes match the zeroed buffers.
            if(Virgin)
            {
                Virgin = false;
                diff = true;
            }
            DataChanged = diff;
            return diff;
        }

        public void ResetBytesSet()
        {
            BytesSet = 0;
            DataChanged = false;
        }

        public bool AllBytesSet
        {
            get
            {
                if (BytesSet < Length) return false;
                return true;
            }
        }

        /// <summary>
        /// Provide data for range in the block
        /// </summary>
        /// <param name="range">Any range contained within the block of data</param>
        /// <param name="source">A byte array of size 'Length'</param>
        /// <param name="sourceoffset">Value indicating where the source starts</param>
        /// <returns></returns>
        public bool SetDataRange(AddressRange range, byte[] source, uint sourceoffset)
        {
            bool diff;
            if (range == null || source == null) return false;
            if ((sourceoffset + range.Length) > source.Length) return false;
            // Contains is called without an alignment flag, so the range has to lie within this
            // block exactly as given.
            if (!Data.Contains(range)) return false;
            // The data is written into the buffer of the range object that was passed in. BytesSet
            // grows by its length even when the same range is written twice.
            diff = range.SetDataAtIndex(0, (ushort)range.Length, source, sourceoffset);
            diff |= Virgin;
            BytesSet += (uint)range.Length;
            // A block stays virgin until as many bytes have been written as its Length. Until then
            // every write counts as a change.
            if(BytesSet >= Length)
            {
                Virgin = false;
            }
            DataChanged |= diff;
            return diff;
        }

        public bool GetFirstAddress(out ushort dev, out DataClass dcls, out ushort seg, out ushort address)
        {
            AddressPosition = Data.First;
            AddressOffset = 0;
            if (AddressPosition == null)
            {
                dev = seg = address = 0;
                dcls = DataClass.RAM;
                return false;
            }
            dev = AddressPosition.Value.GetDevice();
            dcls = AddressPosition.Value.GetDataClass();
            seg = AddressPosition.Value.GetSegment();
            address = AddressPosition.Value.GetStartAddress();
            return true;
        }

        public bool GetNextAddress(out ushort dev, out DataClass dcls, out ushort seg, out ushort address)
        {
            dev = seg = address = 0;
            dcls = DataClass.RAM;
            if (AddressPosition == null) return false;
            ++AddressOffset;
            // Offsets are counted inside the current range. When one range is used up, the walk
            // moves to the first byte of the next range, so the walk yields one address for each
            // byte in the block.
            if (AddressOffset >= AddressPosition.Value.Length)
            {
                AddressPosition = AddressPosition.Next;
                if(AddressPosition == null) return false;
                AddressOffset = 0;
            }
            dev = AddressPosition.Value.GetDevice();
            dcls = AddressPosition.Value.GetDataClass();
            seg = AddressPosition.Value.GetSegment();
            // The address is the start offset plus the byte index, kept within 16 bits by the
            // ushort cast.
            address = (ushort)(AddressPosition.Value.GetStartAddress() + (ushort)AddressOffset);
            return true;
        }
    }

    /// <summary>
    /// Describes the mapping between a RealtimeData object and
    /// a specific address range within that data object
    /// </summary>
    public class RealtimeFrameMapping
    {
        public readonly RealtimeData Data;
        public readonly AddressRange Address;
        public readonly ushort FirstOffset;
        public readonly ushort LastOffset;

        public RealtimeFrameMapping(RealtimeData data, AddressRange address, ushort first, ushort last)
        {
            Data = data;
            Address = address;
            FirstOffset = first;
            LastOffset = last;
        }
    }

    public class RealtimeFrame : RENTEVANObject
    {
        public readonly ushort MaxLength;
        public readonly ushort DeviceIndex;
        public readonly DataClass Class;
        public readonly ushort Segment;
        public readonly byte HighAddress;
        public ushort Length;

        public byte[] Addresses;
        public byte[] Data;
        public LinkedList<RealtimeFrameMapping> Mapping;

        public RealtimeFrame(ushort maxlength, ushort device, DataClass dcls, ushort seg, byte highaddress)
        {
            // Reset sets Data and Addresses to null, so it has to run before the arrays are
            // allocated. A later call to Reset leaves the frame with no buffers.
            Reset();
            MaxLength = maxlength;
            DeviceIndex = device;
            Class = dcls;
            Segment = seg;
            HighAddress = highaddress;

            Addresses = new byte[maxlength];
            Data = new byte[maxlength];
        }

        public override void Reset()
        {
            base.Reset();
            Length = 0;
            Data = null;
            Addresses = null;
            Mapping = new LinkedList<RealtimeFrameMapping>();
        }

        /// <summary>
        /// The frame will accept a request for data if the (page-split) range
        /// that is provided in the AddressRange on page with same device, class,
        /// segment and page number as the provided blocks device, class and segment; 
        /// and the (page-split) range will fit within the frame
        /// </summary>
        /// <param name="block">RealTimeBlock for which to add a memory range in the frame</param>
        /// <param name="range">The LOWER address range to add, which MUST be page-split (i.e. two byte continuous and contained in the same 64 word page) or Sequential</param>
        /// <param name="uselatch">True if a latch should be inserted on odd addresses</param>
        /// <param name="latchbyte">A latch value to insert at odd addresses (first byte must be even, latch value may be random)</param>
        /// <returns>True if data was added to the frame from the provided block, and the range fit inside the used and max length of the frame</returns>
        public bool AddToFrame(RealtimeData block, AddressRange range, bool uselatch, byte latchbyte)
        {
            ushort addr;
            int i;
            ushort firstindex;
            ushort lastindex;

            if (block == null) return false;
            if (range == null) return false;
            if (range.GetDevice() != DeviceIndex) return false;
            if (range.GetDataClass() != Class) return false;
            if (range.GetSegment() != Segment) return false;
            // A range can join the frame only if its device, class, segment and start page match
            // the frame. The frame sends only the low address byte, so all of its bytes share one
            // high byte.
            if (range.GetStartPage() != HighAddress) return false;
            if (Length + range.Length > MaxLength) return false;

            addr = range.GetStartAddress();
            firstindex = Length;
            lastindex = Length;
            for (i = 0; i < range.Length; i++)
            {
                // With a latch enabled, every odd address after the first byte sends the latch
                // value instead of its low byte. A range at 0x10 with length 4 sends 0x10, latch,
                // 0x12, latch.
                if (uselatch && ((addr % 2) == 1) && i > 0)
                {
                    Addresses[Length++] = latchbyte;
                }
                else
                {
                    Addresses[Length++] = (byte)(addr & 0xff);
                }
                addr++;
                // lastindex is one past the last slot this range used. FirstOffset is where its
                // returned bytes begin in Data.
                lastindex = Length;
            }

            Mapping.AddLast(new RealtimeFrameMapping(block, range, firstindex, lastindex));
            return true;
        }

        public bool CopyData(RealtimeData block)
        {
            LinkedListNode<RealtimeFrameMapping> mapping;
            bool result = false;
            if (block == null) return false;
            for (mapping = Mapping.First; mapping != null; mapping = mapping.Next)
            {
                if (mapping.Value.Data == block)
                {
                    // Each mapping hands the bytes in Data starting at its first index to the
                    // block. The result is true if any mapped range changed.
                    result |= block.SetDataRange(mapping.Value.Address, Data, mapping.Value.FirstOffset);
                }
            }
            return result;
        }
    }
    
}
