/*
 * Special insert-after handles for window z-order, including negative values.
 */
namespace EldaRix.Win32
{
   public enum ZOrderPos
   {
      HWND_TOP       =  0,
      HWND_BOTTOM    =  1,
      HWND_TOPMOST   = -1,
      HWND_NOTOPMOST = -2
   }
}
