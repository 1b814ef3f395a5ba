/*
 * LessThan is 0 here, one below its DataLoggerConditionTestType value.
 */
namespace EldaRix.Logging.Onboard
{
    public enum Type2DataLoggerEvaluationTestType
    {
        LessThan,
        LessThanOrEqual,
        Equal,
        MoreThanOrEqual,
        MoreThan
    }
}
