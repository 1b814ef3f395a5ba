/*
 * Connection states a virtual ECU moves through, starting from None.
 */
namespace EldaRix.VirtualECUManagement
{
   public enum VirtualECUStatus
   {
      None,
      Resolved,
      Connected,
      Live,
      Disconnected
   }
}
