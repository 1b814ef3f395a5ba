/*
 * Flags for child-window hit tests; combine them to skip hidden, disabled or transparent children.
 */
namespace EldaRix.Win32
{
   public enum ChildFromPointFlags
   {
      CWP_ALL             = 0x0000,
      CWP_SKIPINVISIBLE   = 0x0001,
      CWP_SKIPDISABLED    = 0x0002,
      CWP_SKIPTRANSPARENT = 0x0004
   }
}
