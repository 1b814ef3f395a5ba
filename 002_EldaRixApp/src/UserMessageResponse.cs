/*
 * Replies returned by the user-message delegates; OK is zero and the default.
 */
namespace EldaRix.App
{
  #region ENUMS

  public enum UserMessageResponse
  {
    OK = 0,
    No,
    Cancel,
    DontShowAgain
  }
  #endregion
}
