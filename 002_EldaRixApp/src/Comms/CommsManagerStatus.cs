/*
 * Communications manager states; None is zero and the others number upward from one.
 */
namespace EldaRix.App.Comms
{
  #region ENUMS

  public enum CommsManagerStatus
  {
    None = 0,
    Stopped,
    Disabled,
    Suspended,
    Active
  };

  #endregion
}
