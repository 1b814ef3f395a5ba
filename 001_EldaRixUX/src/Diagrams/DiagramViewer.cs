using EldaRix.UX.ViewModel;
using System.ComponentModel;
using System.Windows.Controls;

namespace EldaRix.UX.Diagrams
{
    /// <summary>
    /// This class represents the top level interface to a tree of diagrams that can
    /// be shown in state charts and also have executable parts, somthing like a 
    /// finite state machine.
    /// </summary>
    /// <remarks>
    /// To use this object add a diagram control that is bound into the ViewModel.
    /// </remarks> 
    public class DiagramViewer : Control, INotifyPropertyChanged
    {
        protected DiagramNodeViewModel m_viewmodel;
        public DiagramNodeViewModel ViewModel 
        { 
            get
            {
                return m_viewmodel;
            }
            protected set
            {
                m_viewmodel = value;
                // This is raised on every set, including when the value is unchanged.
                NotifyPropertyChanged("ViewModel");
            }
        }

        protected DiagramNode m_rootdiagram;
        public DiagramNode RootDiagram
        {
            get
            {
                return m_rootdiagram;
            }
            set
            {
                m_rootdiagram = value;
                // Every assignment of a node, even the same one, builds a new view model with a null
                // second argument, and a null node clears it, so bindings always see a ViewModel change.
                this.ViewModel = m_rootdiagram != null ? new DiagramNodeViewModel(m_rootdiagram, null) : null;

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged( string name )
        {
            if (PropertyChanged != null)
            {
                PropertyChanged( this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
