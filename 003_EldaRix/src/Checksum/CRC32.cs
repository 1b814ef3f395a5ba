using System;

namespace EldaRix.Checksum
{
    /// <summary>
    /// 32-bit CRCs run over images as 16-bit words, one 128-byte page (64 words) a call, with the
    /// result of one call as the seed of the next. The polynomial is the standard CRC-32 one
    /// (0x04C11DB7), fed most significant bit first, with no final inversion.
    /// </summary>
    public static class CRC32
    {
        private const uint Polynomial = 0x04C11DB7;

        /// <summary>
        /// Updates the seed with the first n words, each taken high byte first.
        /// </summary>
        public static uint DRAVENO_UpdateSeedValue(ushort[] words, int n, uint seed)
        {
            return updatewords(words, n, seed);
        }

        /// <summary>
        /// Updates the seed with the first n words of an XC2000 image, each taken high byte first.
        /// </summary>
        public static uint MBEXC2000_UpdateSeedValue(ushort[] words, int n, uint seed)
        {
            return updatewords(words, n, seed);
        }

        private static uint updatewords(ushort[] words, int n, uint crc)
        {
            if (words == null)
            {
                return crc;
            }

            int count = Math.Min(n, words.Length);
            for (int i = 0; i < count; i++)
            {
                crc ^= (uint)words[i] << 16;
                for (int bit = 0; bit < 16; bit++)
                {
                    if ((crc & 0x80000000) != 0)
                    {
                        crc = (crc << 1) ^ Polynomial;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
            return crc;
        }
    }
}
