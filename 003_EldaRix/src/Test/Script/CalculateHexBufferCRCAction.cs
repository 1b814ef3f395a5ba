/*
 * Computes a 32-bit CRC over chosen 128-byte blocks of the current Intel hex buffer, and can check
 * it against, or store it into, an eight-byte field in that buffer. Execute logs the settings,
 * requires a loaded buffer and at least one include range, and takes the span from the lowest
 * include start to the highest include end. computeDRAVENO_CRC32 walks that span block by block
 * and keeps each block whose start address lies in an include range and in no exclude range. The
 * CRC becomes the action result; when Address is non-zero, Verify compares it with the field
 * decoded by getcrcfrombuffer, and Write then stores it through writecrctobuffer.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using EldaRix;
using EldaRix.TextFile;
using EldaRix.TextFile.IntelHex;
using EldaRix.Collections;
using EldaRix.Checksum;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Script action bound to the XML element calculateHexBufferCRC; all attributes are kept as raw
    /// strings and converted through the base class getters each time the typed property is read.
    /// </summary>
    [XmlType("calculateHexBufferCRC")]
    public class CalculateHexBufferCRCAction: TestScriptAction
    {
        [XmlAttribute("method")]
        public string varMethod { get; set; }
        /// <summary>
        /// Parsed from the method attribute; Execute, getcrcfrombuffer and writecrctobuffer each
        /// switch on it, and only MBEXC2000_CRC32 is handled, so any other value ends in a
        /// TestScriptActionException.
        /// </summary>
        public CRCCalcuationMethod Method
        {
            get
            {
                return GetEnum<CRCCalcuationMethod>(varMethod);
            }
        }

        /// <summary>
        /// Address ranges whose blocks take part in the CRC; Execute also uses them to bound the
        /// block walk.
        /// </summary>
        [XmlArray("Include")]
        [XmlArrayItem("Range")]
        public SerializableLinkedList<HexRange> IncludeRanges { get; set; }

        /// <summary>
        /// Ranges whose blocks are skipped even when an include range covers them.
        /// </summary>
        [XmlArray("Exclude")]
        [XmlArrayItem("Range")]
        public SerializableLinkedList<HexRange> ExcludeRanges { get; set; }

        [XmlAttribute("address")]
        public string varAddress { get; set; }
        /// <summary>
        /// Start address of the eight-byte CRC field, read as hexadecimal; zero turns off both
        /// Verify and Write.
        /// </summary>
        public UInt32 Address
        {
            get
            {
                return GetHexU32(varAddress);
            }
        }

        [XmlAttribute("verify")]
        public string varVerify { get; set; }
        public bool Verify
        {
            get
            {
                return GetBool(varVerify);
            }
        }

        [XmlAttribute("write")]
        public string varWrite { get; set; }
        public bool Write
        {
            get
            {
                return GetBool(varWrite);
            }
        }

        /// <summary>
        /// Both range lists start empty so PostRead and Execute can iterate them when the script
        /// has no Include or Exclude element, and the result format defaults to hexadecimal.
        /// </summary>
        public CalculateHexBufferCRCAction() : base()
        {
            IncludeRanges = new SerializableLinkedList<HexRange>();
            ExcludeRanges = new SerializableLinkedList<HexRange>();
            varFormat = "Hexadecimal";
        }

        /// <summary>
        /// After deserialization, each range of both lists gets this action as its Parent.
        /// </summary>
        public override void PostRead(TestScript script)
        {
            base.PostRead(script);
            foreach (HexRange r in IncludeRanges) r.Parent = this;
            foreach (HexRange r in ExcludeRanges) r.Parent = this;
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            WriteLine(string.Format("calculateHexBufferCRC: Method={0}, Address={1:X06}, Verify={2}, Write={3}",
                Method.ToString(),
                Address,
                Verify.ToString(),
                Write.ToString()
                ));
            WriteLine("Included Ranges:");
            foreach (HexRange r in IncludeRanges) WriteLine(r.ToString());
            WriteLine("Excluded Ranges:");
            foreach (HexRange r in ExcludeRanges) WriteLine(r.ToString());

            // The buffer is filled by a load action earlier in the script; without it there is
            // nothing to checksum.
            if (Context.Procedure.HexBuffer == null)
            {
                throw new TestScriptActionException(this, Context, "Cannot calculate CRC with no current hex file buffer. Use <loadHexFileBuffer> before this action.");
            }

            if (IncludeRanges.Count < 1)
            {
                throw new TestScriptActionException(this, Context, "You must specify at least one range to include in CRC calculation.");
            }
            // The walk spans from the smallest include start to the largest include end; for
            // example ranges 0x1000-0x1FFF and 0x4000-0x47FF give 0x001000-0x0047FF, and the gap
            // between them is filtered per block later.
            UInt32 min = UInt32.MaxValue;
            UInt32 max = 0;
            foreach (HexRange r in IncludeRanges)
            {
                min = System.Math.Min(r.Start, min);
                max = System.Math.Max(r.End, max);
            }
            WriteLine(string.Format("Total Range is {0:X06}-{1:X06}", min, max));
            
            UInt32 crc;
            switch (Method)
            {
                case CRCCalcuationMethod.MBEXC2000_CRC32:
                    crc = computeDRAVENO_CRC32(Context.Procedure.HexBuffer, min, max);
                    break;
                default:
                    throw new TestScriptActionException(this, Context, "Unhandled CRC calculation type.");
            }

            // The CRC value is stored as the result before verification, which can then set a pass
            // or fail status.
            SetResult(crc);

            // Verification reads the stored field at Address and fails the action when it differs
            // from the computed CRC; a field that cannot be decoded stops the script with an
            // exception instead.
            if (Address > 0 && Verify)
            {
                UInt32? crcBufferVal = getcrcfrombuffer(Context.Procedure.HexBuffer);
                if (crcBufferVal == null)
                {
                    throw new TestScriptActionException(this, Context, "Attempt to verify CRC but hex file buffer does not contain a valid CRC (possibly a debug pattern?)");
                }
                SetResult(crc == crcBufferVal.Value ? TestFunctionStatus.Pass : TestFunctionStatus.Fail);
            }

            // Writing follows verification, so when both are set the check compares against the
            // value that was in the buffer before this action.
            if (Address > 0 && Write)
            {
                writecrctobuffer(Context.Procedure.HexBuffer, crc);
            }
        }

        /// <summary>
        /// Runs from the highest 128-byte-aligned block down to start, feeding each accepted block
        /// as 64 sixteen-bit words into the seeded CRC update, so block order and the seed both
        /// shape the result.
        /// </summary>
        private UInt32 computeDRAVENO_CRC32(IntelHexDocument doc, UInt32 min, UInt32 max)
        {
            uint seed = 0xFADEEDDA;
            uint crc = seed;

            UInt32 start = min;
            UInt32 end = max;

            // The first block starts at end rounded down to a multiple of 128, e.g. end 0x47FF
            // gives 0x4780; because i is unsigned, stepping below zero wraps to a large value and
            // the i <= end test then ends the loop.
            for (UInt32 i = (end / 128) * 128; i >= start && i <= end; i -= 128)
            {
                // Only the block's start address i is tested against the ranges, so a range that
                // begins or ends inside a block decides that block by where the block starts.
                bool do128 = false;

                LinkedListNode<HexRange> inc = IncludeRanges.First;
                while (inc != null)
                {
                    if (i >= inc.Value.Start && i <= inc.Value.End)
                    {
                        do128 = true;
                        break;
                    }
                    inc = inc.Next;
                }
                // Exclusion is checked only for blocks already selected, and any matching exclude
                // range drops the block.
                if (do128)
                {
                    LinkedListNode<HexRange> exc = ExcludeRanges.First;
                    while (exc != null)
                    {
                        if (i >= exc.Value.Start && i <= exc.Value.End)
                        {
                            do128 = false;
                            break;
                        }
                        exc = exc.Next;
                    }
                }

                if (do128)
                {
                    // compute the crc for the block starting at address i

                    byte[] block = doc.GetPageAlignedBlock(128, i);
                    // An address area with no data in the buffer is treated as 128 zero bytes, so
                    // gaps still advance the CRC.
                    if (block == null)
                    {
                        block = new byte[128];
                    }

                    ushort[] wordblock = new ushort[64];
                    // BlockCopy copies the 128 raw bytes into 64 ushorts in the machine's byte
                    // order, pairing bytes 0-1, 2-3 and so on into words.
                    System.Buffer.BlockCopy(block, 0, wordblock, 0, 128);
                    crc = CRC32.DRAVENO_UpdateSeedValue(wordblock, wordblock.Length, crc);
                }
            }

            return crc;
        }

        /// <summary>
        /// Reads the eight-byte CRC field at Address and decodes it as two 16-bit words plus their
        /// bitwise complements; an unhandled method throws, and a null return tells Execute the
        /// field does not hold a valid CRC.
        /// </summary>
        protected UInt32? getcrcfrombuffer(IntelHexDocument buffer)
        {
            int fieldSize = 0;
            switch (Method)
            {
                case CRCCalcuationMethod.MBEXC2000_CRC32:
                    fieldSize = 8;
                    break;
                default:
                    throw new TestScriptActionException(this, Context, "Unresolved combination of CRC storage mode and CRC calculation method.");
            }

            // A null block means the field's addresses are not present in the buffer, which is
            // reported as an exception rather than a null result.
            byte[] res = buffer.GetPageAlignedBlock((uint)fieldSize, Address);

            if (res == null)
            {
                throw new TestScriptActionException(this, Context, "Failed to read the CRC storage block from the current code buffer.");
            }
            
            switch (Method)
            {
                case CRCCalcuationMethod.MBEXC2000_CRC32:
                    // Each word is stored low byte first: bytes 0-1 give the high half of the CRC,
                    // 2-3 the low half, and 4-5 and 6-7 their complements.
                    ushort i1 = res[1];
                    i1 <<= 8; i1 |= res[0];
                    ushort i2 = res[3];
                    i2 <<= 8; i2 |= res[2];
                    ushort _i1 = res[5];
                    _i1 <<= 8; _i1 |= res[4];
                    ushort _i2 = res[7];
                    _i2 <<= 8; _i2 |= res[6];
                    // The decoded words are compared with the complements of the stored check
                    // words to decide whether the field counts as holding a CRC.
                    if (i1 != (ushort)~_i1 && i2 != (ushort)~_i2)
                    {
                        return null;
                    }
                    // The first word becomes the upper 16 bits, so stored bytes 34 12 78 56 decode
                    // to 0x12345678.
                    return (UInt32)i1 << 16 | i2;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Encodes the CRC into the same eight-byte layout that getcrcfrombuffer reads and writes
        /// it byte by byte starting at Address; an unhandled method throws.
        /// </summary>
        protected void writecrctobuffer(IntelHexDocument buffer, UInt32 crc)
        {
            byte[] crc_fields;

            switch (Method)
            {
                case CRCCalcuationMethod.MBEXC2000_CRC32:
                    crc_fields = new byte[8];

                    ushort _1 = (ushort)(crc >> 16);
                    // Shifting left then right by 16 keeps only the low half of the CRC.
                    ushort _2 = (ushort)((crc << 16) >> 16);
                    ushort _3 = (ushort)(~_1);
                    ushort _4 = (ushort)(~_2);

                    // For CRC 0x12345678 the field becomes 34 12 78 56 CB ED 87 A9: both halves
                    // low byte first, then their complements 0xEDCB and 0xA987.
                    crc_fields[0] = (byte)(_1 & 0xFF);
                    crc_fields[1] = (byte)(_1 >> 8);
                    crc_fields[2] = (byte)(_2 & 0xFF);
                    crc_fields[3] = (byte)(_2 >> 8);
                    crc_fields[4] = (byte)(_3 & 0xFF);
                    crc_fields[5] = (byte)(_3 >> 8);
                    crc_fields[6] = (byte)(_4 & 0xFF);
                    crc_fields[7] = (byte)(_4 >> 8);

                    DataBlock block = null;
                    UInt32 write_adr = Address;

                    for (int i = 0; i < crc_fields.Length; i++)
                    {
                        // The previously returned block is passed back with each byte; a null
                        // return means the address is not allocated in the buffer, and bytes
                        // already written before that point stay in the buffer.
                        block = buffer.SetByteAtAddress(write_adr, crc_fields[i], block);
                        if (block == null)
                        {
                            throw new TestScriptActionException(this, Context, "Failed to set byte when writing back CRC, like this address is not allocated in the hex buffer.");
                        }
                        write_adr++;
                    }

                    break;
                default:
                    throw new TestScriptActionException(this, Context, "Do not know how to write for this CRC calculation method.");
            }
        }
    }
}
