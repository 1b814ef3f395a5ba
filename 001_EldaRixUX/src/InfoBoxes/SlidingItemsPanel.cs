/*
 * Shows its children one at a time in a clipped box, sliding each one out while the next slides
 * in, then loops back to the first. Start builds a key-frame animation of ScrollFactor that holds
 * each child for its HoldTime, then eases the value forward by one child's share of 100.
 * ScrollFactorChanged turns each new ScrollFactor into RenderTransforms that place the outgoing
 * and incoming children and move all others out of view. ArrangeOverride puts child 0 inside the
 * panel and every other child one panel-length away on the side it enters from, and the transforms
 * are computed against that layout. Changes to direction, alignment, speed or the child list
 * restart a running animation through resumeanimation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using System.Windows.Media.Animation;
using System.Windows.Media;

namespace EldaRix.UX.InfoBoxes
{
    public class SlidingItemsPanel : Panel
    {
        /// <summary>
        /// True after a Start that built an animation. Stop, and a Start with fewer than two
        /// children, leave it false, and resumeanimation restarts only when it is true.
        /// </summary>
        protected bool m_isrunning;

        [Category("Appearance")]
        [Description("Direction of scrolling for content.")]
        public SlidingItemsPanelDirection Direction
        {
            get { return (SlidingItemsPanelDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        [Category("Appearance")]
        [Description("The Horizontal alignment for content.")]
        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        [Category("Appearance")]
        [Description("The Vertical alignment for content.")]
        public VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }

        [Category("Appearance")]
        [Description("The current scroll offset for the scroll direction.")]
        public double ScrollFactor
        {
            get { return (double)GetValue(ScrollFactorProperty); }
            set { SetValue(ScrollFactorProperty, value); }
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


        /// <summary>
        /// HoldTime is an attached property that Start reads from each child, giving how long that
        /// child stays still before sliding; it defaults to three seconds.
        /// </summary>
        public static TimeSpan GetHoldTime(DependencyObject obj)
        {
            return (TimeSpan)obj.GetValue(HoldTimeProperty);
        }

        public static void SetHoldTime(DependencyObject obj, TimeSpan value)
        {
            obj.SetValue(HoldTimeProperty, value);
        }

        protected static void ScrollFactorChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SlidingItemsPanel sip = dobj as SlidingItemsPanel;
            if (sip == null) return;
            if(sip.InternalChildren.Count < 1) return;
            // determine which elements need to be swapped
            double val = (Math.Abs(sip.ScrollFactor % 100))/100 * sip.InternalChildren.Count;
            int firstindex = (int)Math.Floor(val);
            int secondindex = firstindex + 1;
            // After the last child, the incoming one wraps to child 0.
            if (secondindex >= sip.InternalChildren.Count)
                secondindex = 0;
            // Moving by the full width and height puts an unused child outside the clipped area in
            // both directions.
            TranslateTransform hide = new TranslateTransform(sip.ActualWidth,sip.ActualHeight);
            double ratio = val - firstindex;	// this gives us the ratio to move the first element by
            TranslateTransform normal;
            TranslateTransform offset;
            TranslateTransform offsetclose;
            TranslateTransform offsetopen;
            // For the default Left direction with ratio 0.5 and width W, normal moves by -0.5W,
            // offsetopen by -1.5W and offsetclose by +0.5W. Child 1, arranged at +W, shows at
            // -0.5W, half gone to the left. Child 2, whose offset equals normal, shows at +0.5W,
            // half arrived from the right.
            switch(sip.Direction)
            {
                case SlidingItemsPanelDirection.Down:
                    normal = new TranslateTransform(0,ratio * sip.ActualHeight);
                    offsetopen = new TranslateTransform(0,normal.Y + sip.ActualHeight);
                    offsetclose = new TranslateTransform(0,normal.Y - sip.ActualHeight);
                    break;
                case SlidingItemsPanelDirection.Up:
                    normal = new TranslateTransform(0,-1 * ratio * sip.ActualHeight);
                    offsetopen = new TranslateTransform(0,normal.Y - sip.ActualHeight);
                    offsetclose = new TranslateTransform(0,normal.Y + sip.ActualHeight);
                    break;
                case SlidingItemsPanelDirection.Right:
                    normal = new TranslateTransform(ratio * sip.ActualWidth,0);
                    offsetopen = new TranslateTransform(normal.X + sip.ActualWidth,0);
                    offsetclose = new TranslateTransform(normal.X - sip.ActualWidth,0);
                    break;
                default:
                    normal = new TranslateTransform(-1 * ratio * sip.ActualWidth,0);
                    offsetopen = new TranslateTransform(normal.X - sip.ActualWidth,0);
                    offsetclose = new TranslateTransform(normal.X + sip.ActualWidth,0);
                    break;
            }
            offset = normal;
            for (int i = 0; i < sip.InternalChildren.Count; i++)
            {
                if (sip.InternalChildren[i] != null)
                {
                    if (i == secondindex || i == firstindex)
                    {
                        
                        // Child 0 is arranged inside the panel rather than one length away, so it
                        // needs its own transforms. offsetclose brings it in from the entry side
                        // when it follows the last child, and normal slides it out in place when
                        // it leads.
                        if (i == secondindex)
                        {
                            sip.InternalChildren[i].RenderTransform = (i == 0 ? offsetclose : offset);
                        }
                        else
                        {
                            sip.InternalChildren[i].RenderTransform = (i == 0 ? normal : offsetopen);
                        }
                    }
                    else
                    {
                        sip.InternalChildren[i].RenderTransform = hide;
                    }
                }
            }
        }

        protected static void KeyAnimationPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SlidingItemsPanel sip = dobj as SlidingItemsPanel;
            if (sip == null) return;
            sip.resumeanimation();
        }

        // intended to work a list of items inside a single column (vertical scrolling) or in a single row (horizontal scrolling)
        // when the contents are scrolling they replicate on the opposing end to make a seamless loop
        public SlidingItemsPanel()
            : base()
        {
            ClipToBounds = true;
            m_isrunning = false;
            Loaded += new RoutedEventHandler(SlidingItemsPanel_Loaded);
        }

        void SlidingItemsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (AutoStart)
                Start();
        }


        public void Start()
        {
            Stop();
            // Fewer than two children means nothing to slide; the panel stays stopped with
            // ScrollFactor at its base value.
            if (InternalChildren.Count < 2)
                return;
            double sen = (double)InternalChildren.Count;
            // Each child owns an equal share of the 0 to 100 range that ScrollFactorChanged maps
            // back to child indices.
            double max = 100d / sen;
            // get the speed right
            TimeSpan anim;
            // A zero speed is replaced by 1 so the division below cannot divide by zero. The slide
            // time is one panel length at this speed, read from the current ActualWidth or
            // ActualHeight: 400 pixels at 400 per second gives one second.
            double speed = ScrollSpeed == 0 ? 1 : ScrollSpeed;
            if (Direction == SlidingItemsPanelDirection.Left || Direction == SlidingItemsPanelDirection.Right)
            {
                anim = TimeSpan.FromSeconds(ActualWidth / speed);
            }
            else
            {
                anim = TimeSpan.FromSeconds(ActualHeight / speed);
            }

            DoubleAnimationUsingKeyFrames da = new DoubleAnimationUsingKeyFrames();
            // The spline makes each slide ease in and out instead of moving at a constant rate.
            KeySpline ks = new KeySpline(0.345, 0, 0, 1);
            da.RepeatBehavior = RepeatBehavior.Forever;
            TimeSpan tspan = TimeSpan.FromSeconds(0);
            double val = 0;
            {
                // Example with three children, default three-second holds and one-second slides:
                // keys are 0 at 0s and 3s, 33.3 at 4s and 7s, 66.7 at 8s and 11s, and 100 at 12s.
                // Since 100 maps to child 0 again, repeating forever from 0 continues without a
                // jump.
                for (int i = 0; i < InternalChildren.Count; i++)
                {
                    if (InternalChildren[i] != null)
                    {

                        // The discrete key at the start of the hold pins the value, and the second
                        // key at the end of the hold keeps it there until the following spline key
                        // begins moving it.
                        da.KeyFrames.Add(new DiscreteDoubleKeyFrame(val, KeyTime.FromTimeSpan(tspan)));
                        tspan = tspan.Add(InfoBoxes.SlidingItemsPanel.GetHoldTime(InternalChildren[i]));
                        da.KeyFrames.Add(new DiscreteDoubleKeyFrame(val, KeyTime.FromTimeSpan(tspan)));
                        tspan = tspan.Add(anim);
                        val += max;
                        // at this stage we will add a translation animation
                        SplineDoubleKeyFrame nkf = new SplineDoubleKeyFrame(val, KeyTime.FromTimeSpan(tspan), ks);
                        da.KeyFrames.Add(nkf);
                    }
                }
            }
            // begin the animation
            BeginAnimation(ScrollFactorProperty, da,HandoffBehavior.SnapshotAndReplace);
            m_isrunning = true;
        }

        public void Stop()
        {
            suspendanimation();
            m_isrunning = false;
        }

        protected void suspendanimation()
        {
            // Passing null removes the ScrollFactor animation, so the property falls back to its
            // base value, and the children are laid out again for that value if it differs.
            BeginAnimation(ScrollFactorProperty, null);
        }

        protected void resumeanimation()
        {
            if(m_isrunning)
                Start();
        }

        /// <summary>
        /// The desired size is the largest child width and the largest child height, since the
        /// panel shows one child at rest.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = new Size();
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement element = InternalChildren[i];
                // measure the element at its bare minimum
                element.Measure(constraint);
                size.Width = Math.Max(size.Width, element.DesiredSize.Width);
                size.Height = Math.Max(size.Height, element.DesiredSize.Height);
            }
            return size;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Rect rect = new Rect(0,0,arrangeBounds.Width,arrangeBounds.Height);
            Rect rect2;
            // rect2 is the panel rectangle shifted one full width or height toward the side
            // children enter from: right for Left, left for Right, above for Down and below for
            // Up.
            switch (Direction)
            {
                case SlidingItemsPanelDirection.Down:
                    rect2 = Rect.Offset(rect, 0, (-1 * arrangeBounds.Height));
                    break;
                case SlidingItemsPanelDirection.Up:
                    rect2 = Rect.Offset(rect, 0, arrangeBounds.Height);
                    break;
                case SlidingItemsPanelDirection.Right:
                    rect2 = Rect.Offset(rect, (-1 * arrangeBounds.Width), 0);
                    break;
                default:
                    rect2 = Rect.Offset(rect, arrangeBounds.Width, 0);
                    break;
            }

            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement element = InternalChildren[i];
                // Only child 0 is placed inside the visible area; all others wait at rect2 until
                // their transform pulls them in.
                if (i == 0)
                {
                    // the first element takes into account 
                    arrangeinbounds(rect, element);
                }
                else
                {
                    arrangeinbounds(rect2, element);
                }
            }



            return arrangeBounds;
        }

        protected void arrangeinbounds(Rect bounds, UIElement ui)
        {
            double left = 0;
            double top = 0;
            double width = 0;
            double height = 0;
            // Example for Center: bounds starting at 400 with width 400 and a child 100 wide give
            // left = 400 + 200 - 50 = 550. Stretch ignores the desired size and fills the bounds.
            switch (HorizontalContentAlignment)
            {
                case HorizontalAlignment.Left:
                    left = bounds.Left;
                    width = ui.DesiredSize.Width;

                    break;
                case HorizontalAlignment.Center:
                    left = bounds.Left + bounds.Width / 2d - ui.DesiredSize.Width / 2d;
                    width = ui.DesiredSize.Width;
                    break;
                case HorizontalAlignment.Right:
                    left = bounds.Right - ui.DesiredSize.Width;
                    width = ui.DesiredSize.Width;
                    break;
                case HorizontalAlignment.Stretch:
                    left = bounds.Left;
                    width = bounds.Width;
                    break;
            }
            switch (VerticalContentAlignment)
            {
                case VerticalAlignment.Top:
                    top = bounds.Top;
                    height = ui.DesiredSize.Height;
                    break;
                case VerticalAlignment.Center:
                    top = bounds.Top + bounds.Height / 2d - ui.DesiredSize.Height / 2d;
                    height = ui.DesiredSize.Height;
                    break;
                case VerticalAlignment.Bottom:
                    top = bounds.Bottom - ui.DesiredSize.Height;
                    height = ui.DesiredSize.Height;
                    break;
                case VerticalAlignment.Stretch:
                    top = bounds.Top;
                    height = bounds.Height;
                    break;
            }
            Rect overallrect = new Rect(left, top, width, height);
            ui.Arrange(overallrect);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            // A running animation is rebuilt so that its key frames match the new child count; a
            // stopped panel is left alone.
            resumeanimation();
             
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }
        
        /// <summary>
        /// Changing this property restarts the animation if it is running, as do both content
        /// alignments and ScrollSpeed.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(SlidingItemsPanelDirection), typeof(SlidingItemsPanel), new FrameworkPropertyMetadata(SlidingItemsPanelDirection.Left,
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(KeyAnimationPropertyChanged)));

        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(SlidingItemsPanel), new FrameworkPropertyMetadata(HorizontalAlignment.Center,
                                                                                                                                                                                                                            FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(KeyAnimationPropertyChanged)));

        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(SlidingItemsPanel), new FrameworkPropertyMetadata(VerticalAlignment.Center,
                                                                                                                                                                                                                        FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(KeyAnimationPropertyChanged)));

        /// <summary>
        /// Animated by Start; every change in its effective value repositions the children through
        /// ScrollFactorChanged.
        /// </summary>
        public static readonly DependencyProperty ScrollFactorProperty = DependencyProperty.Register("ScrollFactor", typeof(Double), typeof(SlidingItemsPanel), new FrameworkPropertyMetadata(0d,
                                                                                                                                                                                                        FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ScrollFactorChanged)));

        public static readonly DependencyProperty ScrollSpeedProperty = DependencyProperty.Register("ScrollSpeed", typeof(double), typeof(SlidingItemsPanel), new FrameworkPropertyMetadata(400d,
                                                                                                                                                                                                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(KeyAnimationPropertyChanged)));

        public static readonly DependencyProperty AutoStartProperty = DependencyProperty.Register("AutoStart", typeof(bool), typeof(SlidingItemsPanel), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty HoldTimeProperty = DependencyProperty.RegisterAttached("HoldTime", typeof(TimeSpan), typeof(SlidingItemsPanel), new UIPropertyMetadata(TimeSpan.FromSeconds(3)));

    }
}
