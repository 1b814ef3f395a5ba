/*
 * Serial port timeouts in milliseconds, laid out for Win32.
 */
using System.Runtime.InteropServices;

namespace EldaRix.Win32
{
   [StructLayout(LayoutKind.Sequential)]
   public struct CommTimeOuts
   {
      public uint ReadIntervalTimeout;
      public uint ReadTotalTimeoutMultiplier;
      /// <summary>
      /// A total timeout is the multiplier times the byte count plus the constant, so 10 and 100
      /// give 180 ms for 8 bytes.
      /// </summary>
      public uint ReadTotalTimeoutConstant;
      public uint WriteTotalTimeoutMultiplier;
      public uint WriteTotalTimeoutConstant;
   }
}
