/*
 * Turns one parsed script attribute, a linked list of strings whose first item names a command,
 * into a typed command object, and gives that object helpers to read its parameters. ReadCommand
 * resolves the name through NewCommandFromName, which lowercases and trims it, maps it to a
 * LegacyTestCommandId through a static lowercase name table built once from the enum, and
 * constructs the matching subclass. ReadCommand then calls ReadFromDefinition, which checks the
 * name and the parameter count and sets a per-instance cursor on the second list node. The
 * protected read helpers pull parameters in order: each converts the item under the cursor and
 * moves it on by one, while the two list readers consume everything left. Failures surface as the
 * three nested exception types, and any error raised while reading parameters is rewrapped as
 * CommandParameterException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


using EldaRix.Document.SourceText;

namespace EldaRix.Test.Legacy
{
    /// <summary>
    /// Base class for Legacy commands
    /// </summary>
    [XmlRoot("legacyTestScriptCommand")]
    public abstract class LegacyTestScriptCommand
    {
        #region protected base members
        // node of next item to read.
        protected LinkedListNode<string> m_readitempos = null;
        // lookup of legacy command names
        protected static string[] m_legacycommandnames;        
        #endregion


        #region construct/destruct
        /// <summary>
        /// Runs once, before the class is first used. Enum.GetNames returns the member names
        /// ordered by their underlying values, so position i holds the name of the member whose
        /// value is i only while LegacyTestCommandId is numbered 0, 1, 2 and so on without gaps.
        /// GetIdFromName and GetUpperCaseNameFromId both rely on that match between position and
        /// value.
        /// </summary>
        static LegacyTestScriptCommand()
        {
            // set up the legacy command name lookup - simply the enum list
            // M43 - changed to ALL LOWER CASE
            m_legacycommandnames = Enum.GetNames(typeof(LegacyTestCommandId));
            // Lowercases each name in place so that lookups can lowercase their input and then
            // compare exactly; for example PSU_Open is stored as psu_open. If two members differed
            // only by case they would collide here, and GetIdFromName would return the first of
            // them.
            for (int ii = 0; ii < m_legacycommandnames.Length; ++ii)
                m_legacycommandnames[ii] = (m_legacycommandnames[ii]).ToLower();
        }
        #endregion

        #region destruct

        #endregion

        #region properties
        /// <summary>
        /// Gets the command Id. Not serialized, only used for quick comparisons <b>(abstract, you must implement in your command)</b>.
        /// </summary>
        /// <value>The command id.</value>
        [XmlIgnore]
        public abstract LegacyTestCommandId CommandId { get; }
        /// <summary>
        /// Gets the minimum number of parameters <b>(abstract, you must implement in your command - doesn't include the command name itself)</b>.
        /// </summary>
        /// <value>The minimum parameters.</value>
        [XmlIgnore]
        public abstract int MinimumParameters { get; }
        /// <summary>
        /// Gets the usage <b>(abstract, you must implement in your command)</b>.
        /// </summary>
        /// <value>The usage.</value>
        public abstract LegacyTestCommandUsage Usage { get; }
        /// <summary>
        /// Gets a value indicating whether this command is deprecated.
        /// </summary>
        /// <value><c>true</c> if this command is deprecated; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public virtual bool IsDeprecated { get { return false; } }


        /// <summary>
        /// Gets the command name (derived from the CommandTypeId).
        /// </summary>
        /// <value>The command name.</value>
        [XmlIgnore]
        public string CommandTypeString { get { return CommandId.ToString(); } }
        #endregion


        #region methods

        /// <summary>
        /// String data items are read sequentially from the list here (e.g. readint() reads the string at the
        /// read point and moves it on by one).
        /// Returns false if name wrong or parameters too few. If so you cannot read the attribute.
        /// </summary>
        /// <param name="a">The attribute containing INF definition data item list to be read from</param>
        /// <returns><c>true</c> if command string read OK, <c>false</c> otherwise</returns>
        public virtual bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            // Cleared before any check, so a definition that fails leaves no cursor. A read helper
            // called afterwards then throws CommandParameterException instead of reading items
            // left over from an earlier definition on the same instance.
            m_readitempos = null;
            // A null attribute has no item list to inspect, so the read fails without touching
            // anything further.
            if (a == null)
                return false;
            // An empty list has no First node, so this check keeps First.Next below from being
            // reached on an empty list. Once the list is known to be non-empty, the next check
            // compares the first item with the enum member name while ignoring case, so SLEEP,
            // sleep and Sleep all match the Sleep command.
            if (a.DataItems.Count == 0)
                return false;
            // make compare case insensitive - will allow commands 
            // to begin with mixed case
            if (String.Compare(a.FirstDataItem, this.CommandTypeString, true) != 0)
                return false;
            // The first item is the name, so the parameter count is one less than the item count.
            // Example: the items Sleep, 500 give 2 - 1 = 1 parameter, which passes when
            // MinimumParameters is 1 and fails when it is 2. Items beyond the minimum are allowed
            // and are simply left for the read helpers.
            if ((a.DataItems.Count - 1) < MinimumParameters)
                return false;

            // Points the cursor at the first parameter and skips the name node. When the list
            // holds only the name and MinimumParameters is 0, Next is null, so the first read
            // helper called afterwards throws.
            m_readitempos = a.DataItems.First.Next;
            // A true result means the name matched and enough items exist, but not that they
            // parse. Conversion errors surface only when the read helpers run.
            return true;
        }

        /// <summary>
        /// Creates a subclass of LegacyTestScriptCommand appropriate to the data read
        /// using the given INF document atrribute.
        /// </summary>
        /// <param name="a">The INF attribute</param>
        /// <returns>The command read</returns>
        public static LegacyTestScriptCommand ReadCommand(VeldeVoDocumentAttribute a)
        {
            // no definition data
            if (a == null)
			{
                // Null input fails before any name lookup, and it is reported as an unresolved
                // command rather than as a parameter error.
                throw new CommandUnresolvedException("No definition.");
			}

            // no data items
            if (a.DataItems.Count == 0)
			{
                // An attribute with no items has no name to look up, so this case is reported the
                // same way as a null attribute.
                throw new CommandUnresolvedException("No command name.");
			}

            // get a command type appropriate to the name
            LegacyTestScriptCommand cmd = NewCommandFromName(a.FirstDataItem);

            // command type not found
            if (cmd == null)
			{
                // NewCommandFromName returns null both for a name missing from the enum table and
                // for an id that has no case in its switch. Both cases end up here, and the
                // message shows the name as it was written in the script.
                throw new CommandUnresolvedException(String.Format("No command found with name '{0}'", a.FirstDataItem));
			}

            // try to read it in, this may trigger an exception
            try
            {
                // ReadFromDefinition may return false or throw, for example a FormatException from
                // readint in an override. Both paths are caught below and rethrown as
                // CommandParameterException carrying only the message. The
                // CommandParameterCountException raised on a false return therefore never leaves
                // this method under its own type, and the original exception is not attached as an
                // inner exception.
                if (!cmd.ReadFromDefinition(a))
                    throw new CommandParameterCountException("Parameter count incorrect.");
            }
            catch (Exception exception)
            {
                // pass it
                throw new CommandParameterException(exception.Message);
            }

            // The returned command's cursor sits wherever its parameter reads left it. After a
            // list reader has run, the cursor is null.
            return cmd;
        }

        /// Reads the next item as a string. Use only for reading simple string values,
        /// e.g. name lists as required by CheckSoftwareidentifier.
        protected string readstring()
        {
            // Every read helper starts with this check. A null cursor means ReadFromDefinition was
            // not called or did not succeed, or that all items have already been consumed, and
            // reading further raises CommandParameterException.
            if (m_readitempos == null)
            {
                // Thrown before the cursor is touched, so a failed read changes no state.
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }
            
            // The raw string is returned unchanged, without trimming or case folding, and a null
            // item comes back as null.
            var s = m_readitempos.Value;
            // Advancing after each read is what lets consecutive calls walk the parameters in
            // order. The next call sees the following node, or null once the end of the list is
            // passed.
            m_readitempos = m_readitempos.Next;
            return s;
        }


        /// Reads the next item as a double.
        protected double readdouble()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            double v = Convert.ToDouble(m_readitempos.Value);
            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Reads the next item as a int.
        protected int readint()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            // Convert.ToInt32 gives 0 for a null item. It throws FormatException for text such as
            // 1.5 and OverflowException for values outside the Int32 range. The cursor is advanced
            // only after a successful conversion.
            int v = Convert.ToInt32(m_readitempos.Value);
            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Reads the next item as a hex number and converts it to an int
        protected int readhex()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            // Parses in base 16: 1F gives 31, and an optional 0x prefix is accepted. The digits
            // are taken as a 32-bit pattern, so FFFFFFFF gives -1 and 80000000 gives
            // Int32.MinValue. Values that need more than 32 bits throw OverflowException.
            int v = Convert.ToInt32(m_readitempos.Value, 16);
            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Reads the next item as a bool
        protected bool readbool()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            // Only the text true, in any letter case, gives true. Every other value gives false
            // rather than an error, including 1, yes, or a padded ' true', because the item is not
            // trimmed. A null item makes ToLower throw.
            bool v = (string.Compare(m_readitempos.Value.ToLower(), "true") == 0);
            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Reads all remaining items as a list of ints.
        protected LinkedList<int> readintlist()
        {
            // At least one item must remain when this is called. The loop below tolerates blank
            // entries, but calling this with nothing left is an error.
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            // A new list is built on each call and handed to the caller, so later reads cannot
            // alter it.
            LinkedList<int> l = new LinkedList<int>();
            while (m_readitempos != null)
            {
                // Null or empty entries are skipped rather than parsed, so the items 1, empty, 3
                // give the list 1, 3. The result can be empty if every remaining item is blank.
                if (!String.IsNullOrEmpty(m_readitempos.Value))
                {
                    l.AddLast(Convert.ToInt32(m_readitempos.Value));
                }
                // On success the loop has run to the end of the list, so the cursor is null
                // afterwards and any further read throws. A FormatException partway through stops
                // the loop with the cursor on the failing item.
                m_readitempos = m_readitempos.Next;
            }
            return l;
        }

        /// Reads all remaining items as a list of hex-ints.
        protected LinkedList<int> readhexlist()
        {
            // Has the same precondition as readintlist: at least one item must remain.
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LinkedList<int> l = new LinkedList<int>();
            while (m_readitempos != null)
            {
                if (!String.IsNullOrEmpty(m_readitempos.Value))
                {
                    // Uses the same skipping rule as readintlist but parses in base 16, so the
                    // items A, ff give 10, 255.
                    l.AddLast(Convert.ToInt32(m_readitempos.Value, 16));
                }
                // Consumes every remaining item, so nothing can be read after a hex list.
                m_readitempos = m_readitempos.Next;
            }
            return l;
        }

        /// Read the next item as a legacy test result format value.
        protected LegacyTestResultFormat readlegacytestresultformat()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LegacyTestResultFormat v;
            // The null-conditional operator turns a null item into a null switch value. That value
            // falls to default and throws CommandParameterException instead of raising
            // NullReferenceException. Matching is done on the trimmed, lowercased text, so ' Float
            // ' selects Float.
            switch (m_readitempos.Value?.ToLower().Trim())
            {
                case "float": v = LegacyTestResultFormat.Float; break;
                case "hex": v = LegacyTestResultFormat.Hex; break;
                case "string": v = LegacyTestResultFormat.String; break;
                // An unknown token throws before the cursor moves.
                default: throw new CommandParameterException("LegacyTestResultFormat not recognized");
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Read the next item as a legacy test LED colour.
        protected LegacyTestLedColour readlegacyledcolour()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LegacyTestLedColour v;
            // Uses the same normalization as the result format reader, so ' RED' becomes red. The
            // case labels must therefore stay lowercase.
            switch (m_readitempos.Value?.ToLower().Trim())
            {
                case "red": v = LegacyTestLedColour.Red; break;
                case "yellow": v = LegacyTestLedColour.Yellow; break;
                case "green": v = LegacyTestLedColour.Green; break;
                default: throw new CommandParameterException("LegacyTestLedColour not recognized");
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Read the next item as a legacy test simple comparison.
        protected LegacyTestValueComparison readlegacytestvaluecomparison()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LegacyTestValueComparison v;
            switch (m_readitempos.Value?.ToLower().Trim())
            {
                // Lowercasing has no effect on these symbol tokens, but trimming lets ' <= '
                // match. Forms that are not listed, such as => or a single =, throw.
                case "==": v = LegacyTestValueComparison.Equal; break;
                case "!=": v = LegacyTestValueComparison.NotEqual; break;
                case "<": v = LegacyTestValueComparison.LessThan; break;
                case ">": v = LegacyTestValueComparison.MoreThan; break;
                case "<=": v = LegacyTestValueComparison.LessThanOrEqual; break;
                case ">=": v = LegacyTestValueComparison.MoreThanOrEqual; break;
                default: throw new CommandParameterException("LegacyTestValueComparison not recognized");
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Read the next item as a legacy test value comparison - only == or != valid
        protected LegacyTestSimpleComparison readlegacytestsimplecomparison()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LegacyTestSimpleComparison v;
            switch (m_readitempos.Value?.ToLower().Trim())
            {
                // Only the two equality tokens exist here. Tokens such as < or >=, which
                // readlegacytestvaluecomparison accepts, are rejected by this reader.
                case "==": v = LegacyTestSimpleComparison.Equal; break;
                case "!=": v = LegacyTestSimpleComparison.NotEqual; break;
                default: throw new CommandParameterException("LegacyTestValueComparison not recognized");
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Read the next item as a legacy test label print mode.
        protected LegacyTestLabelPrintMode readlegacylabelprintmode()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            // The number is cast straight to the enum with no check against its defined members.
            // For example 7 comes back as (LegacyTestLabelPrintMode)7 whether or not a member has
            // that value. Text that is not an integer throws FormatException.
            var vi = Convert.ToInt32(m_readitempos.Value);
            var v = (LegacyTestLabelPrintMode) vi;

            m_readitempos = m_readitempos.Next;
            return v;
        }



        /// Read the next item as a legacy test rig psu type.
        protected LegacyTestRigPSUType readlegacytestrigpsutype()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LegacyTestRigPSUType v;
            switch (m_readitempos.Value?.ToLower().Trim())
            {
                // Only one token is recognized, after lowercasing and trimming; any other text
                // throws.
                case "cmbepsu_tti": v = LegacyTestRigPSUType.TTI; break;
                default: throw new CommandParameterException("LegacyTestRigPSUType not recognized");
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Read the next item as a legacy test rig dmm type.
        protected LegacyTestRigDMMType readlegacytestrigdmmtype()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LegacyTestRigDMMType v;
            switch (m_readitempos.Value?.ToLower().Trim())
            {
                // Two tokens map to the two DMM types. Matching is case-insensitive through
                // lowercasing, so the case labels must stay lowercase.
                case "cmbedmm_fluke": v = LegacyTestRigDMMType.Fluke; break;
                case "cmbedmm_stingray": v = LegacyTestRigDMMType.StingRay; break;
                default: throw new CommandParameterException("LegacyTestRigDMMType not recognized");
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Read the next item as a legacy test rig signal type.
        protected LegacyTestRigSIGType readlegacytestrigsigtype()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LegacyTestRigSIGType v;
            switch (m_readitempos.Value?.ToLower().Trim())
            {
                // Only a single token is accepted here, matched in lowercase after trimming.
                case "cmbesig_fg100": v = LegacyTestRigSIGType.FG100; break;
                default: throw new CommandParameterException("LegacyTestRigPSUType not recognized");
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }
        /// Read the next item as a legacy test scope type.
        protected LegacyTestRigScopeType readlegacytestrigscopetype()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LegacyTestRigScopeType v;
            switch (m_readitempos.Value?.ToLower().Trim())
            {
                // Two scope tokens are matched after lowercasing. Their prefix differs from the
                // DMM reader's even where the enum member names coincide, so one script word
                // cannot select both a DMM type and a scope type.
                case "cmbesco_picoscope": v = LegacyTestRigScopeType.PicoScope; break;
                case "cmbesco_stingray": v = LegacyTestRigScopeType.StingRay; break;
                default: throw new CommandParameterException("LegacyTestRigScopeType not recognized");
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Read the next item as a legacy test scope trigger mode.
        protected LegacyTestRigScopeTriggerMode readlegacytestrigscopetriggermode()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            // An integer cast with no range check, as in readlegacylabelprintmode, so any Int32 is
            // accepted as a trigger mode.
            var vi = Convert.ToInt32(m_readitempos.Value);
            var v = (LegacyTestRigScopeTriggerMode)vi;

            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Read the next item as a legacy test scope trigger edge.
        protected LegacyTestRigScopeTriggerEdge readlegacytestrigscopetriggeredge()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            // The same unchecked integer cast, so any Int32 is accepted as a trigger edge.
            // Non-numeric text throws FormatException.
            var vi = Convert.ToInt32(m_readitempos.Value);
            var v = (LegacyTestRigScopeTriggerEdge)vi;

            m_readitempos = m_readitempos.Next;
            return v;
        }







        /// Read the next item as a reboot strap type.
        protected LegacyTestRebootStrapType readlegacyrebootstraptype()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LegacyTestRebootStrapType v;
            // This reader normalizes to upper case, so its labels are upper case and xc or Cs both
            // match.
            switch (m_readitempos.Value?.ToUpper().Trim())
            {
                case "XC": v = LegacyTestRebootStrapType.XC; break;
                case "CS": v = LegacyTestRebootStrapType.CS; break;
                default: throw new CommandParameterException("LegacyTestRebootStrapType not recognized");
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }


        /// Read the next item as a multimeter reading rate.
        protected LegacyTestRigDMMMeasurementRate readlegacytestrigmeasurementrate()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LegacyTestRigDMMMeasurementRate v;
            // Single-letter codes are upper-cased first, so f, M and s select Fast, Medium and
            // Slow. Longer text such as FAST throws.
            switch (m_readitempos.Value?.ToUpper().Trim())
            {
                case "F": v = LegacyTestRigDMMMeasurementRate.Fast; break;
                case "M": v = LegacyTestRigDMMMeasurementRate.Medium; break;
                case "S": v = LegacyTestRigDMMMeasurementRate.Slow; break;
                default: throw new CommandParameterException("LegacyTestRebootStrapType not recognized");
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Read the next item as a multimeter measurement range, return a double
        protected double readdmmmeasurementrange()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            // The item is a range index, not a measurement value: it is parsed as an integer and
            // then mapped to a limit below.
            int range = Convert.ToInt32(m_readitempos.Value);

            double v;
            // An index of 1 gives 0.5, 2 gives 5 and 3 gives 50. Every other integer, including 0,
            // negative numbers and 4 or more, falls through to 200. A null item converts to 0 and
            // so also yields 200, while non-numeric text throws FormatException.
            switch (range)
            {
                case 1: v = 0.5; break;
                case 2: v = 5; break;
                case 3: v = 50; break;
                default: v = 200; break;
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }


        /// Read the next item as a legacy signal generator waveform forms type.
        protected LegacyTestRigSIGWaveform readlegacysigwaveform()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LegacyTestRigSIGWaveform v;
            // The text is upper-cased and trimmed, so w_sine or ' W_Sine ' select Sine. The RAMPUP
            // and RAMPDOWN tokens map to the two saw-tooth members.
            switch (m_readitempos.Value?.ToUpper().Trim())
            {
                case "W_SINE": v = LegacyTestRigSIGWaveform.Sine; break;
                case "W_SQUARE": v = LegacyTestRigSIGWaveform.Square; break;
                case "W_TRIANGLE": v = LegacyTestRigSIGWaveform.Triangle; break;
                case "W_RAMPUP": v = LegacyTestRigSIGWaveform.SawToothRampUp; break;
                case "W_RAMPDOWN": v = LegacyTestRigSIGWaveform.SawToothRampDown; break;
                // Any other token throws, including a bare name such as SINE without the W_
                // prefix.
                default: throw new CommandParameterException("LegacyTestRigSIGWaveform not recognized");
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }

        /// Read the next item as a legacy scope analysis variable.
        /// <returns>A LegacyTestRigScopeAnalysisVariable.</returns>
        protected LegacyTestRigScopeAnalysisVariable readlegacyscopequantity()
        {
            if (m_readitempos == null)
            {
                throw new CommandParameterException("LegacyTestScriptCommand - no more parameters to read.");
            }

            LegacyTestRigScopeAnalysisVariable v;
            // Unlike the switch-based readers, this one matches against the enum's own member
            // names with case ignored. Adding a member to LegacyTestRigScopeAnalysisVariable
            // therefore makes a new script token valid without changing this code.
            string var = m_readitempos.Value;
            if (var != null) var = var.ToLower().Trim();
            try
            {
                // Enum.Parse also accepts numeric text, so 3 returns the member value 3 even if no
                // name exists for it, and comma-separated names are combined. A null item reaches
                // this call as null and raises ArgumentNullException.
                v = (LegacyTestRigScopeAnalysisVariable)Enum.Parse(typeof(LegacyTestRigScopeAnalysisVariable), var, true);
            }
            catch
            {
                // Every parse failure, whatever its type, is reported as
                // CommandParameterException, and the cursor stays on the item.
                throw new CommandParameterException("LegacyTestRigScopeAnalysisVariable not recognized.");
            }

            m_readitempos = m_readitempos.Next;
            return v;
        }
        #endregion


        #region class methods
        
        /// <summary>
        /// Gets the id of a command starting from its legacy name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The id.</returns>
        public static LegacyTestCommandId GetIdFromName(string name)
        {
            // null or blank string, nothing to find
            if (String.IsNullOrEmpty(name))
            {
                // Null and empty names are rejected here. A whitespace-only name passes this
                // check, trims to empty below and is then reported as not found.
                throw new CommandParameterException("GetIdFromName() - Name cannot be empty.");
            }

            // represent name the way lookup is organized
            // M43 - change to output i lower case convention
            name = name.ToLower().Trim();

            // name not found in lookup, throw
            if (!m_legacycommandnames.Contains(name))
            {
                // The search compares exactly against the lowercased table, which is why the input
                // was lowercased and trimmed first; for example '  Sleep ' becomes sleep. The
                // message shows the normalized name, not the original text.
                throw new CommandParameterException(String.Format("GetIdFromName() - Name '{0}' not found in lookup.", name));
            }

            // The name's position in the table is taken as the enum value, which holds under the
            // gap-free numbering noted at the static constructor. Example: if sleep sits at index
            // 0, the result is (LegacyTestCommandId)0. IndexOf returns the first match, so
            // lowercase collisions resolve to the earlier member.
            return (LegacyTestCommandId)Array.IndexOf(m_legacycommandnames, name);
        }
        
        /// <summary>
        /// Gets the upper case name representation from its Id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The name upper case.</returns>
        public static string GetUpperCaseNameFromId(LegacyTestCommandId id)
		{
            // Indexes the table by the id's integer value, so an id outside 0 to length minus one
            // throws IndexOutOfRangeException. The result is the lowercased entry upper-cased:
            // PSU_Open gives PSU_OPEN, and the enum's mixed case is not recovered.
            return ((m_legacycommandnames[(Int32)id])).ToUpper();
		}
      
        /// <summary>
        /// Returns a LegacyTestScriptCommand type from its name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The LegacyTestScriptCommand</returns>
        public static LegacyTestScriptCommand NewCommandFromName(string name)
        {
            // get its id
            LegacyTestCommandId id;
            // Assigned both in the try block and in the catch handler, so it is definitely set at
            // the return.
            LegacyTestScriptCommand cmd;
            
            try
            {
                // GetIdFromName throws for empty or unknown names. That exception is caught below
                // and becomes a null result, so callers receive null rather than an exception for
                // any lookup failure.
                id = GetIdFromName(name);
                // Stays null when the id has no case in the switch, and ReadCommand treats that
                // the same as an unknown name.
                cmd = null;

                // Each case builds a new instance, so every returned command has its own cursor;
                // only the name table is shared. Adding a command needs three matching pieces: an
                // enum member, a case here, and a subclass whose CommandId returns that member.
                // ReadFromDefinition compares the script name with the name of CommandId, so a
                // mismatch there makes every read of that command fail.
                switch (id)
                {
                    case LegacyTestCommandId.Sleep:
                        cmd = new LegacyTest_Sleep();
                        break;

                    case LegacyTestCommandId.TellUser:
                        cmd = new LegacyTest_TellUser();
                        break;

                    case LegacyTestCommandId.AskUser:
                        cmd = new LegacyTest_AskUser();
                        break;

                    case LegacyTestCommandId.Beep:
                        cmd = new LegacyTest_Beep();
                        break;

                    case LegacyTestCommandId.SetSourceChipfile:
                        cmd = new LegacyTest_SetSourceChipfile();
                        break;

                    case LegacyTestCommandId.ResetForm:
                        cmd = new LegacyTest_ResetForm();
                        break;

                    case LegacyTestCommandId.SetTestUnits:
                        cmd = new LegacyTest_SetTestUnits();
                        break;

                    case LegacyTestCommandId.SetTestPrecision:
                        cmd = new LegacyTest_SetTestPrecision();
                        break;

                    case LegacyTestCommandId.SetTestFormat:
                        cmd = new LegacyTest_SetTestFormat();
                        break;

                    case LegacyTestCommandId.Display:
                        cmd = new LegacyTest_Display();
                        break;

                    case LegacyTestCommandId.DisplayResult:
                        cmd = new LegacyTest_DisplayResult();
                        break;

                    case LegacyTestCommandId.SetPassFail:
                        cmd = new LegacyTest_SetPassFail();
                        break;

                    case LegacyTestCommandId.LightLED:
                        cmd = new LegacyTest_LightLED();
                        break;

                    case LegacyTestCommandId.CancelLED:
                        cmd = new LegacyTest_CancelLED();
                        break;

                    case LegacyTestCommandId.SetCurrentTest:
                        cmd = new LegacyTest_SetCurrentTest();
                        break;

                    case LegacyTestCommandId.SetFlag:
                        cmd = new LegacyTest_SetFlag();
                        break;

                    case LegacyTestCommandId.ToggleFlag:
                        cmd = new LegacyTest_ToggleFlag();
                        break;

                    case LegacyTestCommandId.AbortOnFalseFlag:
                        cmd = new LegacyTest_AbortOnFalseFlag();
                        break;

                    case LegacyTestCommandId.CopyToAuxFlag:
                        cmd = new LegacyTest_CopyToAuxFlag();
                        break;

                    case LegacyTestCommandId.CopyFromAuxFlag:
                        cmd = new LegacyTest_CopyFromAuxFlag();
                        break;

                    case LegacyTestCommandId.CopyMasterToMain:
                        cmd = new LegacyTest_CopyMasterToMain();
                        break;

                    case LegacyTestCommandId.ANDAuxFlags:
                        cmd = new LegacyTest_ANDAuxFlags();
                        break;

                    case LegacyTestCommandId.ORAuxFlags:
                        cmd = new LegacyTest_ORAuxFlags();
                        break;

                    case LegacyTestCommandId.XORAuxFlags:
                        cmd = new LegacyTest_XORAuxFlags();
                        break;

                    case LegacyTestCommandId.ToggleAuxFlag:
                        cmd = new LegacyTest_ToggleAuxFlag();
                        break;

                    case LegacyTestCommandId.SetAuxFlags:
                        cmd = new LegacyTest_SetAuxFlags();
                        break;

                    case LegacyTestCommandId.SetAuxFlag:
                        cmd = new LegacyTest_SetAuxFlag();
                        break;

                    case LegacyTestCommandId.VerifyTestValue:
                        cmd = new LegacyTest_VerifyTestValue();
                        break;

                    case LegacyTestCommandId.VerifyTestRange:
                        cmd = new LegacyTest_VerifyTestRange();
                        break;

                    case LegacyTestCommandId.VerifyTestValueAccuracy:
                        cmd = new LegacyTest_VerifyTestValueAccuracy();
                        break;

                    case LegacyTestCommandId.VerifyHexRange:
                        cmd = new LegacyTest_VerifyHexRange();
                        break;

                    case LegacyTestCommandId.AddReportOnFail:
                        cmd = new LegacyTest_AddReportOnFail();
                        break;

                    case LegacyTestCommandId.BitTest:
                        cmd = new LegacyTest_BitTest();
                        break;

                    case LegacyTestCommandId.ClearInvalidResult:
                        cmd = new LegacyTest_ClearInvalidResult();
                        break;

                    case LegacyTestCommandId.ClearInvalidMode:
                        cmd = new LegacyTest_ClearInvalidMode();
                        break;

                    case LegacyTestCommandId.UpdateMasterFlag:
                        cmd = new LegacyTest_UpdateMasterFlag();
                        break;

                    case LegacyTestCommandId.OnTestCondition:
                        cmd = new LegacyTest_OnTestCondition();
                        break;

                    case LegacyTestCommandId.End_OnTestCondition:
                        cmd = new LegacyTest_End_OnTestCondition();
                        break;

                    case LegacyTestCommandId.OnMainFlag:
                        cmd = new LegacyTest_OnMainFlag();
                        break;

                    case LegacyTestCommandId.End_OnMainFlag:
                        cmd = new LegacyTest_End_OnMainFlag();
                        break;

                    case LegacyTestCommandId.LoopOnMainFlag:
                        cmd = new LegacyTest_LoopOnMainFlag();
                        break;

                    case LegacyTestCommandId.End_LoopOnMainFlag:
                        cmd = new LegacyTest_End_LoopOnMainFlag();
                        break;

                    case LegacyTestCommandId.SkipOn:
                        cmd = new LegacyTest_SkipOn();
                        break;

                    case LegacyTestCommandId.SkipOff:
                        cmd = new LegacyTest_SkipOff();
                        break;

                    case LegacyTestCommandId.SetField:
                        cmd = new LegacyTest_SetField();
                        break;

                    case LegacyTestCommandId.StoreResult:
                        cmd = new LegacyTest_StoreResult();
                        break;

                    case LegacyTestCommandId.StoreRecord:
                        cmd = new LegacyTest_StoreRecord();
                        break;

                    case LegacyTestCommandId.PrintLanrariaLabelOnPass:
                        cmd = new LegacyTest_PrintLanrariaLabelOnPass();
                        break;

                    case LegacyTestCommandId.PrintWelveVanLabelOnPass:
                        cmd = new LegacyTest_PrintWelveVanLabelOnPass();
                        break;

                    case LegacyTestCommandId.PrintZalbelorLabelOnPass:
                        cmd = new LegacyTest_PrintZalbelorLabelOnPass();
                        break;

                    case LegacyTestCommandId.PrintTALNENIXLabelOnPass:
                        cmd = new LegacyTest_PrintTALNENIXLabelOnPass();
                        break;

                    case LegacyTestCommandId.LoginToElveNoWebService:
                        cmd = new LegacyTest_LoginToElveNoWebService();
                        break;

                    case LegacyTestCommandId.SendCurrentTestEntryToElveNoWebService:
                        cmd = new LegacyTest_SendCurrentTestEntryToElveNoWebService();
                        break;

                    case LegacyTestCommandId.SetToSendEntireTestRecordToElveNoWebService:
                        cmd = new LegacyTest_SetToSendEntireTestRecordToElveNoWebService();
                        break;

                    case LegacyTestCommandId.SendTestResultToElveNoWebService:
                        cmd = new LegacyTest_SendTestResultToElveNoWebService();
                        break;

                    case LegacyTestCommandId.SendStandardTestRecordToElveNoWebServiceOnPass:
                        cmd = new LegacyTest_SendStandardTestRecordToElveNoWebServiceOnPass();
                        break;

                    case LegacyTestCommandId.SetupCodeChipfileIntegration:
                        cmd = new LegacyTest_SetupCodeChipfileIntegration();
                        break;

                    case LegacyTestCommandId.SetCurrentRelayController:
                        cmd = new LegacyTest_SetCurrentRelayController();
                        break;

                    case LegacyTestCommandId.RelaysOn:
                        cmd = new LegacyTest_RelaysOn();
                        break;

                    case LegacyTestCommandId.RelaysOff:
                        cmd = new LegacyTest_RelaysOff();
                        break;

                    case LegacyTestCommandId.AllRelaysOff:
                        cmd = new LegacyTest_AllRelaysOff();
                        break;

                    // Device-prefixed ids such as PSU_, ECU_, DMM_, SIG_ and SCO_ follow the same
                    // pattern. Their script names keep the underscore and are matched in
                    // lowercase, for example psu_open.
                    case LegacyTestCommandId.PSU_Open:
                        cmd = new LegacyTest_PSU_Open();
                        break;

                    case LegacyTestCommandId.PSU_Suspend:
                        cmd = new LegacyTest_PSU_Suspend();
                        break;

                    case LegacyTestCommandId.PSU_Resume:
                        cmd = new LegacyTest_PSU_Resume();
                        break;

                    case LegacyTestCommandId.PSU_Close:
                        cmd = new LegacyTest_PSU_Close();
                        break;

                    case LegacyTestCommandId.PSU_CheckIdentifier:
                        cmd = new LegacyTest_PSU_CheckIdentifier();
                        break;

                    case LegacyTestCommandId.PSU_CheckSoftwareIdentifier:
                        cmd = new LegacyTest_PSU_CheckSoftwareIdentifier();
                        break;

                    case LegacyTestCommandId.PSU_SetVoltage:
                        cmd = new LegacyTest_PSU_SetVoltage();
                        break;

                    case LegacyTestCommandId.PSU_SetCurrentLimit:
                        cmd = new LegacyTest_PSU_SetCurrentLimit();
                        break;

                    case LegacyTestCommandId.PSU_SwitchOn:
                        cmd = new LegacyTest_PSU_SwitchOn();
                        break;

                    case LegacyTestCommandId.PSU_SwitchOff:
                        cmd = new LegacyTest_PSU_SwitchOff();
                        break;

                    case LegacyTestCommandId.PSU_Reset:
                        cmd = new LegacyTest_PSU_Reset();
                        break;

                    case LegacyTestCommandId.PSU_SendCommand:
                        cmd = new LegacyTest_PSU_SendCommand();
                        break;

                    case LegacyTestCommandId.PSU_VerifySetVoltage:
                        cmd = new LegacyTest_PSU_VerifySetVoltage();
                        break;

                    case LegacyTestCommandId.PSU_VerifySetCurrentLimit:
                        cmd = new LegacyTest_PSU_VerifySetCurrentLimit();
                        break;

                    case LegacyTestCommandId.PSU_VerifyOutputVoltage:
                        cmd = new LegacyTest_PSU_VerifyOutputVoltage();
                        break;

                    case LegacyTestCommandId.PSU_VerifyOutputCurrent:
                        cmd = new LegacyTest_PSU_VerifyOutputCurrent();
                        break;

                    // ECU_Open, ECU_OpenCAN and ECU_OpenUSB are distinct keywords. Lookup matches
                    // whole names, so ecu_opencan never resolves to ECU_Open.
                    case LegacyTestCommandId.ECU_Open:
                        cmd = new LegacyTest_ECU_Open();
                        break;

                    case LegacyTestCommandId.ECU_OpenCAN:
                        cmd = new LegacyTest_ECU_OpenCAN();
                        break;

                    case LegacyTestCommandId.ECU_OpenUSB:
                        cmd = new LegacyTest_ECU_OpenUSB();
                        break;

                    case LegacyTestCommandId.ECU_Suspend:
                        cmd = new LegacyTest_ECU_Suspend();
                        break;

                    case LegacyTestCommandId.ECU_Resume:
                        cmd = new LegacyTest_ECU_Resume();
                        break;

                    case LegacyTestCommandId.ECU_Close:
                        cmd = new LegacyTest_ECU_Close();
                        break;

                    case LegacyTestCommandId.ECU_CheckIdentifier:
                        cmd = new LegacyTest_ECU_CheckIdentifier();
                        break;

                    case LegacyTestCommandId.ECU_CheckSoftwareIdentifier:
                        cmd = new LegacyTest_ECU_CheckSoftwareIdentifier();
                        break;

                    case LegacyTestCommandId.ECU_GetSerialNumber:
                        cmd = new LegacyTest_ECU_GetSerialNumber();
                        break;

                    case LegacyTestCommandId.ECU_GetSerialNumberMap:
                        cmd = new LegacyTest_ECU_GetSerialNumberMap();
                        break;

                    case LegacyTestCommandId.ECU_GetBillOfMaterialsNumber:
                        cmd = new LegacyTest_ECU_GetBillOfMaterialsNumber();
                        break;

                    case LegacyTestCommandId.ECU_CheckBillOfMaterialsNumber:
                        cmd = new LegacyTest_ECU_CheckBillOfMaterialsNumber();
                        break;

                    case LegacyTestCommandId.ECU_CheckBillOfMaterialsFilename:
                        cmd = new LegacyTest_ECU_CheckBillOfMaterialsFilename();
                        break;

                    case LegacyTestCommandId.ECU_SendByte:
                        cmd = new LegacyTest_ECU_SendByte();
                        break;

                    case LegacyTestCommandId.ECU_SendBytes:
                        cmd = new LegacyTest_ECU_SendBytes();
                        break;

                    case LegacyTestCommandId.ECU_VerifyByte:
                        cmd = new LegacyTest_ECU_VerifyByte();
                        break;

                    case LegacyTestCommandId.ECU_VerifyByteAccuracy:
                        cmd = new LegacyTest_ECU_VerifyByteAccuracy();
                        break;

                    case LegacyTestCommandId.ECU_VerifyBytes:
                        cmd = new LegacyTest_ECU_VerifyBytes();
                        break;

                    case LegacyTestCommandId.ECU_VerifySignedByte:
                        cmd = new LegacyTest_ECU_VerifySignedByte();
                        break;

                    case LegacyTestCommandId.ECU_VerifySignedByteAccuracy:
                        cmd = new LegacyTest_ECU_VerifySignedByteAccuracy();
                        break;

                    case LegacyTestCommandId.ECU_VerifySignedBytes:
                        cmd = new LegacyTest_ECU_VerifySignedBytes();
                        break;

                    case LegacyTestCommandId.ECU_GetScaledBytes:
                        cmd = new LegacyTest_ECU_GetScaledBytes();
                        break;

                    case LegacyTestCommandId.ECU_GetScaledSignedBytes:
                        cmd = new LegacyTest_ECU_GetScaledSignedBytes();
                        break;

                    case LegacyTestCommandId.ECU_SendMagicCode:
                        cmd = new LegacyTest_ECU_SendMagicCode();
                        break;

                    case LegacyTestCommandId.ECU_SendASynchronousMagicCode:
                        cmd = new LegacyTest_ECU_SendASynchronousMagicCode();
                        break;

                    case LegacyTestCommandId.ECU_CheckASynchronousMagicCode:
                        cmd = new LegacyTest_ECU_CheckASynchronousMagicCode();
                        break;

                    case LegacyTestCommandId.ECU_DownloadCode:
                        cmd = new LegacyTest_ECU_DownloadCode();
                        break;

                    case LegacyTestCommandId.ECU_DownloadCodeWithPrefix:
                        cmd = new LegacyTest_ECU_DownloadCodeWithPrefix();
                        break;

                    case LegacyTestCommandId.ECU_DownloadCodeToSlave:
                        cmd = new LegacyTest_ECU_DownloadCodeToSlave();
                        break;

                    case LegacyTestCommandId.ECU_DownloadChipfile:
                        cmd = new LegacyTest_ECU_DownloadChipfile();
                        break;

                    case LegacyTestCommandId.ECU_DownloadBoxFile:
                        cmd = new LegacyTest_ECU_DownloadBoxFile();
                        break;

                    case LegacyTestCommandId.ECU_TestMaxMin:
                        cmd = new LegacyTest_ECU_TestMaxMin();
                        break;

                    case LegacyTestCommandId.ECU_TestEdgeCount:
                        cmd = new LegacyTest_ECU_TestEdgeCount();
                        break;

                    case LegacyTestCommandId.ECU_SetUnlockCharacteristics:
                        cmd = new LegacyTest_ECU_SetUnlockCharacteristics();
                        break;

                    case LegacyTestCommandId.ECU_TurnOffAllRelays:
                        cmd = new LegacyTest_ECU_TurnOffAllRelays();
                        break;

                    case LegacyTestCommandId.ECU_SetHighBaud:
                        cmd = new LegacyTest_ECU_SetHighBaud();
                        break;

                    case LegacyTestCommandId.ECU_EraseData:
                        cmd = new LegacyTest_ECU_EraseData();
                        break;

                    case LegacyTestCommandId.ECU_Get8bitRealtime:
                        cmd = new LegacyTest_ECU_Get8bitRealtime();
                        break;

                    case LegacyTestCommandId.ECU_Get16bitRealtime:
                        cmd = new LegacyTest_ECU_Get16bitRealtime();
                        break;

                    case LegacyTestCommandId.ECU_TestOutput:
                        cmd = new LegacyTest_ECU_TestOutput();
                        break;

                    case LegacyTestCommandId.ECU_StartTestOutput:
                        cmd = new LegacyTest_ECU_StartTestOutput();
                        break;

                    case LegacyTestCommandId.ECU_EndTestOutput:
                        cmd = new LegacyTest_ECU_EndTestOutput();
                        break;

                    case LegacyTestCommandId.ECU_TestInput:
                        cmd = new LegacyTest_ECU_TestInput();
                        break;

                    case LegacyTestCommandId.ECU_StartTestInput:
                        cmd = new LegacyTest_ECU_StartTestInput();
                        break;

                    case LegacyTestCommandId.ECU_EndTestInput:
                        cmd = new LegacyTest_ECU_EndTestInput();
                        break;

                    case LegacyTestCommandId.ECU_TestEdgeRatio:
                        cmd = new LegacyTest_ECU_TestEdgeRatio();
                        break;

                    case LegacyTestCommandId.ECU_Function:
                        cmd = new LegacyTest_ECU_Function();
                        break;

                    case LegacyTestCommandId.ECU_SetCodeSequence:
                        cmd = new LegacyTest_ECU_SetCodeSequence();
                        break;

                    case LegacyTestCommandId.ECU_ForceUnlock:
                        cmd = new LegacyTest_ECU_ForceUnlock();
                        break;

                    case LegacyTestCommandId.ECU_SetSerialNumberString:
                        cmd = new LegacyTest_ECU_SetSerialNumberString();
                        break;

                    case LegacyTestCommandId.ECU_SetSerialNumberHex:
                        cmd = new LegacyTest_ECU_SetSerialNumberHex();
                        break;

                    case LegacyTestCommandId.ECU_SetSerialNumberStringFromFile:
                        cmd = new LegacyTest_ECU_SetSerialNumberStringFromFile();
                        break;

                    case LegacyTestCommandId.ECU_SetSerialNumberHexFromFile:
                        cmd = new LegacyTest_ECU_SetSerialNumberHexFromFile();
                        break;

                    case LegacyTestCommandId.ECU_SetBillOfMaterialsString:
                        cmd = new LegacyTest_ECU_SetBillOfMaterialsString();
                        break;

                    case LegacyTestCommandId.ECU_SetBillOfMaterialsHex:
                        cmd = new LegacyTest_ECU_SetBillOfMaterialsHex();
                        break;

                    case LegacyTestCommandId.ECU_SetBillOfMaterialsFromFilename:
                        cmd = new LegacyTest_ECU_SetBillOfMaterialsFromFilename();
                        break;

                    case LegacyTestCommandId.ECU_Reboot:
                        cmd = new LegacyTest_ECU_Reboot();
                        break;

                    case LegacyTestCommandId.ECU_UAVProtocolRecieveMessageTest:
                        cmd = new LegacyTest_ECU_UAVProtocolRecieveMessageTest();
                        break;

                    case LegacyTestCommandId.ECU_UAVProtocolIgnitionCutTest:
                        cmd = new LegacyTest_ECU_UAVProtocolIgnitionCutTest();
                        break;

                    // Each id here, as in every group, maps to the class with the same name after
                    // the LegacyTest_ prefix. That pairing lets a script keyword be traced to its
                    // class by name alone.
                    case LegacyTestCommandId.DMM_Open:
                        cmd = new LegacyTest_DMM_Open();
                        break;

                    case LegacyTestCommandId.DMM_Suspend:
                        cmd = new LegacyTest_DMM_Suspend();
                        break;

                    case LegacyTestCommandId.DMM_Resume:
                        cmd = new LegacyTest_DMM_Resume();
                        break;

                    case LegacyTestCommandId.DMM_Close:
                        cmd = new LegacyTest_DMM_Close();
                        break;

                    case LegacyTestCommandId.DMM_CheckIdentifier:
                        cmd = new LegacyTest_DMM_CheckIdentifier();
                        break;

                    case LegacyTestCommandId.DMM_CheckSoftwareIdentifier:
                        cmd = new LegacyTest_DMM_CheckSoftwareIdentifier();
                        break;

                    case LegacyTestCommandId.DMM_SendCommand:
                        cmd = new LegacyTest_DMM_SendCommand();
                        break;

                    case LegacyTestCommandId.DMM_MeasureDCVoltage:
                        cmd = new LegacyTest_DMM_MeasureDCVoltage();
                        break;

                    case LegacyTestCommandId.DMM_MeasureACVoltage:
                        cmd = new LegacyTest_DMM_MeasureACVoltage();
                        break;

                    case LegacyTestCommandId.DMM_MeasureDCCurrent:
                        cmd = new LegacyTest_DMM_MeasureDCCurrent();
                        break;

                    case LegacyTestCommandId.DMM_MeasureACCurrent:
                        cmd = new LegacyTest_DMM_MeasureACCurrent();
                        break;

                    case LegacyTestCommandId.DMM_MeasureResistance:
                        cmd = new LegacyTest_DMM_MeasureResistance();
                        break;

                    case LegacyTestCommandId.DMM_MeasureFrequency:
                        cmd = new LegacyTest_DMM_MeasureFrequency();
                        break;

                    case LegacyTestCommandId.DMM_TakeMeasurement:
                        cmd = new LegacyTest_DMM_TakeMeasurement();
                        break;

                    case LegacyTestCommandId.DMM_VerifyMeasurement:
                        cmd = new LegacyTest_DMM_VerifyMeasurement();
                        break;

                    case LegacyTestCommandId.SIG_Open:
                        cmd = new LegacyTest_SIG_Open();
                        break;

                    case LegacyTestCommandId.SIG_Suspend:
                        cmd = new LegacyTest_SIG_Suspend();
                        break;

                    case LegacyTestCommandId.SIG_Resume:
                        cmd = new LegacyTest_SIG_Resume();
                        break;

                    case LegacyTestCommandId.SIG_Close:
                        cmd = new LegacyTest_SIG_Close();
                        break;

                    case LegacyTestCommandId.SIG_CheckIdentifier:
                        cmd = new LegacyTest_SIG_CheckIdentifier();
                        break;

                    case LegacyTestCommandId.SIG_Reset:
                        cmd = new LegacyTest_SIG_Reset();
                        break;

                    case LegacyTestCommandId.SIG_SendCommand:
                        cmd = new LegacyTest_SIG_SendCommand();
                        break;

                    case LegacyTestCommandId.SIG_SetFunction:
                        cmd = new LegacyTest_SIG_SetFunction();
                        break;

                    case LegacyTestCommandId.SIG_SwitchOn:
                        cmd = new LegacyTest_SIG_SwitchOn();
                        break;

                    case LegacyTestCommandId.SIG_SwitchOff:
                        cmd = new LegacyTest_SIG_SwitchOff();
                        break;

                    case LegacyTestCommandId.SIG_SwitchToRemote:
                        cmd = new LegacyTest_SIG_SwitchToRemote();
                        break;

                    case LegacyTestCommandId.SIG_SwitchToLocal:
                        cmd = new LegacyTest_SIG_SwitchToLocal();
                        break;

                    // Several SCO_ ids share a prefix, such as SCO_Sample, SCO_SampleAndSaveData
                    // and SCO_SampleIgnitionPulse. This causes no ambiguity because GetIdFromName
                    // compares whole names, never prefixes.
                    case LegacyTestCommandId.SCO_Open:
                        cmd = new LegacyTest_SCO_Open();
                        break;

                    case LegacyTestCommandId.SCO_Reset:
                        cmd = new LegacyTest_SCO_Reset();
                        break;

                    case LegacyTestCommandId.SCO_Close:
                        cmd = new LegacyTest_SCO_Close();
                        break;

                    case LegacyTestCommandId.SCO_Calibrate:
                        cmd = new LegacyTest_SCO_Calibrate();
                        break;

                    case LegacyTestCommandId.SCO_SetVoltsPerDivision:
                        cmd = new LegacyTest_SCO_SetVoltsPerDivision();
                        break;

                    case LegacyTestCommandId.SCO_SetMillisecondsPerDivision:
                        cmd = new LegacyTest_SCO_SetMillisecondsPerDivision();
                        break;

                    case LegacyTestCommandId.SCO_SetMicrosecondsPerDivision:
                        cmd = new LegacyTest_SCO_SetMicrosecondsPerDivision();
                        break;

                    case LegacyTestCommandId.SCO_SetTriggerLevel:
                        cmd = new LegacyTest_SCO_SetTriggerLevel();
                        break;

                    case LegacyTestCommandId.SCO_SetTriggerMode:
                        cmd = new LegacyTest_SCO_SetTriggerMode();
                        break;

                    case LegacyTestCommandId.SCO_Sample:
                        cmd = new LegacyTest_SCO_Sample();
                        break;

                    case LegacyTestCommandId.SCO_BeginSample:
                        cmd = new LegacyTest_SCO_BeginSample();
                        break;

                    case LegacyTestCommandId.SCO_CheckMaximum:
                        cmd = new LegacyTest_SCO_CheckMaximum();
                        break;

                    case LegacyTestCommandId.SCO_CheckMinimum:
                        cmd = new LegacyTest_SCO_CheckMinimum();
                        break;

                    case LegacyTestCommandId.SCO_CheckPeakToPeak:
                        cmd = new LegacyTest_SCO_CheckPeakToPeak();
                        break;

                    case LegacyTestCommandId.SCO_CheckHighState:
                        cmd = new LegacyTest_SCO_CheckHighState();
                        break;

                    case LegacyTestCommandId.SCO_CheckMiddleState:
                        cmd = new LegacyTest_SCO_CheckMiddleState();
                        break;

                    case LegacyTestCommandId.SCO_CheckLowState:
                        cmd = new LegacyTest_SCO_CheckLowState();
                        break;

                    case LegacyTestCommandId.SCO_CheckPercentAboveVoltage:
                        cmd = new LegacyTest_SCO_CheckPercentAboveVoltage();
                        break;

                    case LegacyTestCommandId.SCO_CheckPercentBelowVoltage:
                        cmd = new LegacyTest_SCO_CheckPercentBelowVoltage();
                        break;

                    case LegacyTestCommandId.SCO_CheckPercentBetweenVoltages:
                        cmd = new LegacyTest_SCO_CheckPercentBetweenVoltages();
                        break;

                    case LegacyTestCommandId.SCO_ShowGraph:
                        cmd = new LegacyTest_SCO_ShowGraph();
                        break;

                    case LegacyTestCommandId.SCO_SampleAndSaveData:
                        cmd = new LegacyTest_SCO_SampleAndSaveData();
                        break;

                    case LegacyTestCommandId.SCO_SampleIgnitionPulse:
                        cmd = new LegacyTest_SCO_SampleIgnitionPulse();
                        break;

                    case LegacyTestCommandId.SCO_SampleInjectorPulse:
                        cmd = new LegacyTest_SCO_SampleInjectorPulse();
                        break;

                    case LegacyTestCommandId.SCO_SampleLowHighLowPulse:
                        cmd = new LegacyTest_SCO_SampleLowHighLowPulse();
                        break;

                    case LegacyTestCommandId.SCO_SampleHighLowHighPulse:
                        cmd = new LegacyTest_SCO_SampleHighLowHighPulse();
                        break;

                    case LegacyTestCommandId.SCO_SampleFSIInjectorPulse:
                        cmd = new LegacyTest_SCO_SampleFSIInjectorPulse();
                        break;

                    case LegacyTestCommandId.SCO_SampleAndCompareToReference:
                        cmd = new LegacyTest_SCO_SampleAndCompareToReference();
                        break;


                    // Case order has no effect on matching, since the switch selects on the id
                    // value, so new cases can be placed anywhere.
                    case LegacyTestCommandId.SCO_CompareToReference:
                        cmd = new LegacyTest_SCO_CompareToReference();
                        break;

                    case LegacyTestCommandId.SCO_CheckSampleQuantity:
                        cmd = new LegacyTest_SCO_CheckSampleQuantity();
                        break;

                    case LegacyTestCommandId.SCO_CheckAverageOnVoltage:
                        cmd = new LegacyTest_SCO_CheckAverageOnVoltage();
                        break;

                    case LegacyTestCommandId.SCO_CheckAverageHighVoltage:
                        cmd = new LegacyTest_SCO_CheckAverageHighVoltage();
                        break;

                    case LegacyTestCommandId.SCO_CheckOnTime:
                        cmd = new LegacyTest_SCO_CheckOnTime();
                        break;

                    case LegacyTestCommandId.SCO_CheckHighTime:
                        cmd = new LegacyTest_SCO_CheckHighTime();
                        break;

                    case LegacyTestCommandId.SCO_CheckLowTime:
                        cmd = new LegacyTest_SCO_CheckLowTime();
                        break;

                    case LegacyTestCommandId.SCO_CheckAverageLowVoltage:
                        cmd = new LegacyTest_SCO_CheckAverageLowVoltage();
                        break;

                    case LegacyTestCommandId.SCO_CheckMaxFlybackVoltage:
                        cmd = new LegacyTest_SCO_CheckMaxFlybackVoltage();
                        break;

                    case LegacyTestCommandId.SCO_CheckAverageClampVoltage:
                        cmd = new LegacyTest_SCO_CheckAverageClampVoltage();
                        break;

                    case LegacyTestCommandId.SCO_CheckFlybackTime:
                        cmd = new LegacyTest_SCO_CheckFlybackTime();
                        break;

                    case LegacyTestCommandId.SCO_CheckHighestVoltageBetweenTimes:
                        cmd = new LegacyTest_SCO_CheckHighestVoltageBetweenTimes();
                        break;

                    case LegacyTestCommandId.SCO_CheckLowestVoltageBetweenTimes:
                        cmd = new LegacyTest_SCO_CheckLowestVoltageBetweenTimes();
                        break;

                    case LegacyTestCommandId.SCO_CheckAverageVoltageBetweenTimes:
                        cmd = new LegacyTest_SCO_CheckAverageVoltageBetweenTimes();
                        break;

                    case LegacyTestCommandId.SCO_UseAsDMM:
                        cmd = new LegacyTest_SCO_UseAsDMM();
                        break;

                    // An id that is added to the enum without a case here is still found by
                    // GetIdFromName, but it produces a null command.
                    case LegacyTestCommandId.SCO_UseAsSigGen:
                        cmd = new LegacyTest_SCO_UseAsSigGen();
                        break;
                        

                }
            }
			catch (Exception)
			{
                // Catches everything raised inside the try, including any exception from a
                // command's constructor. To the caller, a failing constructor therefore looks the
                // same as an unknown name.
                cmd = null;
			}

            // Returns either a new command whose cursor has not been set, or null.
            // ReadFromDefinition must still succeed before any read helper works on the returned
            // command.
            return cmd;
        }
      
        #endregion

        #region custom exceptions
        
        // Command unresolved
        public class CommandUnresolvedException : Exception
        {
            /// <summary>
            /// Raised by ReadCommand when the attribute is null, has no items, or names no command
            /// that can be built.
            /// </summary>
            public CommandUnresolvedException(String message)
                : base(message) {}
        }

        // Bad parameter count
        public class CommandParameterCountException : Exception
        {
            /// <summary>
            /// Raised in ReadCommand when ReadFromDefinition returns false, then immediately caught
            /// there and replaced by CommandParameterException with the same message.
            /// </summary>
            public CommandParameterCountException(String message)
                : base(message) { }
        }

        // Bad parameter 
        public class CommandParameterException : Exception
        {
            /// <summary>
            /// Raised by every read helper on a missing or unrecognized item, by GetIdFromName, and
            /// by ReadCommand as the wrapper for any failure while reading parameters.
            /// </summary>
            public CommandParameterException(String message)
                : base(message) { }
        }

        #endregion
    }
}
