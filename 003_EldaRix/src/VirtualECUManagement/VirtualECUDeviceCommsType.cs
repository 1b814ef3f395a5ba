/*
 * Link kinds over which a virtual ECU device communicates.
 */
namespace EldaRix.VirtualECUManagement
{
   public enum VirtualECUDeviceCommsType
   {
      None,
      CAN,
      USB,
      Serial
   };
}
