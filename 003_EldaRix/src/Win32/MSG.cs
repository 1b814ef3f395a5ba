/*
 * Sequential layout of a Win32 window message, holding its handle, id, parameters, time and point.
 */
using System;
using System.Runtime.InteropServices;

namespace EldaRix.Win32
{
   [StructLayout(LayoutKind.Sequential)]
   public struct MSG 
   {
      private IntPtr hwnd;
      private uint message;
      private uint wParam;
      private uint lParam;
      private uint time;
      private POINT pt;
   }
}
