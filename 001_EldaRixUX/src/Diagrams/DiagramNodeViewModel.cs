/*
 * Builds a view-model tree that mirrors a DiagramNode. Construction recurses through child nodes,
 * makes pin view models for this node's pins and for its child nodes' pins, and registers each
 * link view model on both of its pin view models. Last, it sorts the linked pins into one list per
 * edge. Each view model made here also goes into the inherited Children collection.
 */
#define LOG
using EldaRix.Collections;
using System.Linq.Expressions;

namespace EldaRix.UX.Diagrams
{
    public class DiagramNodeViewModel : DiagramElementViewModel
    {
        #region - properties -
        
        public KeyedList<DiagramNodeViewModel> Nodes { get; protected set; }
        public KeyedList<DiagramLinkViewModel> Links { get; protected set; }
        public KeyedList<DiagramPinViewModel> Pins { get; protected set; }
        public KeyedList<DiagramPinViewModel> LeftLinkedPins { get; protected set; }
        public KeyedList<DiagramPinViewModel> TopLinkedPins { get; protected set; }
        public KeyedList<DiagramPinViewModel> RightLinkedPins { get; protected set; }
        public KeyedList<DiagramPinViewModel> BottomLinkedPins { get; protected set; }

        #endregion

        #region - constructor -

        public DiagramNodeViewModel()
        {
        }

        public DiagramNodeViewModel(DiagramNode model, DiagramNodeViewModel parent) : base(model,parent)
        {
            make();
        }

        /// <summary>
        /// Only the model constructor calls make; the parameterless one leaves all lists null.
        /// </summary>
        protected void make()
        {
            Nodes = new KeyedList<DiagramNodeViewModel>();
            Links = new KeyedList<DiagramLinkViewModel>();
            Pins = new KeyedList<DiagramPinViewModel>();
            LeftLinkedPins = new KeyedList<DiagramPinViewModel>();
            TopLinkedPins = new KeyedList<DiagramPinViewModel>();
            RightLinkedPins = new KeyedList<DiagramPinViewModel>();
            BottomLinkedPins = new KeyedList<DiagramPinViewModel>();
            foreach (DiagramNode node in NodeModel.Nodes)
            {
                // The child constructor runs its own make, so the whole subtree is built before
                // this node's pins.
                var child = new DiagramNodeViewModel(node, this);
                Children.Add(child);
                Nodes.Add(child);
            }

            foreach (DiagramPin pin in NodeModel.Pins)
            {
                var child = new DiagramPinViewModel(pin, this);
                Children.Add(child);
                Pins.Add(child);
            }

            foreach (DiagramNode node in NodeModel.Nodes)
            {
                foreach (DiagramPin pin in node.Pins)
                {
                    // A child node's pin gets a second view model at this level, keyed by
                    // ParentKey, e.g. "n1.p1" for pin "p1" of node "n1", so it cannot clash with
                    // this node's own pin keys. The child node's view model holds its own one,
                    // keyed "p1".
                    var child = new DiagramPinViewModel(pin.ParentKey, pin, this);
                    Children.Add(child);
                    Pins.Add(child);
                }
            }

            foreach (DiagramLink link in NodeModel.Links)
            {
                var child = new DiagramLinkViewModel(link, this);
                Children.Add(child);
                // AddLink ignores duplicates and links that do not name that pin; once it adds the
                // link, the pin reports IsLinked.
                child.PinA.AddLink(child);
                child.PinB.AddLink(child);
                Links.Add(child);
            }

            // Runs after all links are added so that IsLinked is final. NodeParent is this node
            // for every pin here, including the prefixed child-node pins. A CurrentEdge of None,
            // or any value other than the four single edges, puts the pin in no list.
            foreach (DiagramPinViewModel pin in Pins)
            {
                if (!pin.IsLinked)
                    continue;
                switch (pin.PinModel.CurrentEdge)
                {
                    case DiagramEdge.Left:
                        pin.NodeParent.LeftLinkedPins.Add(pin);
                        break;
                    case DiagramEdge.Top:
                        pin.NodeParent.TopLinkedPins.Add(pin);
                        break;
                    case DiagramEdge.Right:
                        pin.NodeParent.RightLinkedPins.Add(pin);
                        break;
                    case DiagramEdge.Bottom:
                        pin.NodeParent.BottomLinkedPins.Add(pin);
                        break;
                }
            }
        }
        #endregion

        #region - properties -
        public DiagramNode NodeModel
        {
            get
            {
                return Model as DiagramNode; 
            }
        }
        #endregion

        /// <summary>
        /// Same one-level lookup as DiagramNode.GetNode.
        /// </summary>
        public DiagramNodeViewModel GetNode(string key)
        {
            if (Key == key)
                return this;
            return Nodes.Get(key);
        }
    }

}
