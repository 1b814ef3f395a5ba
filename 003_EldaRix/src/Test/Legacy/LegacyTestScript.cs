/*
 * Reads a legacy test-rig script file, turns each entry of its SCRIPT section into a parsed
 * command, and records parse problems as errors or warnings with their line numbers. Read must run
 * first, because it fills Script, which ExtractPatterns walks to split the script into per-test
 * command sequences and keep one example of each distinct keyword order. The static helpers run
 * Read over every *.rig file in a folder, either returning the scripts or counting how often each
 * command keyword appears. LegacyTestItemSequence holds one such sequence, filtering and merging
 * commands as they are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EldaRix.Document.SourceText;

namespace EldaRix.Test.Legacy
{
    public class LegacyTestScript
    {
        public enum ErrorType
        {
            FailedToOpenFile,
            FailedToProcessFile,
            ScriptSectionNotFound,
            CommandNotRecognized,
            CommandWrongNumberOfParameters,
            CommandInvalidParameters
        }

        /// <summary>
        /// Structure for describing errors encountered when parsing the 
        /// test script.
        /// </summary>
        public class Error
        {
            public ErrorType Type { get; protected set; }
            public int LineNumber { get; protected set; }
            public string Message { get; protected set; }

            public Error(ErrorType type, string message, int linenumber)
            {
                Type = type;
                Message = message;
                LineNumber = linenumber;
            }

            /// <summary>
            /// With this constructor LineNumber keeps its default of 0, so ToString shows "(0)" for
            /// file-level errors.
            /// </summary>
            public Error(ErrorType type, string message)
            {
                Type = type;
                Message = message;
            }

            public override string ToString()
            {
                return String.Format("({0}) {1} '{2}'", LineNumber, Type.ToString(), Message);
            }
        }

        /// <summary>
        /// RENTEVAN .inf file document element containing the script.  This will be
        /// 
        /// [SCRIPT]
        /// SET,...
        /// SET,...
        /// NEXT
        /// </summary>
        public VeldeVoDocumentElement ScriptCommandDefinitions { get; protected set; }
        /// <summary>
        /// Parsed script commands.
        /// </summary>
        public LinkedList<LegacyTestScriptCommand> Script { get; protected set; }
        public LinkedList<LegacyTestScript.Error> Errors { get; protected set; }
        public LinkedList<LegacyTestScript.Error> Warnings { get; protected set; }
        public string ReadPath { get; protected set; }
        /// <summary>
        /// Clears Script, Errors and Warnings on each call, so they only describe the latest file;
        /// returns false if the file cannot be opened or processed, or has no SCRIPT section, and
        /// true otherwise, even when individual commands failed, so callers must check Errors.
        /// </summary>
        public bool Read(string filename)
        {
            Script = new LinkedList<LegacyTestScriptCommand>();
            Errors = new LinkedList<Error>();
            Warnings = new LinkedList<Error>();
            ReadPath = filename;
            LegacyTestRigScriptReader reader;
            try
            {
                // The name must be an absolute path or URI; a relative name makes the Uri
                // constructor throw, which the catch below records as FailedToOpenFile.
                Uri u = new Uri(filename, UriKind.Absolute);
                reader = new LegacyTestRigScriptReader(u);
                if (!reader.Process())
                {
                    Errors.AddLast(new LegacyTestScript.Error(
                        LegacyTestScript.ErrorType.FailedToProcessFile,
                        String.Format("Failed to process {0} as legacy test-script.", filename)));
                    return false;
                }
            }
            catch (Exception e)
            {
                Errors.AddLast(new LegacyTestScript.Error(
                    LegacyTestScript.ErrorType.FailedToOpenFile, e.ToString()));
                return false;
            }
            ScriptCommandDefinitions = reader.GetFirstElementWithKey("SCRIPT");
            // A missing SCRIPT section returns false without adding anything to Errors.
            if (ScriptCommandDefinitions == null)
                return false;
            // Load the script - command keys are the first parameter.
            string errstring;
            LegacyTestScriptCommand cmd;
            for (LinkedListNode<VeldeVoDocumentAttribute> ptr = ScriptCommandDefinitions.Attributes.First;
                ptr != null; ptr = ptr.Next)
            {
                // Each attribute is parsed on its own, so one bad command is reported and skipped
                // while the rest of the script still loads.
                try
                {
                    cmd = LegacyTestScriptCommand.ReadCommand(ptr.Value);
                    Script.AddLast(cmd);
                }
                catch (LegacyTestScriptCommand.CommandUnresolvedException cxe)
                {
                    errstring = String.Format("{0} '{1}'", ptr.Value.ToString(), cxe.Message);
                    // Unrecognized commands only count as warnings, while parameter problems below
                    // count as errors.
                    Warnings.AddLast(new LegacyTestScript.Error(
                        LegacyTestScript.ErrorType.CommandNotRecognized, errstring, ptr.Value.LineNumber));
                }
                catch (LegacyTestScriptCommand.CommandParameterException pxe)
                {
                    errstring = String.Format("{0} '{1}'", ptr.Value.ToString(), pxe.Message);
                    Errors.AddLast(new LegacyTestScript.Error(
                        LegacyTestScript.ErrorType.CommandInvalidParameters, errstring, ptr.Value.LineNumber));
                }
                catch (LegacyTestScriptCommand.CommandParameterCountException ccxe)
                {
                    errstring = String.Format("{0} '{1}'", ptr.Value.ToString(), ccxe.Message);
                    Errors.AddLast(new LegacyTestScript.Error(
                        LegacyTestScript.ErrorType.CommandWrongNumberOfParameters, errstring, ptr.Value.LineNumber));
                }
            }
            return true;
        }

        /// <summary>
        /// Extracts a collection of unique command sequences from the script.
        /// </summary>
        /// <param name="patterns"></param>
        public void ExtractPatterns(LinkedList<LegacyTestItemSequence> patterns)
        {
            LinkedListNode<LegacyTestScriptCommand> ptr;
            LinkedListNode<LegacyTestItemSequence> ptrother;
            LegacyTestScriptCommand cmd;
            LegacyTestItemSequence item = null;
            for (ptr = Script.First; ptr != null; ptr = ptr.Next)
            {
                cmd = ptr.Value;
                if (cmd.CommandId == LegacyTestCommandId.SetCurrentTest ||
                    ptr.Next == null || cmd.CommandId == LegacyTestCommandId.UpdateMasterFlag)
                {
                    bool samepattern = false;
                    // Empty sequences are never compared or stored, which keeps IsSamePattern away
                    // from its zero-count exception.
                    if (item != null && item.Commands.Count > 0)
                    {
                        samepattern = false;
                        for (ptrother = patterns.First; ptrother != null; ptrother = ptrother.Next)
                        {
                            if (item.IsSamePattern(ptrother.Value))
                            {
                                samepattern = true;
                                break;
                            }
                        }
                        if (!samepattern)
                        {
                            patterns.AddLast(item);
                        }
                    }
                    // Only SetCurrentTest opens a new sequence; after UpdateMasterFlag or the last
                    // command, later commands are dropped until the next SetCurrentTest.
                    if (cmd.CommandId == LegacyTestCommandId.SetCurrentTest)
                    {
                        item = new LegacyTestItemSequence();
                    }
                    else
                    {
                        item = null;
                    }
                }

                // The SetCurrentTest command is offered to its own new sequence, but AddCommand
                // keeps it only if its Usage is one of the accepted kinds.
                if (item != null)
                {
                    item.AddCommand(cmd);
                }
            }
        }

        /// <summary>
        /// Counts raw first keywords of SCRIPT entries, not parsed commands, so entries that failed
        /// parameter checks are still counted, while keywords that match no LegacyTestCommandId
        /// name are ignored.
        /// </summary>
        public static String BuildCommandFrequencyHistogram(string folder)
        {
            int i, p;
            string[] names = System.Enum.GetNames(typeof(LegacyTestCommandId));
            int n = names.Length;
            int[] counts = new int[n];
            Dictionary<string, int> hindex = new Dictionary<string, int>();
            for (i = 0; i < n; i++)
            {
                // Names and keys are both upper-cased so matching ignores case; for example, a
                // keyword " relayon " becomes "RELAYON" and counts only if an enum member with
                // that name exists.
                names[i] = names[i].ToUpper();
                hindex[names[i]] = i;
            }
            string[] fnames = System.IO.Directory.GetFiles(folder, "*.rig", System.IO.SearchOption.TopDirectoryOnly);
            for (i = 0; i < fnames.Length; i++)
            {
                LegacyTestScript script = new LegacyTestScript();
                script.Read(fnames[i]);
                // Files that failed to open or lack a SCRIPT section leave this null and add
                // nothing.
                if (script.ScriptCommandDefinitions != null)
                {
                    for (LinkedListNode<VeldeVoDocumentAttribute> ptr = script.ScriptCommandDefinitions.Attributes.First;
                        ptr != null; ptr = ptr.Next)
                    {
                        string cmdkey = ptr.Value.FirstDataItem;
                        cmdkey = cmdkey.Trim();
                        if (!string.IsNullOrEmpty(cmdkey))
                        {
                            cmdkey = cmdkey.ToUpper();
                            if (hindex.ContainsKey(cmdkey))
                            {
                                p = hindex[cmdkey];
                                counts[p]++;
                            }
                        }
                    }
                }
            }
            // Every enum name gets a line "NAME<tab>count" in enum order, including names with a
            // count of 0.
            StringBuilder sb = new StringBuilder();
            for (i = 0; i < n; i++)
            {
                sb.Append(names[i]);
                sb.Append("\t");
                sb.Append(counts[i].ToString());
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Every *.rig file directly in the folder gets a script in the result, even when Read
        /// failed, so callers inspect each script's Errors; if folder is relative, GetFiles returns
        /// relative names and each Read records FailedToOpenFile.
        /// </summary>
        public static LinkedList<LegacyTestScript> ReadAllScriptsInFolder(string folder)
        {
            LinkedList<LegacyTestScript> scripts = new LinkedList<LegacyTestScript>();
            string[] fnames = System.IO.Directory.GetFiles(folder, "*.rig", System.IO.SearchOption.TopDirectoryOnly);
            for (int i = 0; i < fnames.Length; i++)
            {
                LegacyTestScript script = new LegacyTestScript();
                script.Read(fnames[i]);
                scripts.AddLast(script);
            }
            return scripts;
        }

        public void WriteErrorsToConsole()
        {
            for (LinkedListNode<LegacyTestScript.Error> ptr = Errors.First; ptr != null; ptr = ptr.Next)
            {
            }
        }

        public EldaRix.Test.Model.TestItemModelCollection GenerateModel()
        {
            EldaRix.Test.Model.TestItemModelCollection models = new EldaRix.Test.Model.TestItemModelCollection();
            return models;
        }
    }

    /// <summary>
    /// An ordered list of the commands that make up one test item, used as a keyword pattern.
    /// </summary>
    public class LegacyTestItemSequence
    {
        public LinkedList<LegacyTestScriptCommand> Commands { get; protected set; }

        public LegacyTestItemSequence()
        {
            Commands = new LinkedList<LegacyTestScriptCommand>();
        }

        /// <summary>
        /// Consecutive relay commands with the same CommandId are folded into the previous entry by
        /// MergeRelayNumbers instead of being appended; other commands are appended only when their
        /// Usage is one of the listed kinds, and any other command is silently dropped.
        /// </summary>
        public void AddCommand(LegacyTestScriptCommand cmd)
        {
            if (cmd == null)
                throw new Exception("Null command adding to sequence.");
            if ((cmd is LegacyTest_RelayBase) && (Commands.Count > 0) &&
                (Commands.Last.Value.CommandId == cmd.CommandId))
            {
                LegacyTest_RelayBase rb = Commands.Last.Value as LegacyTest_RelayBase;
                LegacyTest_RelayBase rbc = cmd as LegacyTest_RelayBase;
                rb.MergeRelayNumbers(rbc);
            }
            else if (cmd.Usage == LegacyTestCommandUsage.Action ||
               cmd.Usage == LegacyTestCommandUsage.ActionAndTest ||
               cmd.Usage == LegacyTestCommandUsage.Analysis ||
               cmd.Usage == LegacyTestCommandUsage.EndAction ||
               cmd.Usage == LegacyTestCommandUsage.EndMeasureAndAnalyze ||
               cmd.Usage == LegacyTestCommandUsage.EndMeasureAndSaveData ||
               cmd.Usage == LegacyTestCommandUsage.Measure ||
               cmd.Usage == LegacyTestCommandUsage.MeasureAndTest ||
               cmd.Usage == LegacyTestCommandUsage.Test ||
               cmd.Usage == LegacyTestCommandUsage.HardwareCommand)
                Commands.AddLast(cmd);
        }

        /// <summary>
        /// Test for equivalence with another command sequence.  Unline
        /// equality, this tests only the sequence (list) of command
        /// keywords - not parameters.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsSamePattern(LegacyTestItemSequence other)
        {
            // Compares CommandId values position by position; sequences of different lengths never
            // match, and two empty sequences throw instead of matching.
            if (other == null)
                return false;
            if (other.Commands.Count != Commands.Count)
                return false;
            if (Commands.Count == 0)
                throw new Exception("Null commands when trying to match patterns.");
            
            for (LinkedListNode< LegacyTestScriptCommand> ptr = Commands.First, ptrother = other.Commands.First;
                ptr != null && ptrother != null; ptr = ptr.Next, ptrother = ptrother.Next)
            {
                if (ptr.Value.CommandId != ptrother.Value.CommandId)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Lists the CommandTypeString of each command, separated by ", ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (LinkedListNode<LegacyTestScriptCommand> cmd=Commands.First; cmd!=null; cmd=cmd.Next)
            {
                sb.Append(cmd.Value.CommandTypeString);
                if (cmd.Next != null)
                    sb.Append(", ");
            }
            return sb.ToString();
        }
    }

}
