/*
 * Comment syntaxes an annotated document may use, from none up to block-only C style.
 */
namespace EldaRix.TextFile.Annotated
{
    public enum AnnotatedDocumentCommentStyle
    {
        NoComments,
        InlineOnlyWithSemiColon,
        InlineOnlyWithHash,
        InlineOnlyCStyle,
        CStyle,
        BlockOnlyCStyle,
    }
}
