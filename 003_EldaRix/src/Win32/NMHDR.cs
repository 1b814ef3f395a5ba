/*
 * Header that starts every Win32 notification, with its fields at fixed offsets.
 */
using System;
using System.Runtime.InteropServices;

namespace EldaRix.Win32
{
   [StructLayout(LayoutKind.Explicit)]
   public struct NMHDR 
   {
      /// <summary>
      /// The fields start at bytes 0, 4 and 8, which makes the header 12 bytes long, as OfNotify
      /// assumes.
      /// </summary>
      [FieldOffset(0)]
      public IntPtr hWndFrom;
      [FieldOffset(4)]
      public ushort idFrom;
      [FieldOffset(8)]
      public uint code;
   }
}
