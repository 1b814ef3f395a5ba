using System.Xml.Serialization;

namespace EldaRix.UX.Diagrams
{
    public class DiagramLinkViewModel : DiagramElementViewModel
    {
        #region Properties

        /// <summary>
        /// Null when Model is not a DiagramLink.
        /// </summary>
        public DiagramLink LinkModel => Model as DiagramLink;

        /// <summary>
        /// Looked up on the parent node on every read, so it is left out of XML.
        /// </summary>
        [XmlIgnore]
        public DiagramPinViewModel PinA => NodeParent.Pins.Get(pinkey(LinkModel.PinA));

        [XmlIgnore]
        public DiagramPinViewModel PinB => NodeParent.Pins.Get(pinkey(LinkModel.PinB));

        /// <summary>
        /// The parent node lists its own pins under their key and the pins of its child nodes
        /// under the dotted "nodekey.pinkey" (see DiagramNodeViewModel).
        /// </summary>
        private string pinkey(DiagramPin pin) => pin.Parent == LinkModel.Parent ? pin.Key : pin.ParentKey;
        #endregion

        #region Constructors

        public DiagramLinkViewModel(DiagramLink model, DiagramNodeViewModel parent) : base(model, parent)
        {
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public DiagramLinkViewModel()
        {
        }
        #endregion

    }
}
