/*
 * Kinds of view reference; RelativeFile paths are combined with the project file's folder.
 */
namespace EldaRix.App.Projects
{
  #region ENUMS

  public enum ProjectViewLocation
  {
    RelativeFile = 0,
    AbsoluteFile = 1,
    Url = 2,
    Internal = 3,
  };
  #endregion
}
