/*
 * ASAP2 errors: elements or includes without names, and include files that fail to open.
 */
namespace EldaRix.TextFile.Annotated
{
    public enum Asap2DocumentErrorType
    {
        StartOfElementWithoutName,
        EndOfElementWithoutName, 
        IncludeWithOutName,
        IncludeFileFailedToOpen
    }
}
