/*
 * Holds one token from a text document: its text, the line it came from, and whether it was
 * quoted. Content stays writable so that the reader can extend a literal token as more text
 * arrives.
 */
namespace EldaRix.TextFile.Annotated
{
    /// <summary>
    /// Summary description for AnnotatedDocumentToken.
    /// </summary>
    public class AnnotatedDocumentToken
    {
        public readonly int LineNumber;
        public readonly bool IsLiteral;
        public string Content;

        #region constructors

        public AnnotatedDocumentToken(string content, int linenumber)
        {
            Content = content;
            LineNumber = linenumber;
            IsLiteral = false;
        }

        /// <summary>
        /// Marks the token as a literal; AnnotatedDocument.Read uses it for quoted text, starting
        /// with empty content.
        /// </summary>
        public AnnotatedDocumentToken(string content, bool literal, int linenumber)
        {
            Content = content;
            LineNumber = linenumber;
            IsLiteral = true;
        }

        #endregion

        /// <summary>
        /// Gives the line, a tab and the content, for example "12:\t\"abc\"" for a literal.
        /// </summary>
        public override string ToString()
        {
            if (!IsLiteral)
                return string.Format("{0}:\t{1}", LineNumber, Content);
            else
                return string.Format("{0}:\t\"{1}\"", LineNumber, Content);
        }
    }
}
