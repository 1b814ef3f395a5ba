namespace EldaRix.Document.SourceText
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// One data line of a VeldeVo text document: its list of data items, split at the list
    /// delimiter and trimmed, and the line it was read from.
    /// </summary>
    public class VeldeVoDocumentAttribute
    {
        #region Constructors

        public VeldeVoDocumentAttribute(
            LinkedList<string> dataitems,
            int linenumber
            )
        {
            DataItems = dataitems ?? new LinkedList<string>();
            LineNumber = linenumber;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The items of the line in order; a string literal is one item without its delimiters.
        /// </summary>
        public LinkedList<string> DataItems { get; protected set; }

        /// <summary>
        /// The first item (for a script line, the command name), or null when there are no items.
        /// </summary>
        public string FirstDataItem
        {
            get { return DataItems.First != null ? DataItems.First.Value : null; }
        }

        /// <summary>
        /// One-based line number in the source text.
        /// </summary>
        public int LineNumber { get; protected set; }

        /// <summary>
        /// The end-of-line comment of the line, kept only when the reader processes end-of-line
        /// comments; null otherwise.
        /// </summary>
        public string Comment { get; set; }

        #endregion

        #region Superclass Overrides

        /// <summary>
        /// The items joined as they are written: "Sleep, 100".
        /// </summary>
        public override string ToString()
        {
            return String.Join(", ", DataItems);
        }

        #endregion
    }
}
