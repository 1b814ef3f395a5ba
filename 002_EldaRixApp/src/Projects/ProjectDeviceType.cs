/*
 * Device roles held in ProjectDeviceAssociation.DeviceType; Main is zero and the default.
 */
namespace EldaRix.App.Projects
{
  #region ENUMS
  
  public enum ProjectDeviceType
  {
    Main,
    Arrayed,
    Auxillary, 
    Subsystem,
    Unrelated
  };
  #endregion
}
