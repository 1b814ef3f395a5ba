/*
 * Lets the user pick a date and time to the minute through five selectors (year, month, day, hour
 * and minute) while keeping Value between Minimum and Maximum. rebuild clamps the value, refills
 * each list with only the entries allowed at the current Value, and selects the matching entry in
 * each. During a rebuild the selection handlers are detached and m_inbuild is set, so rebuild's
 * own writes do not loop back. Each selection handler turns the chosen index back into a number,
 * builds the new Value, rebuilds and raises ValueChanged when the value differs. The first rebuild
 * happens on Loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
namespace SDLogUtility
{
	public partial class DateTimeControl : UserControl
    {
        #region " Private Members "

        /// <summary>
        /// First and last number offered in each list. A selected index plus the matching minimum
        /// gives back the chosen number, e.g. index 15 with m_minyear 2000 is 2015.
        /// </summary>
        protected int m_minyear;
        protected int m_maxyear;
        protected int m_minmonth;
        protected int m_maxmonth;
        protected int m_minday;
        protected int m_maxday;
        protected int m_minhour;
        protected int m_maxhour;
        protected int m_minminute;
        protected int m_maxminute;
        /// <summary>
        /// The handlers attached by the last rebuild, kept so the next rebuild detaches exactly
        /// these instances. They are null before the first rebuild.
        /// </summary>
        protected SelectionChangedEventHandler m_yearchange;
        protected SelectionChangedEventHandler m_monthchange;
        protected SelectionChangedEventHandler m_daychange;
        protected SelectionChangedEventHandler m_hourchange;
        protected SelectionChangedEventHandler m_minutechange;
        /// <summary>
        /// True while rebuild runs. The property callbacks then return at once, so rebuild's own
        /// writes to Value, Minimum and Maximum do not start a nested rebuild.
        /// </summary>
        protected bool m_inbuild;

        #endregion

        #region " Public Members "

        /// <summary>
        /// Changing Value, Minimum or Maximum from outside rebuilds the lists. The DateTime.Now
        /// default is taken once, when the property is registered, so every control starts at that
        /// moment rather than at its own creation time.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime), typeof(DateTimeControl), new FrameworkPropertyMetadata(DateTime.Now, new PropertyChangedCallback(valuechanged)));
        public DateTime Value { get { return (DateTime)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(DateTime), typeof(DateTimeControl), new FrameworkPropertyMetadata(DateTime.MinValue, new PropertyChangedCallback(minimumchanged)));
        public DateTime Minimum { get { return (DateTime)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(DateTime), typeof(DateTimeControl), new FrameworkPropertyMetadata(DateTime.MaxValue, new PropertyChangedCallback(maximumchanged)));
        public DateTime Maximum { get { return (DateTime)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }

        /// <summary>
        /// The default collection in the metadata is a single instance shared by every control.
        /// rebuild assigns a new collection each time, so a control stops sharing it after its
        /// first rebuild.
        /// </summary>
        public static readonly DependencyProperty YearsProperty = DependencyProperty.Register("Years", typeof(ObservableCollection<string>), typeof(DateTimeControl), new PropertyMetadata(new ObservableCollection<string>()));
        public ObservableCollection<string> Years { get { return (ObservableCollection<string>)GetValue(YearsProperty); } set { SetValue(YearsProperty, value); } }

        public static readonly DependencyProperty MonthsProperty = DependencyProperty.Register("Months", typeof(ObservableCollection<string>), typeof(DateTimeControl), new PropertyMetadata(new ObservableCollection<string>()));
        public ObservableCollection<string> Months { get { return (ObservableCollection<string>)GetValue(MonthsProperty); } set { SetValue(MonthsProperty, value); } }

        public static readonly DependencyProperty DaysProperty = DependencyProperty.Register("Days", typeof(ObservableCollection<string>), typeof(DateTimeControl), new PropertyMetadata(new ObservableCollection<string>()));
        public ObservableCollection<string> Days { get { return (ObservableCollection<string>)GetValue(DaysProperty); } set { SetValue(DaysProperty, value); } }

        public static readonly DependencyProperty HoursProperty = DependencyProperty.Register("Hours", typeof(ObservableCollection<string>), typeof(DateTimeControl), new PropertyMetadata(new ObservableCollection<string>()));
        public ObservableCollection<string> Hours { get { return (ObservableCollection<string>)GetValue(HoursProperty); } set { SetValue(HoursProperty, value); } }

        public static readonly DependencyProperty MinutesProperty = DependencyProperty.Register("Minutes", typeof(ObservableCollection<string>), typeof(DateTimeControl), new PropertyMetadata(new ObservableCollection<string>()));
        public ObservableCollection<string> Minutes { get { return (ObservableCollection<string>)GetValue(MinutesProperty); } set { SetValue(MinutesProperty, value); } }

        /// <summary>
        /// Raised only from the selector handlers after a user choice changes Value; setting Value
        /// from code does not raise it.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> ValueChanged;     
        protected void notifyvaluechanged(DateTime old) { if (ValueChanged != null) ValueChanged(this, new RoutedPropertyChangedEventArgs<object>(old, this.Value)); }

        #endregion

        #region " Routines "

        protected static void valuechanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) { (obj as DateTimeControl).dovaluechanged(); }
        protected static void minimumchanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) { (obj as DateTimeControl).dominimumchanged(); }
        protected static void maximumchanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) { (obj as DateTimeControl).domaximumchanged(); }

        /// <summary>
        /// Dispatcher.Invoke runs rebuild synchronously on the control's UI thread, so the
        /// selectors are touched only by the thread that owns them.
        /// </summary>
        protected void dovaluechanged() { if (m_inbuild) return; Dispatcher.Invoke(new Action(() => { rebuild(); })); }
        protected void dominimumchanged() { if (m_inbuild) return; Dispatcher.Invoke(new Action(() => { rebuild(); })); }
        protected void domaximumchanged() { if (m_inbuild) return; Dispatcher.Invoke(new Action(() => { rebuild(); })); }


        /// <summary>
        /// Clamps the value into range, then refills the lists from year down to minute, because
        /// each field's limits depend on the fields above it.
        /// </summary>
        protected void rebuild()
        {

            // Disable event handlers
            m_inbuild = true;
            // Handlers are detached first because the SelectedIndex assignments below would
            // otherwise fire them and re-enter rebuild. The null checks cover the first run.
            if (m_yearchange != null) p_year.SelectionChanged -= m_yearchange;
            if (m_monthchange != null) p_month.SelectionChanged -= m_monthchange;
            if (m_daychange != null) p_day.SelectionChanged -= m_daychange;
            if (m_hourchange != null) p_hour.SelectionChanged -= m_hourchange;
            if (m_minutechange != null) p_minute.SelectionChanged -= m_minutechange;

            // Check the range
            int i;
            DateTime tmp;
            // Reversed bounds are swapped rather than rejected. Value is then clamped, so a Value
            // before Minimum becomes Minimum itself.
            if (Minimum > Maximum) { tmp = Maximum; Maximum = Minimum; Minimum = tmp; }
            if (Value < Minimum) Value = Minimum;
            if (Value > Maximum) Value = Maximum;

            // Build the year list
            m_minyear = (Minimum.Year < 2000) ? Math.Min(2000, Value.Year) : Minimum.Year;
            m_maxyear = (Maximum.Year > 2050) ? 2050 : Maximum.Year;
            Years = new ObservableCollection<string>(); for (i = m_minyear; i <= m_maxyear; i++) Years.Add(i.ToString());
            p_year.SelectedIndex = Value.Year - m_minyear;

            // Build the month list
            m_minmonth = (Value.Year == Minimum.Year) ? Minimum.Month : 1;
            m_maxmonth = (Value.Year == m_maxyear) ? Maximum.Month : 12;
            Months = new ObservableCollection<string>(); for (i = m_minmonth; i <= m_maxmonth; i++) switch (i)
                {
                    case 1: Months.Add("January"); break;
                    case 2: Months.Add("February"); break;
                    case 3: Months.Add("March"); break;
                    case 4: Months.Add("April"); break;
                    case 5: Months.Add("May"); break;
                    case 6: Months.Add("June"); break;
                    case 7: Months.Add("July"); break;
                    case 8: Months.Add("August"); break;
                    case 9: Months.Add("September"); break;
                    case 10: Months.Add("October"); break;
                    case 11: Months.Add("November"); break;
                    case 12: Months.Add("December"); break;
                }
            p_month.SelectedIndex = Value.Month - m_minmonth;

            // Build the day list
            m_minday = ((Value.Year == Minimum.Year) && (Value.Month == Minimum.Month)) ? Minimum.Day : 1;
            m_maxday = ((Value.Year == Maximum.Year) && (Value.Month == Maximum.Month)) ? Maximum.Day : DateTime.DaysInMonth(Value.Year, Value.Month);
            Days = new ObservableCollection<string>();
            // Each entry pairs the day number with the upper-cased short weekday name of the
            // current culture, such as 5 MON.
            for (i = m_minday; i <= m_maxday; i++) { tmp = new DateTime(Value.Year, Value.Month, i); Days.Add(string.Format("{0} {1}", i.ToString(), tmp.ToString("ddd").ToUpper())); }
            p_day.SelectedIndex = Value.Day - m_minday;

            // Build the hour list
            m_minhour = ((Value.Year == Minimum.Year) && (Value.Month == Minimum.Month) && (Value.Day == Minimum.Day)) ? Minimum.Hour : 0;
            m_maxhour = ((Value.Year == Maximum.Year) && (Value.Month == Maximum.Month) && (Value.Day == Maximum.Day)) ? Maximum.Hour : 23;
            // Hours show two digits and a colon, e.g. 07:, and minutes show two digits, e.g. 05.
            Hours = new ObservableCollection<string>(); for (i = m_minhour; i <= m_maxhour; i++) Hours.Add(string.Format("{0:D02}:", i));
            p_hour.SelectedIndex = Value.Hour - m_minhour;

            // Build the minute list
            m_minminute = ((Value.Year == Minimum.Year) && (Value.Month == Minimum.Month) && (Value.Day == Minimum.Day) && (Value.Hour == Minimum.Hour)) ? Minimum.Minute : 0;
            m_maxminute = ((Value.Year == Maximum.Year) && (Value.Month == Maximum.Month) && (Value.Day == Maximum.Day) && (Value.Hour == Maximum.Hour)) ? Maximum.Minute : 59;
            Minutes = new ObservableCollection<string>(); for (i = m_minminute; i <= m_maxminute; i++) Minutes.Add(string.Format("{0:D02}", i));
            p_minute.SelectedIndex = Value.Minute - m_minminute;

            // Enable event handlers
            m_yearchange = new SelectionChangedEventHandler(p_year_SelectionChanged);
            m_monthchange = new SelectionChangedEventHandler(p_month_SelectionChanged);
            m_daychange = new SelectionChangedEventHandler(p_day_SelectionChanged);
            m_hourchange = new SelectionChangedEventHandler(p_hour_SelectionChanged);
            m_minutechange = new SelectionChangedEventHandler(p_minute_SelectionChanged);
            p_year.SelectionChanged += m_yearchange;
            p_month.SelectionChanged += m_monthchange;
            p_day.SelectionChanged += m_daychange;
            p_hour.SelectionChanged += m_hourchange;
            p_minute.SelectionChanged += m_minutechange;
            m_inbuild = false;
        }
        #endregion

        /// <summary>
        /// The lists are first built on Loaded, not here. Loaded may fire again when the control is
        /// re-added, and rebuild copes because it detaches the old handlers first.
        /// </summary>
        public DateTimeControl()
        {
            InitializeComponent();
            m_inbuild = false;
            Loaded += DateTimeControl_Loaded;
        }

        void DateTimeControl_Loaded(object sender, RoutedEventArgs e)
        {
            rebuild();
        }

        #region " Event Handlers "

        /// <summary>
        /// Builds a DateTime from the fields, lowering the day to the month's last day when needed
        /// and dropping seconds. For example, day 31 with February 2023 gives 28 February 2023.
        /// </summary>
        protected DateTime getnearestvaliddatetime(int year, int month, int day, int hour, int minute)
        {
            return new DateTime(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)), hour, minute, 0);
        }

        /// <summary>
        /// The selector handlers share one pattern: map the index through the stored minimum, keep
        /// the other fields, rebuild because the lower lists depend on the new value, and raise
        /// ValueChanged with the old value if it changed. Assigning Value already rebuilds through
        /// its callback when the value differs; the direct call covers an unchanged value.
        /// </summary>
        private void p_year_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    DateTime dt = Value; Value = getnearestvaliddatetime(m_minyear + p_year.SelectedIndex, Value.Month, Value.Day, Value.Hour, Value.Minute);
                    rebuild(); if (dt != Value) notifyvaluechanged(dt);
                }));
        }

        /// <summary>
        /// A month change can shorten the day, e.g. moving from 31 March to April gives 30 April.
        /// </summary>
        private void p_month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    DateTime dt = Value; Value = getnearestvaliddatetime(Value.Year, m_minmonth + p_month.SelectedIndex, Value.Day, Value.Hour, Value.Minute);
                    rebuild(); if (dt != Value) notifyvaluechanged(dt);
                }));
        }

        /// <summary>
        /// The day index maps back through m_minday, which is above 1 only in Minimum's month.
        /// </summary>
        private void p_day_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    DateTime dt = Value; Value = getnearestvaliddatetime(Value.Year, Value.Month, m_minday + p_day.SelectedIndex, Value.Hour, Value.Minute);
                    rebuild(); if (dt != Value) notifyvaluechanged(dt);
                }));
        }

        /// <summary>
        /// The hour index maps back through m_minhour, so on Minimum's day index 0 means
        /// Minimum.Hour rather than 0.
        /// </summary>
        private void p_hour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    DateTime dt = Value; Value = getnearestvaliddatetime(Value.Year, Value.Month, Value.Day, m_minhour + p_hour.SelectedIndex, Value.Minute);
                    rebuild(); if (dt != Value) notifyvaluechanged(dt);
                }));
        }

        /// <summary>
        /// The minute index maps back through m_minminute. Seconds are dropped, so the new Value
        /// always has zero seconds.
        /// </summary>
        private void p_minute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    DateTime dt = Value; Value = getnearestvaliddatetime(Value.Year, Value.Month, Value.Day, Value.Hour, m_minminute + p_minute.SelectedIndex);
                    rebuild(); if (dt != Value) notifyvaluechanged(dt);
                }));
        }

        #endregion

    }
}
