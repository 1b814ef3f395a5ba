/*
 * Signature of GarriNex.BeginProgressUpdate, pairing a progress event source with dialog settings.
 */
using EldaRix.App;

namespace EldaRix.App
{
  public delegate void BeginProgressUpdateDelegate(IProgressEventSource source, GenericProgressDialogSettings settings);
}
