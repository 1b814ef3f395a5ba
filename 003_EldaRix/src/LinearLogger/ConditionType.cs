/*
 * Comparison operators numbered 0 to 4, from LessThan up to MoreThan.
 */
namespace EldaRix.LinearLogger
{
    public enum ConditionType
    {
        LessThan = 0, 
        LessThanOrEqual, 
        Equal, 
        MoreThanOrEqual, 
        MoreThan
    }
}
