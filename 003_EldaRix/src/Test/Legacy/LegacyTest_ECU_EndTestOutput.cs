/*
 * Declares a keyed end-action command with no parameters of its own. It fixes the id, the usage
 * and a minimum count of one, and it inherits definition reading and serialization from the base
 * class.
 */
namespace EldaRix.Test.Legacy
{
    using System.Xml.Serialization;

    public class LegacyTest_ECU_EndTestOutput : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_EndTestOutput;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.EndAction;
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
