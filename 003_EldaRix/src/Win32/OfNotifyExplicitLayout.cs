/*
 * File-dialog notification record with explicit byte offsets.
 */
using System;
using System.Runtime.InteropServices;

namespace EldaRix.Win32
{
   [StructLayout(LayoutKind.Explicit)]
   public struct OfNotify
   {
      [FieldOffset(0)]
      public NMHDR hdr;//12
      /// <summary>
      /// Starts at byte 12, straight after the 12-byte NMHDR header.
      /// </summary>
      [FieldOffset(12)]
      public IntPtr ipOfn;//4
      [FieldOffset(16)]
      public IntPtr ipFile;// 4
   }
}
