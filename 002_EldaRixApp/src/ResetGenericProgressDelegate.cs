/*
 * Handler type for IProgressEventSource.ResetProgress, receiving the progress dialog settings.
 */
namespace EldaRix.App
{
  #region DELEGATES

  public delegate void ResetGenericProgressDelegate(GenericProgressDialogSettings settings);
  #endregion
}
