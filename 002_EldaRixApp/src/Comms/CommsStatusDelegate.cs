/*
 * Callback signature that receives the new CommsManagerStatus value as its only argument.
 */
namespace EldaRix.App.Comms
{
  #region DELEGATES

  public delegate void CommsStatusChangeDelegate(CommsManagerStatus newstatus);

  #endregion  
}
