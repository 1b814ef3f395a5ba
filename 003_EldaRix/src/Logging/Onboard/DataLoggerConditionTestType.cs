/*
 * Condition tests including Or and And; XmlEnum makes XmlSerializer read and write each member as
 * its number, so NotEqual appears as "6".
 */
using System;
using System.Xml.Serialization;

namespace EldaRix.Logging.Onboard
{
    [Serializable]
    public enum DataLoggerConditionTestType
    {
        /// <summary>
        /// None is 0, so an unassigned field holds this value.
        /// </summary>
        [XmlEnum("0")]
        None = 0,
        [XmlEnum("1")]
        LessThan = 1,
        [XmlEnum("2")]
        LessThanOrEqual = 2,
        [XmlEnum("3")]
        Equal = 3,
        [XmlEnum("4")]
        MoreThanOrEqual = 4,
        [XmlEnum("5")]
        MoreThan = 5,
        [XmlEnum("6")]
        NotEqual = 6,
        [XmlEnum("7")]
        Or = 7,
        [XmlEnum("8")]
        And = 8,
    }
}
