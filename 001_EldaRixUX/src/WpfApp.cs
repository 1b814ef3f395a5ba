/*
 * Installs WPF implementations behind the GarriNex delegates: calls marshalled onto the
 * dispatcher, text lookup from resources, enabling and disabling input on the main window, message
 * boxes, exiting the application, window state and progress work. The constructor is protected, so
 * the delegates are assigned only when a derived application class is created. Standard messages
 * go through GarriNex.ShowUserMessage, which the constructor points at the string-table variant,
 * and from there into the plain message-box builder. The progress hook installed here runs the
 * worker synchronously and opens no progress dialog.
 */
using System;
using System.Linq;
using System.Windows;
using System.Text;
using System.Resources;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Resources;

using EldaRix.UX.CommonDialogs;

using EldaRix.App;


namespace EldaRix.UX
{
    public class WpfApp : Application
	{
        /// <summary>
        /// Each assignment replaces whatever GarriNex held before. BeginProgressUpdate gets the
        /// variant without a dialog, so progress requests made through that hook block instead of
        /// showing GenericProgressDialog.
        /// </summary>
        protected WpfApp()
        {
            GarriNex.Invoke = Invoke;
            GarriNex.BeginInvoke = BeginInvoke;

            GarriNex.GetText = GetText;
            GarriNex.DisableUserInput = DisableUserInput;
            GarriNex.EnableUserInput = EnableUserInput;

            GarriNex.ShowUserMessage = ShowSystemMessageBoxWithStringTable;
            GarriNex.ShowStandardUserMessage = ShowStandardUserMessage;
            GarriNex.ShowInternalError = ShowInternalError;

            GarriNex.ExitApplication = ExitApplication;

            GarriNex.BeginProgressUpdate = BeginProgressUpdateNoUI;
            GarriNex.EndProgressUpdate = EndProgressUpdate;

            GarriNex.MinimizeMainWindow = MinimizeMainWindow;
            GarriNex.RestoreMainWindow = RestoreMainWindow;
        }

        /// <summary>
        /// Returns null both when the key is not found and when the resource found is not a Brush.
        /// </summary>
        public static System.Windows.Media.Brush GetBrush(string key)
        {
            try
            {
                System.Windows.Media.Brush brush = Application.Current.FindResource(key) as System.Windows.Media.Brush;
                return brush;
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Any exception while the image is being set up yields null; RelativeOrAbsolute lets both
        /// pack URIs and relative paths through.
        /// </summary>
        public static ImageSource GetNewImageFromUri(string packuri)
        {
            try
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(packuri, UriKind.RelativeOrAbsolute);
                bi.EndInit();

                return bi;
            }
            catch
            {
                return null;
            }     
        }

        /// <summary>
        /// Runs the delegate synchronously on the application's dispatcher and returns its result.
        /// It also returns null when there is no current Application, so that case looks the same
        /// as a delegate that returns null.
        /// </summary>
        public static object Invoke(Delegate function, params object[] parameters)
        {
            if (Application.Current != null)
            {
                return Application.Current.Dispatcher.Invoke(function, parameters);
            }
            return null;
        }
        /// <summary>
        /// Queues the delegate and returns at once; with no current Application the call is
        /// dropped.
        /// </summary>
        public static void BeginInvoke(Delegate function, params object[] parameters)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(function, parameters);
            }
        }

        /// <summary>
        /// A missing key, or a resource that is not a string, gives the key wrapped in exclamation
        /// marks, for example "!Str_X!" for key "Str_X".
        /// </summary>
        public static string GetText(string key)
        {
            try
            {
                string text = Application.Current.FindResource(key) as string;
                if (text == null)
                {
                    return string.Format("!{0}!", key);
                }
                return text;
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
                return string.Format("!{0}!", key);
            }

        }

