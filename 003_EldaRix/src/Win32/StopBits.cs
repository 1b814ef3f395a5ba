namespace EldaRix.Win32
{
   /// <summary>
   /// Byte stop-bit settings for serial ports: 0, 1 or 2.
   /// </summary>
   public enum StopBits : byte
   {
      One,
      OnePointFive,
      Two,
   }
}
