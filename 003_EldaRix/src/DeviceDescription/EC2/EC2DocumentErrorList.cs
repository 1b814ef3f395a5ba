/*
 * Collects document errors in the order they are added, as a linked list, and lets callers filter,
 * count, print or summarize them by severity. Each Add method pairs an error type with a fixed
 * DocumentErrorLevel and either a line number (-1 when none is given) or an info string.
 * CopyStructuredTextErrors turns parser errors into syntax-level entries. Dump, GetErrorReport,
 * GetErrorCount and ToString share one filter: an entry passes when its level is at least minimum
 * and, unless maximum is None, at most maximum. GetOverallErrorLevel reports the highest level
 * present.
 */
using System;
using System.Collections.Generic;

namespace EldaRix.DeviceDescription.EC2
{
    /// <summary>
    /// Maintains a list of errors detected in a document file.
    /// </summary>
    public class EC2DocumentErrorList : LinkedList<EC2DocumentError>
    {
        #region methods
        /// <summary>
        /// Standard adder for a certain type 
        /// </summary>
        public void AddNote(EC2DocumentErrorType type, int linenumber)
        {
            AddLast(new EC2DocumentError(TextFile.DocumentErrorLevel.Note, type, linenumber));
            return;
        }

        /// <summary>
        /// Standard adder for a certain type 
        /// </summary>
        public void AddNote(EC2DocumentErrorType type)
        {
            // -1 marks an entry with no line number, and every overload without a line-number
            // argument passes it.
            AddLast(new EC2DocumentError(TextFile.DocumentErrorLevel.Note, type, -1));
            return;
        }

        public void AddNote(EC2DocumentErrorType type, string info)
        {
            // This overload stores free text instead of a line number, through a separate
            // EC2DocumentError constructor.
            AddLast(new EC2DocumentError(TextFile.DocumentErrorLevel.Note, type, info));
            return;
        }

        public void AddWarning(EC2DocumentErrorType type, int linenumber)
        {
            AddLast(new EC2DocumentError(TextFile.DocumentErrorLevel.Warning, type, linenumber));
            return;
        }

        public void AddWarning(EC2DocumentErrorType type)
        {
            AddLast(new EC2DocumentError(TextFile.DocumentErrorLevel.Warning, type, -1));
            return;
        }

        public void AddWarning(EC2DocumentErrorType type, string info)
        {
            AddLast(new EC2DocumentError(TextFile.DocumentErrorLevel.Warning, type, info));
            return;
        }

        public void AddHighLevelError(EC2DocumentErrorType type)
        {
            // High-level errors are recorded at RelationalError and carry no line number.
            AddLast(new EC2DocumentError(TextFile.DocumentErrorLevel.RelationalError, type, -1));
            return;
        }

        public void AddHighLevelError(EC2DocumentErrorType type, string info)
        {
            AddLast(new EC2DocumentError(TextFile.DocumentErrorLevel.RelationalError, type, info));
            return;
        }

        public void AddLowLevelError(EC2DocumentErrorType type, int linenumber)
        {
            // Low-level errors are recorded at StructuralError.
            AddLast(new EC2DocumentError(TextFile.DocumentErrorLevel.StructuralError, type, linenumber));
            return;
        }

        public void AddFileLevelError(EC2DocumentErrorType type, int linenumber)
        {
            // File-level errors are recorded at SyntaxError, the level given to every entry that
            // CopyStructuredTextErrors produces.
            AddLast(new EC2DocumentError(TextFile.DocumentErrorLevel.SyntaxError, type, linenumber));
            return;
        }

        public void CopyStructuredTextErrors(TextFile.Structured.StructuredTextErrorList errors)
        {
            // A null source list adds nothing.
            if (errors == null)
            {
                return;
            }
            for (LinkedListNode<TextFile.Structured.StructuredTextError> node = errors.First; node != null; node = node.Next)
            {
                // Only the three badly-formed kinds are copied, and each keeps its source line
                // number. Any other StructuredTextErrorType adds no entry.
                switch (node.Value.Type)
                {
                    case TextFile.Structured.StructuredTextErrorType.ListBadlyFormed:
                        AddFileLevelError(EC2DocumentErrorType.ListBadlyFormed, node.Value.LineNumber);
                        break;
                    case TextFile.Structured.StructuredTextErrorType.AttributeBadlyFormed:
                        AddFileLevelError(EC2DocumentErrorType.AttributeBadlyFormed, node.Value.LineNumber);
                        break;
                    case TextFile.Structured.StructuredTextErrorType.BlockBadlyFormed:
                        AddFileLevelError(EC2DocumentErrorType.BlockBadlyFormed, node.Value.LineNumber);
                        break;
                }
            }
            return;
        }

