/*
 * Reply codes stored in one byte, where 0 is Success and 1 to 11 name specific faults.
 */
namespace EldaRix.IO.USB
{
    public enum USBResponse : byte
    {
        Success = 0,
        UnsupportedClass = 1,
        UnsupportedFunction = 2,
        ExpectedData = 3,
        UnexpectedData = 4,
        InvalidData = 5,
        NullData = 6,
        TimeOut = 7,
        Busy = 8,
        Locked = 9,
        PINCoded = 10,
        Overflow = 11,
        /// <summary>
        /// These two sit at the top of the byte range, apart from 1 to 11.
        /// </summary>
        NoResponse = 254,
        GeneralError = 255
    }
}
