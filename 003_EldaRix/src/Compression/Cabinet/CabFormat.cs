using System;
using System.IO;
using System.IO.Compression;

namespace EldaRix.Compression.Cabinet
{
    /// <summary>
    /// Constants and helpers of the Microsoft Cabinet (MS-CAB) file format, shared by the reader
    /// and the writer. All numbers in a cabinet are little-endian.
    /// </summary>
    internal static class CabFormat
    {
        public const uint Signature = 0x4643534D;           // "MSCF"
        public const int HeaderSize = 36;                   // CFHEADER without the optional fields
        public const int FolderSize = 8;                    // CFFOLDER without its reserve
        public const int FileSize = 16;                     // CFFILE without its name
        public const int DataSize = 8;                      // CFDATA without its reserve

        public const ushort FlagPrevCabinet = 0x0001;
        public const ushort FlagNextCabinet = 0x0002;
        public const ushort FlagReservePresent = 0x0004;

        public const ushort CompressionMask = 0x000F;
        public const ushort CompressionNone = 0;
        public const ushort CompressionMsZip = 1;

        public const ushort AttribReadOnly = 0x01;
        public const ushort AttribHidden = 0x02;
        public const ushort AttribSystem = 0x04;
        public const ushort AttribArchive = 0x20;
        public const ushort AttribNameIsUtf = 0x80;

        // A CFDATA block holds at most 32 KiB of uncompressed data, which is also the size of the
        // deflate window that MSZIP blocks may reach back into.
        public const int MaxBlockSize = 32768;

        /// <summary>
        /// The CFDATA checksum: the data is taken as little-endian 32-bit words XORed together, and
        /// the 1 to 3 bytes left over form one more word, most significant byte first.
        /// </summary>
        public static uint Checksum(byte[] data, int offset, int count, uint seed)
        {
            uint csum = seed;
            int n = count / 4;
            int p = offset;
            for (int i = 0; i < n; i++, p += 4)
            {
                csum ^= (uint)(data[p] | (data[p + 1] << 8) | (data[p + 2] << 16) | (data[p + 3] << 24));
            }
            uint ul = 0;
            switch (count % 4)
            {
                case 3:
                    ul = (uint)((data[p] << 16) | (data[p + 1] << 8) | data[p + 2]);
                    break;
                case 2:
                    ul = (uint)((data[p] << 8) | data[p + 1]);
                    break;
                case 1:
                    ul = data[p];
                    break;
            }
            return csum ^ ul;
        }

        /// <summary>
        /// The checksum of a whole CFDATA block: first over the data, then over the two size fields
        /// and the block's reserve.
        /// </summary>
        public static uint BlockChecksum(byte[] data, int count, ushort uncompressed, byte[] reserve)
        {
            byte[] fields = new byte[4 + reserve.Length];
            fields[0] = (byte)count;
            fields[1] = (byte)(count >> 8);
            fields[2] = (byte)uncompressed;
            fields[3] = (byte)(uncompressed >> 8);
            Array.Copy(reserve, 0, fields, 4, reserve.Length);
            return Checksum(fields, 0, fields.Length, Checksum(data, 0, count, 0));
        }

        /// <summary>
        /// Compresses one block into MSZIP form: "CK" followed by a complete raw deflate stream,
        /// so that every block can be inflated on its own.
        /// </summary>
        public static byte[] MsZipCompress(byte[] data, int count)
        {
            MemoryStream output = new MemoryStream();
            output.WriteByte((byte)'C');
            output.WriteByte((byte)'K');
            using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress, true))
            {
                deflate.Write(data, 0, count);
            }
            return output.ToArray();
        }

        /// <summary>
        /// Inflates one MSZIP block. A block may refer back into the data of the blocks before it
        /// in the same folder (the history). DeflateStream takes no preset dictionary, so the history
        /// is put in front of the block as a stored (uncompressed) deflate block, which ends on a
        /// byte boundary where the block's own deflate data then begins; the history is dropped
        /// again from the output.
        /// </summary>
        public static byte[] MsZipDecompress(byte[] block, int count, int uncompressed, byte[] history)
        {
            if ((count < 2) || (block[0] != 'C') || (block[1] != 'K')) throw new InvalidDataException("MSZIP block without its CK signature");
            int prefix = (history.Length > 0) ? 5 + history.Length : 0;
            byte[] input = new byte[prefix + count - 2];
            if (prefix > 0)
            {
                input[0] = 0;                                   // BFINAL = 0, BTYPE = 00 (stored)
                input[1] = (byte)history.Length;
                input[2] = (byte)(history.Length >> 8);
                input[3] = (byte)~history.Length;
                input[4] = (byte)(~history.Length >> 8);
                Array.Copy(history, 0, input, 5, history.Length);
            }
            Array.Copy(block, 2, input, prefix, count - 2);

            byte[] output = new byte[history.Length + uncompressed];
            using (DeflateStream inflate = new DeflateStream(new MemoryStream(input), CompressionMode.Decompress))
            {
                int total = 0;
                while (total < output.Length)
                {
                    int n = inflate.Read(output, total, output.Length - total);
                    if (n <= 0) break;
                    total += n;
                }
                if (total != output.Length) throw new InvalidDataException("MSZIP block shorter than its stated size");
            }
            byte[] result = new byte[uncompressed];
            Array.Copy(output, history.Length, result, 0, uncompressed);
            return result;
        }

        public static ushort ToDosDate(DateTime time)
        {
            if (time.Year < 1980) return (1 << 5) | 1;
            return (ushort)(((time.Year - 1980) << 9) | (time.Month << 5) | time.Day);
        }

        public static ushort ToDosTime(DateTime time)
        {
            if (time.Year < 1980) return 0;
            return (ushort)((time.Hour << 11) | (time.Minute << 5) | (time.Second / 2));
        }
    }
}
