/*
 * Match ratings run from 0 for Perfect to 4 for Mismatch.
 */
namespace EldaRix.Identifiers
{
    public enum DeviceFileMatchRating
    {
        Perfect = 0, 
        NotIdeal = 1,
        Bad = 2, 
        VeryBad = 3, 
        Mismatch = 4
    }
}
