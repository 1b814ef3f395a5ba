/*
 * Byte parity modes for serial ports, numbered 0 to 4.
 */
namespace EldaRix.Win32
{
   public enum Parity : byte
   { 
      None,
      Odd,
      Even,
      Mark,
      Space
   }
}
