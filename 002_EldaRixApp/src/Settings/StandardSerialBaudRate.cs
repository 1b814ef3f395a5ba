/*
 * Serial baud rate choices; None is -1 and Baud4800 starts at zero.
 */
namespace EldaRix.App.Settings
{
  #region ENUMS

  public enum StandardSerialBaudRate
  {
    None = -1,
    Baud4800 = 0,
    Baud9600,
    Baud19200,
    Baud38400,
    Baud57600,  
  }
  #endregion
}
