/*
 * Timebases for logged data, implicitly numbered 0 to 3.
 */
namespace EldaRix.Logging.Onboard
{
    
    public enum DataLoggerTimebase
    {
        SessionTime,
        ECUPowerOn,
        RTC,
        RTCOffset,
    }
}
