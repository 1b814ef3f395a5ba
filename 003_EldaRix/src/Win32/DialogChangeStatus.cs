/*
 * Notification codes from a Win32 common file dialog; each later code is one lower than the one
 * before.
 */
namespace EldaRix.Win32
{
   public enum DialogChangeStatus : long
   { 
      /// <summary>
      /// Casting -601 to uint gives 4294966695, which the long enum keeps positive, so CDN_FILEOK
      /// is 4294966690.
      /// </summary>
      CDN_FIRST         = unchecked((uint)(-601)),
      CDN_INITDONE      = CDN_FIRST - 0x0000,
      CDN_SELCHANGE     = CDN_FIRST - 0x0001,
      CDN_FOLDERCHANGE  = CDN_FIRST - 0x0002,
      CDN_SHAREVIOLATION= CDN_FIRST - 0x0003,
      CDN_HELP          = CDN_FIRST - 0x0004,
      CDN_FILEOK        = CDN_FIRST - 0x0005,
      CDN_TYPECHANGE    = CDN_FIRST - 0x0006
   } 
}
