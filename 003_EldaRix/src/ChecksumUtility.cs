using System;
using System.Linq;

namespace EldaRix
{
    /// <summary>
    /// Provides for the ability to compute checksums and CRCs using various well known methods
    /// </summary>
    public static class ChecksumUtility
    {
        /// <summary>
        /// CRC16 calculation table
        /// </summary>
        static public ushort[] CRC16Table;

        /// <summary>
        /// initialize the CRC table at object creation
        /// </summary>
        static ChecksumUtility()
        {
            // initialize a CRC16 table
            CRC16Table = new ushort[256];
            ushort word_16;
            for (ushort i = 0; i < 256; ++i)
            {
                // The table depends only on the index byte, so it is built once and shared by
                // every update. Example: i = 1 gives word_16 = 0x11, and the entry is 0x1100 ^
                // 0x88 ^ 0x01 = 0x1189.
                word_16 = (ushort)((i ^ (i << 4)) & 0xFF);
                CRC16Table[i] = (ushort)((word_16 << 8) ^ (word_16 << 3) ^ (word_16 >> 4));
            }
        }

        /// <summary>
        /// Update a CRC16 value from a previous value and the new data
        /// </summary>
        /// <param name="data">the new byte to examine</param>
        /// <param name="crcin">the previous crc</param>
        /// <returns>ushort with the new crc</returns>
        public static ushort UpdateCRC16(byte data, ushort crcin)
        {
            // The low byte of the running CRC is mixed with the data byte to pick the entry, and
            // the high byte shifts down. The index is a byte xor a byte, so it always stays within
            // 0..255.
            return (ushort)((crcin >> 8) ^ CRC16Table[data ^ (byte)crcin]);
        }

        /// <summary>
        /// Update a negated word checksum with new information from a previous value and the new data
        /// </summary>
        /// <param name="data">new piece of data to include in the review</param>
        /// <param name="checksumin">previous checksum</param>
        /// <returns>new checksum</returns>
        public static ushort UpdateNegatedWordChecksum(UInt16 data, UInt16 checksumin)
        {
            // The sum wraps modulo 65536. Example: checksumin 0x0003 with data 0x0001 gives 0x0003
            // + 0xFFFE = 0x0001.
            return (ushort)(checksumin + (ushort)(~data));
        }

        /// <summary>
        /// Computes a CRC16 value utilizing a pre-computed table
        /// </summary>
        /// <param name="data">data to compute the checksum on</param>
        /// <param name="len">length of the existing data</param>
        /// <param name="initial">initial seed of the checksum</param>
        /// <returns>the crc16 value</returns>
        public static ushort ComputeCRC16(byte[] data, int len, ushort initial)
        {
            // Bad input returns 0, which cannot be told apart from a computed CRC of 0. A negative
            // len skips the loop and returns initial.
            if (data == null) return 0;
            if (len > data.Length) return 0;

            ushort crcin = initial;
            for (int i = 0; i < len; ++i)
                crcin = UpdateCRC16(data[i], crcin);
            return crcin;
        }

        /// <summary>
        /// Compute a negated word checksum on the passed data
        /// </summary>
        /// <param name="data">data to checksum</param>
        /// <param name="len">length of data</param>
        /// <param name="initial">seed for the checksum</param>
        /// <returns></returns>
        public static ushort ComputeNegatedWordChecksum(byte[] data, int len, ushort initial)
        {
            if (data == null) return 0;
            if (len > data.Length) return 0;

            ushort checksumin = initial;
            // Bytes pair little-endian into words, so 01 02 gives 0x0201. An odd final byte is
            // used alone with a zero high byte.
            for (int i = 0; i < len; i += 2)
            {
                ushort word = data[i];
                if (i < len - 1)
                    word += (ushort)(data[i + 1] << 8);
                // Compound assignment casts back to ushort, so the sum wraps instead of
                // overflowing.
                checksumin += (ushort)~word;
            }
            return checksumin;
        }
    }
}
