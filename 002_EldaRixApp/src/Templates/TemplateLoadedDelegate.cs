/*
 * Callback signature that receives a LoadedTemplate as its only argument.
 */
using EldaRix.App.Templates;

namespace EldaRix.App.Templates
{
  #region DELEGATES

  public delegate void TemplateLoadedDelegate(LoadedTemplate template);
  #endregion
}
