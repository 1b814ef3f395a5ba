/*
 * One member, DISABLED, at 0, which is also the default.
 */
namespace EldaRix.Template.Ec2.Dom
{
    public enum EC2ParameterPrototypeVisibility
    {
        DISABLED = 0
    }
}
