/*
 * Keeps a fixed 256-byte frame buffer that derived message types read and write through offset
 * helpers, with the last two bytes of each message holding a checksum. Derived classes supply
 * MessageSize and MessageId. A sender fills the fields and then calls UpdateCrc; a receiver checks
 * IsHeaderCorrect and IsCrcCorrect before decoding fields.
 */
using System;

namespace EldaRix.IO.Serial.ObmenixRs422
{
    public abstract class ObmenixBaseMessage
    {
        /// <summary>
        /// Always 256 bytes whatever MessageSize is, so MessageSize must not exceed 256 or the
        /// checksum accessors index out of range.
        /// </summary>
        public readonly Byte[] DataBytes;
        public abstract Int32 MessageSize{get;}

        public abstract Int32 MessageId { get; }

        /// <summary>
        /// Stored low byte first at MessageSize-2 and MessageSize-1: for a 10-byte message, 0xABCD
        /// puts 0xCD at index 8 and 0xAB at index 9.
        /// </summary>
        public UInt16 Crc
        {
            set
            {
                DataBytes[MessageSize - 2] = (Byte)(value & 0xFF);
                DataBytes[MessageSize - 1] = (Byte)(value >> 8);
            }

            get
            {
                return (UInt16)(DataBytes[MessageSize - 2] | (DataBytes[MessageSize - 1] << 8));
            }
        }

        /// <summary>
        /// The checksum covers only the first MessageSize-2 bytes, so it must be recomputed after
        /// every field change or IsCrcCorrect will fail on the receiving side.
        /// </summary>
        public void UpdateCrc()
        {
            Crc = DalreTorSimulator.GetMessageCrc(DataBytes, (UInt16)(MessageSize - 2));
        }

        public Boolean IsCrcCorrect
        {
            get
            {
                UInt16 crc = DalreTorSimulator.GetMessageCrc(DataBytes, (UInt16)(MessageSize - 2));
                if (Crc != crc)
                    return false;
                else
                    return true;
            }
        }

        public Boolean IsHeaderCorrect
        {
            get
            {
                // Byte 0 is a fixed start value 0x96 and byte 1 must equal the low byte of
                // MessageId.
                if (DataBytes[0] != 0x96)
                    return false;
                if (DataBytes[1] != (Byte)MessageId)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// The converter's four bytes are stored in reverse order; messagebytestofloat reverses
        /// them back, so the pair round-trips.
        /// </summary>
        protected void floattomessagebytes(Single val, Int32 offset)
        {
            Byte[] valbytes = new Byte[4];
            ByteFloatConverter.FloatToBytes(val, valbytes, true);
            DataBytes[offset] = valbytes[3];
            DataBytes[offset + 1] = valbytes[2];
            DataBytes[offset + 2] = valbytes[1];
            DataBytes[offset + 3] = valbytes[0];
        }



        protected Single messagebytestofloat(Int32 offset)
        {
            Byte[] valbytes = new Byte[4];
            valbytes[3] = DataBytes[offset];
            valbytes[2] = DataBytes[offset + 1];
            valbytes[1] = DataBytes[offset + 2];
            valbytes[0] = DataBytes[offset + 3];
            return ByteFloatConverter.BytesToFloat(valbytes, true);
        }

        /// <summary>
        /// Little-endian: 0x1234 at offset 4 puts 0x34 at 4 and 0x12 at 5. The 32-bit helpers use
        /// the same order over four bytes.
        /// </summary>
        protected void ushorttomessagebytes(UInt16 val, Int32 offset)
        {
            DataBytes[offset] = (Byte)(val & 0x00FF);
            DataBytes[offset + 1] = (Byte)(val >> 8);
        }

        protected UInt16 messagebytestoushort(Int32 offset)
        {
            return (UInt16)(DataBytes[offset] + (DataBytes[offset + 1] << 8));
        }

        protected void uinttomessagebytes(UInt32 val, Int32 offset)
        {
            DataBytes[offset] = (Byte)(val & 0x000000FF);
            DataBytes[offset + 1] = (Byte)((val >> 8) & 0x000000FF);
            DataBytes[offset + 2] = (Byte)((val >> 16) & 0x000000FF);
            DataBytes[offset + 3] = (Byte)((val >> 24) & 0x000000FF);
        }

        protected UInt32 messagebytestouint(Int32 offset)
        {
            return (UInt32)((DataBytes[offset] | (DataBytes[offset + 1] << 8) | (DataBytes[offset + 2] << 16) | (DataBytes[offset + 3] << 24)));
        }

        public ObmenixBaseMessage()
        {
            DataBytes = new Byte[256];
        }

        /// <summary>
        /// Zeroes the whole 256-byte buffer, not only the first MessageSize bytes.
        /// </summary>
        public void Clear()
        {
            for (Int32 i = 0; i < 256; i++)
                DataBytes[i] = 0;
        }
    }
}
