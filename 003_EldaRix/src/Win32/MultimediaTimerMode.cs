/*
 * Whether a multimedia timer fires once or repeats.
 */
namespace EldaRix.Win32
{
   public enum MultimediaTimerMode
   {
      OneShot = 0,
      Periodic = 1
   }
}
