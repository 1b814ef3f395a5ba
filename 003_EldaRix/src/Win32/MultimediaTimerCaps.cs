/*
 * The shortest and longest multimedia timer periods the system supports.
 */
using System.Runtime.InteropServices;

namespace EldaRix.Win32
{
   [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
   public struct MultimediaTimerCaps 
   {
      public int periodMin;
      public int periodMax;
   }
}
