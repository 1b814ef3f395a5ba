/*
 * Hook callback signature for a file dialog; the returned pointer goes back to the dialog.
 */
using System;

namespace EldaRix.Win32
{
   public delegate IntPtr OfnHookProc(IntPtr hWnd,
                                    UInt16 msg,
                                    Int32 wParam,
                                    Int32 lParam);
}
