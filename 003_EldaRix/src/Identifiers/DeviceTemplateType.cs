/*
 * Template kinds; Unknown has the value 0, so it is the default.
 */
namespace EldaRix.Identifiers
{
    public enum DeviceTemplateType
    {
        Unknown, 
        ECF, 
        EC2, 
        EC3
    }
}
