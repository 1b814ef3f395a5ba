/*
 * Searches test record XML files on a background thread for records that match a
 * TestDatabaseQuery, reporting through events as it goes. The query is fixed in the constructor
 * and the base folder lists are supplied through the Add methods before Start is called. The
 * worker first builds, for each selected test script, a list of folders and the files in them
 * whose write time and name fit the query, and counts them. It then loads each file and filters
 * its records by key, run time, result and the optional number lists. Matches are appended to
 * Records and raised through NewRecord, and SearchProgress and SearchComplete follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EldaRix.FileIO;
using EldaRix.Test.Database.Script;

namespace EldaRix.Test.Database.Record
{
    public class TestRecordDatabase
    {
        /// <summary>
        /// Represents a delegate for when a <see cref="TestRecordDatabase"/> finds a new matching record.
        /// </summary>
        /// <param name="record">The new record.</param>
        public delegate void NewRecordDelegate(TestRecord record);
        /// <summary>
        /// Raised with a message and current and total file counts; during folder enumeration both
        /// counts are 0, because the total is not known until the first pass finishes.
        /// </summary>
        public event SearchProgressDelegate SearchProgress;
        public event NewRecordDelegate NewRecord;
        public event Action SearchComplete;

        /// <summary>
        /// Read by the worker for the selected tests, the date range, the result flags, the number
        /// filters and the choice between central and local modern paths.
        /// </summary>
        public TestDatabaseQuery Query { get; protected set; }
        public LinkedList<TestRecord> Records { get; protected set; }
        public LinkedList<String> LocalModernRecordPaths { get; protected set; }
        public LinkedList<String> CentralLegacyRecordPaths { get; protected set; }
        public LinkedList<String> CentralModernRecordPaths { get; protected set; }

        /// <summary>
        /// Each notify helper raises its event only when a handler is attached, and all three are
        /// called from the worker thread, so handlers run there and not on the thread that called
        /// Start.
        /// </summary>
        private void notifySearchProgress(String message, double current, double total)
        {
            if (SearchProgress != null)
            {
                SearchProgress(this, message, current, total);
            }
        }
        private void notifySearchComplete()
        {
            if (SearchComplete != null)
            {
                SearchComplete();
            }
        }
        private void notifyNewRecord(TestRecord record)
        {
            if (NewRecord != null)
            {
                NewRecord(record);
            }
        }

        public TestRecordDatabase(TestDatabaseQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("Must supply query.");
            }
            Query = query;
            Records = new LinkedList<TestRecord>();
            LocalModernRecordPaths = new LinkedList<String>();
            CentralLegacyRecordPaths = new LinkedList<String>();
            CentralModernRecordPaths = new LinkedList<String>();
        }

        /// <summary>
        /// Each Add method replaces the whole list rather than adding to it, so a second call
        /// discards paths from the first; the lists are read by the worker when it runs, so they
        /// should be set before Start.
        /// </summary>
        public void AddLocalModernPaths(IEnumerable<String> paths)
        {
            LocalModernRecordPaths = new LinkedList<String>(paths);
        }
        public void AddCentralModernPaths(IEnumerable<String> paths)
        {
            CentralModernRecordPaths = new LinkedList<String>(paths);
        }
        public void AddCentralLegacyPaths(IEnumerable<String> paths)
        {
            CentralLegacyRecordPaths = new LinkedList<String>(paths);
        }

        private Thread m_Thread;
        /// <summary>
        /// Stopping any earlier search first keeps at most one worker running, and the counters are
        /// reset so progress for the new search starts at zero.
        /// </summary>
        public void Start()
        {
            Stop();
            m_CurrentFile = 0;
            m_TotalFiles = 0;
            m_Thread = new Thread(run);
            m_Thread.Start();
        }
        public void Stop()
        {
            if (m_Thread != null)
            {
                // Aborting raises ThreadAbortException inside run, whose finally block raises
                // SearchComplete before Join returns.
                m_Thread.Abort();
                m_Thread.Join();
                m_Thread = null;
            }
        }

        /// <summary>
        /// Progress counters written by the worker; m_TotalFiles is complete only after the first
        /// pass over all folders.
        /// </summary>
        private int m_CurrentFile;
        private int m_TotalFiles;
        private void run()
        {
            try
            {
                notifySearchProgress("Enumerating Records...", 0, 0);
                LinkedList<TestRecordSearch> scriptsearches = new LinkedList<TestRecordSearch>();
                TestRecordSearch search;
                // One search per selected script: legacy scripts always use the central legacy
                // paths, while modern scripts use central or local paths according to
                // Query.CentralDatabase.
                foreach (TestScriptDatabaseItem tsi in Query.SelectedTests)
                {
                    search = new TestRecordSearch(tsi);
                    scriptsearches.AddLast(search);
                    if (tsi.Type == TestScriptItemType.Legacy)
                    {
                        search.AddFoldersFromBase(CentralLegacyRecordPaths, Query);
                    }
                    else
                    {
                        if (Query.CentralDatabase)
                        {
                            search.AddFoldersFromBase(CentralModernRecordPaths, Query);
                        }
                        else
                        {
                            search.AddFoldersFromBase(LocalModernRecordPaths, Query);
                        }
                    }
                }
                // First pass only collects and counts files, so that the second pass can report
                // progress against a known total.
                m_TotalFiles = 0;
                foreach (TestRecordSearch searchresult in scriptsearches)
                {
                    foreach (String subfolder in searchresult.Folders)
                    {
                        foreach (FastFileInfo file in FastFileInfo.EnumerateFiles(subfolder, "*.xml", SearchOption.TopDirectoryOnly))
                        {
                            // The write time bounds are inclusive, and the name test is a prefix
                            // match, so key "T1" accepts "T1_a.xml" but also "T10.xml"; the exact
                            // key check on each loaded record narrows this later.
                            if (file.LastWriteTime >= Query.StartDate
                                && file.LastWriteTime <= Query.EndDate
                                && file.Name.StartsWith(searchresult.Script.Key))
                            {
                                searchresult.Files.AddLast(file);
                                m_TotalFiles++;
                            }
                        }
                    }
                }
                LinkedList<TestRecord> recordsfromfile;
                bool include;
                foreach (TestRecordSearch searchresult in scriptsearches)
                {
                    foreach (FastFileInfo file in searchresult.Files)
                    {
                        recordsfromfile = TestRecord.LoadRecordsFromFile(file.FullName, false);
                        foreach (TestRecord record in recordsfromfile)
                        {
                            // The script title is set on every loaded record, including records
                            // the filters below then reject.
                            record.Title = searchresult.Script.Title;
                            if (record.Key == searchresult.Script.Key && 
                                record.RunTime >= Query.StartDate && record.RunTime <= Query.EndDate)
                            {
                                include = false;
                                // Pass and Fail are each gated by their own flag; every other
                                // status is gated by IncludeOther.
                                switch (record.OverallResult)
                                {
                                    case (TestFunctionStatus.Pass):
                                        if (Query.IncludePasses)
                                        {
                                            include = true;
                                        }
                                        break;
                                    case (TestFunctionStatus.Fail):
                                        if (Query.IncludeFails)
                                        {
                                            include = true;
                                        }
                                        break;
                                    default:
                                        if (Query.IncludeOther)
                                        {
                                            include = true;
                                        }
                                        break;
                                }
                                // Each non-empty number list narrows the result further, so the
                                // lists combine as AND; an empty list applies no filter.
                                if (include && Query.SerialNumbers.Count > 0)
                                {
                                    include &= record.IncludesAnyOfECUSerialNumbers(Query.SerialNumbers);
                                }
                                if (include && Query.HarnessNumbers.Count > 0)
                                {
                                    include &= record.IncludesAnyOfHarnessNumbers(Query.HarnessNumbers);
                                }
                                if (include && Query.PONumbers.Count > 0)
                                {
                                    include &= record.IncludesAnyOfPurchaseOrderNumbers(Query.PONumbers);
                                }
                                if (include)
                                {
                                    this.Records.AddLast(record);
                                    notifyNewRecord(record);
                                }
                            }
                        }
                        // Counted per file whether or not it yielded matches, so the count reaches
                        // m_TotalFiles when the second pass ends.
                        m_CurrentFile++;
                        // The progress message shows the file path with the current and total
                        // file counts.
                        notifySearchProgress(String.Format("{0} ({1} of {2})", file.FullName, m_CurrentFile, m_TotalFiles), m_CurrentFile, m_TotalFiles);
                    }
                }
            }
            catch (ThreadAbortException e)
            {
                // Catching the abort lets Stop end the search without an unhandled exception on
                // the thread; the runtime re-raises it at the end of this block.
                e.ToString();
            }
            finally
            {
                // Raised however run ends, whether it finished, was aborted by Stop or failed with
                // another exception.
                notifySearchComplete();
            }
        }

        /// <summary>
        /// Holds the folders and the matching files for one script between the counting pass and
        /// the loading pass.
        /// </summary>
        private class TestRecordSearch
        {
            public TestScriptDatabaseItem Script { get; protected set; }
            public LinkedList<String> Folders { get; protected set; }
            public LinkedList<FastFileInfo> Files { get; set; }
            public Boolean IsLegacy
            {
                get
                {
                    if (Script.Type == TestScriptItemType.Legacy)
                    {
                        return true;
                    }
                    return false;
                }
            }

            public TestRecordSearch(TestScriptDatabaseItem script)
            {
                Script = script;
                Folders = new LinkedList<string>();
                Files = new LinkedList<FastFileInfo>();
            }

            public void AddFoldersFromBase(String basefolder, TestDatabaseQuery query)
            {
		        // Legacy records are searched directly in the base folder. For a modern script,
		        // base "Records" with key "T1" yields "Records\T1", plus "Records\T1\Aborted" when
		        // other results are wanted.
		        if (IsLegacy)
                {
                    Folders.AddLast(basefolder);
                    return;
                }
                String folder = Path.Combine(basefolder, Script.Key);
                Folders.AddLast(folder);
                if (query.IncludeOther)
                {
                    Folders.AddLast(Path.Combine(folder, "Aborted"));
                }
            }

            public void AddFoldersFromBase(LinkedList<String> basefolders, TestDatabaseQuery query)
            {
                // A null list of base folders adds no folders, so the script then contributes no
                // files.
                if (basefolders != null)
                {
                    foreach (String basefolder in basefolders)
                    {
                        AddFoldersFromBase(basefolder, query);
                    }
                }
            }
        }
    }
}
