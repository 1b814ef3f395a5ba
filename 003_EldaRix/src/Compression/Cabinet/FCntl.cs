using System;
using System.IO;

namespace EldaRix.Compression.Cabinet
{
    /// <summary>
    /// Conversions of the DOS date, time and attribute words that a cabinet stores for each file.
    /// </summary>
    public static class FCntl
    {
        /// <summary>
        /// date: bits 15-9 year since 1980, 8-5 month, 4-0 day; time: bits 15-11 hour, 10-5
        /// minute, 4-0 seconds / 2. An impossible date throws ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime DateTimeFromDosDateTime(ushort date, ushort time)
        {
            return new DateTime(1980 + (date >> 9), (date >> 5) & 0x0F, date & 0x1F,
                time >> 11, (time >> 5) & 0x3F, (time & 0x1F) * 2);
        }

        public static FileAttributes FileAttributesFromFAttrs(ushort attrs)
        {
            FileAttributes result = 0;
            if ((attrs & CabFormat.AttribReadOnly) != 0) result |= FileAttributes.ReadOnly;
            if ((attrs & CabFormat.AttribHidden) != 0) result |= FileAttributes.Hidden;
            if ((attrs & CabFormat.AttribSystem) != 0) result |= FileAttributes.System;
            if ((attrs & CabFormat.AttribArchive) != 0) result |= FileAttributes.Archive;
            if (result == 0) result = FileAttributes.Normal;
            return result;
        }
    }
}
