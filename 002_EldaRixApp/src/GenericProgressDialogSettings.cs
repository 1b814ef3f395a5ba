using System;
using System.Threading;

namespace EldaRix.App
{
    /// <summary>
    /// Display options for a progress dialog. Title, header, maximum and cancel permission can only
    /// be set by a constructor or a subclass.
    /// </summary>
    public class GenericProgressDialogSettings
    {
        /// <summary>
        /// Gets the title of the window.
        /// </summary>
        public string Title { get; protected set; }
        /// <summary>
        /// Gets the header of the control which provides information about the progress.
        /// </summary>
        public string HeaderMessage { get; protected set; }
        /// <summary>
        /// Gets the maximum value which is displayed as 100%. When set to zero or lower, Progress will be set to indeterminate.
        /// </summary>
        public double MaximumProgressValue { get; protected set; }
        /// <summary>
        /// Gets the message which is displayed initially instead of the numbers.
        /// </summary>
        public string InitialProgressMessage { get; protected set; }
        /// <summary>
        /// Gets a boolean that defines if the user may cancel the work.
        /// </summary>
        public bool CanUserCancel { get; protected set; }

        /// <summary>
        /// Read and written by any caller. The dialog settings themselves never start or stop this
        /// thread.
        /// </summary>
        public Thread WorkerThread { get; set; }
        /// <summary>
        /// Gets or sets whether the absolute value is displayed rather than a percentage.
        /// </summary>
        public bool IsProgressValueAbsolute { get; set; }
        /// <summary>
        /// Gets or sets the string which is displayed after the value when IsProgressValueAbsolute is set to true.
        /// </summary>
        public string ProgressValueUnit { get; set; }
        /// <summary>
        /// Gets or sets the amount of decimal places of the value which is displayed.
        /// </summary>
        public int ProgressValueDecimalPlaces { get; set; }

        public bool ProgressIsIndeterminate
        {
            get
            {
                // A maximum of zero or less means indeterminate. The constructors that take no
                // maximum leave it at 0, so they always produce an indeterminate dialog.
                return this.MaximumProgressValue <= 0;
            }
        }

        /// <summary>
        /// Title is never set by any constructor here and stays null unless a subclass sets it.
        /// </summary>
        public GenericProgressDialogSettings()
        {
            this.IsProgressValueAbsolute = false;
            this.ProgressValueDecimalPlaces = 0;
            this.CanUserCancel = false;
        }

        /// <summary>
        /// Defines a new instance of the <see cref="GenericProgressDialogSettings"/>
        /// </summary>
        public GenericProgressDialogSettings(string header)
        {
            this.HeaderMessage = header;
            this.CanUserCancel = false;
            this.IsProgressValueAbsolute = false;
            this.ProgressValueDecimalPlaces = 0;

        }

        /// <summary>
        /// Defines a new instance of the <see cref="GenericProgressDialogSettings"/> with a header and an
        /// initial message, which the user may not cancel.
        /// </summary>
        public GenericProgressDialogSettings(string header, string initialprogressmessage)
            : this(header, initialprogressmessage, false)
        {
        }

        /// <summary>
        /// Defines a new instance of the <see cref="GenericProgressDialogSettings"/> with parameterized data
        /// </summary>
        public GenericProgressDialogSettings(string header, string initialprogressmessage, bool canusercancel)
        {
            // InitialProgressMessage may be null. Displaying it is left to the dialog.
            this.HeaderMessage = header;
            this.InitialProgressMessage = initialprogressmessage;
            this.CanUserCancel = canusercancel;
            this.IsProgressValueAbsolute = false;
            this.ProgressValueDecimalPlaces = 0;
        }

        /// <summary>
        /// Defines a new instance of the <see cref="GenericProgressDialogSettings"/> with parameterized data
        /// </summary>
        public GenericProgressDialogSettings(string header, string initialprogressmessage, Double maxvalue, bool canusercancel)
        {
            this.HeaderMessage = header;
            this.InitialProgressMessage = initialprogressmessage;
            this.CanUserCancel = canusercancel;
            this.IsProgressValueAbsolute = false;
            // A maxvalue of 10, for example, shows 5 as 50%, or as 5 when IsProgressValueAbsolute
            // is true.
            this.MaximumProgressValue = maxvalue;
            this.ProgressValueDecimalPlaces = 0;
        }
    }
}
