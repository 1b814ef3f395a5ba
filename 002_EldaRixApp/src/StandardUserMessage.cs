namespace EldaRix.App
{
  #region ENUMS
  /// <summary>
  /// Predefined user messages for common circumstances.
  /// </summary>
  public enum StandardUserMessage
  {
    /// <summary>
    /// Values are numbered from 0 in this order.
    /// </summary>
    StartApp_FailedToLoadRegistrySettings=0,
    ProjectControl_FailedToOpenProjectFile,
    ProjectControl_FailedToLoadProjectTemplates,
    GenericProgress_CancelTask,
  }
  #endregion
}
