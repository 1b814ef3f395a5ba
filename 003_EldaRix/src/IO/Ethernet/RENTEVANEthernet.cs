namespace EldaRix.IO.Ethernet
{
    /// <summary>
    /// The functions of an Ethernet device.
    /// </summary>
    public enum RENTEVANEthernetDirectives
    {
        /// <summary>
        /// LogIn is fixed at zero and the later functions follow in declared order.
        /// </summary>
        LogIn = 0,
        LogOut,
        GetHostName,
        GetIdentifier,
        StartTestTransmit
    }

    /// <summary>
    /// The protocols of an Ethernet device.
    /// </summary>
    public enum RENTEVANEthernetProtocol
    {
        /// <summary>
        /// TCPIP is the only protocol defined here.
        /// </summary>
        TCPIP = 0
    }

    /// <summary>
    /// The results of an Ethernet device function.
    /// </summary>
    public enum RENTEVANEthernetResult
    {
        /// <summary>
        /// Codes 1 to 4 name specific failures, and 255 catches everything else.
        /// </summary>
        Success = 0,
        NotSupported = 1,
        InvalidParameters = 2,
        NotLoggedIn = 3,
        AlreadyLoggedIn = 4,
        /// <summary>
        /// OtherFailure is 255 so it still fits in one byte when the value is exchanged with the
        /// device.
        /// </summary>
        OtherFailure = 255
    }
}
