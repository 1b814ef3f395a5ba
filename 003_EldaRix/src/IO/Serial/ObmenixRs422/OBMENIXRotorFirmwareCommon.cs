namespace EldaRix.IO.Serial.ObmenixRs422
{
    /// <summary>
    /// Identifies the ACE link protocol to use by the ObmenixMaster372.
    /// </summary>
    public enum DalreTorProtocol
    {
        /// <summary>
        /// The protocol values follow in declared order starting at zero, so a new protocol must be
        /// added at the end to keep the stored values valid.
        /// </summary>
        PreRevisionJ,
        RevisionJ,
        TwinRotor,
        DLOP00139,
        DLOP00140
    };

    /// <summary>
    /// The two kill modes carry explicit values, 0 and 107, which suggests they are the raw values
    /// read or sent. Any new mode needs its own explicit value.
    /// </summary>
    public enum ObmenixEngineKillMode
    {
        NoKill = 0,
        EngineKill = 107
    };

    
    /// <summary>
    /// CutA covers both A alone and both cuts, while CutB means B only. A check for any cut must
    /// therefore test both values.
    /// </summary>
    public enum ObmenixIgnitionCheckMode
    {
        /// <summary>
        /// No kill applied
        /// </summary>
        NoCut,
        /// <summary>
        /// A or Both Cut Recieved
        /// </summary>
        CutA,
        /// <summary>
        /// B only Cut Recieved
        /// </summary>
        CutB
    };

    /// <summary>
    /// The variables carried in incoming messages
    /// </summary>
    public enum ObmenixIncomingMessageVariable
    {
        /// <summary>
        /// The variables follow in declared order; the ten trouble code words occupy consecutive
        /// values from TroubleCodes0 to TroubleCodes9.
        /// </summary>
        FuelLevelRight,
        FuelLevelLeft,
        FuelConsumption,
        CylinderTemperature,
        AirTemperature,
        RawRotorOutTemperature,
        EngineSpeed,
        IgnitionCheckMode,
        BaroPressure,
        TroubleCodes0,
        TroubleCodes1,
        TroubleCodes2,
        TroubleCodes3,
        TroubleCodes4,
        TroubleCodes5,
        TroubleCodes6,
        TroubleCodes7,
        TroubleCodes8,
        TroubleCodes9,
        ECUSerialNumber,
        ECUSoftwareVersion,
        EngineSerialNumber,
        EngineHours,
        BatteryVoltage,
        SystemFuelPressure,
        FuelPumpSpeed,
        FuelPressureControlVariable,
        ThrottleSite,
        OilLevel,
        FTReport
    };

    /// <summary>
    /// The data types of incoming message variables
    /// </summary>
    public enum ObmenixIncomingMessageVariableDataType
    {
        /// <summary>
        /// These are the types used to decode the variables above. Float, Short and UnsignedShort
        /// take more than one byte each.
        /// </summary>
        Float,
        Short,
        UnsignedShort,
        String,
        Byte
    };

    /// <summary>
    /// The result of processing a message
    /// </summary>
    public enum ObmenixMessageResult
    {
        /// <summary>
        /// Ok is the only value that means the message was accepted.
        /// </summary>
        Ok,
        HeaderBytesBad,
        MessageTooShort
    };

    /// <summary>
    /// The two modes have no explicit values, so BestPower is 0 and BestEconomy is 1.
    /// </summary>
    public enum ObmenixPowerSettingMode
    {
        BestPower,
        BestEconomy
    };
}
