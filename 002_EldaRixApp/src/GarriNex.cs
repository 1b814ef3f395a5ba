using System.Linq;

using EldaRix.App.Management;
using EldaRix.App;

namespace EldaRix.App
{
  #region ENUMS



  /// <summary>
  /// This class defines a set of application-wide services for userconmmands, UI management, chipfile
  /// handling, etc. It defines instances of a set of call delegates that must be implemented by and 
  /// initialised for the use of services, which in this case will generally be run from an AppManager class.
  /// The GarriNex class provides access to the base application's management object for service use.
  /// </summary>
  public static class GarriNex
  {
    #region PROPERTIES

    /// <summary>
    /// Access to the base application's ECU services. 
    /// <see cref="EldaRix.App.Management.AppManager"/>
    /// </summary>
    public static AppManager Core;

    #region INVOCATION COMMANDS

    /// <summary>
    /// These hooks are null until the host assigns them; callers use them to run work on the host's
    /// UI thread.
    /// </summary>
    public static InvokeDelegate Invoke;

    public static BeginInvokeDelegate BeginInvoke;

    #endregion


    /// <summary>
    /// The definition of the GetText() service.
    /// </summary>
    public static GetTextDelegate GetText;

    /// <summary>
    /// The definition of the SetUserInputState(bool state) service.
    /// </summary>
    public static CommonVoidDelegate DisableUserInput;

    /// <summary>
    /// The definition of the SetUserInputState(bool state) service.
    /// </summary>
    public static CommonVoidDelegate EnableUserInput;    

    /// <summary>
    /// Requests that a dialog is shown, perhaps showing progress, and asking if the user wants to cancel.
    /// </summary>
    public static BeginProgressUpdateDelegate BeginProgressUpdate;

    /// <summary>
    /// Closes what BeginProgressUpdate opened, so the two calls must be paired.
    /// </summary>
    public static CommonVoidDelegate EndProgressUpdate;

    /// <summary>
    /// Hooks for message display; all must be assigned by the host before services use them.
    /// </summary>
    public static ShowUserMessageDelegate ShowUserMessage;

    public static ShowStandardUserMessageDelegate ShowStandardUserMessage;

    public static ShowInternalErrorDelegate ShowInternalError;

    /// <summary>
    /// Host actions on the application and main window, assigned by the host.
    /// </summary>
    public static CommonVoidDelegate ExitApplication;

    public static CommonVoidDelegate MinimizeMainWindow;

    public static CommonVoidDelegate RestoreMainWindow;
    #endregion
  }

  #endregion
}