        public void Dump(TextFile.DocumentErrorLevel minimum, 
                            TextFile.DocumentErrorLevel maximum, 
                                bool toconsole, bool todebug)
        {
            string outputline;

            LinkedListNode<EC2DocumentError> node = this.First;
            while (node != null)
            {
                // This filter relies on the ordering of DocumentErrorLevel values. It skips
                // entries below minimum, and skips entries above maximum only when maximum is not
                // None. For example, minimum Warning with maximum None keeps Warning and every
                // higher level.
                if ((node.Value.Level < minimum) || 
                        ((node.Value.Level > maximum) && (maximum != TextFile.DocumentErrorLevel.None)))
                {
                    node = node.Next;
                    continue;
                }
                outputline = node.Value.ToString();
                // Lines go to the console only when toconsole is set, and they are written in the
                // order the entries were added.
                if (toconsole)
                {
                    Console.WriteLine(outputline);
                }
                node = node.Next;
            }
            return;
        }

        public string GetErrorReport(TextFile.DocumentErrorLevel minimum, 
                                        TextFile.DocumentErrorLevel maximum)
        {
            // Because the report starts as null, it stays null when no entry passes the filter.
            // Otherwise each passing entry is followed by a newline, so two matches A and B give
            // "A\nB\n".
            string report = null;
            
            LinkedListNode<EC2DocumentError> node = this.First;
            while (node != null)
            {
                if ((node.Value.Level < minimum) || 
                        ((node.Value.Level > maximum) && (maximum != TextFile.DocumentErrorLevel.None)))
                {
                    node = node.Next;
                    continue;
                }
                report += node.Value.ToString();
                report += '\n';
                node = node.Next;
            }
            return report;
        }

        public int GetErrorCount(TextFile.DocumentErrorLevel minimum, 
                                        TextFile.DocumentErrorLevel maximum)
        {
            int errorcount = 0;

            LinkedListNode<EC2DocumentError> node = this.First;
            while (node != null)
            {
                if ((node.Value.Level < minimum) || 
                        ((node.Value.Level > maximum) && (maximum != TextFile.DocumentErrorLevel.None)))
                {
                    node = node.Next;
                    continue;
                }
                // Uses the same filter as the report methods, so it counts exactly the entries
                // GetErrorReport would include.
                errorcount++;
                node = node.Next;
            }
            return errorcount;
        }

        public TextFile.DocumentErrorLevel GetOverallErrorLevel()
        {
            // Starts at None, so an empty list reports None; otherwise the largest Level among the
            // entries is returned.
            TextFile.DocumentErrorLevel errorlevel = TextFile.DocumentErrorLevel.None;

            for (LinkedListNode<EC2DocumentError> node = this.First; node != null; node = node.Next)
            {
                if (node.Value.Level > errorlevel)
                {
                    errorlevel = node.Value.Level;
                }
            }
            return errorlevel;
        }

        public string ToString(TextFile.DocumentErrorLevel minimum, 
                                        TextFile.DocumentErrorLevel maximum)
        {
            // Builds the same text as GetErrorReport, including a null result when nothing
            // matches.
            string outputtext = null;

            LinkedListNode<EC2DocumentError> node = this.First;
            while (node != null)
            {
                if ((node.Value.Level < minimum) || 
                        ((node.Value.Level > maximum) && (maximum != TextFile.DocumentErrorLevel.None)))
                {
                    node = node.Next;
                    continue;
                }
                outputtext += node.Value.ToString();
                outputtext += '\n';
                node = node.Next;
            }
            return outputtext;
        }
        #endregion
    }
}
