#define LOG
using EldaRix.Collections;
using EldaRix.ViewModel;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace EldaRix.UX.Diagrams
{
    /// <summary>
    /// Base class for all diagram related view model classes.
    /// </summary>
    public abstract class DiagramElementViewModel : ViewModelBase, IStringKeyedObject
    {
        #region - member data -
        [XmlIgnore]
        protected string m_key;
        #endregion

        #region - properties -
        public event IStringKeyedObjectKeyChangeHandler KeyChanged;

        [XmlAttribute("key")]
        public string Key
        {
            get { return m_key; }
            // KeyChanged gets the old key only when the value really changes, so a keyed
            // collection can re-index the object; setting the same key again raises nothing.
            set { string oldkey = m_key; m_key = value; if ((oldkey != m_key) && (KeyChanged != null)) KeyChanged(oldkey); }
        }

        /// <summary>
        /// Pimpl pattern concrete "Model" element for each view model.
        /// </summary>
        public DiagramElement Model { get; protected set; }

        /// <summary>
        /// Root of the entire network of nodes and view models.
        /// </summary>
        public DiagramNodeViewModel Root { get; protected set; }

        /// <summary>
        /// Encapsulated element of diagram node that hosts this view model.
        /// </summary>
        public DiagramNodeViewModel NodeParent
        {
            // Null for the root, or whenever Parent is not a DiagramNodeViewModel.
            get
            {
                return Parent as DiagramNodeViewModel;
            }
        }

        public ViewModelProperty<double> X1 { get;protected set; }
        public ViewModelProperty<double> Y1 { get; protected set; }
        public ViewModelProperty<double> X2 { get; protected set; }
        public ViewModelProperty<double> Y2 { get; protected set; }

        /// <summary>
        /// Flag that indicates whether an item is currnenetly selected or not.
        /// When true, is assumed the item will be shown in the selected state.
        /// </summary>
        public ViewModelProperty<bool> IsSelected { get; protected set; }

        /// <summary>
        /// Flag that indicates if an item is currnenetly highlighted or not.
        /// When true, is assumed the item will be shown in a highlighted state.
        /// </summary>
        public ViewModelProperty<bool> IsHighlighted { get; protected set; }

        #endregion

        #region - constructor -     
        /// <summary>
        /// Parameterless constructor leaves Model, Key, Root and the coordinate properties unset.
        /// </summary>
        public DiagramElementViewModel()
        {
        }

        /// <summary>
        /// A null model throws. The key is copied from the model once, so later model key changes
        /// are not mirrored. With a null parent, Root stays null, including for the top node.
        /// </summary>
        public DiagramElementViewModel(DiagramElement model, DiagramNodeViewModel parent)
        {
            if (model == null)
                throw new System.Exception("DiagramElementViewModel() - with null model.");
            Model = model;
            Key = model.Key;
            // Root is inherited from the parent, so it is only as correct as the parent's Root.
            Parent = parent;
            if (Parent != null)
                Root = parent.Root;
        }

        #endregion

    }
}
