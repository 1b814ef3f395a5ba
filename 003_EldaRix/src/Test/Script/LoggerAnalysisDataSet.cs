/*
 * Groups the CSV files produced for one raw data-logger recording, keeping them in the given
 * order, and tracks which one is currently selected by offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldaRix.Document.SourceText;

namespace EldaRix.Test.Script
{
    public class LoggerAnalysisDataSet
    {
        public Logging.Onboard.DataLoggerType LoggerType;
        public Logging.Onboard.DataLoggerTimebase Timebase;
        public readonly string RawPathname;
        public readonly LinkedList<LoggerAnalysisCSVFile> CSVFiles;
        public LoggerAnalysisCSVFile CurrentFile
        {
            get;
            private set;
        }

        public LoggerAnalysisDataSet(Logging.Onboard.DataLoggerType type,
            Logging.Onboard.DataLoggerTimebase timebase,
            string rawPath, IEnumerable<string> csvFiles)
        {
            LoggerType = type;
            RawPathname = rawPath;
            // Each file is created with this data set as its owner; a null csvFiles leaves the
            // list empty.
            CSVFiles = new LinkedList<LoggerAnalysisCSVFile>();
            Timebase = timebase;
            if (csvFiles != null)
            {
                foreach (string fn in csvFiles)
                {
                    CSVFiles.AddLast(new LoggerAnalysisCSVFile(this, fn));
                }
            }
        }

        /// <summary>
        /// An offset outside 0..Count-1 clears the selection; for example, with three files offset
        /// 3 gives null, while offset 2 picks the last file after ElementAt walks the linked list.
        /// </summary>
        public void SelectCSVFileOffset(int offset)
        {
            if (offset < 0 || offset >= CSVFiles.Count)
            {
                CurrentFile = null;
                return;
            }
            CurrentFile = CSVFiles.ElementAt(offset);
        }
   }
}
