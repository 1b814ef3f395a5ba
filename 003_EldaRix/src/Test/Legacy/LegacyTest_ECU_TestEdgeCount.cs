/*
 * Describes a keyed action-and-test command that holds a maximum ratio, read as a double and
 * serialized as maxratio. The ratio is read only after the base read succeeds. The edge-ratio
 * command has the same members, and only CommandId tells the two apart.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_TestEdgeCount : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_TestEdgeCount;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.ActionAndTest;
            }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get
            {
                // Two, one more than the ratio read below.
                return 2;
            }
        }
        /// <summary>
        /// Triggers the target device to start or stop measuring a variable being exercised.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // Because the ratio is read as a double, a limit such as 1.25 keeps its fraction. If
            // the base read fails, MaxRatio stays 0.
            MaxRatio = readdouble();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// valid maximum edge count ratio
        /// </summary>
        [XmlAttribute("maxratio")]
        public double MaxRatio
        { get; set; }
        #endregion
    }
}
