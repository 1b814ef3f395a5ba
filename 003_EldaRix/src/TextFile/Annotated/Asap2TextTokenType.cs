/*
 * Token kinds read from ASAP2 text, with None at 0 for no token.
 */
namespace EldaRix.TextFile.Annotated
{
    public enum Asap2TextTokenType
    {
        None,
        StartElement,
        EndElement,
        IncludeFile,
        StringLiteral,
        HexNumber,
        Number,
        String,
        BlockComment
    }
}
