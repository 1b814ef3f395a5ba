/*
 * Signature of GarriNex.Invoke: takes any delegate and its arguments, returns an object.
 */
using System;


namespace EldaRix.App
{
  #region DELEGATES

  public delegate object InvokeDelegate(Delegate function, params object[] parameters);

  #endregion
}
