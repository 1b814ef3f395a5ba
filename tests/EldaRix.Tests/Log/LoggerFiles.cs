using System;
using System.Collections.Generic;
using System.IO;

namespace EldaRix.Tests.Log
{
    /// <summary>
    /// Writes Type3 SD-logger files in the layout the logger uses: a 512-byte header (marker,
    /// revision, start event, session index, packed start date-time, session, software id,
    /// channel table at 256) then the frame stream from byte 512, the rest of the 64 KiB erased
    /// (0xFF).
    /// </summary>
    internal static class LoggerFiles
    {
        public const int FileSize = 65536;

        /// <summary>
        /// A channel-table record: type (bits 7-5), mode (bits 4-2), segment (bits 1-0), address,
        /// period code.
        /// </summary>
        public static byte[] Channel(byte type, byte mode, byte segment, ushort address, byte period)
        {
            return new byte[] { (byte)(type | mode | segment), (byte)(address & 0xFF), (byte)(address >> 8), period };
        }

        /// <summary>
        /// The 6-byte packed date-time: u16 year&lt;&lt;4|month, u16 sec&lt;&lt;10|ms,
        /// u16 day&lt;&lt;11|hour&lt;&lt;6|min, all little-endian.
        /// </summary>
        public static byte[] PackDateTime(DateTime t)
        {
            ushort w0 = (ushort)((t.Year << 4) | t.Month);
            ushort w1 = (ushort)((t.Second << 10) | t.Millisecond);
            ushort w2 = (ushort)((t.Day << 11) | (t.Hour << 6) | t.Minute);
            return new byte[] { (byte)w0, (byte)(w0 >> 8), (byte)w1, (byte)(w1 >> 8), (byte)w2, (byte)(w2 >> 8) };
        }

        /// <summary>
        /// An event frame (0xCC): it restarts the clock at the given time.
        /// </summary>
        public static byte[] EventFrame(DateTime t)
        {
            List<byte> frame = new List<byte>();
            frame.Add(0xCC);
            frame.AddRange(PackDateTime(t));
            frame.Add(0x66);
            return frame.ToArray();
        }

        public static string Write(string folder, uint filenumber, uint session, uint sessionindex, DateTime start,
                                   byte startevent, byte[][] channels, params byte[][] frames)
        {
            byte[] file = new byte[FileSize];
            for (int i = 0; i < file.Length; i++)
            {
                file[i] = 0xFF;
            }

            file[0] = 0xDA;
            file[1] = 0x53;
            file[2] = startevent;
            BitConverter.GetBytes(sessionindex).CopyTo(file, 3);
            PackDateTime(start).CopyTo(file, 7);
            BitConverter.GetBytes(session).CopyTo(file, 13);
            new byte[] { (byte)'T', (byte)'S', (byte)'W', (byte)'1' }.CopyTo(file, 17);
            BitConverter.GetBytes(0x00012345u).CopyTo(file, 21);

            int offset = 256;
            foreach (byte[] channel in channels)
            {
                channel.CopyTo(file, offset);
                offset += 4;
            }

            offset = 512;
            foreach (byte[] frame in frames)
            {
                frame.CopyTo(file, offset);
                offset += frame.Length;
            }

            string path = Path.Combine(folder, string.Format("{0:X8}.raw", filenumber));
            File.WriteAllBytes(path, file);
            return path;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "eldarix-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
