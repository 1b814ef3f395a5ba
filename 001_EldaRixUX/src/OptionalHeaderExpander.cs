using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EldaRix.UX
{
    /// <summary>An expander which can hide its header.</summary>
	[TemplatePart(Name = "Border", Type = typeof(Border))]
	public class OptionalHeaderExpander : Expander
	{
        /// <summary>Dependency property for whether or not to show the header.</summary>
        public static readonly DependencyProperty ShowHeaderProperty =
            DependencyProperty.Register("ShowHeader", typeof(bool), typeof(OptionalHeaderExpander),
            new UIPropertyMetadata(true)
            );

		#region Fields
        /// <summary>The header border.</summary>
		protected Border m_headerborder;
		#endregion
				
        #region Properties
        /// <summary>Gets or sets whether or not to show the header.</summary>
        [Description("True if the header should be shown."), Category("Appearance")]
        public bool ShowHeader
        {
            // The property only stores the flag; this class shows no code that hides the header
            // from it.
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }
		#endregion
		
		#region Methods
        /// <summary>Processse the OnApplyTemplate event.</summary>
		public override void OnApplyTemplate()
		{
			// The base template must be applied first so that GetTemplateChild can find the parts
			// of the new template.
			base.OnApplyTemplate();
			
			// Null when the template has no Border part or that part is not a Border, so any code
			// using this field must check for null.
			m_headerborder = GetTemplateChild("Border") as Border;
		}
		#endregion
	}
}
