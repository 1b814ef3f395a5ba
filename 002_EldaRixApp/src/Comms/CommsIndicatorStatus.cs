/*
 * Communication indicator states; None is zero and the rest count up from one.
 */
namespace EldaRix.App.Comms
{
  #region ENUMS

  public enum CommsIndicatorStatus
  {
    None = 0,
    Disabled,
    Suspended,
    NoDevice,
    Interface,
    Pending,
    Connected
  };

  #endregion
}
