/*
 * Onboard logger events: None, channel data, resume, and four frame or padding errors.
 */
namespace EldaRix.Logging.Onboard
{
    public enum DataLoggerEventType
    {
        None,
        ChannelData,
        Resume,
        FrameStartError,
        FrameEndError,
        ControlPaddingError,
        DataPaddingError
    }
}
