/*
 * Unlike DataLoggerConditionActionType, Start is 0 here and Resume comes before Suspend.
 */
namespace EldaRix.Logging.Onboard
{
    public enum Type2DataLoggerConditionActionType
    {
        Start,
        Stop,
        Resume,
        Suspend	
    }
}
