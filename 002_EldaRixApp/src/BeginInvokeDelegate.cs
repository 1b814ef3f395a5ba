/*
 * Signature of GarriNex.BeginInvoke: takes any delegate and its arguments, returns nothing.
 */
using System;

namespace EldaRix.App
{
  #region DELEGATES

  public delegate void BeginInvokeDelegate(Delegate function, params object[] parameters);

  #endregion
}
