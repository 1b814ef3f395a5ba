/*
 * Main communications types for a new project; None is zero and the default.
 */
namespace EldaRix.App.Projects
{
  #region ENUMS

  public enum NewProjectMainCommsType
  {
    None = 0,
    CAN,
    USB,
    Serial,
  };
  #endregion
}
