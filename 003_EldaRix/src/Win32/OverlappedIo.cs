/*
 * Sequential Win32 record for asynchronous I/O.
 */
using System;
using System.Runtime.InteropServices;

namespace EldaRix.Win32
{
   [StructLayout(LayoutKind.Sequential)]
   public struct OverlappedIo
   {
      public IntPtr Internal;
      public IntPtr InternalHigh;
      /// <summary>
      /// Offset holds the low 32 bits and OffsetHigh the high 32 bits of one 64-bit position.
      /// </summary>
      public int Offset;
      public int OffsetHigh;
      public IntPtr Handle;
   }
}
