#region Using directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;

using Microsoft.Win32;

#endregion

namespace EldaRix.UX.TabView
{
    /// <summary>
    /// Represents an individual tab in the tab strip component.
    /// </summary>
    [TemplatePart(Name="PART_closebutton", Type = typeof(Button))]
    [TemplatePart(Name="PART_header", Type=typeof(ContentPresenter))]
    [TemplatePart(Name="PART_border", Type=typeof(Border))]
    public class TabStripItem : HeaderedContentControl
    {
        
        #region Attributes

        /// <summary>
        /// Defines the storage for the <see cref="IsSelected" />
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(TabStripItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defines the storage for the <see cref="IsClosable" />
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsClosableProperty =
            DependencyProperty.Register("IsClosable", typeof(bool), typeof(TabStripItem),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Defines the storage for the <see cref="IsMovable" />
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsMovableProperty =
            DependencyProperty.Register("IsMovable", typeof(bool), typeof(TabStripItem),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Defines the storage for the <see cref="TabStripItemClose" />
        /// event (routed).
        /// </summary>
        public static readonly RoutedEvent TabStripItemCloseEvent =
            EventManager.RegisterRoutedEvent("TabStripItemClose", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(TabStripItem));

        /// <summary>
        /// Defines the storage for the <see cref="TabStripItemSelect" />
        /// event (routed).
        /// </summary>
        public static readonly RoutedEvent TabStripItemSelectEvent =
            EventManager.RegisterRoutedEvent("TabStripItemSelect", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(TabStripItem));

        /// <summary>
        /// Defines the storage for the <see cref="TabStripItemMouseUp" />
        /// event (routed).
        /// </summary>
        public static readonly RoutedEvent TabStripItemMouseUpEvent =
            EventManager.RegisterRoutedEvent("TabStripItemMouseUp", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(TabStripItem));

        /// <summary>
        /// These stay null until a template is applied, and also when the template lacks a part of
        /// that name or type.
        /// </summary>
        protected Button p_closebutton;
        protected ContentPresenter p_headerpresenter;
        protected Border p_outerborder;

        #endregion
        
        #region CLR properties

        /// <summary>
        /// True if this is the currently selected item.
        /// </summary>
        [Category("Content"), Description("True if this is the currently selected item.")]
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            // Bindings, styles and XAML set the dependency property directly without calling this
            // setter, so logic added here would not always run.
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// True if this tab is closable by the user.
        /// </summary>
        [Category("Behaviour"), Description("True if this tab is closable by the user.")]
        public bool IsClosable
        {
            get { return (bool)GetValue(IsClosableProperty); }
            // IsClosable is registered with AffectsMeasure, so changing it starts a new measure
            // pass. IsSelected uses AffectsRender and only triggers a redraw.
            set { SetValue(IsClosableProperty, value); }
        }

        /// <summary>
        /// True if the order of this tab can be changed.
        /// </summary>
        [Category("Behaviour"), Description("True if the order of this tab can be changed.")]
        public bool IsMovable
        {
            get { return (bool)GetValue(IsMovableProperty); }
            // IsMovable has no layout flags, and nothing in this class reads it.
            set { SetValue(IsMovableProperty, value); }
        }

        #endregion

        #region CLR events

        /// <summary>
        /// Occurs when the user clicks on the close button.
        /// </summary>
        public event RoutedEventHandler TabStripItemClose
        {
            add { AddHandler(TabStripItemCloseEvent, value); }
            remove { RemoveHandler(TabStripItemCloseEvent, value); }
        }

        /// <summary>
        /// The event bubbles, so a parent tab strip can handle it for all of its items with one
        /// handler. RaiseEvent sets the source to this item.
        /// </summary>
        protected void RaiseTabStripItemCloseEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(TabStripItemCloseEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// Occurs when the user clicks on the item (header or content area).
        /// </summary>
        public event RoutedEventHandler TabStripItemSelect
        {
            add { AddHandler(TabStripItemSelectEvent, value); }
            remove { RemoveHandler(TabStripItemSelectEvent, value); }
        }

        protected void RaiseTabStripItemSelectEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(TabStripItemSelectEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// Occurs when the user releases the mouse.
        /// </summary>
        public event RoutedEventHandler TabStripItemMouseUp
        {
            add { AddHandler(TabStripItemMouseUpEvent, value); }
            remove { RemoveHandler(TabStripItemMouseUpEvent, value); }
        }

        protected void RaiseTabStripItemMouseUpEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(TabStripItemMouseUpEvent);
            RaiseEvent(args);
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Creates an instance of the <see cref="TabStripItem" />
        /// class.
        /// </summary>
        public TabStripItem() : base()
        {
        }

        /// <summary>
        /// Looks up the named template parts; any of them may be absent, and then its behaviour is
        /// simply not wired up.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            p_closebutton = this.GetTemplateChild("PART_closebutton") as Button;
            p_headerpresenter = this.GetTemplateChild("PART_header") as ContentPresenter;
            p_outerborder = this.GetTemplateChild("PART_border") as Border;
            if (p_closebutton != null)
            {
                p_closebutton.Click += new RoutedEventHandler(p_closebutton_Click);
            }
            if (p_outerborder != null)
            {
                // Selection is reported on mouse-down of any button, not on a full click. The
                // mouse event is not marked handled, so it keeps routing after this.
                p_outerborder.MouseDown += new MouseButtonEventHandler(p_outerborder_MouseDown);
                p_outerborder.MouseUp += new MouseButtonEventHandler(p_outerborder_MouseUp);
            }
        }

        private void p_outerborder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RaiseTabStripItemSelectEvent();
        }

        /// <summary>
        /// Raised for any mouse button released over the border, even when the press began
        /// elsewhere.
        /// </summary>
        private void p_outerborder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            RaiseTabStripItemMouseUpEvent();
        }

        /// <summary>
        /// Raised on every click of the button; IsClosable is not read here, and the item does not
        /// remove itself. Whoever handles the bubbled event decides what closing means.
        /// </summary>
        private void p_closebutton_Click(object sender, RoutedEventArgs e)
        {
            RaiseTabStripItemCloseEvent();
        }

        #endregion
    }
}
