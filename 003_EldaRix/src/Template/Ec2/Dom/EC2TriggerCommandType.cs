/*
 * One trigger command kind, Special_code, which is also the zero default.
 */
namespace EldaRix.Template.Ec2.Dom
{
    public enum EC2TriggerCommandType
    {
        Special_code
    }
}