        /// <summary>
        /// Disabling the main window blocks input to it and its content; the call does nothing when
        /// there is no application or main window.
        /// </summary>
        public static void DisableUserInput()
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.IsEnabled = false;
            }
        }

        public static void EnableUserInput()
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.IsEnabled = true;
            }
        }

        /// <summary>
        /// Later flag checks overwrite earlier ones, so CriticalWarning (Hand) wins over Error and
        /// Warning (Exclamation), which win over Query (Question); Query|Warning gives Exclamation.
        /// For buttons, YesNo with Cancel gives YesNoCancel, Cancel alone gives OKCancel and
        /// anything else gives OK.
        /// </summary>
        public static UserMessageResponse ShowSystemMessageBoxNoStringTable(string header, string information, string message, UserMessageType type)
        {
            MessageBoxImage image = MessageBoxImage.None;
            if ((type & UserMessageType.Query) == UserMessageType.Query)
            {
                image = MessageBoxImage.Question;
            }
            if ((type & UserMessageType.Warning) == UserMessageType.Warning)
            {
                image = MessageBoxImage.Exclamation;
            }
            if ((type & UserMessageType.Error) == UserMessageType.Error)
            {
                image = MessageBoxImage.Exclamation;
            }
            if ((type & UserMessageType.CriticalWarning) == UserMessageType.CriticalWarning)
            {
                image = MessageBoxImage.Hand;
            }

            MessageBoxButton button = MessageBoxButton.OK;
            if ((type & UserMessageType.YesNo) == UserMessageType.YesNo)
            {
                if ((type & UserMessageType.Cancel) == UserMessageType.Cancel)
                {
                    button = MessageBoxButton.YesNoCancel;
                }
                else
                {
                    button = MessageBoxButton.YesNo;
                }
            }
            else if ((type & UserMessageType.Cancel) == UserMessageType.Cancel)
            {
                button = MessageBoxButton.OKCancel;
            }

            // The body is the header, then the information and then the message, with empty parts
            // skipped and a blank line after each part; the header is also used as the caption.
            StringBuilder messagestring = new StringBuilder();

            if (string.IsNullOrEmpty(header) == false)
            {
                messagestring.Append(header);
                messagestring.AppendLine();
                messagestring.AppendLine();
            }
            if (string.IsNullOrEmpty(information) == false)
            {
                messagestring.Append(information);
                messagestring.AppendLine();
                messagestring.AppendLine();
            }
            messagestring.AppendLine(message);
            messagestring.AppendLine();

            MessageBoxResult mbresponse = MessageBox.Show(messagestring.ToString(), header, button, image);
            // Yes and OK both map to OK and No maps to No; every other result, including closing
            // the box, maps to Cancel.
            switch (mbresponse)
            {
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    return UserMessageResponse.OK;

                case MessageBoxResult.No:
                    return UserMessageResponse.No;

                default:
                    return UserMessageResponse.Cancel;
            }
        }

        /// <summary>
        /// The header and message are resource keys resolved through GetText, while the information
        /// text is shown as it is.
        /// </summary>
        public static UserMessageResponse ShowSystemMessageBoxWithStringTable(string header, string information, string message, UserMessageType type)
        {
            return ShowSystemMessageBoxNoStringTable(GetText(header), information, GetText(message), type);
        }

        /// <summary>
        /// The prompt for GenericProgress_CancelTask is Yes/No/Cancel with a question icon, so only
        /// Yes produces the OK that BeginCancel requires. An unknown value shows nothing and
        /// returns Cancel.
        /// </summary>
        public static UserMessageResponse ShowStandardUserMessage(StandardUserMessage message, string information)
        {
            switch (message)
            {
                case StandardUserMessage.StartApp_FailedToLoadRegistrySettings:
                    return GarriNex.ShowUserMessage("Str_Message_FailedToLoadRegistrySettings_Header",
                        information, "Str_Message_FailedToLoadRegistrySettings_Content", UserMessageType.CriticalWarning);

                case StandardUserMessage.ProjectControl_FailedToOpenProjectFile:
                    return GarriNex.ShowUserMessage("Str_Message_FailedToLoadProject_Header",
                        information, "Str_Message_FailedToLoadProject_Content", UserMessageType.CriticalWarning);

                case StandardUserMessage.ProjectControl_FailedToLoadProjectTemplates:
                    return GarriNex.ShowUserMessage("Str_Message_FailedToLoadProjectTemplates_Header",
                            information, "Str_Message_FailedToLoadProjectTemplates_Content", UserMessageType.CriticalWarning);

                case StandardUserMessage.GenericProgress_CancelTask:
                    return GarriNex.ShowUserMessage("Str_Message_GenericProgress_CancelTask_Header",
                        information, "Str_Message_GenericProgress_CancelTask_Content", UserMessageType.YesNo
                        | UserMessageType.Cancel | UserMessageType.Query);

            }
            return UserMessageResponse.Cancel;
        }

        /// <summary>
        /// The message and caption are shown as they are, without the text resources.
        /// </summary>
        public static void ShowInternalError(string message)
        {
            MessageBox.Show(message, "Internal Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ExitApplication()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Returns at once when the source or settings are null or there is no worker thread.
        /// Otherwise it starts the worker and blocks the calling thread until it ends; no source
        /// events are subscribed here.
        /// </summary>
        public static void BeginProgressUpdateNoUI(IProgressEventSource source, GenericProgressDialogSettings settings)
        {
            if (source == null || settings == null) return;
            if (settings.WorkerThread == null) return; // Lets the caller work with this (TMAC) app without needing the worker thread.

            settings.WorkerThread.Start();
            settings.WorkerThread.Join();
        }

        /// <summary>
        /// Does nothing, because BeginProgressUpdateNoUI opens no window that would need closing.
        /// </summary>
        public static void EndProgressUpdate()
        { 
        }

        public void MinimizeMainWindow()
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        public void RestoreMainWindow()
        {
            Application.Current.MainWindow.WindowState = WindowState.Normal;
        }

	}
}
