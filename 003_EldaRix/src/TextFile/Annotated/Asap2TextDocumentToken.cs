/*
 * Adds an ASAP2 token type and a numeric value to the base token. NumericValue is set only by the
 * four-argument constructor, which readasap2tokens uses for Number tokens, and otherwise stays 0.
 * IsLiteral is false here, because both constructors call the two-argument base constructor.
 */
using System;
using EldaRix.TextFile.Annotated;

namespace EldaRix.TextFile.Annotated
{
    /// <summary>
    /// Summary description for Asap2TextDocumentToken.
    /// </summary>
    public class Asap2TextDocumentToken : AnnotatedDocumentToken
    {
        public readonly Asap2TextTokenType Type;
        public readonly double NumericValue;
        #region constructors

        public Asap2TextDocumentToken(Asap2TextTokenType type, string content, int linenumber) :
                base(content, linenumber)
        {
            Type = type;
        }

        public Asap2TextDocumentToken(Asap2TextTokenType type, string content, double data, int linenumber) :
                base(content, linenumber)
        {
            Type = type;
            NumericValue = data;
        }

        #endregion
        /// <summary>
        /// Prints line, type and content, for example "12:StartElement\tMEASUREMENT"; NumericValue
        /// is not shown.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:{1}\t{2}",LineNumber , Type.ToString(), Content);
        }
    }
}
