/*
 * Application folder positions; User is zero, so it is the default value.
 */
namespace EldaRix.App.Files
{
  #region ENUMS

  public enum ApplicationFolderPosition
  {
    User = 0,
    Program,
    Network,
    Online,
  }
  #endregion
}
