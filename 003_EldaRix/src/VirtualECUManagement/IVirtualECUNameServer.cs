/*
 * Contract that supplies display strings for a virtual ECU: hardware and software ids, a
 * description, and a type label and title, each in short or full form.
 */
namespace EldaRix.VirtualECUManagement
{
   public interface IVirtualECUNameServer
   {
      string GetVirtualECUHardwareId(VirtualECU vecu);

      string GetVirtualECUTypeLabel(VirtualECU vecu, bool abbreviate);
 
      string GetVirtualECUSoftwareId(VirtualECU vecu);
 
      string GetVirtualECUTitle(VirtualECU vecu, bool abbreviate);
   
      string GetVirtualECUDescription(VirtualECU vecu);
   }
}
