using System;
using System.Collections.Generic;
using System.IO;

namespace EldaRix.Compression.Cabinet
{
    /// <summary>
    /// File handles for the cabinet notifications: a handle is a small number that stands for an
    /// open stream, so that it can travel in NotifyEventArgs.Result. A failed open gives -1.
    /// </summary>
    public static class CabIO
    {
        private static readonly Dictionary<int, Stream> s_streams = new Dictionary<int, Stream>();
        private static int s_nexthandle = 1;

        public static IntPtr FileOpen(string pathname, FileAccess access, FileShare share, FileMode mode, ref int err)
        {
            try
            {
                FileStream stream = new FileStream(pathname, mode, access, share);
                lock (s_streams)
                {
                    int handle = s_nexthandle++;
                    s_streams.Add(handle, stream);
                    err = 0;
                    return new IntPtr(handle);
                }
            }
            catch (Exception ex)
            {
                err = ex.HResult;
                return new IntPtr(-1);
            }
        }

        /// <summary>
        /// Closes the stream behind a handle. Returns 0, or -1 when the handle is not open.
        /// </summary>
        public static int FileClose(IntPtr handle, ref int err, object userdata)
        {
            Stream stream = null;
            lock (s_streams)
            {
                int key = handle.ToInt32();
                if (s_streams.TryGetValue(key, out stream)) s_streams.Remove(key);
            }
            if (stream == null)
            {
                err = -1;
                return -1;
            }
            try
            {
                stream.Close();
                err = 0;
                return 0;
            }
            catch (Exception ex)
            {
                err = ex.HResult;
                return -1;
            }
        }

        internal static Stream GetStream(IntPtr handle)
        {
            Stream stream;
            lock (s_streams)
            {
                if (s_streams.TryGetValue(handle.ToInt32(), out stream)) return stream;
            }
            return null;
        }
    }
}
