namespace EldaRix.IO.USB
{
    /// <summary>
    /// RENTEVAN USB device found under the MVe device interface class. It speaks the request
    /// protocol of MBEUSBDevice over the same data pipes.
    /// </summary>
    public class MVeUSBDevice : MBEUSBDevice
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Parent device</param>
        public MVeUSBDevice(Device parent) :
            base(parent)
        {
        }
    }
}
