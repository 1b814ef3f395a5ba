using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using EldaRix.Collections;
using EldaRix.UX.ViewModel;

namespace EldaRix.UX.Diagrams
{
    /// <summary>
    /// A single item in the diagram surface.  Each item has a view model and
    /// visual state.  When the visual state changes the item changes visual
    /// state to match.  
    /// </summary>
    public class DiagramItem : ContentControl, IStringKeyedObject
    {
        /// <summary>
        /// Identify whether the item is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            // A different value runs StateChanged, which calls UpdateVisualState. WPF skips the
            // callback when the value does not change.
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Identify whether the item is highlighted.
        /// </summary>
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        /// <summary>
        /// Update the visual state when the properties change.
        /// </summary>
        /// <param name="dobj">The dependent object.</param>
        /// <param name="e">The event arguments.</param>
        protected static void StateChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            (dobj as DiagramItem).UpdateVisualState();
        }

        /// <summary>
        /// Update the visual state according to the properties for whether
        /// the item is selected or highlighted.  
        /// </summary>
        public void UpdateVisualState()
        {
        }

        /// <summary>
        /// The unique string key that is used to identify and link states.
        /// </summary>
        [XmlAttribute("key")]
        public string Key 
        {
            get
            {
                // This is null until a key is assigned.
                return m_key;
            }
            set
            {
                // The old key is captured before it is overwritten because KeyChanged reports it.
                string oldkey = m_key;  
                m_key = value;
                // Strings compare by value, so assigning an equal key raises nothing. Handlers get
                // the old key and can read the new one from Key, which is already stored.
                if ( (oldkey != m_key) && (KeyChanged != null) ) 
                {
                    KeyChanged( oldkey ); 
                }

            }
        }

        /// <summary>
        /// Event that is raised when the key changes.
        /// </summary>
        public event IStringKeyedObjectKeyChangeHandler KeyChanged; 
        
        /// <summary>
        /// The view model for the element being shown. 
        /// </summary>
        public DiagramElementViewModel ViewModel 
        {
            get;
            set;
        }

        /// <summary>
        /// Set or determine which host (their may be multiple) the item is
        /// using.
        /// </summary>
        public DiagramItemsControl Host 
        {
            get;
            // Outside subclasses, Host can only be set through the constructor.
            protected set;
        }

        public DiagramItem()
        {

        }

        public DiagramItem(DiagramItemsControl host)
        {
            if ( host == null )
            {
                // A host is required here. The parameterless constructor leaves Host null.
                throw new Exception("DiagramItem() - must supply host.");
            }

            Host = host;
        }

        // Using a DependencyProperty as the backing store for IsSelected.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(DiagramItem), new UIPropertyMetadata(false,new PropertyChangedCallback(StateChanged)));

        // Using a DependencyProperty as the backing store for IsHighlighted.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(DiagramItem), new UIPropertyMetadata(false,new PropertyChangedCallback(StateChanged)));


        /// <summary>
        /// The key is serialized through the Key property as the "key" attribute, not through this
        /// field.
        /// </summary>
        [XmlIgnore]
        protected string m_key; 

    }

}
