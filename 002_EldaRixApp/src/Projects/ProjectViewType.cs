/*
 * Uses of a project view reference; Other is zero and so the default.
 */
namespace EldaRix.App.Projects
{
  #region ENUMS
  public enum ProjectViewType
  {
    Other = 0,
    DashboardView = 1,
  };
  #endregion
}
