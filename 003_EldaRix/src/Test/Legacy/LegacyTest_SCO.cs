/*
 * Defines the scope commands of the legacy test script, one class per command. Each class fixes a
 * command id, a usage category and a parameter count, and holds the limits, reference settings or
 * device keys the command needs. A command gets its values in one of two ways. ReadFromDefinition
 * first lets the device-keyed base accept the definition and then reads the remaining script
 * arguments in a fixed order. XML serialization uses the short attribute names on each member. The
 * sampling commands hold min/max bands for named pulse phases, the check commands hold one min/max
 * window, and the compare commands hold a folder path with two percentage tolerances.
 */
using System;
using System.Xml.Serialization;
using EldaRix.Document.SourceText;

namespace EldaRix.Test.Legacy
{
    #region Scope Command Group

    /// <summary>
    /// Holds a min/max band for each of three phases (off, on and flyback) plus a verbose flag, all
    /// taken from one script definition after the device key.
    /// </summary>
    public class LegacyTest_SCO_SampleInjectorPulse : LegacyTestScriptDeviceKeyedCommand
    {
        /// <summary>
        /// The id comes from the class, not from data, and XmlIgnore keeps it out of the XML form,
        /// so a loaded document cannot change which command this is.
        /// </summary>
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_SampleInjectorPulse; } }
        /// <summary>
        /// Every sampling command in this file reports EndMeasureAndAnalyze, while the
        /// single-window checks report Test and the reference compare reports Analysis.
        /// </summary>
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.EndMeasureAndAnalyze; } }

        /// <summary>
        /// Worked count: the device key, plus six doubles, plus the verbose flag gives 8, matching
        /// the params comment in ReadFromDefinition.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 8; } }

        /// <summary>
        /// The XML attribute names mirror the script parameter names in the params comment, so the
        /// script form and the XML form carry the same fields.
        /// </summary>
        [XmlAttribute("offmin")]
        public double OffStateMin { get; set; }
        [XmlAttribute("offmax")]
        public double OffStateMax { get; set; }
        [XmlAttribute("onmin")]
        public double OnStateMin { get; set; }
        [XmlAttribute("onmax")]
        public double OnStateMax { get; set; }
        [XmlAttribute("flybackmin")]
        public double FlybackStateMin { get; set; }
        [XmlAttribute("flybackmax")]
        public double FlybackStateMax { get; set; }
        [XmlAttribute("verbose")]
        public bool Verbose { get; set; }

        /// <summary>
        /// Returns false as soon as the base rejects the definition, before any local value is
        /// read, which leaves every band at 0 and Verbose false. Once the base accepts, this level
        /// always returns true.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: deviceKey, offmin, offmax, onmin, onmax, flybackmin, flybackmax, verbose{true, false}

            if (!base.ReadFromDefinition(a)) { return false; }
            // The read calls take no argument and are called in sequence, so each one is assumed
            // to yield the next script value. The statement order must follow the params comment,
            // and reordering two lines would swap which value lands in which property without any
            // error.
            OffStateMin = readdouble();
            OffStateMax = readdouble();
            OnStateMin = readdouble();
            OnStateMax = readdouble();
            // The flyback pair is read after the on pair, so in the script the last two doubles
            // before the flag belong to flyback.
            FlybackStateMin = readdouble();
            FlybackStateMax = readdouble();
            // Verbose is the final argument and is read as a boolean, written true or false in the
            // script.
            Verbose = readbool();

            return true;
        }
    }

    /// <summary>
    /// Holds a two-phase pulse band, with the low band listed before the high band in both the
    /// script and the XML attribute order.
    /// </summary>
    public class LegacyTest_SCO_SampleLowHighLowPulse : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_SampleLowHighLowPulse; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.EndMeasureAndAnalyze; } }

        /// <summary>
        /// Worked count: the key, plus four doubles, plus the flag gives 6.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 6; } }

        [XmlAttribute("lowmin")]
        public double LowStateMin { get; set; }
        [XmlAttribute("lowmax")]
        public double LowStateMax { get; set; }
        [XmlAttribute("highmin")]
        public double HighStateMin { get; set; }
        [XmlAttribute("highmax")]
        public double HighStateMax { get; set; }
        [XmlAttribute("verbose")]
        public bool Verbose { get; set; }

        /// <summary>
        /// Same contract as the other sampling readers. A false result from the base stops the read
        /// with all limits left at their defaults.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: deviceKey, lowmin, lowmax, highmin, highmax, verbose{true, false}

            if (!base.ReadFromDefinition(a)) { return false; }
            // The low pair comes first here. The HighLowHigh command reads the same four doubles
            // with the high pair first, so the command id decides how the same numbers are
            // interpreted.
            LowStateMin = readdouble();
            LowStateMax = readdouble();
            HighStateMin = readdouble();
            HighStateMax = readdouble();
            Verbose = readbool();

            return true;
        }
    }

    /// <summary>
    /// Has the same members as the LowHighLow command but expects the high band first. Because both
    /// read four plain doubles, a script line written for one and run as the other would be
    /// accepted with the bands swapped.
    /// </summary>
    public class LegacyTest_SCO_SampleHighLowHighPulse : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_SampleHighLowHighPulse; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.EndMeasureAndAnalyze; } }

        /// <summary>
        /// Worked count: the key, plus the high pair, the low pair and the flag gives 6.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 6; } }

        [XmlAttribute("highmin")]
        public double HighStateMin { get; set; }
        [XmlAttribute("highmax")]
        public double HighStateMax { get; set; }
        [XmlAttribute("lowmin")]
        public double LowStateMin { get; set; }
        [XmlAttribute("lowmax")]
        public double LowStateMax { get; set; }
        [XmlAttribute("verbose")]
        public bool Verbose { get; set; }

        /// <summary>
        /// Reads the high pair before the low pair, mirroring the property declaration order above.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: deviceKey, highmin, highmax, lowmin, lowmax, verbose{true, false}

            if (!base.ReadFromDefinition(a)) { return false; }
            // Min is read before max within each pair, the same convention used by every band in
            // this file.
            HighStateMin = readdouble();
            HighStateMax = readdouble();
            LowStateMin = readdouble();
            LowStateMax = readdouble();
            // The flag is last, so a definition with only five arguments has no verbose value to
            // supply.
            Verbose = readbool();

            return true;
        }
    }

    /// <summary>
    /// Holds bands for five phases (off, pre-pulse, boost, pull and hold) plus a verbose flag,
    /// making it the largest command in this file.
    /// </summary>
    public class LegacyTest_SCO_SampleFSIInjectorPulse : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_SampleFSIInjectorPulse; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.EndMeasureAndAnalyze; } }

        /// <summary>
        /// Worked count: the key, plus five phases at two doubles each (ten), plus the flag gives
        /// 12.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 12; } }

        [XmlAttribute("offmin")]
        public double OffStateMin { get; set; }
        [XmlAttribute("offmax")]
        public double OffStateMax { get; set; }
        [XmlAttribute("premin")]
        public double PrePulseStateMin { get; set; }
        [XmlAttribute("premax")]
        public double PrePulseStateMax { get; set; }
        [XmlAttribute("boostmin")]
        public double BoostStateMin { get; set; }
        [XmlAttribute("boostmax")]
        public double BoostStateMax { get; set; }
        [XmlAttribute("pullmin")]
        public double PullStateMin { get; set; }
        [XmlAttribute("pullmax")]
        public double PullStateMax { get; set; }
        [XmlAttribute("holdmin")]
        public double HoldStateMin { get; set; }
        [XmlAttribute("holdmax")]
        public double HoldStateMax { get; set; }
        [XmlAttribute("verbose")]
        public bool Verbose { get; set; }

        /// <summary>
        /// Reads ten doubles and then the flag. Any earlier failure comes only from the base, since
        /// the local reads have no checks here.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: deviceKey, offmin, offmax, premin, premax, boostmin, boostmax, pullmin, pullmax, holdmin, holdmax, verbose{true,false}

            if (!base.ReadFromDefinition(a)) { return false; }
            // The phase order is off, pre, boost, pull, hold, and each pair is read as min then
            // max. This order must stay in step with the params comment.
            OffStateMin = readdouble();
            OffStateMax = readdouble();
            PrePulseStateMin = readdouble();
            PrePulseStateMax = readdouble();
            BoostStateMin = readdouble();
            BoostStateMax = readdouble();
            PullStateMin = readdouble();
            PullStateMax = readdouble();
            HoldStateMin = readdouble();
            HoldStateMax = readdouble();
            // The band values are stored exactly as read, and nothing here requires a min to be
            // below its max.
            Verbose = readbool();
            return true;
        }
    }

    /// <summary>
    /// Holds a reference folder path and two percentage tolerances. Its members and parsing match
    /// CompareToReference exactly, and only the command id and usage (EndMeasureAndAnalyze here)
    /// differ.
    /// </summary>
    public class LegacyTest_SCO_SampleAndCompareToReference : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_SampleAndCompareToReference; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.EndMeasureAndAnalyze; } }

        /// <summary>
        /// Worked count: the device key, plus the path, plus the voltage and time tolerances gives
        /// 4.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 4; } }

        // Path to reference folder
        [XmlAttribute("path")]
        public string Pathname { get; set; }

        // Tolerance, in percent, by which a given point can be voltage different than the reference point
        [XmlAttribute("voltmargin")]
        public double VoltageTolerancePercent { get; set; }
        // Tolerance, in percent, by which a given point can be in time different than the reference point
        [XmlAttribute("timemargin")]
        public double TimeTolerancePercent { get; set; }

        /// <summary>
        /// The base is consulted first, as in every command here, and the path is read before
        /// either tolerance.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: devicekey, pathname, voltage tolerance, time tolerance

            if (!base.ReadFromDefinition(a)) { return false; }

            // The path is taken as a raw string, and nothing here checks that the folder exists or
            // normalises the path.
            Pathname = readstring();
            // The voltage tolerance comes before the time tolerance. Both are doubles, so swapping
            // them in a script is accepted and changes which margin applies where.
            VoltageTolerancePercent = readdouble();
            TimeTolerancePercent = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Same members and parsing as SampleAndCompareToReference, but its usage is Analysis rather
    /// than EndMeasureAndAnalyze.
    /// </summary>
    public class LegacyTest_SCO_CompareToReference : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CompareToReference; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Analysis; } }

        /// <summary>
        /// Worked count: the key, plus the path and two tolerances gives 4, the same as the
        /// sampling variant.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 4; } }

        // Path to reference folder
        [XmlAttribute("path")]
        public string Pathname { get; set; }

        // Tolerance, in percent, by which a given point can be voltage different than the reference point
        [XmlAttribute("voltmargin")]
        public double VoltageTolerancePercent { get; set; }
        // Tolerance, in percent, by which a given point can be in time different than the reference point
        [XmlAttribute("timemargin")]
        public double TimeTolerancePercent { get; set; }

        /// <summary>
        /// Follows the same read order as the sampling variant, so a script line can move between
        /// the two commands unchanged apart from the command itself.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: devicekey, pathname, voltage tolerance, time tolerance

            if (!base.ReadFromDefinition(a)) { return false; }

            // The path is read right after the base accepts the key, and an empty string is stored
            // as is.
            Pathname = readstring();
            VoltageTolerancePercent = readdouble();
            TimeTolerancePercent = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Checks one chosen scope quantity against a min/max window. Unlike the fixed-quantity checks
    /// below, the quantity here is a script argument.
    /// </summary>
    public class LegacyTest_SCO_CheckSampleQuantity : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckSampleQuantity; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        /// <summary>
        /// Worked count: the key, plus the quantity, plus min and max gives 4.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 4; } }

        /// <summary>
        /// The quantity has its own reader rather than readstring, so the script value is converted
        /// to LegacyTestRigScopeAnalysisVariable while it is read.
        /// </summary>
        [XmlAttribute("variable")]
        public LegacyTestRigScopeAnalysisVariable Variable { get; set; }

        /// <summary>
        /// Minimum and Maximum are public fields rather than properties. XmlSerializer handles
        /// public fields as well, so they still appear as the min and max attributes.
        /// </summary>
        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: deviceKey, variable, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            // The quantity is read before the limits, so the script order is quantity, min, max
            // after the key.
            Variable = readlegacyscopequantity();
            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Holds only a min/max window. The measured quantity is fixed by the command id rather than
    /// passed as an argument.
    /// </summary>
    public class LegacyTest_SCO_CheckAverageOnVoltage : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckAverageOnVoltage; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        /// <summary>
        /// Worked count: the key, plus min and max gives 3.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 3; } }

        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        /// <summary>
        /// The params comment names the key scopeDeviceKey, but it is read by the same device-keyed
        /// base as in every other command here.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: scopeDeviceKey, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            // Min is read before max, and the window is stored without any ordering check.
            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Members and parsing are identical to CheckAverageOnVoltage. Only the command id differs, and
    /// that id alone selects what the window is compared with.
    /// </summary>
    public class LegacyTest_SCO_CheckAverageHighVoltage : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckAverageHighVoltage; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        /// <summary>
        /// Worked count: 3, the same key-plus-window total as every single-window check in this
        /// file.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 3; } }

        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: scopeDeviceKey, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            // Same two positional reads as the other single-window checks.
            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Same min/max shape as the voltage checks, so the window's unit is implied by the command id
    /// and is not stored with the values.
    /// </summary>
    public class LegacyTest_SCO_CheckOnTime : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckOnTime; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        [XmlIgnore]
        public override int MinimumParameters { get { return 3; } }

        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        /// <summary>
        /// If the base rejects the definition, both limits stay at 0.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: scopeDeviceKey, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Another single-window check whose meaning comes only from its command id.
    /// </summary>
    public class LegacyTest_SCO_CheckHighTime : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckHighTime; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        [XmlIgnore]
        public override int MinimumParameters { get { return 3; } }

        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: scopeDeviceKey, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            // The window is read in min, max order, so a script that lists max first would store
            // the window inverted.
            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Single-window check, with the same members and parsing as CheckHighTime.
    /// </summary>
    public class LegacyTest_SCO_CheckLowTime : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckLowTime; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        [XmlIgnore]
        public override int MinimumParameters { get { return 3; } }

        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: scopeDeviceKey, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            // Same positional min-then-max read.
            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Single-window check, structured the same as CheckAverageOnVoltage.
    /// </summary>
    public class LegacyTest_SCO_CheckAverageLowVoltage : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckAverageLowVoltage; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        [XmlIgnore]
        public override int MinimumParameters { get { return 3; } }

        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: scopeDeviceKey, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            // Min then max, as in every window check here.
            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Single-window check. Its usage is Test, like every min/max check in this file.
    /// </summary>
    public class LegacyTest_SCO_CheckMaxFlybackVoltage : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckMaxFlybackVoltage; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        [XmlIgnore]
        public override int MinimumParameters { get { return 3; } }

        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: scopeDeviceKey, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            // Same positional read.
            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Single-window check, with the same members and parsing as the other average-voltage checks.
    /// </summary>
    public class LegacyTest_SCO_CheckAverageClampVoltage : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckAverageClampVoltage; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        [XmlIgnore]
        public override int MinimumParameters { get { return 3; } }

        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: scopeDeviceKey, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            // Min then max, stored unchanged.
            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Single-window check whose id sets the measured quantity.
    /// </summary>
    public class LegacyTest_SCO_CheckFlybackTime : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckFlybackTime; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        [XmlIgnore]
        public override int MinimumParameters { get { return 3; } }

        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: scopeDeviceKey, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            // Same two positional reads.
            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Adds a start and end time to the min/max window, so the check is limited to one span of the
    /// sample.
    /// </summary>
    public class LegacyTest_SCO_CheckHighestVoltageBetweenTimes : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckHighestVoltageBetweenTimes; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        /// <summary>
        /// Worked count: the key, plus start and end, plus min and max gives 5.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 5; } }

        /// <summary>
        /// Start and end are public fields serialized as the start and end attributes, in the same
        /// way as Minimum and Maximum.
        /// </summary>
        [XmlAttribute("start")]
        public double StartTime;
        [XmlAttribute("end")]
        public double EndTime;
        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        /// <summary>
        /// Reads the time span first and the limits second.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: scopeDeviceKey, startTime, endTime, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            // Nothing here requires start to be earlier than end; both are stored exactly as read.
            StartTime = readdouble();
            EndTime = readdouble();
            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Same members and read order as the highest-voltage variant; only the command id differs.
    /// </summary>
    public class LegacyTest_SCO_CheckLowestVoltageBetweenTimes : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckLowestVoltageBetweenTimes; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        [XmlIgnore]
        public override int MinimumParameters { get { return 5; } }

        [XmlAttribute("start")]
        public double StartTime;
        [XmlAttribute("end")]
        public double EndTime;
        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        /// <summary>
        /// Same four positional reads after the key: start, end, min, max.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: scopeDeviceKey, startTime, endTime, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            StartTime = readdouble();
            EndTime = readdouble();
            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }

    /// <summary>
    /// Time-bounded check with the same layout as the highest and lowest variants.
    /// </summary>
    public class LegacyTest_SCO_CheckAverageVoltageBetweenTimes : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_CheckAverageVoltageBetweenTimes; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }

        [XmlIgnore]
        public override int MinimumParameters { get { return 5; } }

        [XmlAttribute("start")]
        public double StartTime;
        [XmlAttribute("end")]
        public double EndTime;
        [XmlAttribute("min")]
        public double Minimum;
        [XmlAttribute("max")]
        public double Maximum;

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: scopeDeviceKey, startTime, endTime, min, max

            if (!base.ReadFromDefinition(a)) { return false; }

            // The span is read before the window, matching the params comment.
            StartTime = readdouble();
            EndTime = readdouble();
            Minimum = readdouble();
            Maximum = readdouble();

            return true;
        }
    }
    #endregion

    #region Scope Version of DMM and SIG

    /// <summary>
    /// Hardware-setup command that links this scope device to a second key, read as a string.
    /// </summary>
    public class LegacyTest_SCO_UseAsDMM : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_UseAsDMM; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }

        /// <summary>
        /// Worked count: the device key plus the DMM key gives 2.
        /// </summary>
        [XmlIgnore]
        public override int MinimumParameters { get { return 2; } }

        [XmlAttribute("dmmkey")]
        public string DMMKey { get; set; }

        /// <summary>
        /// The base handles the scope's own key, then the one remaining argument is read as the DMM
        /// key.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: deviceID dmmkey
            if (!base.ReadFromDefinition(a)) { return false; }

            // The key is stored as given, and nothing here checks that a device with that key
            // exists.
            DMMKey = readstring();

            return true;
        }
    }

    /// <summary>
    /// Counterpart of UseAsDMM for a signal generator key. It is also a HardwareSetup command and
    /// also expects 2 parameters.
    /// </summary>
    public class LegacyTest_SCO_UseAsSigGen : LegacyTestScriptDeviceKeyedCommand
    {
        [XmlIgnore]
        public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SCO_UseAsSigGen; } }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }

        [XmlIgnore]
        public override int MinimumParameters { get { return 2; } }

        [XmlAttribute("sigkey")]
        public string SIGKey { get; set; }

        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // params: deviceID sigkey

            if(!base.ReadFromDefinition(a)) { return false; }

            // Read the same way as the DMM key: one raw string taken after the base accepts the
            // device key.
            SIGKey = readstring();

            return true;
        }
    }
    #endregion
}
