using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EldaRix.TextFile.IntelHex
{
    /// <summary>
    /// This is a class to read and write data in the textual Intel Hex file format
    /// This class allows files with data in any address within the data address space
    /// This class also allows multiple non-contiguous blocks of data that may/may not overlap
    /// 
    /// It also has minimum support for Intel Hex files that have:
    /// - The 4-bit 0x02 segment change as long no 0x04 segment changes are done
    /// - The 0x04 16-bit segment change
    /// 
    /// Intel Hex 16-bit addresses are combined with the current segment to create their absolute address
    /// All other addresses in the class are stored and specified as absolute addresses
    /// </summary>
    public class IntelHexDocument
    {
        /// <summary>
        /// Unordered linked list of DataBlocks in the file
        /// Tests indicated that the linked list was faster than a normal list for inserting data
        /// and finding it later
        /// </summary>
        public System.Collections.Generic.LinkedList<DataBlock> Blocks { get; protected set; }

        #region File Methods
        /// <summary>
        /// Blank the class and start with a empty structure
        /// </summary>
        public IntelHexDocument()
        {
            Reset();
        }
        #endregion

        #region Object Methods
        /// <summary>
        /// Blank the class structure and reset it
        /// </summary>
        public void Reset()
        {
            Blocks = new LinkedList<DataBlock>();
        }

        /// <summary>
        /// Work out the length of the data within the document after merging together overlapped and
        /// non contiguous blocks
        /// </summary>
        /// <returns></returns>
        public int GetSummedLength()
        {
            LinkedListNode<DataBlock> lnode;
            // sum the length of all the blocks contained by this '
            int summedlength = 0;
            for (lnode = Blocks.First; lnode != null; lnode = lnode.Next)
            {
                summedlength += lnode.Value.Length;
            }

            // return the summed value
            return summedlength;
        }

        /// <summary>
        /// Read an intel hex file into the class from a stream containing Intel Hex file data
        /// </summary>
        /// <param name="file"></param>
        /// <param name="mask">If specified limits the file read to only this specified addess mask</param>
        /// <param name="allowmerge">If set, blocks are merged into a single combined block when possible</param>
        /// <param name="offset">Adjust all addresses read by this offset</param>
        /// <returns></returns>
        public IntelHexReadResult Import(Stream file, AbsoluteAddressRange mask, bool allowmerge, int offset)
        {
            if(file == null)
            {
                return IntelHexReadResult.ParametersInvalid;
            }

            System.IO.StreamReader reader =  null;
            string line;
            IntelHexReadResult result;
            IntelHexLineType linetype;
            byte length, iter;
            // 256 bytes holds the largest record payload, since the length field is one byte (0 to
            // 255). ReadIntelHexLine also uses this array's length as its limit on characters per
            // line.
            byte[] data = new byte[256];
            byte illegalchar;
            ushort address, segmentbase;
            DataBlock newblock, currentblock;
            bool useblock;
            // split the offset into a segment part and a 16bit address part
            long offsetsegment = offset / 0x10000;
            // The offset is split so that it can be added separately to the segment and to the
            // 16-bit record address; for example 0x12345 gives segment 0x1 and address 0x2345. Any
            // carry out of a record address plus this part is added to the segment.
            long offsetaddress = offset % 0x10000;

            // try to access the file
            try
            {
                reader = new System.IO.StreamReader(file, System.Text.Encoding.ASCII);
            }
            catch (System.Exception ex)
            {
                ex.GetType(); //Shut the compiler up.
                return IntelHexReadResult.NoStream;
            }

            // init our vars
            segmentbase = 0;
            currentblock = null;

            // loop whilst lines are being read from the file
            while ((line = reader.ReadLine()) != null)
            {
                // read this line
                result = ReadIntelHexLine(line, out linetype, out length, out address, data, out illegalchar);

                // abort if there was an error
                if (result != IntelHexReadResult.Complete)
                {
                    return result;
                }

                // action this line type
                switch (linetype)
                {
                    case IntelHexLineType.Data:
                        // create a new block
                        newblock = new DataBlock();

                        // set the new blocks values (applying the offset modulo to the page number)
                        long carriedaddress = address + offsetaddress;
                        newblock.Segment = (ushort)(segmentbase + offsetsegment + (carriedaddress >> 16));
                        // The carry out of address + offsetaddress is added to the segment; 0xF000 +
                        // 0x2000 becomes 0x1000 in the next segment.
                        newblock.Address = (ushort)(carriedaddress & 0xFFFF);

                        // init the data size of the block
                        newblock.Data = new byte[length];

                        // copy the data in
                        for (iter = 0; iter < length; iter++)
                        {
                            newblock.Data[iter] = data[iter];
                        }

                        // set that we want to use this block
                        useblock = true;

                        // check our new block falls within the mask criteria if there is one
                        if(mask != null)
                        {
                            useblock = newblock.Mask(mask);
                        }
                        
                        // check if we should use this block
                        if(useblock == false)
                        {
                            break;
                        }

                        // if there is a current block...
                        if (currentblock != null)
                        {
                            // try to merge the data into the current block 
                            if (currentblock.Merge(newblock) == false)
                            {
                                // if it fails, add the current block to the structure with the merge flag
                                // so that it may be merged into another address overlapping block
                                if (AddBlock(currentblock) == false)
                                {
                                    return IntelHexReadResult.ParametersInvalid;
                                }

                                currentblock = newblock;
                            }
                        }
                        else
                        {
                            currentblock = newblock;
                        }
                        break;
                    case IntelHexLineType.Segment4Bit:
                        // Set the base segment as defined
                        // Take the top 4 bits of the first byte as the base
                        segmentbase = (ushort)(data[0] >> 4);

                        // force this into its own block if we do not allow merging
                        if (allowmerge == false && currentblock != null)
                        {
                            if (AddBlock(currentblock, false) == false)
                            {
                                return IntelHexReadResult.ParametersInvalid;
                            }
                            currentblock = null;
                        }
                        break;
                    case IntelHexLineType.Segment16Bit:
                        // set the base segment as defined
                        segmentbase = data[1];
                        segmentbase |= (ushort)(data[0] << 8);

                        // force this into its own block if we do not allow merging
                        if (allowmerge == false && currentblock != null)
                        {
                            if (AddBlock(currentblock, false) == false)
                            {
                                return IntelHexReadResult.ParametersInvalid;
                            }
                            currentblock = null;
                        }
                        break;
                    case IntelHexLineType.Terminator:
                        break;
                    case IntelHexLineType.StartRecord:
                        break;
                    case IntelHexLineType.Unknown:
                        // Record types 03 and any type not listed fall through to Unknown, which
                        // aborts the whole import.
                        return IntelHexReadResult.ParametersInvalid;
                    default:
                        break;
                }

                // if we're done break out now, don't wait for next shotgunned data
                if(linetype == IntelHexLineType.Terminator)
                {
                    break;
                }
            }

            // put any left over data into its own data block
            if (currentblock != null)
            {
                if (AddBlock(currentblock, allowmerge) == false)
                {
                    return IntelHexReadResult.ParametersInvalid;
                }
            }

            // exit with passed
            return IntelHexReadResult.Complete;
        }

        /// <summary>
        /// Add a whole block to the document structure, may merge into document if possible
        /// Injects the block in order so that the blocks can be displayed in address order
        /// </summary>
        /// <param name="newblock"></param>
        /// <param name="allowmerge"></param>
        /// <returns></returns>
        public bool AddBlock(DataBlock newblock, bool allowmerge)
        {
            // check params
            if (newblock == null)
            {
                return false;
            }

            // check data of new block exists
            if(newblock.Data == null)
            {
                return false;
            }

            // check data of new block is of some length
            if(newblock.Length < 1)
            {
                return false;
            }

            // do we want to merge the new block into the existing blocks?
            if (allowmerge)
            {
                // Blocks are scanned in list order, and the first block that overlaps or touches
                // the new one absorbs it. The first block lying after it gets the new block
                // inserted before it. Because of this, the list stays in address order only when
                // earlier insertions also followed this path.
                DataBlockAddressCompare relativeposition;

                // cycle through all the existing blocks
                for (LinkedListNode<DataBlock> lnode = Blocks.First; lnode != null; lnode = lnode.Next)
                {
                    // compare the two block addresses
                    relativeposition = lnode.Value.CompareAddress(newblock);

                    // action result
                    switch (relativeposition)
                    {
                        // these are invalid cases
                        case DataBlockAddressCompare.Invalid:
                            return false;

                        // our new block is before this block in the address space
                        case DataBlockAddressCompare.Before:
                            Blocks.AddBefore(lnode, newblock);
                            return true;

                        // our new block has some overlap relationship with another block
                        case DataBlockAddressCompare.IsSame:
                        case DataBlockAddressCompare.HasStartOverlap:
                        case DataBlockAddressCompare.HasEndOverlap:
                        case DataBlockAddressCompare.IsContigousWithStart:
                        case DataBlockAddressCompare.IsContigousWithEnd:
                        case DataBlockAddressCompare.Contains:
                        case DataBlockAddressCompare.IsContained:
                            // After the merge, any other block that the grown block now overlaps or
                            // touches is merged with it as well.
                            if (lnode.Value.Merge(newblock) == false)
                            {
                                return false;
                            }
                            return MergeNeighbours(lnode);
                    }
                }
            }

            // no existing block can be merged into so add our block to the end of the structure
            Blocks.AddLast(newblock);

            // no issues in adding
            return true;
        }

        /// <summary>
        /// Add a whole block to the document structure, may merge into document if possible
        /// </summary>
        /// <param name="newblock"></param>
        /// <returns></returns>
        public bool AddBlock(DataBlock newblock)
        {
            // always merge these new blocks
            return AddBlock(newblock, true);
        }

        /// <summary>
        /// Merge the target block into any other block it overlaps or touches
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        private bool MergeNeighbours(LinkedListNode<DataBlock> target)
        {
            for (LinkedListNode<DataBlock> other = Blocks.First; other != null; other = other.Next)
            {
                if (other == target)
                {
                    continue;
                }
                switch (other.Value.CompareAddress(target.Value))
                {
                    case DataBlockAddressCompare.IsSame:
                    case DataBlockAddressCompare.HasStartOverlap:
                    case DataBlockAddressCompare.HasEndOverlap:
                    case DataBlockAddressCompare.IsContigousWithStart:
                    case DataBlockAddressCompare.IsContigousWithEnd:
                    case DataBlockAddressCompare.Contains:
                    case DataBlockAddressCompare.IsContained:
                        if (other.Value.Merge(target.Value) == false)
                        {
                            return false;
                        }
                        Blocks.Remove(target);
                        return MergeNeighbours(other);
                }
            }
            return true;
        }

        /// <summary>
        /// Add an IntelHexDocument to the structure, may merge into document if possible
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public bool AddIntelHexDocument(IntelHexDocument doc)
        {
            // check params
            if(doc == null)
            {
                return false;
            }

            // add each block one by one to here
            for (LinkedListNode<DataBlock> lnode = doc.Blocks.First; lnode != null; lnode = lnode.Next)
            {
                // Each block object is added by reference, so the two documents share it. A later
                // merge or write through one document can change the data the other one sees.
                if (AddBlock(lnode.Value) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Add a binary file to the block set for a selected base address
        /// </summary>
        /// <param name="binaryfile"></param>
        /// <param name="startsegment"></param>
        /// <param name="startaddress"></param>
        /// <returns></returns>
        public bool AddBinaryFile(EldaRix.Data.BinaryFile binaryfile, ushort startsegment, ushort startaddress)
        {
            // check params
            if(binaryfile == null)
            {
                return false;
            }

            // check length
            if(binaryfile.Length < 1)
            {
                return false;
            }

            // form the DataBlockfrom the binaryfile
            DataBlock newblock = new DataBlock();
            newblock.Segment = startsegment;
            newblock.Address = startaddress;
            newblock.Data = new byte[binaryfile.Length];

            // copy data
            for (int i = 0; i < binaryfile.Length; i++)
            {
                newblock.Data[i] = binaryfile.Data[i];
            }

            // add to blocks and return result
            return AddBlock(newblock);
        }

        /// <summary>
        /// Add some block data to the file at a particular address
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startsegment"></param>
        /// <param name="startaddress"></param>
        /// <returns></returns>
        public bool AddData(byte[] data, ushort startsegment, ushort startaddress)
        {
            // check params
            if (data == null)
            {
                return false;
            }

            // check length
            if (data.Length < 1)
            {
                return false;
            }

            // form the DataBlockfrom the binaryfile
            DataBlock newblock = new DataBlock();
            newblock.Segment = startsegment;
            newblock.Address = startaddress;
            newblock.Data = new byte[data.Length];

            // copy data
            for (int i = 0; i < data.Length; i++)
            {
                newblock.Data[i] = data[i];
            }

            // add to blocks and return result
            return AddBlock(newblock);
        }

        /// <summary>
        /// Add some block data to the file at a particular address
        /// </summary>
        /// <param name="data"></param>
        /// <param name="absoluteaddress"></param>
        /// <returns></returns>
        public bool AddData(byte[] data, uint absoluteaddress)
        {
            // convert to 16bit segment/addresses and call other function
            return AddData(data, (ushort)(absoluteaddress >> 16), (ushort)(absoluteaddress & 0xFFFF));
        }


        /// <summary>
        /// Search the data in the Intel Hex Document structure and locate a data block with the specified address
        /// if such a block exists
        /// </summary>
        /// <param name="absoluteaddress"></param>
        /// <returns></returns>
        public DataBlock GetBlockWithAddress(uint absoluteaddress)
        {
            // check all of the blocks
            for (LinkedListNode<DataBlock> lnode = Blocks.First; lnode != null; lnode = lnode.Next)
            {
                // address range covered by block contains the address
                if ((absoluteaddress >= lnode.Value.AbsoluteAddress) && (absoluteaddress <= lnode.Value.AbsoluteEndAddress))
                {
                    return lnode.Value;
                }
            }

            // nothing found
            return null;
        }

        /// <summary>
        /// This function has to be fast so we don't want to search for the correct block:
        /// If we're sequentially writing data to ascending addresses there is a fair chance we may not need to do 
        /// address lookups at all by passing it back and forth between this function
        /// 
        /// Because this function will then never return a different block the address order will be retained
        ///
        /// We may return null if we can't find the address beforehand
        /// </summary>
        /// <param name="address"></param>
        /// <param name="data"></param>
        /// <param name="currentblock"></param>
        public DataBlock SetByteAtAddress(uint address, byte data, DataBlock currentblock)
        {
            // check to see if the data block we're looking in contains the data address
            if(currentblock != null)
            {
                // we have not got a matching block
                if((address < currentblock.AbsoluteAddress) || (address > currentblock.AbsoluteEndAddress))
                {
                    // null the block so we search for one later
                    currentblock = null;
                }
            }
            
            // if we didn't supply a block then search for one, return failure if we didn't find one
            if(currentblock  == null)
            {
                // This never creates a block. Writing to an address that no existing block covers
                // returns null and changes nothing.
                currentblock = GetBlockWithAddress(address);
                if(currentblock == null)
                {
                    return null;
                }
            }

            // found a block containing this address so write in the data at the correct relative address rather
            // than the absolute one supplied to us
            currentblock.Data[address - currentblock.AbsoluteAddress] = data;

            // return the found block for our next iteration
            return currentblock;
        }

        /// <summary>
        /// Top level file import, opens the file then passes it to the stream based import function
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="mask">If specified limits the file read to only this specified addess mask</param>
        /// <param name="allowmerge">If set, blocks are merged into a single combined block when possible</param>
        /// <param name="offset">Adjust all addresses read by this offset</param>
        /// <returns></returns>
        public IntelHexReadResult Import(string filename, AbsoluteAddressRange mask, bool allowmerge, int offset)
        {
            // check params
            if (System.IO.File.Exists(filename) == false)
            {
                return IntelHexReadResult.ParametersInvalid;
            }

            // create the file stream
            System.IO.FileStream filehandle;
            // File.Exists has already been checked, but opening can still fail, for example on
            // permissions or a file lock, so the open is guarded as well.
            try
            {
                filehandle = System.IO.File.OpenRead(filename);
            }
            catch (System.Exception ex)
            {
                ex.GetType(); //Shut the compiler up.
                return IntelHexReadResult.ParametersInvalid;
            }

            // call the stream function with the file as input
            IntelHexReadResult result = Import(filehandle, mask, allowmerge, offset);

            // close the file
            filehandle.Close();

            // return the stream read results
            return result;
        }
        
        /// <summary>
        /// Interpret a single line of Intel Hex data
        /// </summary>
        /// <param name="line"></param>
        /// <param name="linetype"></param>
        /// <param name="length"></param>
        /// <param name="address"></param>
        /// <param name="data"></param>
        /// <param name="illegalchar"></param>
        /// <returns></returns>
        public IntelHexReadResult ReadIntelHexLine(string line, out IntelHexLineType linetype, out byte length, out ushort address, byte[] data, out byte illegalchar)
        {
            byte type = 0;
            linetype = IntelHexLineType.Unknown;
            length = 0;
            address = 0;
            illegalchar = 0;

            // check params
            if (data == null)
            {
                return IntelHexReadResult.ParametersInvalid;
            }

            if (line == null)
            {
                return IntelHexReadResult.ParametersInvalid;
            }

            if (line.Length == 0)
            {
                return IntelHexReadResult.ParametersInvalid;
            }

            // init method return value
            IntelHexReadResult returnvalue = IntelHexReadResult.Complete;


            // init tokeniser stage
            ReadIntelHexStage stage = ReadIntelHexStage.NotStarted;

            // loop through the line one char at a time
            byte currentchar;
            byte dataindex = 0;
            byte dummychar = 0;
            byte readchecksum = 0;
            ushort charcount = 0;
            // A character-level state machine: colon, 2 length characters, 4 address characters, 2
            // type characters, 2×length data characters, 2 checksum characters, then CR LF. Errors
            // are ORed into the result as flags, so one line can report several of them.
            for (int charindex = 0; charindex < line.Length; charindex++)
            {
                // get the char as ascii
                currentchar = (byte)line[charindex];

                // break the line state machine up into a set of start and data chars
                // also define what we accept as valid, some software has said 0xA was an accepted end of line
                // we can infer the start by the fact the stream we opened was text
                if ((((currentchar >= '0') && (currentchar <= '9'))
                    || ((currentchar >= 'a') && (currentchar <= 'f'))
                    || ((currentchar >= 'A') && (currentchar <= 'F'))
                    || (currentchar == 0x0D) || currentchar == 0x0A) || ((stage == ReadIntelHexStage.NotStarted) && (currentchar == ':')))
                {

                    switch (stage)
                    {
                        case ReadIntelHexStage.NotStarted:
                            if (currentchar == ':')
                            {
                                stage = ReadIntelHexStage.Length1stChar;
                            }
                            else
                            {
                                // Valid hex characters before the colon are flagged but otherwise
                                // skipped, so parsing carries on once a colon turns up.
                                returnvalue |= IntelHexReadResult.CharsBeforeColon;
                            }
                            break;
                        case ReadIntelHexStage.Length1stChar:
                            length = StringUtility.DecodeHexChar(currentchar);
                            length <<= 4;
                            stage = ReadIntelHexStage.Length2ndChar;
                            break;
                        case ReadIntelHexStage.Length2ndChar:
                            length += StringUtility.DecodeHexChar(currentchar);
                            readchecksum += length;
                            stage = ReadIntelHexStage.Address1stChar;
                            break;
                        case ReadIntelHexStage.Address1stChar:
                            address = StringUtility.DecodeHexChar(currentchar);
                            address <<= 4;
                            stage = ReadIntelHexStage.Address2ndChar;
                            break;
                        case ReadIntelHexStage.Address2ndChar:
                            address += StringUtility.DecodeHexChar(currentchar);
                            address <<= 4;
                            stage = ReadIntelHexStage.Address3rdChar;
                            break;
                        case ReadIntelHexStage.Address3rdChar:
                            address += StringUtility.DecodeHexChar(currentchar);
                            address <<= 4;
                            stage = ReadIntelHexStage.Address4thChar;
                            break;
                        case ReadIntelHexStage.Address4thChar:
                            address += StringUtility.DecodeHexChar(currentchar);
                            stage = ReadIntelHexStage.Type1stChar;
                            readchecksum += (byte)((address & 0xFF00) >> 8);
                            readchecksum += (byte)(address & 0xFF);
                            break;
                        case ReadIntelHexStage.Type1stChar:
                            type = StringUtility.DecodeHexChar(currentchar);
                            type <<= 4;
                            stage = ReadIntelHexStage.Type2ndChar;
                            break;
                        case ReadIntelHexStage.Type2ndChar:
                            type += StringUtility.DecodeHexChar(currentchar);

                            // no data chars if this is a terminator
                            if (type != 1)
                            {
                                stage = ReadIntelHexStage.Data1stChar;
                            }
                            else
                            {
                                stage = ReadIntelHexStage.Checksum1stChar;
                            }

                            // perform the type checksum
                            readchecksum += type;

                            // init data index
                            dataindex = 0;
                            break;
                        case ReadIntelHexStage.Data1stChar:
                            // decode the hex from first char of the 2 char hex sequence
                            data[dataindex] = StringUtility.DecodeHexChar(currentchar);
                            data[dataindex] <<= 4;
                            stage = ReadIntelHexStage.Data2ndChar;
                            break;
                        case ReadIntelHexStage.Data2ndChar:
                            // decode the hex from second char of the 2 char hex sequence
                            data[dataindex] += StringUtility.DecodeHexChar(currentchar);

                            // do some checksumming
                            readchecksum += data[dataindex];

                            // go round to decode the next data
                            dataindex++;
                            // A record with length 0 and a type other than 01 still reads one data
                            // byte here, because the check comes after that byte is stored.
                            if (dataindex >= length)
                            {
                                stage = ReadIntelHexStage.Checksum1stChar;
                            }
                            else
                            {
                                stage = ReadIntelHexStage.Data1stChar;
                            }
                            break;
                        case ReadIntelHexStage.Checksum1stChar:
                            dummychar = StringUtility.DecodeHexChar(currentchar);
                            dummychar <<= 4;
                            stage = ReadIntelHexStage.Checksum2ndChar;
                            break;
                        case ReadIntelHexStage.Checksum2ndChar:
                            // decode the checksum char
                            dummychar += StringUtility.DecodeHexChar(currentchar);

                            // truncate our derived checksum to a single byte for comparison
                            readchecksum = (byte)~(readchecksum);
                            readchecksum++;
                            if (readchecksum != dummychar)
                            {
                                returnvalue |= IntelHexReadResult.CheckSumFail;
                            }

                            // go to the terminator section
                            stage = ReadIntelHexStage.Terminator1stChar;
                            break;
                        case ReadIntelHexStage.Terminator1stChar:
                            // ReadLine has already removed the line ending, so on lines read by
                            // Import this stage is reached only when the record continues past its
                            // checksum. Any character other than CR there makes the line
                            // NotTerminated.
                            if (currentchar == 0x0D)
                            {
                                stage = ReadIntelHexStage.Terminator2ndChar;
                            }
                            else
                            {
                                returnvalue |= IntelHexReadResult.NotTerminated;
                            }
                            break;
                        case ReadIntelHexStage.Terminator2ndChar:
                            if (currentchar == 0x0A)
                            {
                                stage = ReadIntelHexStage.Complete;
                            }
                            else
                            {
                                returnvalue |= IntelHexReadResult.PartTerminated;
                            }
                            break;
                    }
                }
                else
                {
                    // illegal char
                    illegalchar = currentchar;
                    returnvalue |= IntelHexReadResult.IllegalCharacter;
                    break;
                }

                //check for exiting
                if ((returnvalue & IntelHexReadResult.NotTerminated) == IntelHexReadResult.NotTerminated)
                {
                    break;
                }
                if ((returnvalue & IntelHexReadResult.PartTerminated) == IntelHexReadResult.PartTerminated)
                {
                    break;
                }
                if (stage == ReadIntelHexStage.Complete)
                {
                    break;
                }

                //check array size
                charcount++;
                // The limit counts characters on the line, not data bytes, and it is tied to the
                // size of the caller's data array. With the 256-byte buffer from Import, any line
                // of 256 or more characters is flagged OverLimit.
                if (charcount >= data.Length)
                {
                    returnvalue |= IntelHexReadResult.OverLimit;
                    break;
                }
            }

            // check to see if nothing was done
            if (stage == ReadIntelHexStage.NotStarted)
            {
                returnvalue |= IntelHexReadResult.NotStarted;
            }
            else if ((stage != ReadIntelHexStage.Terminator1stChar) && (stage != ReadIntelHexStage.Terminator2ndChar) && (stage != ReadIntelHexStage.Complete))
            {
                // the line ended before its data and checksum were all read
                returnvalue |= IntelHexReadResult.NotTerminated;
            }

            // determine the type of the line read
            linetype = IntelHexLineType.Unknown;
            // type keeps its value even when parsing stopped early, so linetype can show a partial
            // value; callers should check the result flags first.
            switch (type)
            {
                case 0:
                    linetype = IntelHexLineType.Data;
                    break;
                case 1:
                    linetype = IntelHexLineType.Terminator;
                    break;
                case 2:
                    linetype = IntelHexLineType.Segment4Bit;
                    break;
                case 4:
                    linetype = IntelHexLineType.Segment16Bit;
                    break;
                case 5:
                    linetype = IntelHexLineType.StartRecord;
                    break;
            }

            // return our decoding results
            return returnvalue;
        }

        /// <summary>
        /// Add an absolute offset to all of the contained data
        /// </summary>
        /// <param name="offset"></param>
        public void Offset(int offset)
        {
            for (LinkedListNode<DataBlock> lnode = Blocks.First; lnode != null; lnode = lnode.Next)
            {
                lnode.Value.Offset(offset);
            }
        }

        /// <summary>
        /// Write the current contents as an Intel Hex file stream at set line width
        /// </summary>
        /// <param name="file"></param>
        /// <param name="linesize"></param>
        /// <param name="segment16bit">if true use 0x4 type segment change records</param>
        /// <param name="firstsegment">if true force use of a segment record at the top of the file even for default segment 0x0000</param>
        /// <param name="terminate"></param>
        /// <returns></returns>
        public bool Write(Stream file, byte linesize, bool segment16bit, bool firstsegment, bool segmentonallblocks, bool terminate)
        {
            // check params
            if(file == null)
            {
                return false;
            }
            if(linesize < 1)
            {
                return false;
            }

            // create and test writer for the file
            System.IO.StreamWriter writer = null;
            try
            {
                // force ascii
                writer = new System.IO.StreamWriter(file, System.Text.Encoding.ASCII);
            }
            catch (System.Exception ex)
            {
                ex.GetType(); //Shut the compiler up.
                return false;
            }

            // write blocks in turn
            LinkedListNode<DataBlock> lnode;
            ushort currentsegment = 0;
            int linelength, iter, remainingdata;
            ushort localaddress;
            lnode = Blocks.First;
            while(lnode != null)
            {
                // if no data then ignore this node
                if(lnode.Value.Data == null)
                {
                    lnode = lnode.Next;
                    continue;
                }

                // if the data is empty then igore this node
                if(lnode.Value.Data.Length < 1)
                {
                    lnode = lnode.Next;
                    continue;
                }

                // if the segment is different, or the first block and we've been asked to record it, then write the segment change line
                if ((segmentonallblocks == true) || (lnode.Value.Segment != currentsegment) || ((lnode == Blocks.First) && (firstsegment == true)))
                {
                    // write a 4bit or 16 bit segment record
                    if (segment16bit == true || (lnode.Value.Segment >= 0x10) )
                    {
                        writer.Write(ToIntelHex16bitSegmentChangeString(lnode.Value.Segment, true));
                    }
                    else
                    {
                        // The byte cast is safe here because the 16-bit branch handles any segment
                        // of 0x10 or more.
                        writer.Write(ToIntelHex8bitSegmentChangeString((byte)(lnode.Value.Segment), true));
                    }
                    currentsegment = lnode.Value.Segment;
                    writer.Flush();
                }


                /* Write the data in limited line lengths (bytes as defined by linesize) */
                localaddress = lnode.Value.Address;
                iter = 0;
                remainingdata = lnode.Value.Data.Length;
                while (remainingdata > 0)
                {
                    // pick the linelength
                    linelength = remainingdata;
                    if (linelength > linesize)
                    {
                        linelength = linesize;
                    }
                    // keep each line within the current 64 KiB segment
                    if (linelength > 0x10000 - localaddress)
                    {
                        linelength = 0x10000 - localaddress;
                    }

                    // form and write the data line to the file
                    writer.Write(ToIntelHexDataString(localaddress, lnode.Value.Data, iter, linelength, true));
                    writer.Flush();

                    // adjust iterations for next data run through
                    remainingdata -= linelength;
                    // The ushort wraps past 0xFFFF at a 64 KiB boundary, where a new segment
                    // record is written for the following lines.
                    localaddress += (ushort)linelength;
                    iter += linelength;
                    if ((localaddress == 0) && (remainingdata > 0))
                    {
                        currentsegment++;
                        if (segment16bit == true || (currentsegment >= 0x10))
                        {
                            writer.Write(ToIntelHex16bitSegmentChangeString(currentsegment, true));
                        }
                        else
                        {
                            writer.Write(ToIntelHex8bitSegmentChangeString((byte)(currentsegment), true));
                        }
                        writer.Flush();
                    }
                }

                // skip to next node
                lnode = lnode.Next;
            }


            // if we need to end the file
            if (terminate == true)
            {
                writer.Write(ToIntelHexTerminatorString(true));
            }

            // flush, just in case
            writer.Flush();

            // return succesful write
            return true;
        }

        /// <summary>
        /// Write the current contents as an IntelHex file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="linesize"></param>
        /// <param name="segment8bit"></param>
        /// <param name="terminate"></param>
        /// <returns></returns>
        public bool Write(string filename, byte linesize, bool segment8bit, bool firstsegment, bool segmentonallblocks, bool terminate)
        {
            // create and test the file
            System.IO.FileStream filehandle;
            try
            {
                filehandle = System.IO.File.Create(filename);
            }
            catch (System.Exception ex)
            {
                ex.GetType(); //Shut the compiler up.
                return false;
            }

            // write the data to the stream
            bool writeresult = Write(filehandle, linesize, segment8bit, firstsegment, segmentonallblocks, terminate);

            // close the filehandle
            filehandle.Close();

            // return the stream write results
            return writeresult;
        }

        /// <summary>
        /// Create and return an Intel hex file terminator string
        /// </summary>
        /// <param name="lineend"></param>
        /// <returns></returns>
        public static string ToIntelHexTerminatorString(bool lineend)
        {
            string returnvalue;

            // hard coded as per Intel 16bit addressing
            returnvalue = ":00000001FF";

            // line end with CR LF
            if (lineend == true)
            {
                returnvalue += (char)(13);      // CR
                returnvalue += (char)(10);      // LF
            }

            // return the line
            return returnvalue;
        }

        /// <summary>
        /// Create and return an Intel hex file data line string with the specified settings
        /// </summary>
        /// <param name="address"></param>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="lineend"></param>
        /// <returns></returns>
        public static string ToIntelHexDataString(ushort address, byte[] data, int start, int length, bool lineend)
        {
            // check params
            if (data == null)
            {
                return null;
            }

            // check start and length
            if (start < 0)
            {
                return null;
            }
            if (length < 1)
            {
                return null;
            }

            // check the requested range lies within the data
            if (data.Length < start + length)
            {
                return null;
            }

            // declare output
            string returnvalue = ":";

            // data length
            string tmp = String.Format("{0:X02}", length);
            returnvalue += tmp;

            // data address
            tmp = String.Format("{0:X04}", address);
            returnvalue += tmp;

            // fixed for a data line
            returnvalue += "00";

            // write line data
            uint iter;
            // The record type of a data line is 00, so it adds nothing to the sum.
            byte checksum = (byte)(length);
            checksum += (byte)((address & 0xFF00) >> 8);
            checksum += (byte)(address & 0xFF);
            for (iter = 0; iter < length; iter++)
            {
                // write next character
                tmp = String.Format("{0:X02}", data[start + iter]);
                returnvalue += tmp;

                // do the line checksum as we go
                checksum += data[start + iter];
            }

            // check sum
            checksum = (byte)(~checksum);
            checksum += (byte)(1);
            tmp = String.Format("{0:X02}", checksum);
            returnvalue += tmp;

            // line end with CR LF
            if (lineend == true)
            {
                returnvalue += (char)(13);      // CR
                returnvalue += (char)(10);      // LF
            }

            // return the line
            return returnvalue;
        }

        /// <summary>
        /// Create and return an Intel hex file segment change directive
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="lineend"></param>
        /// <returns></returns>
        public static string ToIntelHex8bitSegmentChangeString(byte segment, bool lineend)
        {
            string returnvalue;

            // form the command line checksum (we don't need to compute this fully by putting the numbers into hex representation first and everything off is the numbers aren't line wrapped)
            byte checksum = (byte)(4 + (byte)(segment << 4));
            checksum = (byte)~(checksum);
            checksum++;

            // form the line
            returnvalue = ":02000002";                          // everything before the segment value (record type and length)
            returnvalue += String.Format("{0:X02}", (byte)(segment << 4));  // segment is the last part of the sum as it will be in the range of the hex text numbers
            returnvalue += "00";                                // low byte of the segment value is always zero
            returnvalue += String.Format("{0:X02}", checksum);  // add on the checksum

            // close the line
            if (lineend == true)
            {
                returnvalue += (char)(13);      // CR
                returnvalue += (char)(10);      // LF
            }

            // return the segment string
            return returnvalue;
        }

        /// <summary>
        /// Create and return an Intel hex file segment change directive
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="lineend"></param>
        /// <returns></returns>
        public static string ToIntelHex16bitSegmentChangeString(ushort segment, bool lineend)
        {
            string returnvalue;

            // form the command line checksum (we don't need to compute this fully by putting the numbers into hex representation first and everything off is the numbers aren't line wrapped)
            byte checksum = (byte)(6 + (byte)((segment & 0xFF00) >> 8) + (byte)(segment & 0xFF));
            checksum = (byte)~(checksum);
            checksum++;

            // form the line
            returnvalue = ":02000004";                          // everything before the segment value (record type and length)
            returnvalue += String.Format("{0:X04}", segment);  // segment is the last part of the sum as it will be in the range of the hex text numbers
            returnvalue += String.Format("{0:X02}", checksum);  // add on the checksum

            // close the line
            if (lineend == true)
            {
                returnvalue += (char)(13);      // CR
                returnvalue += (char)(10);      // LF
            }

            // return the segment string
            return returnvalue;
        }

        /// <summary>
        /// Return the minimum absolute address in all contained blocks
        /// </summary>
        /// <returns></returns>
        public uint GetMinimumAddress()
        {
            // An empty document returns 0, the same as a document whose data starts at address 0.
            uint minaddress = 0;
            for (LinkedListNode<DataBlock> lnode = Blocks.First; lnode != null; lnode = lnode.Next)
            {
                if (lnode == Blocks.First)
                {
                    minaddress = lnode.Value.AbsoluteAddress;
                }
                else
                {
                    minaddress = Math.Min(lnode.Value.AbsoluteAddress, minaddress);
                }
            }
            return minaddress;
        }

        /// <summary>
        /// Return the maximum absoltue address in all contained blocks
        /// </summary>
        /// <returns></returns>
        public uint GetMaximumAddress()
        {
            // An empty document returns 0; callers cannot tell that apart from a single byte at
            // address 0.
            uint maxaddress = 0;
            for (LinkedListNode<DataBlock> lnode = Blocks.First; lnode != null; lnode = lnode.Next)
            {
                if (lnode == Blocks.First)
                {
                    maxaddress = lnode.Value.AbsoluteEndAddress;
                }
                else
                {
                    maxaddress = Math.Max(lnode.Value.AbsoluteEndAddress, maxaddress);
                }
            }
            return maxaddress;
        }

        /// <summary>
        /// Return a block of Intel Hex data of a particular page number extracted from the structure
        /// </summary>
        /// <param name="pagesize"></param>
        /// <param name="alignedaddress"></param>
        /// <returns></returns>
        public byte[] GetPageAlignedBlock(uint pagesize, uint alignedaddress)
        {
            // check params (pagesize not multiple of 2 will not match with page alignment)
            if (pagesize < 1)
            {
                return null;
            }

            // create storage and page definition
            byte[] pagedata = new byte[pagesize];
            AbsoluteAddressRange page = new AbsoluteAddressRange(alignedaddress, alignedaddress + pagesize - 1);

            bool found = false;
            bool usepage;
            uint datastart, blockstart, blocklength;
            for (LinkedListNode<DataBlock> lnode = Blocks.First; lnode != null; lnode = lnode.Next)
            {
                usepage = false;

                // set defaults
                datastart = 0;
                blockstart = 0;
                blocklength = 0;

                // compare the data address against the alignment based on page size
                switch (lnode.Value.CompareAddress(page))
                {
                    case DataBlockAddressCompare.IsContained:
                        datastart = 0;
                        blockstart = lnode.Value.AbsoluteAddress - page.StartAddress;
                        blocklength = (uint)(lnode.Value.Length);
                        usepage = true;
                        break;
                    case DataBlockAddressCompare.HasStartOverlap:
                        // The block starts before the page, so copying begins partway into the
                        // block's data, at page start minus block start.
                        datastart = page.StartAddress - lnode.Value.AbsoluteAddress;
                        blockstart = 0;
                        blocklength = lnode.Value.AbsoluteEndAddress - page.StartAddress + 1;
                        usepage = true;
                        break;
                    case DataBlockAddressCompare.HasEndOverlap:
                        datastart = 0;
                        blockstart = lnode.Value.AbsoluteAddress - page.StartAddress;
                        blocklength = page.EndAddress - lnode.Value.AbsoluteAddress + 1;
                        usepage = true;
                        break;
                    case DataBlockAddressCompare.Contains:
                        usepage = true;
                        datastart = page.StartAddress - lnode.Value.AbsoluteAddress;
                        blockstart = 0;
                        // The block covers the whole page, so exactly pagesize bytes are copied
                        // from the page's offset within the block.
                        blocklength = pagesize;
                        break;
                    case DataBlockAddressCompare.IsSame:
                        usepage = true;
                        datastart = 0;
                        blockstart = 0;
                        blocklength = pagesize;
                        break;
                }

                // if the page is usable then copy in that data
                if (usepage == true)
                {
                    found = true;

                    // copy data from the data block to the page
                    lnode.Value.CopyData(pagedata, blocklength, datastart, blockstart);
                }
            }

            // if we didn't find data then return null
            if (found == false)
            {
                return null;
            }

            // return the page of data
            return pagedata;
        }

        /// <summary>
        /// Calculate the DRAVENO CRC32 for an input set of data, in ranges of interest
        /// In 128 byte pages
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="includedRanges"></param>
        /// <param name="excludedRanges"></param>
        /// <returns></returns>
        public uint ComputeDRAVENO_CRC32(uint min, uint max, LinkedList<AbsoluteAddressRange> includedRanges, LinkedList<AbsoluteAddressRange> excludedRanges)
        {
            // form CRC seed
            uint result = 0xFADECABA;
            uint seed = result;

            // round the ranges to the nearest page start address
            uint startaddress = (min);
            uint endaddress = (max);
            // End is rounded down to a page boundary, so max 0x1FF gives 0x180. Start is not
            // rounded, so when min is not aligned the lowest partly covered page is skipped.
            endaddress /= 128;     // store 128 bytes per 128 byte page, be careful that we don't loose (128/0x100000000) bytes of data by this calculation
            endaddress *= 128;

            // start from the end address and work backwards until we reach the min address
            for (uint address = endaddress; address >= startaddress; address -= 128)
            {
                // check we can checksum this address
                bool checksum = false;
                LinkedListNode<AbsoluteAddressRange> lnode = includedRanges.First;
                for (; lnode != null; lnode = lnode.Next)
                {
                    // A page counts as included or excluded only by its first address, not by any
                    // other byte in it.
                    if ((address >= lnode.Value.StartAddress) && (address <= lnode.Value.EndAddress))
                    {
                        // we want to checksum this
                        checksum = true;
                        break;
                    }
                }

                // exclude by exclusive limits (over rule including)
                if (checksum == true)
                {
                    lnode = excludedRanges.First;
                    for (; lnode != null; lnode = lnode.Next)
                    {
                        if ((address >= lnode.Value.StartAddress) && (address <= lnode.Value.EndAddress))
                        {
                            // we don't want to checksum this
                            checksum = false;
                            break;
                        }
                    }
                }

                // if we can checksum this then do it
                if (checksum == true)
                {
                    // get this page of data
                    byte[] readdata = GetPageAlignedBlock(128, address);
                    if (readdata == null)
                    {
                        // A page with no data is checksummed as 128 zero bytes rather than
                        // skipped.
                        readdata = new byte[128];
                    }

                    // convert to word array
                    ushort[] words = new ushort[128/2];
                    // BlockCopy uses machine byte order, so on little-endian hosts bytes 0 and 1
                    // form word 0 as byte1 × 256 + byte0.
                    Buffer.BlockCopy(readdata, 0, words, 0, 128);

                    // call prog & put seed in for next iteration
                    result = EldaRix.Checksum.CRC32.DRAVENO_UpdateSeedValue(words, (words.Length), result);
                }

                // stop before the address wraps below zero
                if (address < 128)
                {
                    break;
                }
            }

            // spit the results out
            return result;
        }

        /// <summary>
        /// Get a block of data from the file between discrete addresses from start to end (inclusive)
        /// and copy to the data array.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public byte[] GetData(uint address, uint size)
        {
            // open return memory
            byte[] returnvalue = null;

            // check block containing start address
            DataBlock startblock = GetBlockWithAddress(address);
            if (startblock == null)
            {
                return null;
            }

            // check block containing end address
            uint endaddress = address + size - 1;
            // The whole range has to lie in the one block that holds the start address. A range
            // that spans two adjacent blocks which were never merged returns null.
            if (endaddress > startblock.AbsoluteEndAddress)
            {
                return null;
            }

            // copy data from the data block to the page
            returnvalue = new byte[size];
            if (startblock.CopyData(returnvalue, size, address - startblock.AbsoluteAddress, 0) == false)
            {
                return null;
            }

            // return the page of data
            return returnvalue;
        }

        /// <summary>
        /// Get a block of data from the file between discrete addresses from start to end (inclusive)
        /// and copy to the data array.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool GetByte(uint address, out byte val)
        {
            // set the data void
            val = 0;

            // copy data fromthe block
            byte[] buffer = GetData(address, 1);
            if (buffer == null)
            {
                return false;
            }

            // copy data to output
            val = buffer[0];

            // return sussceful value
            return true;
        }

        /// <summary>
        /// Get a block of data from the file between discrete addresses from start to end (inclusive)
        /// and copy to the data array.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool GetUInt16(uint address, out ushort val)
        {
            // set the data void
            val = 0;

            // copy data fromthe block
            byte[] buffer = GetData(address, 2);
            if (buffer == null)
            {
                return false;
            }

            // copy data to output
            val = buffer[1];
            val <<= 8;
            val |= buffer[0];

            // return sussceful value
            return true;
        }

        /// <summary>
        /// Get a block of data from the file between discrete addresses from start to end (inclusive)
        /// and copy to the data array.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool GetUInt32(uint address, out uint val)
        {
            // set the data void
            val = 0;

            // copy data fromthe block
            byte[] buffer = GetData(address, 4);
            if (buffer == null)
            {
                return false;
            }

            // copy data to output
            val = buffer[3];
            val <<= 8;
            val |= buffer[2];
            val <<= 8;
            val |= buffer[1];
            val <<= 8;
            val |= buffer[0];

            // return sussceful value
            return true;
        }
        #endregion
    }
}
