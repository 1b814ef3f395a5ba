/*
 * Shows a recorded data set in a templated control. Load wraps a RecordedDataSet and its style
 * sheet settings in a new RecordedDataSetViewModel and publishes it through ViewModel, raising
 * PropertyChanged so template bindings pick up the replacement. OnApplyTemplate fetches the
 * template's PART_dataview element into m_dataview, independently of Load, so either can happen
 * first.
 */
namespace EldaRix.UX.Logging
{
   using EldaRix.Logging;

   using System;
   using System.Collections.Generic;

   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Markup;
   using System.ComponentModel;

   [TemplatePart(Name = "PART_dataview", Type = typeof(RecordedDataViewChannelView))]
   public class RecordedDataView : Control, INotifyPropertyChanged
   {
      #region Private Visual Objects
      protected RecordedDataViewChannelView m_dataview;
      #endregion

      #region Private Models
      protected RecordedDataSetViewModel m_viewmodel;
      #endregion

      #region Publicly Accessible
      public RecordedDataSetViewModel ViewModel
      {
         get { return m_viewmodel; }
         // Only Load assigns this, because the setter is protected. Each assignment raises
         // PropertyChanged for ViewModel so that bindings read it again.
         protected set 
         { 
            m_viewmodel = value;
            NotifyPropertyChanged("ViewModel");
         }
      }
      #endregion

      #region Construction
      public RecordedDataView()
      {
         this.Loaded += new RoutedEventHandler(RecordedDataView_Loaded);
      }
      #endregion

      #region Event Handling
      private void RecordedDataView_Loaded(object sender, RoutedEventArgs e)
      {
      }
      #endregion

      #region Attach & Load Models
      public bool Load( RecordedDataSet model, RecordedDataSetStyleSheetSettings stylesettings )
      {
         // A null model returns false and leaves the current ViewModel untouched.
         if( model == null )
         {
            return false;
         }
         ViewModel = new RecordedDataSetViewModel(model, stylesettings);
         return true;
      }

      /// <summary>
      /// This overload is the same as the two-argument Load, but it also passes the selected
      /// timelines to the view model.
      /// </summary>
      public bool Load(RecordedDataSet model, RecordedDataSetStyleSheetSettings stylesettings, LinkedList<RecordedTimeline> selectedtimelines)
      {
         if( model == null )
         {
            return false;
         }
         ViewModel = new RecordedDataSetViewModel(model, stylesettings, selectedtimelines);         
         return true;
      }
      #endregion

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         // The as cast yields null when the template has no PART_dataview or that part has another
         // type, so m_dataview may be null.
         m_dataview = GetTemplateChild("PART_dataview") as RecordedDataViewChannelView;
      }


      #region INotifyPropertyChanged Members
      public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
      protected void NotifyPropertyChanged(string name)
      {
         // Raising is skipped when nothing has subscribed.
         if (PropertyChanged != null)
         {
            this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
         }
      }
      #endregion
   }
}
