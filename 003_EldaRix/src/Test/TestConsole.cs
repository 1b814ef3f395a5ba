/*
 * Sends test output to up to three sinks: the colored system console, an optional timestamped
 * trace file, and an in-memory list of line models observed through the NewLine and LineUpdate
 * events. Write formats the text, prefixes aborts, and passes the text to each enabled sink.
 * WriteLine also ends the line in the console and the trace, and clears the current line model so
 * the next Write starts a fresh one. OpenTrace starts the trace, and CloseTrace or Dispose
 * releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace EldaRix.Test
{
    /// <summary>
    /// Text of one output line, grown piece by piece by successive Write calls.
    /// </summary>
    public class TestConsoleLineModel
    {
        public String Text { get; set; }

        public TestConsoleLineModel()
        {
            this.Text = "";
        }

        public void Append(String text)
        {
            StringBuilder mytext = new StringBuilder(this.Text);
            mytext.Append(text);
            this.Text = mytext.ToString();
        }
    }

    public class TestConsole : IDisposable
    {
        /// <summary>
        /// Control whether text output via the Write/WriteLine methods
        /// goes to the system console.
        /// 
        /// Default:    TRUE
        /// </summary>
        public Boolean OutputToConsole { get; set; }

        /// <summary>
        /// Control whether DEBUG messages are emitted to the console
        /// using the Write/WriteLine methods.
        /// 
        /// Default:    FALSE
        /// </summary>
        public Boolean DebugToConsole { get; set; }

        /// <summary>
        /// Control whether text output goes simple into an in-memory
        /// ordered list of text lines.
        /// 
        /// Default:    TRUE
        /// </summary>
        public Boolean OutputLines { get; set; }


        /// <summary>
        /// Notify event handlers that a new line has begun.
        /// </summary>
        public event TestConsoleNewItemDelegate NewLine;
        /// <summary>
        /// Raises NewLine only when a handler is attached; with no subscribers the call does
        /// nothing.
        /// </summary>
        protected void notifyNewLine(TestConsoleLineModel line)
        {
            if (NewLine != null) NewLine(line);
        }

        /// <summary>
        /// Notify event handlers that an existing line has been updated.
        /// </summary>
        public event TestConsoleLineUpdateDelegate LineUpdate;
        protected void notifyLineUpdate(TestConsoleLineModel line)
        {
            if (LineUpdate != null) LineUpdate(line);
        }

        /// <summary>
        /// Maintain a list of text lines, as they are output, to make it easier
        /// for observers to follow output in a GUI context.
        /// </summary>
        public LinkedList<TestConsoleLineModel> Lines { get; protected set; }

        /// <summary>
        /// Line model that Write is appending to; null means the next Write creates and announces a
        /// new one.
        /// </summary>
        private TestConsoleLineModel m_currentLine;
        /// <summary>
        /// Base time for the elapsed seconds written in front of each trace entry; only a
        /// successful OpenTrace sets it.
        /// </summary>
        private DateTime m_StartTime;

        /// <summary>
        /// Create a new console class instance.
        /// </summary>
        public TestConsole()
        {
            this.OutputToConsole = true;
            this.DebugToConsole = false;
            this.OutputLines = true;

            this.Lines = new LinkedList<TestConsoleLineModel>();
        }

        public void Dispose()
        {
            this.CloseTrace();
        }

        private StreamWriter m_logwriter;
        /// <summary>
        /// Closes any existing trace first, then opens the file with AutoFlush so each entry
        /// reaches disk as it is written. Any exception returns false with no trace open, and the
        /// start time is kept only when opening succeeds.
        /// </summary>
        public Boolean OpenTrace(String pathname, Boolean append, DateTime startTime)
        {
            try
            {
                this.CloseTrace();
                m_logwriter = new StreamWriter(pathname, append);
                m_logwriter.AutoFlush = true;

                m_StartTime = startTime;

                return true;
            }
            catch
            {
                return false;
            }
        }
        public void CloseTrace()
        {
            if (m_logwriter != null)
            {
                m_logwriter.Flush();
                m_logwriter.Close();
            }
            m_logwriter = null;
        }

        public void Write(String content, TestOut type, params string[] args)
        {
            // Null content produces no output at all; WriteLine still ends the line afterwards.
            if (content == null)
            {
                return;
            }
            // Formatting is applied only when arguments are given, so text containing braces with
            // no arguments is written literally.
            if (args != null && args.Length > 0)
            {
                content = String.Format(content, args);
            }

            StringBuilder content2 = new StringBuilder();
            if (type == TestOut.Abort)
            {
                content2.Append("ABORT: ");
            }
            content2.Append(content);

            if (this.OutputToConsole)
            {
                // Debug text only goes to the console when enabled, but is
                // always emitted to the trace file.
                if (this.DebugToConsole || type != TestOut.Debug)
                {
                    switch (type)
                    {
                        case TestOut.Bad:
                        case TestOut.Abort:
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.BackgroundColor = ConsoleColor.Red;
                            break;
                        case TestOut.Good:
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.BackgroundColor = ConsoleColor.Black;
                            break;
                        case TestOut.Debug:
                            Console.ForegroundColor = ConsoleColor.DarkGray;
                            Console.BackgroundColor = ConsoleColor.Black;
                            break;
                        default:
                            Console.ForegroundColor = ConsoleColor.Gray;
                            Console.BackgroundColor = ConsoleColor.Black;
                            break;
                    }
                    Console.Write(content2.ToString());
                    // Default output already uses gray on black, so colors are restored only after
                    // the other types.
                    if (type != TestOut.Default)
                    {
                        Console.ForegroundColor = ConsoleColor.Gray;
                        Console.BackgroundColor = ConsoleColor.Black;
                    }
                }
            }

            if (m_logwriter != null)
            {
                // Each Write adds its own elapsed-time prefix. For example, Write("a,b") 1.5
                // seconds after the start time writes 1.500,a;b, and two Writes on one line put
                // two prefixed pieces on that trace line.
                m_logwriter.Write((DateTime.Now - m_StartTime).TotalSeconds.ToString("F03"));
                m_logwriter.Write(",");

                // Commas and double quotes are replaced so the message stays one field after the
                // timestamp. Replace changes the builder in place, so when a trace is open the
                // Lines model below also gets the substituted text.
                content2 = content2.Replace(",", ";");
                content2 = content2.Replace("\"", "''");
                m_logwriter.Write(content2.ToString());
            }

            if (this.OutputLines)
            {
                // The first Write after a line end adds a new model to Lines and raises NewLine;
                // the text is appended and LineUpdate fires after that.
                if (m_currentLine == null)
                {
                    m_currentLine = new TestConsoleLineModel();
                    this.Lines.AddLast(m_currentLine);
                    this.notifyNewLine(m_currentLine);
                }
                m_currentLine.Append(content2.ToString());
                this.notifyLineUpdate(m_currentLine);
            }
        }

        public void Write(String content, params String[] args)
        {
            this.Write(content, TestOut.Default, args);
        }

        public void WriteLine(String content, TestOut type, params String[] args)
        {
            this.Write(content, type, args);
            if (this.OutputToConsole)
            {
                Console.WriteLine(); //<-- Emit a blank line
            }

            if (m_logwriter != null)
            {
                m_logwriter.WriteLine();
            }
            // Clearing the current model makes the next Write start a new entry in Lines.
            m_currentLine = null;
        }

        public void WriteLine(String content, params String[] args)
        {
            this.WriteLine(content, TestOut.Default, args);
        }

        public void WriteLine()
        {
            if (this.OutputToConsole)
            {
                Console.WriteLine();
            }

            if (m_logwriter != null)
            {
                m_logwriter.WriteLine();
            }

            // Adds an empty model for the blank line and announces it, then clears the current
            // line so following text goes into another new model.
            if (this.OutputLines)
            {
                m_currentLine = new TestConsoleLineModel();
                this.Lines.AddLast(m_currentLine);
                this.notifyNewLine(m_currentLine);
                m_currentLine = null;
            }
        }
    }
}
