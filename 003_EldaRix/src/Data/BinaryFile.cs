/*
 * Holds a memory image as a flat byte buffer whose first byte sits at the linear address
 * BaseSegment * 0x10000 + BaseOffset, and moves bytes between that buffer and files, streams, Blob
 * cells, ECU tables and an ECUSystem. The address-based read, write and Blob methods go through
 * the protected span helpers, which subtract the base address and reject spans that start below
 * the base or end past the buffer. The Blob methods turn a byte span into a starting cell and a
 * cell count. The list overloads walk AddressRangeList entries and place each range's cells right
 * after the previous range's. Offset-based accessors skip address mapping and clip at the buffer
 * end, and the checksum routine hashes selected 128-byte blocks from the top down.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using EldaRix.IO;

using EldaRix.Document;
using EldaRix.EC3.Data;
using EldaRix.TextFile.IntelHex;

namespace EldaRix.Data
{
    public class BinaryFile : IFileDescriber
    {
        /// <summary>
        /// Fill byte for every slot of a newly created buffer, so areas never written read back as
        /// 0xFF.
        /// </summary>
        public const byte EmptyValue = 0xff;

        /// <summary>
        /// Null after a failed or null-argument Read or CopyFrom, in which case Length reports 0.
        /// </summary>
        protected byte[] m_data;

        public byte[] Data { get { return m_data; } }
        /// <summary>
        /// Together with BaseOffset this gives the linear address of Data[0]; for example, segment
        /// 0x0001 and offset 0x8000 put Data[0] at 0x18000.
        /// </summary>
        public ushort BaseSegment;
        public ushort BaseOffset;

        /// <summary>
        /// Byte offset and length of an ASCII text field inside the data, which GetDescription
        /// decodes; a length of zero means there is no description.
        /// </summary>
        public uint CommentFieldOffset;
        public ushort CommentFieldLength;

        public uint Length
        {
            get
            {
                if (m_data == null) return (0);
                return ((uint) m_data.Length);
            }
        }

        /// <summary>
        /// The buffer is filled with EmptyValue, and the base address stays at segment 0, offset 0
        /// because those fields keep their defaults.
        /// </summary>
        public BinaryFile(uint length)
        {
            if (length < 1) throw new Exception("BinaryFile() - Attempt to create new file with length < 1.");
            createempty(length);
        }

        protected void createempty(uint length)
        {
            m_data = new byte[length];
            for (int i = 0; i < length; i++) m_data[i] = EmptyValue;
        }

        // read

        public BinaryFile(Stream stream)
        {
            // Loading from a stream or file throws rather than returning false; callers that want
            // null on failure use Open.
            if (!Read(stream)) throw new Exception("BinaryFile() - Attempt to create new ECUDataByteFile with stream - failed to read stream.");
        }

        public BinaryFile(string filename)
        {
            if (!Read(filename)) throw new Exception("BinaryFile() - Attempt to create new ECUDataByteFile with filename - failed to read file.");
        }

        /// <summary>
        /// Copies only the size and the comment field layout: the data is fresh 0xFF fill and the
        /// base stays 0, whereas CreateFromTemplate also copies BaseSegment and BaseOffset.
        /// </summary>
        public BinaryFile(BinaryFile template)
        {
            if (template == null) throw new Exception("BinaryFile() - Attempt to create new BinaryFile with null template.");
            createempty(template.Length);
            CommentFieldLength = template.CommentFieldLength;
            CommentFieldOffset = template.CommentFieldOffset;
        }

        public static BinaryFile Open(string filename)
        {
            try
            {
                return (new BinaryFile(filename));
            }
            catch
            {
                return (null);
            }
        }

        /// <summary>
        /// Subtracts the base address and returns false only when the address lies below it; the
        /// result is not compared with Length here.
        /// </summary>
        protected bool getoffsetfromaddress(uint address, out uint offset)
        {
            offset = 0;

            uint startaddress = (uint)BaseSegment * 0x10000 + BaseOffset;


            if (address < startaddress) return (false);

            offset = address - startaddress;

            return (true);
        }

        /// <summary>
        /// Converts an inclusive address pair to inclusive offsets. It fails when the pair is
        /// reversed, starts below the base, or either end is at or past Length. With base 0x18000
        /// and Length 0x1000, addresses 0x18010..0x1801F give offsets 0x10..0x1F.
        /// </summary>
        protected bool getoffsetsfromaddress(uint startaddress, uint endaddress, out uint startoffset, out uint endoffset)
        {
            startoffset = endoffset = 0;

            uint baseaddress = (uint)BaseSegment * 0x10000 + BaseOffset;


            if (endaddress < startaddress || startaddress < baseaddress || endaddress < baseaddress) return (false);

            startoffset = startaddress - baseaddress;
            endoffset = endaddress - baseaddress;


            if (startoffset >= this.Length || endoffset >= this.Length) return (false);

            return (true);
        }

        protected bool getoffsetsfromsize(uint startaddress, uint size, out uint startoffset, out uint endoffset)
        {
            startoffset = endoffset = 0;
            if (size == 0) return (false);

            // Inclusive last address: start 0x18000 with size 0x100 gives 0x180FF, and a sum that
            // wraps past 0xFFFFFFFF lands below startaddress, so the next check rejects it.
            uint endaddress = startaddress + size - 1;
            uint baseaddress = (uint)BaseSegment * 0x10000 + BaseOffset;


            if (endaddress < startaddress || startaddress < baseaddress || endaddress < baseaddress) return (false);


            startoffset = startaddress - baseaddress;
            endoffset = endaddress - baseaddress;

            if (startoffset >= this.Length || endoffset >= this.Length) return (false);


            return (true);
        }

        /// <summary>
        /// Places both 16-bit addresses in the given segment, then tests them against the buffer's
        /// first and last linear addresses.
        /// </summary>
        protected bool getoffsetsfromaddress(ushort segment, ushort startaddress, ushort endaddress, out uint startoffset, out uint endoffset)
        {
            startoffset = endoffset = 0;

            uint baseaddress;
            uint endbase;
            uint startaddr;
            uint endaddr;

            if (endaddress < startaddress) return (false);

            // so we don't try to subtract from zero
            if (segment < BaseSegment) return (false);

            baseaddress = (uint)BaseSegment * 0x10000 + BaseOffset;
            // With base 0x18000 and Length 0x10000 this is 0x27FFF.
            endbase = baseaddress + Length - 1;

            startaddr = (uint)segment * 0x10000 + startaddress;
            // For example, segment 2 with addresses 0x0000..0x00FF gives 0x20000..0x200FF, which
            // become offsets 0x8000..0x80FF against base 0x18000.
            endaddr = (uint)segment * 0x10000 + endaddress;

            if (startaddr < baseaddress || endaddr < baseaddress || startaddr > endbase || endaddr > endbase) return (false);

            startoffset = startaddr - baseaddress;
            endoffset = endaddr - baseaddress;


            return (true);
        }

        /// <summary>
        /// Reads from position 0 whatever the current position is. The stream must be seekable and
        /// no longer than int.MaxValue bytes, because the array is sized from its Length.
        /// </summary>
        public bool Read(Stream stream)
        {
            m_data = null;

            if (stream == null) return (false);
            if (stream.CanRead == false || stream.CanSeek == false) return (false);
            if (stream.Length > int.MaxValue) return (false);

            m_data = new byte[stream.Length];


            stream.Seek(0, SeekOrigin.Begin);
            // A single Read call must return every byte, or this fails.
            if (stream.Read(m_data, 0, (int)stream.Length) != stream.Length) return (false);


            return (true);
        }

        public bool Read(string filename)
        {
            FileStream stream = null;
            Boolean success = false;
            try
            {
                stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                success = Read(stream);
                stream.Close();
            }
            catch
            {
                return (false);
            }
            return (success);
        }

        // write

        public bool Write(Stream stream)
        {
            // Writes the whole buffer starting at position 0 of the stream.
            if (m_data == null || stream == null) return (false);
            if (stream.CanWrite == false || stream.CanSeek == false) return (false);


            stream.Seek(0, SeekOrigin.Begin);
            stream.Write(m_data, 0, (int)Length);


            return (true);
        }

        public bool Write(string filename)
        {
            bool success = false;

            FileStream stream = null;

            try
            {
                // FileMode.Create makes a new file or overwrites an existing one.
                stream = new FileStream(filename, FileMode.Create, FileAccess.Write);
                success = Write(stream);
                stream.Close();
            }
            catch
            {
                return (false);
            }


            return (success);
        }

        public static BinaryFile CreateFromTemplate(BinaryFile file)
        {
            if (file == null) return (null);

            BinaryFile modified = new BinaryFile(file.Length);
            modified.BaseOffset = file.BaseOffset;
            modified.BaseSegment = file.BaseSegment;
            modified.CommentFieldLength = file.CommentFieldLength;
            modified.CommentFieldOffset = file.CommentFieldOffset;
            return (modified);
        }

        public bool CompareData(BinaryFile other)
        {
            if (other == null) return (false);
            // Files of different size never compare equal, and neither do two empty files.
            if (Length != other.Length || Length == 0) return (false);
            for (uint u = 0; u < Length; u++) if (Data[u] != other.Data[u]) return (false);
            return (true);
        }

        public bool CopyFrom(BinaryFile other)
        {
            // The buffer is dropped before the null check, so a null argument also leaves this
            // file empty.
            m_data = null;
            if (other == null) return (false);
            createempty(other.Length);
            BaseOffset = other.BaseOffset;
            BaseSegment = other.BaseSegment;
            CommentFieldLength = other.CommentFieldLength;
            CommentFieldOffset = other.CommentFieldOffset;
            for (uint u = 0; u < other.Length; u++) Data[u] = other.Data[u];
            return (true);
        }

        // load / save - single blob

        public bool LoadBlob(Blob blob, ushort start)
        {
            // The start is a 16-bit address, so the span is found only when the base address is at
            // most 0xFFFF. The blob's whole byte size must fit in the buffer, and the start offset
            // is divided by BytesPerCell to get the first cell.
            if (blob == null) return (false);
            if (blob.NumberBytes == 0) return (false);

            uint startoffset, endoffset;
            if (!getoffsetsfromsize(start, blob.NumberBytes, out startoffset, out endoffset)) return (false);

            bool cfok;
            return (blob.SetCellData(Data, 0, startoffset / blob.BytesPerCell, blob.NumberCells, false, out cfok));
        }

        public bool SendBlob(Blob blob, ushort start)
        {
            if (blob == null) return (false);
            if (blob.NumberBytes == 0) return (false);
            if (blob.BytesPerCell == 0) return (false);
            


            uint startoffset, endoffset;
            if (!getoffsetsfromsize(start, blob.NumberBytes, out startoffset, out endoffset)) return (false);

            // Same span and start cell as LoadBlob, but GetCellData writes the blob's cells into
            // the buffer.
            return (blob.GetCellData(Data, startoffset / blob.BytesPerCell, 0, blob.NumberCells, false));
        }

        // load / save - multiple ranges
        
        public bool LoadBlob(Blob blob, AddressRange range, uint celloffset)
        {
            // Maps one segment-relative range to offsets, then to cells, using a truncated
            // division by BytesPerCell. For example, offsets 0x100..0x1FF with 2 bytes per cell
            // give 128 cells starting at cell 0x80. A range shorter than one cell fails.
            if (blob == null || range == null) return (false);
            if (blob.NumberBytes == 0) return (false);
            if (blob.BytesPerCell == 0) return (false);

            uint startoffset, endoffset;
            if (!getoffsetsfromaddress(range.GetSegment(), range.GetStartAddress(), range.GetEndAddress(), out startoffset, out endoffset))
            {
                return (false);
            }

            uint ncells;
            ncells = ((endoffset - startoffset) + 1) / blob.BytesPerCell;
            if (ncells == 0) return (false);

            uint startcell;
            startcell = startoffset / blob.BytesPerCell;



            bool cfok;
            // celloffset is the blob position for this range's cells, which lets several ranges
            // fill one blob.
            return (blob.SetCellData(Data, celloffset, startcell, ncells, false, out cfok));
        }

        public bool SaveBlob(Blob blob, AddressRange range, uint celloffset)
        {
            if (blob == null || range == null) return (false);
            if (blob.NumberBytes == 0) return (false);
            if (blob.BytesPerCell == 0) return (false);

            uint startoffset, endoffset;

            if (!getoffsetsfromaddress(range.GetSegment(), range.GetStartAddress(), range.GetEndAddress(), out startoffset, out endoffset))
            {
                return (false);
            }
            

            uint ncells;
            ncells = (endoffset - startoffset + 1) / blob.BytesPerCell;
            if (ncells == 0) return (false);

            uint startcell;
            startcell = startoffset / blob.BytesPerCell;


            // The cell arguments are swapped relative to LoadBlob, so blob cells from celloffset
            // onward land in the range's cells.
            return (blob.GetCellData(Data, startcell, celloffset, ncells, false));
        }

        public bool LoadBlob(Blob blob, AddressRangeList ranges, uint celloffset)
        {
            // Ranges fill consecutive blob cells in list order; with cell offset 0, 2 bytes per
            // cell and ranges of 16 and 8 bytes, the second range starts at cell 8. A length that
            // is not a whole number of cells returns false after earlier ranges are already
            // copied. Any other failure is kept in result while later ranges still run.
            if (ranges == null || blob == null) return (false);
            if (ranges.Count == 0 || ranges.GetSummedLength() == 0) return (false);
            if (blob.BytesPerCell == 0) return (false);

            LinkedListNode<AddressRange> range;
            AddressRange a;
            uint celloff;
            celloff = celloffset;

            bool result;
            result = true;

            for (range = ranges.First; range != null; range = range.Next)
            {
                a = range.Value;
                if (((uint)a.Length % blob.BytesPerCell) != 0) return (false);
                result &= LoadBlob(blob, a, celloff);
                celloff += ((uint)a.Length / blob.BytesPerCell);
            }

            return (result);

        }

        public bool SaveBlob(Blob blob, AddressRangeList ranges, uint celloffset)
        {
            // Same walk as the list LoadBlob, writing each range's cells back into the buffer.
            if (ranges == null || blob == null) return (false);
            if (ranges.Count == 0 || ranges.GetSummedLength() == 0) return (false);
            if (blob.BytesPerCell == 0) return (false);

            LinkedListNode<AddressRange> range;
            AddressRange a;
            uint celloff;
            celloff = celloffset;

            bool result;
            result = true;

            for (range = ranges.First; range != null; range = range.Next)
            {
                a = range.Value;
                if (((uint)a.Length % blob.BytesPerCell) != 0) return (false);
                result &= SaveBlob(blob, a, celloff);
                celloff += ((uint)a.Length / blob.BytesPerCell);
            }

            return (result);

        }

        // load ecu table

        public bool LoadECUTable(ECUTable table)
        {
            // The table methods hand this file to the table, which does the reading or writing
            // itself.
            if (table == null) return (false);
            return (table.LoadFromBinaryFile(this));
        }

        // save ecu table

        public bool SaveECUTable(ECUTable table)
        {
            if (table == null) return (false);
            return (table.SendToBinaryFile(this));
        }

        // ecu

        public bool SetupLoad(ECUSystem ecu)
        {
            // Describes the whole buffer to the ECU as one chip-file range list built from the
            // base address and Length.
            if (ecu == null) return (false);
            if (Length == 0) return (false);

            AddressRangeList ranges;
            ranges = new AddressRangeList();

            if (!ranges.FromStartAndSize(DataClass.Chipfile, BaseSegment, BaseOffset, Length, AddressRangeFlags.None)) return (false);

            return (ecu.LoadAddressRanges(ranges));
        }

        public bool GetLoadedData(ECUSystem ecu)
        {
            if (ecu == null) return (false);
            if (Length == 0) return (false);


            // Builds a buffer-sized blob and the same whole-file range list as SetupLoad, lets the
            // ECU fill the blob, then writes it over the whole buffer.
            Blob b;
            b = new Blob();
            b.Create((byte)1, Length, false);
            AddressRangeList ranges;
            ranges = new AddressRangeList();
            if (!ranges.FromStartAndSize(DataClass.Chipfile, BaseSegment, BaseOffset, Length, AddressRangeFlags.None)) return (false);

            if (!ecu.GetLoadedData(b, ranges, 0)) return (false);

            if (!b.GetCellData(Data, false)) return (false);

            return (true);

        }

        public bool SetupSend(ECUSystem ecu)
        {
            if (ecu == null) return (false);
            if (Length == 0) return (false);


            Blob b;
            b = new Blob();
            b.Create((byte)1, Length, false);
            // The full buffer goes into the blob, which is sent over the same whole-file range
            // list.
            b.SetByteData(Data, 0, 0, Length, false);
            AddressRangeList ranges;
            ranges = new AddressRangeList();
            if (!ranges.FromStartAndSize(DataClass.Chipfile, BaseSegment, BaseOffset, Length, AddressRangeFlags.None)) return (false);

            return (ecu.SendAddressRanges(ranges, b, 0));

        }

        // register simulation read / write

        // read

        public bool GetData(ushort address, uint nbytes, byte[] target)
        {
            // The whole span must lie inside the buffer, or nothing is copied and the method
            // returns false; SetData follows the same rule.
            if (target == null || nbytes == 0) return (false);

            uint startoff, endoff;
            if (!getoffsetsfromsize(address, nbytes, out startoff, out endoff)) return (false);

            for (uint u = 0; u < nbytes; u++) target[u] = Data[startoff + u];

            return (true);

        }

        public bool SetData(ushort address, uint nbytes, byte[] source)
        {
            if (source == null || nbytes == 0) return (false);

            // get start and end offsets and make sure they are in range
            uint startoff, endoff;
            if (!getoffsetsfromsize(address, nbytes, out startoff, out endoff)) return (false);

            for (uint u = 0; u < nbytes; u++) Data[startoff + u] = source[u];

            return (true);
        }

        public bool GetDataAtOffset(uint offset, uint nbytes, byte[] target)
        {
            if (target == null || nbytes == 0) return (false);

            if (offset >= Length) return (false);

            // The copy stops at the buffer end and still returns true; with Length 0x100, offset
            // 0xF0 and nbytes 0x20, only 0x10 bytes reach target.
            for (uint u = offset; u < offset + nbytes && u < Length; u++) target[u - offset] = Data[u];

            return (true);

        }

        public bool SetDataAtOffset(uint offset, uint nbytes, byte[] source)
        {
            if (source == null || nbytes == 0) return (false);

            
            if (offset >= Length) return (false);

            for (uint u = offset; u < offset + nbytes && u < Length; u++) Data[u] = source[u - offset];


            return (true);
        }

        // description

        public string GetDescription(string filepath)
        {
            // Reads the file at filepath into a separate BinaryFile, applies this instance's
            // comment field layout and decodes those bytes as ASCII. A zero length or any
            // exception gives null.
            try
            {
                BinaryFile bf;
                bf = new BinaryFile(filepath);

                bf.CommentFieldOffset = this.CommentFieldOffset;
                bf.CommentFieldLength = this.CommentFieldLength;

                if (bf.CommentFieldLength == 0 || bf.CommentFieldOffset < 0) return (null);

                string s;
                s = StringUtility.StringFromAscii(bf.Data, (int)bf.CommentFieldOffset, bf.CommentFieldLength);

                return (s);
            }
            catch
            {
                return (null);
            }
        }

        public bool CanSetDescription(string filepath)
        {
            // For this format, descriptions are only read: both setters report false.
            return (false);
        }
        
        public bool SetDescription(string filepath, string description)
        {
            return (false);
        }

        // checksums

        public uint ComputeMBEXC2000_CRC32(uint min, uint max, LinkedList<AbsoluteAddressRange> includedRanges, LinkedList<AbsoluteAddressRange> excludedRanges)
        {
            // Walks 128-byte blocks from the block holding max down to min. A block counts when
            // its first offset lies in some included range and in no excluded range. Its bytes,
            // paired into 64 ushorts in machine byte order, update the running CRC.
            uint seed = 0xFADEEDDA;
            uint crc = seed;
            uint offset;

            // For example, max 0x1FF and min 0 visit blocks 0x180, 0x100, 0x80 and 0; offsets are
            // compared directly with the ranges' addresses.
            for (offset = (max / 128) * 128; offset >= min; offset -= 128)
            {
                bool isRangeIncluded = false;

                LinkedListNode<AbsoluteAddressRange> rangeNode = includedRanges.First;
                for (; rangeNode != null; rangeNode = rangeNode.Next)
                {
                    if (offset >= rangeNode.Value.StartAddress && offset <= rangeNode.Value.EndAddress)
                    {
                        isRangeIncluded = true;
                        break;
                    }
                }

                if (isRangeIncluded)
                {
                    rangeNode = excludedRanges.First;
                    for (; rangeNode != null; rangeNode = rangeNode.Next)
                    {
                        if (offset >= rangeNode.Value.StartAddress && offset <= rangeNode.Value.EndAddress)
                        {
                            isRangeIncluded = false;
                            break;
                        }
                    }
                }

                if (isRangeIncluded == true)
                {
                    byte[] data = new byte[128];
                    // Bytes past the buffer end are not copied, so they keep the array's zero
                    // fill.
                    this.GetDataAtOffset(offset, 128, data);
                    ushort[] tmp = new ushort[64];
                    Buffer.BlockCopy(data, 0, tmp, 0, 128);

                    crc = EldaRix.Checksum.CRC32.MBEXC2000_UpdateSeedValue(tmp, tmp.Length, crc);
                }

                // Without this, subtracting 128 from offset 0 would wrap the unsigned counter and
                // keep it at or above min.
                if (offset < 128) break;
            }

            return crc;
        }

    }
}
