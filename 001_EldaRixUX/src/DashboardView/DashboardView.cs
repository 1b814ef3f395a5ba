namespace EldaRix.UX.DashboardView
{
    using EldaRix.VirtualECUManagement;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Xml.Serialization;

    [TemplatePart(Name = "PART_view", Type = typeof(Dashboard))]
    public class DashboardView : Control, INotifyPropertyChanged
    {
        protected DashboardViewModel m_viewmodel;

        protected Dashboard m_dashboard;

        public DashboardViewModel ViewModel
        {
            get
            {
                return this.m_viewmodel;
            }
            protected set
            {
                this.m_viewmodel = value;
                if (this.m_dashboard != null)
                {
                    this.m_dashboard.ViewModel = value;
                }
                this.NotifyPropertyChanged("ViewModel");
            }
        }

        public bool Load(DashboardModel model, IVirtualECUServer dataserver)
        {
            // A null model returns false and keeps the current view model.
            if (model == null)
            {
                return false;
            }

            this.ViewModel = new DashboardViewModel(model, dataserver);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            // Null when nothing has subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The part is looked up by name; if the template lacks PART_view or it is not a
            // Dashboard, nothing is handed over. The dashboard gets whatever was loaded when the
            // template was applied, and the ViewModel setter hands over any later view model.
            this.m_dashboard = this.GetTemplateChild("PART_view") as Dashboard;

            if (this.m_dashboard != null)
            {
                this.m_dashboard.ViewModel = this.m_viewmodel;
            }
        }
    }
}
