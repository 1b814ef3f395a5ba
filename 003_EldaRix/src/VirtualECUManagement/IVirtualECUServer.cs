/*
 * Contract that looks up a virtual ECU by a key and a type.
 */
namespace EldaRix.VirtualECUManagement
{
   public interface IVirtualECUServer
   {
      VirtualECU GetVirtualECU(string key, VirtualECUType type);
   }
}
