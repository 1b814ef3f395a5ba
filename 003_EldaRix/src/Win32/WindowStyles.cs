/*
 * Win32 window style bits in a long enum, so the top bit 0x80000000 stays positive.
 */
namespace EldaRix.Win32
{
   public enum WindowStyles : long
   {
      WS_OVERLAPPED       = 0x00000000L,
      WS_POPUP            = 0x80000000L,
      WS_CHILD            = 0x40000000L,
      WS_MINIMIZE         = 0x20000000L,
      WS_VISIBLE          = 0x10000000L,
      WS_DISABLED         = 0x08000000L,
      WS_CLIPSIBLINGS     = 0x04000000L,
      WS_CLIPCHILDREN     = 0x02000000L,
      WS_MAXIMIZE         = 0x01000000L,
      /// <summary>
      /// WS_CAPTION is WS_BORDER combined with WS_DLGFRAME: 0x00800000 | 0x00400000.
      /// </summary>
      WS_CAPTION          = 0x00C00000L,
      WS_BORDER           = 0x00800000L,
      WS_DLGFRAME         = 0x00400000L,
      WS_VSCROLL          = 0x00200000L,
      WS_HSCROLL          = 0x00100000L,
      WS_SYSMENU          = 0x00080000L,
      WS_THICKFRAME       = 0x00040000L,
      WS_GROUP            = 0x00020000L,
      WS_TABSTOP          = 0x00010000L,
      /// <summary>
      /// These share their values with WS_GROUP and WS_TABSTOP, so Enum.ToString may return either
      /// name for the same value.
      /// </summary>
      WS_MINIMIZEBOX      = 0x00020000L,
      WS_MAXIMIZEBOX      = 0x00010000L,
      WS_TILED            = WS_OVERLAPPED,
      WS_ICONIC           = WS_MINIMIZE,
      WS_SIZEBOX          = WS_THICKFRAME,
      WS_POPUPWINDOW      = WS_POPUP | WS_BORDER | WS_SYSMENU,
      /// <summary>
      /// Combined value is 0x00CF0000; WS_POPUPWINDOW works out the same way to 0x80880000.
      /// </summary>
      WS_OVERLAPPEDWINDOW = WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX,
      WS_TILEDWINDOW      = WS_OVERLAPPEDWINDOW,
      WS_CHILDWINDOW      = (WS_CHILD)
   }
}
