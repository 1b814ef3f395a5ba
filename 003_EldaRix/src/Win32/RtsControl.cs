/*
 * Modes for the RTS serial line, numbered 0 to 3.
 */
namespace EldaRix.Win32
{
   public enum RtsControl : int {
    Disable   = 0,
    Enable    = 1,
    Handshake = 2,
    Toggle    = 3
   }
}
