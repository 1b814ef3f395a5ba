/*
 * Errors for unbalanced comments and unclosed string literals in annotated documents.
 */
namespace EldaRix.TextFile.Annotated
{
    public enum AnnotatedDocumentErrorType
    {
        CommentClosedWithoutOpening,
        CommentNotClosed,
        StringLiteralNotClosed
    }
}
