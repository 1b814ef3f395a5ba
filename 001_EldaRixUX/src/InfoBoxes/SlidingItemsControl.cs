/*
 * Hosts items in a template whose PART_itemspanel ItemsPresenter should produce a
 * SlidingItemsPanel as its first visual child, and passes Start and Stop through to that panel.
 * The panel exists only once the presenter has loaded, so m_started records the last requested
 * state and the presenter's Loaded handler replays Start if it was asked for earlier. Left button
 * presses seen in the preview phase set IsPressed, which clears again on release or when the mouse
 * leaves the control.
 */
using EldaRix.UX;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EldaRix.UX.InfoBoxes
{
    [TemplatePart(Name = "PART_itemspanel", Type = typeof(ItemsPresenter))]
    [TemplatePart(Name = "PART_sliderpanel", Type = typeof(SlidingItemsControl))]
    public class SlidingItemsControl : ItemsControl
    {
        /// <summary>
        /// Null until the items presenter loads, and stays null if its first visual child is not a
        /// SlidingItemsPanel; Start and Stop check for that.
        /// </summary>
        protected SlidingItemsPanel p_sliderpanel;
        protected ItemsPresenter p_itemspanel;

        /// <summary>
        /// Requested running state, kept even while p_sliderpanel is null so the Loaded handler can
        /// start the panel later.
        /// </summary>
        protected bool m_started;

        [Category("Appearance")]
        [Description("Direction of scrolling for content.")]
        public SlidingItemsPanelDirection Direction
        {
            get { return (SlidingItemsPanelDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        [Category("Appearance")]
        [Description("The scrolling speed in pixels per second.")]
        public double ScrollSpeed
        {
            get { return (double)GetValue(ScrollSpeedProperty); }
            set { SetValue(ScrollSpeedProperty, value); }
        }

        [Category("Appearance")]
        [Description("If true, animation starts as soon as the control is loaded.")]
        public bool AutoStart
        {
            get { return (bool)GetValue(AutoStartProperty); }
            set { SetValue(AutoStartProperty, value); }
        }

        [Category("Appearance")]
        [Description("Radius of the corners for the surrounding border.")]
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        public SlidingItemsControl()
            : base()
        {
            // Preview events tunnel down from the root, so this control sees the button change
            // before its item content can mark the event handled.
            PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SlidingItemsControl_PreviewMouseLeftButtonDown);
            PreviewMouseLeftButtonUp += new MouseButtonEventHandler(SlidingItemsControl_PreviewMouseLeftButtonUp);
            MouseLeave += new MouseEventHandler(SlidingItemsControl_MouseLeave);
        }

        void SlidingItemsControl_MouseLeave(object sender, MouseEventArgs e)
        {
            IsPressed = false;
        }

        void SlidingItemsControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsPressed = false;
        }

        void SlidingItemsControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsPressed = true;
        }

        public override void OnApplyTemplate()
        {
            // get the template parts
            p_itemspanel = GetTemplateChild("PART_itemspanel") as ItemsPresenter;
            // Without this part no Loaded handler is attached, so the panel is never found and
            // Start and Stop only change m_started.
            if (p_itemspanel != null)
            {
                p_itemspanel.Loaded += new RoutedEventHandler(p_itemspanel_Loaded);
            }
            base.OnApplyTemplate();
        }

        void p_itemspanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded of the presenter, so the panel reference is refreshed and a
            // requested animation restarts each time the presenter loads again.
            p_sliderpanel = VisualTreeHelper.GetChild(p_itemspanel, 0) as SlidingItemsPanel;
            // start immediately
            if (m_started)
                Start();
        }

        /// <summary>
        /// Can be called before the template has loaded: then only m_started changes, and
        /// p_itemspanel_Loaded starts the panel once it is found.
        /// </summary>
        public void Start()
        {
            if (p_sliderpanel != null)
                p_sliderpanel.Start();
            m_started = true;
        }

        public void Stop()
        {
            if (p_sliderpanel != null)
                p_sliderpanel.Stop();
            m_started = false;
        }

        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(SlidingItemsPanelDirection), typeof(SlidingItemsControl), new FrameworkPropertyMetadata(SlidingItemsPanelDirection.Left,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Default of 400 pixels per second, the same as the panel's own ScrollSpeed default.
        /// </summary>
        public static readonly DependencyProperty ScrollSpeedProperty = DependencyProperty.Register("ScrollSpeed", typeof(double), typeof(SlidingItemsControl), new FrameworkPropertyMetadata(400d,
                                                                                                                                                                                                FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AutoStartProperty = DependencyProperty.Register("AutoStart", typeof(bool), typeof(SlidingItemsControl), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(SlidingItemsControl), new FrameworkPropertyMetadata(new CornerRadius(0)));

        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(SlidingItemsControl), new UIPropertyMetadata(false));

    }
}
