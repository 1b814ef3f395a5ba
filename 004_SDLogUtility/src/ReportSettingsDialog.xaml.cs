/*
 * Collects a time range and output options for a report over a list of logger spans, and turns
 * them into a Type3LoggerReportSettings when OK is clicked. The constructor reads the spans'
 * estimated full range into m_absstart and m_absend, seeds the start and end values from it, and
 * writes a first load estimate into Message. Each later change of either date picker narrows the
 * other picker's bound and recomputes the estimate. The first/last preset menus pick a span
 * measured from one end of the full range, clipped to the other end. Settings stays unset until OK
 * is clicked, so callers read it only after a true dialog result.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

using EldaRix.Logging.Onboard;

namespace SDLogUtility
{
    /// <summary>
    /// Interaction logic for ReportSettingsDialog.xaml
    /// </summary>
    public partial class ReportSettingsDialog : Window
    {
        /// <summary>
        /// Text of the load estimate; in this code only updatemessage writes it.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ReportSettingsDialog), new PropertyMetadata(null));
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        //
        // DateTime.
        //
        public static readonly DependencyProperty StartDateTimeProperty = DependencyProperty.Register("StartDateTime", typeof(DateTime), typeof(ReportSettingsDialog), new PropertyMetadata(DateTime.Now));
        public DateTime StartDateTime
        {
            get { return (DateTime)GetValue(StartDateTimeProperty); }
            set { SetValue(StartDateTimeProperty, value); }
        }

        //
        // DateTime.
        //
        public static readonly DependencyProperty EndDateTimeProperty = DependencyProperty.Register("EndDateTime", typeof(DateTime), typeof(ReportSettingsDialog), new PropertyMetadata(DateTime.Now));
        public DateTime EndDateTime
        {
            get { return (DateTime)GetValue(EndDateTimeProperty); }
            set { SetValue(EndDateTimeProperty, value); }
        }
        //
        // DateTime type.
        //
        public static readonly DependencyProperty DateTimeIndexProperty = DependencyProperty.Register("DateTimeIndex", typeof(int), typeof(ReportSettingsDialog), new PropertyMetadata(1));
        public int DateTimeIndex
        {
            get { return (int)GetValue(DateTimeIndexProperty); }
            set { SetValue(DateTimeIndexProperty, value); }
        }

        //
        // Address type.
        //
        public static readonly DependencyProperty AddressIndexProperty = DependencyProperty.Register("AddressIndex", typeof(int), typeof(ReportSettingsDialog), new PropertyMetadata(0));
        public int AddressIndex
        {
            get { return (int)GetValue(AddressIndexProperty); }
            set { SetValue(AddressIndexProperty, value); }
        }

        //
        // Row limit.
        //
        public static readonly DependencyProperty RowLimitIndexProperty = DependencyProperty.Register("RowLimitIndex", typeof(int), typeof(ReportSettingsDialog), new PropertyMetadata(0));
        public int RowLimitIndex
        {
            get { return (int)GetValue(RowLimitIndexProperty); }
            set { SetValue(RowLimitIndexProperty, value); }
        }

        //
        // Intermediate values.
        //
        public static readonly DependencyProperty FillIntermediateValuesProperty = DependencyProperty.Register("FillIntermediateValues", typeof(bool), typeof(ReportSettingsDialog), new PropertyMetadata(true));
        public bool FillIntermediateValues
        {
            get { return (bool)GetValue(FillIntermediateValuesProperty); }
            set { SetValue(FillIntermediateValuesProperty, value); }
        }
        //
        // Raw data.
        //
        public static readonly DependencyProperty ShowRawDataProperty = DependencyProperty.Register("ShowRawData", typeof(bool), typeof(ReportSettingsDialog), new PropertyMetadata(false));
        public bool ShowRawData
        {
            get { return (bool)GetValue(ShowRawDataProperty); }
            set { SetValue(ShowRawDataProperty, value); }
        }

        public Type3LoggerSpanList Spans { get; protected set; }
        /// <summary>
        /// Null until p_okbutton_Click builds it, and rebuilt on each OK click.
        /// </summary>
        public Type3LoggerReportSettings Settings { get; protected set; }

        /// <summary>
        /// Bounds of the whole estimated range, filled once by the constructor; the preset handlers
        /// clip to them.
        /// </summary>
        protected DateTime m_absstart;
        protected DateTime m_absend;

        public ReportSettingsDialog(Type3LoggerSpanList spans)
        {
            if (spans == null)
            {
                throw new ArgumentNullException("Must call with list of spans.");
            }

            this.Spans = spans;

            InitializeComponent();

            // The date format controls are only hidden here. DateTimeIndex still picks
            // DateTimeType on OK.
            if (App.IsOffsetDateTime)
            {
                this.p_dateformatbox.Visibility = System.Windows.Visibility.Collapsed;
                this.p_dateformatlabel.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The range has to be known before StartDateTime and EndDateTime are set, because
            // updatemessage counts files between those two values.
            this.Spans.GetEstimatedDateTimeRange(out this.m_absstart,out this.m_absend);
            this.StartDateTime = this.m_absstart;
            this.EndDateTime = this.m_absend;

            this.updatemessage();
        }

        protected void updatemessage()
        {
            // Each file is counted as 65536 bytes. Multiplying as long keeps large counts from
            // wrapping: 100000 files give 6553600000 bytes, beyond the uint range.
            uint numfiles = this.Spans.GetNumberOfFilesInRange(this.StartDateTime, this.EndDateTime);
            string summary = EldaRix.StringUtility.DataAmountToString((long)numfiles * (long)65536);

            double estimatedminimumms = 0;
            switch (App.CANSpeed)
            {
                case EldaRix.IO.CANBaudRate.At1000kbps:
                    // Fixed milliseconds per file for each bus speed: 1000 kbit/s is 2000, 500 kbit/s is 3000,
                    // and 250 kbit/s or any other value is 5000. At 250 kbit/s, 10 files give 50000 ms.
                    estimatedminimumms = 50 * 40 * numfiles;
                    break;

                case EldaRix.IO.CANBaudRate.At500kbps:
                    estimatedminimumms = 50 * 60 * numfiles;
                    break;

                case EldaRix.IO.CANBaudRate.At250kbps:
                default:
                    estimatedminimumms = 50 * 100 * numfiles;
                    break;
            }
            // Hours and minutes are both truncated and seconds are dropped. At 250 kbit/s, 1000 files
            // give 5000000 ms, which shows as 1 hour : 23 minutes.
            int hours = (int)((estimatedminimumms / 1000) / 60 / 60);
            // Removing the whole hours leaves a remainder under one hour, so minutes stays between
            // 0 and 59.
            estimatedminimumms -= (hours * 60d * 60d * 1000d);
            int minutes = (int)(estimatedminimumms / 1000 / 60);
            string timestring = string.Format("{0} hours : {1} minutes", hours, minutes);

            StringBuilder sb = new StringBuilder();
            sb.Append("Estimated Load of ");
            sb.Append(summary);
            sb.Append(" in ");
            // Anything under a full minute shows as "< 1 minute". This includes zero files, for
            // example 10 files at 250 kbit/s (50000 ms).
            if (hours > 0 || minutes > 0)
            {
                sb.Append(timestring);
            }
            else
            {
                sb.Append("< 1 minute");
            }

            // The marker appears only from two full hours up. At 250 kbit/s that takes at least
            // 1440 files (1440 × 5000 = 7200000 ms).
            if (hours > 1)
            {
                sb.Append(" (!)");
            }

            sb.Append(" ");
            // Appends the enum name of the current bus speed, since the estimate depends on it.
            sb.Append(App.CANSpeed.ToString());

            // The dispatcher runs the write on the window's thread. A call already made on that
            // thread runs it at once.
            this.Dispatcher.Invoke(new Action(() =>
            { this.Message = sb.ToString(); }));
        }

        /// <summary>
        /// Each index is used directly as an array index, so a value outside 0..1 throws here
        /// before DialogResult is set and the dialog stays open.
        /// </summary>
        private void p_okbutton_Click(object sender, RoutedEventArgs e)
        {
            this.Settings = new Type3LoggerReportSettings();
            // Each ComboBox index picks the enum value that its item's caption names.
            this.Settings.DateTimeType = new Type3LoggerDateTimeReportType[] { Type3LoggerDateTimeReportType.ISODateTimeString, Type3LoggerDateTimeReportType.ISODateTimeFormat }[this.DateTimeIndex];
            this.Settings.AddressType = new Type3LoggerAddressReportType[] { Type3LoggerAddressReportType.FileAndOffset, Type3LoggerAddressReportType.OffsetOnly }[this.AddressIndex];
            this.Settings.RowLimit = new Type3LoggerReportRowLimit[] { Type3LoggerReportRowLimit.NoLimit, Type3LoggerReportRowLimit.Million }[this.RowLimitIndex];
            this.Settings.FillIntermediate = this.FillIntermediateValues;
            this.Settings.ShowAsRaw = this.ShowRawData;
            this.Settings.StartDateTime = this.StartDateTime;
            this.Settings.EndDateTime = this.EndDateTime;

            // Setting DialogResult on a window shown with ShowDialog closes it, and ShowDialog
            // then returns true.
            this.DialogResult = true;
        }

        private void p_cancelbutton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// The null checks here and in the end handler cover the case where the other picker's
        /// field is not yet assigned, for instance while InitializeComponent is still creating
        /// controls.
        /// </summary>
        private void p_startdatetime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.p_enddatetime != null)
            {
                // Keeps the end picker from going earlier than the chosen start.
                this.p_enddatetime.Minimum = this.StartDateTime;
            }

            this.updatemessage();
        }

        private void p_enddatetime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.p_startdatetime != null)
            {
                // Keeps the start picker from going later than the chosen end.
                this.p_startdatetime.Maximum = this.EndDateTime;
            }
            this.updatemessage();
        }

        /// <summary>
        /// Sets the range to the first t of the data. For example, with a full range of 10:00 to
        /// 10:20 and t of 30 minutes, newend is 10:30, which is clipped to 10:20.
        /// </summary>
        protected void selectfirstperiod(TimeSpan t)
        {
            // Restores the picker's lower bound to the full range before the start is moved to
            // that bound.
            this.p_startdatetime.Minimum = this.m_absstart;
            this.StartDateTime = this.m_absstart;
            DateTime newend = this.m_absstart + t;
            if (newend > this.m_absend)
            {
                newend = this.m_absend;
            }
            this.p_enddatetime.Maximum = this.m_absend;
            this.EndDateTime = newend;
            // Closes the drop-down that p_firstbutton_Click opened, once a choice is made.
            this.p_firstbutton.IsOpen = false;
        }

        /// <summary>
        /// Mirrors selectfirstperiod from the other end. With a full range of 10:00 to 10:20 and t
        /// of 1 hour, newstart is 09:20, which is clipped to 10:00.
        /// </summary>
        protected void selectlastperiod(TimeSpan t)
        {
            this.p_enddatetime.Maximum = this.m_absend;
            this.EndDateTime = this.m_absend;
            DateTime newstart = this.m_absend - t;
            if (newstart < this.m_absstart)
            {
                newstart = this.m_absstart;
            }
            this.p_startdatetime.Minimum = this.m_absstart;
            this.StartDateTime = newstart;
            // Closes the drop-down that p_lastbutton_Click opened.
            this.p_lastbutton.IsOpen = false;
        }

        /// <summary>
        /// Opens the menu of "first period" presets; each item's handler below closes it through
        /// selectfirstperiod.
        /// </summary>
        private void p_firstbutton_Click(object sender, RoutedEventArgs e)
        {
            this.p_firstbutton.IsOpen = true;
        }

        /// <summary>
        /// Each preset handler passes a fixed length to selectfirstperiod; the longest, a week, is
        /// seven days.
        /// </summary>
        private void p_sel_firstmin_Click(object sender, RoutedEventArgs e)
        {
            this.selectfirstperiod(TimeSpan.FromMinutes(1));
        }

        private void p_sel_first5min_Click(object sender, RoutedEventArgs e)
        {
            this.selectfirstperiod(TimeSpan.FromMinutes(5));
        }

        private void p_sel_first15min_Click(object sender, RoutedEventArgs e)
        {
            this.selectfirstperiod(TimeSpan.FromMinutes(15));
        }

        private void p_sel_first30min_Click(object sender, RoutedEventArgs e)
        {
            this.selectfirstperiod(TimeSpan.FromMinutes(30));
        }

        private void p_sel_firsthour_Click(object sender, RoutedEventArgs e)
        {
            this.selectfirstperiod(TimeSpan.FromHours(1));
        }

        private void p_sel_first5hours_Click(object sender, RoutedEventArgs e)
        {
            this.selectfirstperiod(TimeSpan.FromHours(5));
        }

        private void p_sel_first10hours_Click(object sender, RoutedEventArgs e)
        {
            this.selectfirstperiod(TimeSpan.FromHours(10));
        }

        private void p_sel_firstday_Click(object sender, RoutedEventArgs e)
        {
            this.selectfirstperiod(TimeSpan.FromDays(1));
        }

        private void p_sel_firstweek_Click(object sender, RoutedEventArgs e)
        {
            this.selectfirstperiod(TimeSpan.FromDays(7));
        }

        /// <summary>
        /// Opens the menu of "last period" presets; each item's handler closes it through
        /// selectlastperiod.
        /// </summary>
        private void p_lastbutton_Click(object sender, RoutedEventArgs e)
        {
            this.p_lastbutton.IsOpen = true;
        }

        /// <summary>
        /// The handlers here pass the same lengths as the first-period set, counted back from
        /// m_absend.
        /// </summary>
        private void p_sel_lastmin_Click(object sender, RoutedEventArgs e)
        {
            this.selectlastperiod(TimeSpan.FromMinutes(1));
        }

        private void p_sel_last5min_Click(object sender, RoutedEventArgs e)
        {
            this.selectlastperiod(TimeSpan.FromMinutes(5));
        }

        private void p_sel_last15min_Click(object sender, RoutedEventArgs e)
        {
            this.selectlastperiod(TimeSpan.FromMinutes(15));
        }

        private void p_sel_last30min_Click(object sender, RoutedEventArgs e)
        {
            this.selectlastperiod(TimeSpan.FromMinutes(30));
        }

        private void p_sel_lasthour_Click(object sender, RoutedEventArgs e)
        {
            this.selectlastperiod(TimeSpan.FromHours(1));
        }

        private void p_sel_last5hours_Click(object sender, RoutedEventArgs e)
        {
            this.selectlastperiod(TimeSpan.FromHours(5));
        }

        private void p_sel_last10hours_Click(object sender, RoutedEventArgs e)
        {
            this.selectlastperiod(TimeSpan.FromHours(10));
        }

        private void p_sel_lastday_Click(object sender, RoutedEventArgs e)
        {
            this.selectlastperiod(TimeSpan.FromDays(1));
        }

        private void p_sel_lastweek_Click(object sender, RoutedEventArgs e)
        {
            // A week counted back from the end. If the data covers less than that, the start lands
            // on m_absstart and the whole range is selected.
            this.selectlastperiod(TimeSpan.FromDays(7));
        }
    }

}
