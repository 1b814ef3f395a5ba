/*
 * Sources a virtual ECU can stand for, such as a device, a file or a player.
 */
namespace EldaRix.VirtualECUManagement
{
   public enum VirtualECUType
   {
      ECU,
      BinaryFile,
      ProjectDataBoxFile,
      ProjectDataBoxMainECU,
      ProjectDataBoxAuxECU,
      Player
   }
}
