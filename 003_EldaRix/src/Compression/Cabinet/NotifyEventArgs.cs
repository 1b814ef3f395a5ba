using System;

namespace EldaRix.Compression.Cabinet
{
    public delegate void NotifyEventHandler(object sender, NotifyEventArgs e);

    /// <summary>
    /// What a CabDecompressor notification tells about the file in hand.
    /// </summary>
    public class FdiNotification
    {
        /// <summary>The file's name as stored in the cabinet.</summary>
        public string str1;
        /// <summary>The file's path inside the cabinet (the same stored name).</summary>
        public string CabinetPathName;
        /// <summary>The CabIO handle the file was written into (close notification only).</summary>
        public IntPtr FileHandle;
        public ushort FileDate;
        public ushort FileTime;
        public ushort FileAttributes;
    }

    /// <summary>
    /// A CabDecompressor notification. The handler answers through Result.
    /// </summary>
    public class NotifyEventArgs : EventArgs
    {
        public FdiNotification args;
        public int Result;

        public NotifyEventArgs(string name, IntPtr handle, ushort date, ushort time, ushort attributes)
        {
            this.args = new FdiNotification()
            {
                str1 = name,
                CabinetPathName = name,
                FileHandle = handle,
                FileDate = date,
                FileTime = time,
                FileAttributes = attributes
            };
            this.Result = 0;
        }
    }
}
