/*
 * Folder organisation choices: None, which is zero and the default, or ByDeviceModel.
 */
namespace EldaRix.App.Files
{
  #region ENUMS

  public enum ApplicationFolderOrganisation
  {
    None = 0,
    ByDeviceModel,
  }

  #endregion

}
