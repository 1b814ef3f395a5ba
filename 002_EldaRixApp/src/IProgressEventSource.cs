/*
 * Progress source contract: raises reset, new-progress and finish events, and accepts user
 * cancellation.
 */
namespace EldaRix.App
{
  public interface IProgressEventSource
  {
    void UserCancelledProgress();
    event ResetGenericProgressDelegate ResetProgress;
    event NewGenericProgressDelegate NewProgress;
    event CommonVoidDelegate FinishProgress;
  }
}
