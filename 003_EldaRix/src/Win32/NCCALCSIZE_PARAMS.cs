/*
 * Sequential Win32 record of three rectangles and a window-position pointer, used for non-client
 * size calculation.
 */
using System;
using System.Runtime.InteropServices;

namespace EldaRix.Win32
{
   [StructLayout(LayoutKind.Sequential)]
   public struct NCCALCSIZE_PARAMS 
   {
      public RECT rgrc1;
      public RECT rgrc2;
      public RECT rgrc3;
      public IntPtr lppos;
   }
}
