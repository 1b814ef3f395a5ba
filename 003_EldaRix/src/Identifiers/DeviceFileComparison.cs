/*
 * Outcome of comparing two device files; 0 marks an invalid comparison.
 */
namespace EldaRix.Identifiers
{
    public enum DeviceFileComparison
    {
        Invalid = 0,
        NeitherIsBest = 1,
        FileAIsBest = 2,
        FileBIsBest = 3,
        Same = 4
    }
}
