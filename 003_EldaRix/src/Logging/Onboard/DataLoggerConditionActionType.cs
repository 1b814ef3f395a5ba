/*
 * Condition actions; XmlEnum makes XmlSerializer write each member as its number, so Start appears
 * as "1".
 */
using System;
using System.Xml.Serialization;

namespace EldaRix.Logging.Onboard
{
    [Serializable]
    public enum DataLoggerConditionActionType
    {
        [XmlEnum("0")]
        None = 0,
        [XmlEnum("1")]
        Start = 1,
        [XmlEnum("2")]
        Stop = 2,
        [XmlEnum("3")]
        Suspend = 3,
        [XmlEnum("4")]
        Resume = 4,
    }
}
