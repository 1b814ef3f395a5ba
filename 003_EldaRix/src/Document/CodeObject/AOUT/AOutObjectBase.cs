/*
 * Builds 2-, 3- or 4-byte integers from a stream, reading one byte at a time. The plain variants
 * take the first byte as least significant (little-endian), and the reverse variants take it as
 * most significant (big-endian). Each call advances the stream by exactly the bytes it combines.
 */
using System.IO;

namespace EldaRix.Document.CodeObject.AOUT
{
    public class AOutObjectBase
    {
        /// <summary>
        /// For example, the bytes 0x34 then 0x12 give 0x1234.
        /// </summary>
        protected int read16bit(Stream stream)
        {
            int num = 0;
            num |= stream.ReadByte();
            num |= stream.ReadByte() << 8;
            return num;
        }

        protected int read24bit(Stream stream)
        {
            int num = 0;
            num |= stream.ReadByte();
            num |= stream.ReadByte() << 8;
            num |= stream.ReadByte() << 16;
            return num;
        }

        /// <summary>
        /// A fourth byte of 0x80 or higher lands in the sign bit, so the returned int is negative.
        /// </summary>
        protected int read32bit(Stream stream)
        {
            int num = 0;
            num |= stream.ReadByte();
            num |= stream.ReadByte() << 8;
            num |= stream.ReadByte() << 16;
            num |= stream.ReadByte() << 24;
            return num;
        }

        /// <summary>
        /// For example, the bytes 0x12 then 0x34 give 0x1234.
        /// </summary>
        protected int read16bitreverse(Stream stream)
        {
            int num = 0;
            num |= stream.ReadByte() << 8;
            num |= stream.ReadByte();
            return num;
        }

        protected int read24bitreverse(Stream stream)
        {
            int num = 0;
            num |= stream.ReadByte() << 16;
            num |= stream.ReadByte() << 8;
            num |= stream.ReadByte();
            return num;
        }

        protected int read32bitreverse(Stream stream)
        {
            int num = 0;
            num |= stream.ReadByte() << 24;
            num |= stream.ReadByte() << 16;
            num |= stream.ReadByte() << 8;
            num |= stream.ReadByte();
            return num;
        }
    }
}
