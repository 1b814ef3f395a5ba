using EldaRix.IO;

namespace EldaRix.IO
{
    /// <summary>
    /// Signature for device progress event handlers.
    /// </summary>
    /// <param name="dev">The device that fired the event</param>
    public delegate void NewDeviceProgressHandler(Device dev, TransactionType type, TransactionStage stage, double total, double current);
}
