/*
 * CAN baud choices numbered 0 to 2; the values are indices, not rates.
 */
namespace EldaRix.App.Settings
{
  #region ENUMS

  public enum UserCANBaudRate
  {
    Kbits250 = 0,
    Kbits500,
    Kbits1000,
  }
  #endregion
}
