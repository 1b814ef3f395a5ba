/*
 * Declares a keyed action command with no parameters of its own. It overrides only the fixed id,
 * the usage and a minimum count of one, and it takes its definition reading unchanged from the
 * base class.
 */
namespace EldaRix.Test.Legacy
{
    using System;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_DownloadChipfile : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_DownloadChipfile;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.Action;
            }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get
            {
                return 1;
            }
        }

        #endregion
    }
}
