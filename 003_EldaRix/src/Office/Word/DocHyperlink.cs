using System;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;

namespace EldaRix.Office.Word
{
	/// <summary>
	/// Represents a reference to a HTML link in a MS Word document.
	/// </summary>
    public class DocHyperlink
    {
		/// <summary>
		/// The local Id of this link.
		/// </summary>
        public readonly String Id;
		/// <summary>
		/// The intended URL of this link.
		/// </summary>
        public readonly String Url;
		/// <summary>
		/// The original <see cref="Hyperlink"/> of this link.
		/// </summary>
        internal readonly Hyperlink Source;


		/// <summary>
		/// Creates a new hyperlink from the specified <see cref="Hyperlink"/>.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="relationship"></param>
        public DocHyperlink(Hyperlink source, HyperlinkRelationship relationship)
        {
            if (source == null)
            {
                throw new ArgumentNullException("Must supply source");
            }
            Source = source;
            // Id is the relationship id copied from the Hyperlink element, used to look up its
            // target.
            Id = source.Id;
            // Relationship is dereferenced without a check, so a null relationship throws
            // NullReferenceException; unescaping turns "%20" into a space.
            Url = Uri.UnescapeDataString(relationship.Uri.IsAbsoluteUri ? relationship.Uri.AbsoluteUri : relationship.Uri.OriginalString);
        }
    }
}
