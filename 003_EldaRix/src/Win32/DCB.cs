using System.Runtime.InteropServices;

namespace EldaRix.Win32
{
   /// <summary>
   /// Win32 DCB (device control block) of a serial port, in the field order SetCommState expects.
   /// The bit fields of the Win32 structure are packed into Flags.
   /// </summary>
   [StructLayout(LayoutKind.Sequential)]
   public struct DCB
   {
      public uint DCBlength;
      public uint BaudRate;
      public uint Flags;
      public ushort wReserved;
      public ushort XonLim;
      public ushort XoffLim;
      public byte ByteSize;
      public Parity Parity;
      public StopBits StopBits;
      public byte XonChar;
      public byte XoffChar;
      public byte ErrorChar;
      public byte EofChar;
      public byte EvtChar;
      public ushort wReserved1;

      /// <summary>
      /// The whole port setup for a baud rate: binary mode, 8 data bits, no parity, one stop bit,
      /// DTR and RTS raised and no flow control.
      /// </summary>
      public static DCB GetDCB(int baud)
      {
         DCB dcb = new DCB();
         dcb.DCBlength = (uint)Marshal.SizeOf(typeof(DCB));
         dcb.BaudRate = (uint)baud;
         // fBinary is bit 0, fDtrControl bits 4-5 and fRtsControl bits 12-13.
         dcb.Flags = 0x0001u | ((uint)DtrControl.Enable << 4) | ((uint)RtsControl.Enable << 12);
         dcb.ByteSize = 8;
         dcb.Parity = Parity.None;
         dcb.StopBits = StopBits.One;
         return dcb;
      }
   }
}
