/*
 * Handler type for IProgressEventSource.NewProgress, carrying a unit count and message text.
 */
namespace EldaRix.App
{
  #region DELEGATES

  public delegate void NewGenericProgressDelegate(double currentunits, string progressmessage);
  #endregion
}
