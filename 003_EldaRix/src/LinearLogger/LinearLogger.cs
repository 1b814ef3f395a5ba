
/*
 * Implements ILinearLogger with a parameterless constructor that does no work.
 */
namespace EldaRix.LinearLogger
{
    public class LinearLogger : ILinearLogger
    {
        public LinearLogger()
        {

        }
    }
}
