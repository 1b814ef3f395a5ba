/*
 * Sequential Win32 comm status record; InQueue and OutQueue give the byte counts queued for
 * reading and writing.
 */
using System;
using System.Runtime.InteropServices;

namespace EldaRix.Win32
{
   [StructLayout(LayoutKind.Sequential)]
   public struct COMSTAT
   {
      public uint Flags;
      public uint InQueue;
      public uint OutQueue;
   }
}
