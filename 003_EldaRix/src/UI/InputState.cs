/*
 * Reports whether Shift, Control, Alt, or the left or right mouse button is down. Each check calls
 * the Win32 GetKeyState function with the matching virtual-key code and tests the high bit 0x8000
 * of the result, which is set while the key is held. That state comes from the calling thread's
 * message queue.
 */
using System;

namespace EldaRix.UI {

 public class InputState {
  [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "GetKeyState", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  public static extern UInt16 GetKeyState ( int virtKey );

  public static Boolean IsShiftPressed() {
   if ((GetKeyState(0x10) & 0x8000) != 0x8000) return false;
   return true;
  }
  public static Boolean IsControlPressed() {
   if ((GetKeyState(0x11) & 0x8000) != 0x8000) return false;
   return true;
  }
  public static Boolean IsAltPressed() {
   if ((GetKeyState(0x12) & 0x8000) != 0x8000) return false;
   return true;
  }
  public static Boolean IsLeftMousePressed() {
   if ((GetKeyState(0x01) & 0x8000) != 0x8000) return false;
   return true;
  }
  public static Boolean IsRightMousePressed() {
   if ((GetKeyState(0x02) & 0x8000) != 0x8000) return false;
   return true;
  }
 }//InputState
}//EldaRix.UI
