namespace EldaRix.Logging.Onboard
{
    public enum Type3DataLoggerPeriod
    {
        /// <summary>
        /// 1 milliseconds.
        /// </summary>
        Period_1MS = 0, 
        /// <summary>
        /// 2 milliseconds
        /// </summary>
        Period_2MS = 1,
        /// <summary>
        /// 4 milliseconds
        /// </summary>
        Period_4MS = 2,
        /// <summary>
        /// 5 milliseconds
        /// </summary>
        Period_5MS = 3,
        /// <summary>
        /// 10 milliseconds.
        /// </summary>
        Period_10MS = 4,
        /// <summary>
        /// 20 milliseconds.
        /// </summary>
        Period_20MS = 5,
        /// <summary>
        /// 25 milliseconds.
        /// </summary>
        Period_25MS = 6,
        /// <summary>
        /// 50 milliseconds.
        /// </summary>
        Period_50MS = 7,
        /// <summary>
        /// 100 milliseconds.
        /// </summary>
        Period_100MS = 8,
        /// <summary>
        /// 200 milliseconds
        /// </summary>
        Period_200MS = 9,
        /// <summary>
        /// 250 milliseconds.
        /// </summary>
        Period_250MS = 10,
        /// <summary>
        /// 500 ms = half a second.
        /// </summary>
        Period_500MS = 11,
        /// <summary>
        /// 1 second.
        /// </summary>
        Period_1S = 12,
        /// <summary>
        /// 2 seconds
        /// </summary>
        Period_2S = 13,
        /// <summary>
        /// 4 seconds
        /// </summary>
        Period_4S = 14,
        /// <summary>
        /// 5 seconds.
        /// </summary>
        Period_5S = 15,
        /// <summary>
        /// 10 seconds
        /// </summary>
        Period_10S = 16,
        /// <summary>
        /// 15 seconds.
        /// </summary>
        Period_15S = 17,
        /// <summary>
        /// 20 seconds.
        /// </summary>
        Period_20S = 18,
        /// <summary>
        /// 30 seconds.
        /// </summary>
        Period_30S = 19,
        /// <summary>
        /// One minute, interval unit value = 20.
        /// </summary>
        Period_1M = 20,
        /// <summary>
        /// Two minutes, interval unit value = 21.
        /// </summary>
        Period_2M = 21,
        /// <summary>
        /// Four minutes.
        /// </summary>
        Period_4M = 22,
        /// <summary>
        /// 5 minutes.
        /// </summary>
        Period_5M = 23,
        /// <summary>
        /// 10 minutes.
        /// </summary>
        Period_10M = 24,
        /// <summary>
        /// 15 minutes
        /// </summary>
        Period_15M = 25,         
        /// <summary>
        /// 20 minutes
        /// </summary>
        Period_20M = 26,
        /// <summary>
        /// 30 minutes
        /// </summary>
        Period_30M = 27,
        /// <summary>
        /// 60 minutes
        /// </summary>
        Period_1H = 28,
        /// <summary>
        /// No value, signifies the number of periods that we allow.
        /// </summary>
        Period_NumberOf = 29
    }
}
