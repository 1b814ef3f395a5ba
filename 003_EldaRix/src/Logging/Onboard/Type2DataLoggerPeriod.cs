namespace EldaRix.Logging.Onboard
{
    /// <summary>
    /// Values are implicit, 0 to 28, which matches the explicit numbers in Type3DataLoggerPeriod;
    /// the comment giving Period_1M as 20 holds only while this order is kept.
    /// </summary>
    public enum Type2DataLoggerPeriod
    {
        /// <summary>
        /// 1 milliseconds.
        /// </summary>
        Period_1MS, 
        /// <summary>
        /// 2 milliseconds
        /// </summary>
        Period_2MS, 
        /// <summary>
        /// 4 milliseconds
        /// </summary>
        Period_4MS, 
        /// <summary>
        /// 5 milliseconds
        /// </summary>
        Period_5MS, 
        /// <summary>
        /// 10 milliseconds.
        /// </summary>
        Period_10MS, 
        /// <summary>
        /// 20 milliseconds.
        /// </summary>
        Period_20MS, 
        /// <summary>
        /// 25 milliseconds.
        /// </summary>
        Period_25MS, 
        /// <summary>
        /// 50 milliseconds.
        /// </summary>
        Period_50MS, 
        /// <summary>
        /// 100 milliseconds.
        /// </summary>
        Period_100MS, 
        /// <summary>
        /// 200 milliseconds
        /// </summary>
        Period_200MS, 
        /// <summary>
        /// 250 milliseconds.
        /// </summary>
        Period_250MS, 
        /// <summary>
        /// 500 ms = half a second.
        /// </summary>
        Period_500MS, 
        /// <summary>
        /// 1 second.
        /// </summary>
        Period_1S, 
        /// <summary>
        /// 2 seconds
        /// </summary>
        Period_2S, 
        /// <summary>
        /// 4 seconds
        /// </summary>
        Period_4S, 
        /// <summary>
        /// 5 seconds.
        /// </summary>
        Period_5S, 
        /// <summary>
        /// 10 seconds
        /// </summary>
        Period_10S, 
        /// <summary>
        /// 15 seconds.
        /// </summary>
        Period_15S, 
        /// <summary>
        /// 20 seconds.
        /// </summary>
        Period_20S, 
        /// <summary>
        /// 30 seconds.
        /// </summary>
        Period_30S, 
        /// <summary>
        /// One minute, interval unit value = 20.
        /// </summary>
        Period_1M, 
        /// <summary>
        /// Two minutes, interval unit value = 21.
        /// </summary>
        Period_2M, 
        /// <summary>
        /// Four minutes.
        /// </summary>
        Period_4M, 
        /// <summary>
        /// 5 minutes.
        /// </summary>
        Period_5M, 
        /// <summary>
        /// 10 minutes.
        /// </summary>
        Period_10M, 
        /// <summary>
        /// 15 minutes
        /// </summary>
        Period_15M,         
        /// <summary>
        /// 20 minutes
        /// </summary>
        Period_20M, 
        /// <summary>
        /// 30 minutes
        /// </summary>
        Period_30M, 
        /// <summary>
        /// 60 minutes
        /// </summary>
        Period_1H,
        /// <summary>
        /// No value, signifies the number of periods that we allow.
        /// </summary>
        Period_NumberOf
    }
}
