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
        public DiagramPinViewModel PinA => NodeParent.Pins.Get(LinkModel.PinA.ParentKey);

        [XmlIgnore]
        public DiagramPinViewModel PinB => NodeParent.Pins.Get(LinkModel.PinB.ParentKey);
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
