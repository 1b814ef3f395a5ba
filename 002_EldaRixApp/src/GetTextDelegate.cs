/*
 * Signature of GarriNex.GetText, which maps a string key to a string result.
 */
namespace EldaRix.App
{
  #region DELEGATES

  public delegate string GetTextDelegate(string key);

  #endregion
}
