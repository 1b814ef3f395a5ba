/*
 * Shows a progress window whose content is driven by the events of an IProgressEventSource. The
 * constructor requires a source and settings, applies the settings through initialize and
 * subscribes to the source's reset, new-progress and finish events. After the window has loaded it
 * starts the worker thread from the settings, if there is one. Events from that thread are
 * marshalled onto the window's dispatcher before any dependency property is touched. Closing is
 * refused until FinishProgress sets the completion flag, except when cancelling is allowed: the
 * first close attempt then asks for confirmation and, on OK, tells the source to cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Interop;
using EldaRix.UX;
using EldaRix.App;

namespace EldaRix.UX.CommonDialogs
{
    public partial class GenericProgressDialog : Window
    {
        /// <summary>
        /// Registered as dependency properties so bindings and styles see changes; the three string
        /// properties default to null, the two doubles to 0 and the two flags to false.
        /// </summary>
        public static readonly DependencyProperty HeaderMessageProperty =
            DependencyProperty.Register("HeaderMessage", typeof(string), typeof(GenericProgressDialog), new UIPropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty ProgressMessageProperty =
            DependencyProperty.Register("ProgressMessage", typeof(string), typeof(GenericProgressDialog), new UIPropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty ProgressValueTextProperty =
            DependencyProperty.Register("ProgressValueText", typeof(string), typeof(GenericProgressDialog), new UIPropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty MaximumProgressValueProperty =
            DependencyProperty.Register("MaximumProgressValue", typeof(double), typeof(GenericProgressDialog), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(double), typeof(GenericProgressDialog), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty CanUserCancelProperty =
            DependencyProperty.Register("CanUserCancel", typeof(bool), typeof(GenericProgressDialog), new UIPropertyMetadata(false));
        public static readonly DependencyProperty ProgressIsIndeterminateProperty =
            DependencyProperty.Register("ProgressIsIndeterminate", typeof(bool), typeof(GenericProgressDialog), new UIPropertyMetadata(false));

        [Description("Header message."), Category("Content")]
        public string HeaderMessage
        {
            get { return (string)GetValue(HeaderMessageProperty); }
            set { SetValue(HeaderMessageProperty, value);}
        }

        [Description("Current progress message."), Category("Content")]
        public string ProgressMessage
        {
            get { return (string)GetValue(ProgressMessageProperty); }
            set { SetValue(ProgressMessageProperty, value);}
        }

        [Description("Text that shows the value of current progress."), Category("Content")]
        public string ProgressValueText
        {
            get { return (string)GetValue(ProgressValueTextProperty); }
            set { SetValue(ProgressValueTextProperty, value);}
        }

        [Description("Maximum value for progress bar."), Category("Content")]
        public double MaximumProgressValue
        {
            get { return (double)GetValue(MaximumProgressValueProperty); }
            set { SetValue(MaximumProgressValueProperty, value);}
        }

        [Description("Current progress value."), Category("Content")]
        public double ProgressValue
        {
            get { return (double)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value);}
        }

        [Description("If true the user can cancel the operation by clicking the cancel button or close box."), Category("Content")]
        public bool CanUserCancel
        {
            get { return (bool)GetValue(CanUserCancelProperty); }
            set { SetValue(CanUserCancelProperty, value);}
        }

        /// <summary>
        /// Set from the settings by initialize, and forced to true by BeginCancel once a cancel has
        /// been confirmed.
        /// </summary>
        public bool ProgressIsIndeterminate 
        {
            get { return (bool)GetValue(ProgressIsIndeterminateProperty); }
            set { SetValue(ProgressIsIndeterminateProperty, value);}
        }


        /// <summary>
        /// Raises the events that drive this dialog, and receives UserCancelledProgress when the
        /// user confirms a cancel.
        /// </summary>
        protected IProgressEventSource m_eventsource;
        /// <summary>
        /// Replaced on every ResetProgress; NewProgress formats its text with whichever settings
        /// were applied last.
        /// </summary>
        protected GenericProgressDialogSettings m_settings;

        /// <summary>
        /// Set only by FinishProgress; while false, the Closing handler intercepts every close
        /// request.
        /// </summary>
        protected bool m_complete;
        /// <summary>
        /// Becomes true once the user confirms cancelling; from then on a close request made before
        /// completion is allowed through.
        /// </summary>
        protected bool m_cancelbuttonclicked;

        /// <summary>
        /// Both arguments are required and a plain Exception is thrown for either null.
        /// InitializeComponent must run before p_cancelbutton is used, and initialize runs before
        /// the event subscriptions so m_settings is set before any handler can read it.
        /// </summary>
        public GenericProgressDialog(IProgressEventSource source, GenericProgressDialogSettings settings)
        {
            if (source == null)
            {
                throw new Exception("GenericProgressDialog() - must have progress event source.");
            }

            if (settings == null)
            {
                throw new Exception("GenericProgressDialog() - must have settings supplied.");
            }

            InitializeComponent();

            m_eventsource = source;
            p_cancelbutton.Content = GarriNex.GetText("Str_GenericProgressDialog_CancelButton");

            m_complete = false;
            m_cancelbuttonclicked = false;

            initialize(settings);

            Closing += new System.ComponentModel.CancelEventHandler(GenericProgressDialog_Closing);
            this.Loaded += new RoutedEventHandler(GenericProgressDialog_Loaded);

            m_eventsource.ResetProgress += new ResetGenericProgressDelegate(m_eventsource_ResetProgress);
            m_eventsource.NewProgress += new NewGenericProgressDelegate(m_eventsource_NewProgress);
 	        m_eventsource.FinishProgress += new CommonVoidDelegate(m_eventsource_FinishProgress);       
        }

        /// <summary>
        /// The worker starts only after the window has loaded, so its progress events reach a
        /// dialog that is already shown; with no WorkerThread nothing is started here.
        /// </summary>
        void GenericProgressDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_settings.WorkerThread != null)
            {
                m_settings.WorkerThread.Start();
            }
        }

        /// <summary>
        /// BeginInvoke queues the close and returns at once, so the raising thread does not wait
        /// for the window to close.
        /// </summary>
        void m_eventsource_FinishProgress()
        {
            Dispatcher.BeginInvoke(new CommonVoidDelegate(FinishProgress));
        }

        /// <summary>
        /// Invoke blocks the raising thread until the update has been applied, so updates are
        /// applied one at a time and in the order they were raised.
        /// </summary>
        void m_eventsource_NewProgress(double currentunits, string progressmessage)
        {
            Dispatcher.Invoke(new NewGenericProgressDelegate(NewProgress), currentunits, progressmessage);
        }

        /// <summary>
        /// Synchronous like NewProgress, so the new settings are in place before the raising thread
        /// continues.
        /// </summary>
        void m_eventsource_ResetProgress(GenericProgressDialogSettings settings)
        {
            Dispatcher.Invoke(new ResetGenericProgressDelegate(ResetProgress), settings);
        }

        private void FinishProgress()
        {
            m_complete = true;
            this.Close();
        }

        /// <summary>
        /// With MaximumProgressValue 200, currentunits 50, two decimal places and relative mode,
        /// the format is "F2", the value is 25 and the text is "25.00 %". In absolute mode with
        /// unit "MB" the text is "50.00 MB", and with a null unit it is "50.00". When the maximum
        /// is 0 the text is null. ProgressValue always gets the raw units, not the percentage.
        /// </summary>
        private void NewProgress(double currentunits, string progressmessage)
        {
            ProgressMessage = progressmessage;

            string progressvalue = null;
            if (MaximumProgressValue != 0)
            {
                string format = string.Format("F{0}", m_settings.ProgressValueDecimalPlaces);
                string unit = m_settings.IsProgressValueAbsolute ? m_settings.ProgressValueUnit : "%";
                double value = m_settings.IsProgressValueAbsolute ? currentunits : (currentunits / MaximumProgressValue) * 100.0;

                if (unit != null)
                {
                    progressvalue = string.Format("{0} {1}", value.ToString(format), unit);
                }
                else
                {
                    progressvalue = string.Format("{0}", value.ToString(format));
                }
            }
            ProgressValueText = progressvalue;

            ProgressValue = currentunits;
        }

        /// <summary>
        /// Reapplies all settings, which also puts the bar back to 0, clears the value text and
        /// replaces CanUserCancel.
        /// </summary>
        private void ResetProgress(GenericProgressDialogSettings settings)
        {
            this.initialize(settings);
        }

        /// <summary>
        /// Before completion: if cancelling is not allowed, the close is refused. If cancelling is
        /// allowed and no cancel has been confirmed yet, the confirmation is shown and the close is
        /// still refused, so the window stays open. Only once a cancel has been confirmed does a
        /// later close request go through.
        /// </summary>
        void GenericProgressDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_complete == false)
            {
                if (CanUserCancel == false)
                {
                    e.Cancel = true;
                    return;
                }

                if (m_cancelbuttonclicked == false)
                {
                    // Called on the UI thread, so Invoke runs BeginCancel synchronously and the
                    // prompt is answered before e.Cancel is set.
                    Dispatcher.Invoke(new CommonVoidDelegate(BeginCancel));
                    e.Cancel = true;
                }
            }
        }


        /// <summary>
        /// Called by the constructor and by ResetProgress. A null Title falls back to the text
        /// resource, while the other settings are copied as they are, nulls included.
        /// </summary>
        protected void initialize(GenericProgressDialogSettings settings)
        {
            m_settings = settings;

            if (settings.Title == null)
            {
                this.Title = GarriNex.GetText("Str_GenericProgressDialog_Title");
            }
            else
            {
                this.Title = settings.Title;
            }
            
            HeaderMessage = settings.HeaderMessage;

            ProgressMessage = settings.InitialProgressMessage;
            ProgressValueText = null;

            MaximumProgressValue = settings.MaximumProgressValue;
            ProgressValue = 0;

            CanUserCancel = settings.CanUserCancel;

            ProgressIsIndeterminate = settings.ProgressIsIndeterminate;
        }

        /// <summary>
        /// The cancel button takes the same confirmation path as the window's close box.
        /// </summary>
        private void p_cancelbutton_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new CommonVoidDelegate(BeginCancel));
        }

        /// <summary>
        /// Continues only when the prompt returns OK; a No or Cancel answer leaves the task
        /// running. It then disables the button so a cancel cannot be requested twice and switches
        /// the bar to indeterminate, both through the property and directly on p_progressbar.
        /// Finally it notifies the source; the window itself is not closed here.
        /// </summary>
        private void BeginCancel()
        {
            UserMessageResponse response = GarriNex.ShowStandardUserMessage(StandardUserMessage.GenericProgress_CancelTask, null);
            if (response != UserMessageResponse.OK) return;
            
            m_cancelbuttonclicked = true;

            p_cancelbutton.IsEnabled = false;
            ProgressIsIndeterminate = true;

            p_progressbar.IsIndeterminate = true;

            m_eventsource.UserCancelledProgress();

        }

    }
}
