namespace EldaRix.Document.SourceText
{
    #region Using Directives

    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// A block of a VeldeVo text document: the key of its closed block delimiters and its data
    /// lines in file order. Lines outside any block belong to an element with an empty key.
    /// </summary>
    public class VeldeVoDocumentElement
    {
        #region Constructors

        public VeldeVoDocumentElement(
            string key
            )
        {
            Key = key;
            Attributes = new LinkedList<VeldeVoDocumentAttribute>();
        }

        #endregion

        #region Properties

        public string Key { get; protected set; }

        public LinkedList<VeldeVoDocumentAttribute> Attributes { get; protected set; }

        #endregion
    }
}
