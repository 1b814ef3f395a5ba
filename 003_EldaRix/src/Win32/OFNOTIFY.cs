/*
 * Sequential file-dialog notification record: a header, then pointers to the dialog data and a
 * file name.
 */
using System;
using System.Runtime.InteropServices;

namespace EldaRix.Win32
{
   [StructLayout(LayoutKind.Sequential)]
   public struct OFNOTIFY 
   {
      public NMHDR hdr;
      public IntPtr OPENFILENAME;
      public IntPtr fileNameShareViolation;
   }
}
