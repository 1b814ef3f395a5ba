#define LOG
using EldaRix.Collections;
using EldaRix.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EldaRix.UX.Diagrams
{
    /// <summary>
    /// View model for one pin; it tracks the links that end on it.
    /// </summary>
    public class DiagramPinViewModel : DiagramElementViewModel
    {
        #region - properties -
        
        /// <summary>
        /// Indicates the position on the pin on x-axis, in the coordinates of its parent node.
        /// </summary>
        public ViewModelProperty<double> X { get; protected set; }

        /// <summary>
        /// Indicates the position of the pin on the y-axis, in the coordinates of its parent node.
        /// </summary>
        public ViewModelProperty<double> Y { get; protected set; }

        /// <summary>
        /// Collection of links that are attached to th pin view model.
        /// </summary>
        public LinkedList<DiagramLinkViewModel> Links { get; protected set; }

        public bool IsLinked
        {
            get
            {
                // True once at least one link has been added through AddLink.
                return Links.Count > 0;
            }
        }

        #endregion

        #region - constructor -
        public DiagramPinViewModel(DiagramPin model, DiagramNodeViewModel parent) : base(model,parent)
        {
            make();
        }

        /// <summary>
        /// Pins from child nodes get an override key, set after make() to replace the model key
        /// copied in the base constructor. An empty key throws.
        /// </summary>
        public DiagramPinViewModel(string key, DiagramPin model, DiagramNodeViewModel parent) : base(model,parent)
        {
            if (String.IsNullOrEmpty(key))
                throw new Exception("DiagramPinViewModel() - Override key is invalid.");
            make();
            Key = key;
        }

        /// <summary>
        /// Leaves Links null, so IsLinked would throw on this instance.
        /// </summary>
        public DiagramPinViewModel()
        {
        }

        protected void make()
        {
            
            X = AddProperty<double>(() => X);
            Y = AddProperty<double>(() => Y);
            Links = new LinkedList<DiagramLinkViewModel>();
        }
        #endregion

        #region - properties -
        public DiagramPin PinModel
        {
            get
            {
                return Model as DiagramPin;
            }
        }
        #endregion

        /// <summary>
        /// Ignores null, duplicate and unrelated links, so each link appears at most once and only
        /// on its own end pins.
        /// </summary>
        public void AddLink(DiagramLinkViewModel link)
        {
            if (link == null)
                return;
            if (Links.Contains(link))
                return;
            if ((link.PinA != this) && (link.PinB != this))
                return;
            Links.AddLast(link);
        }

    }
}
