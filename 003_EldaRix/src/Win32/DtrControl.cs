/*
 * Modes for the DTR serial line: off, on or handshake.
 */
namespace EldaRix.Win32
{
   public enum DtrControl : int{
      Disable   = 0,
      Enable    = 1,
      Handshake = 2
   }
}
