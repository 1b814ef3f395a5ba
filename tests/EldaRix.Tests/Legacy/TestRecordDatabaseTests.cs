/*
 * Exercises TestRecordDatabase searches over a temporary folder tree of test records. The
 * constructor writes two PumpTest XML records, a January pass and a February fail, and sets each
 * file time to its run time. Dispose deletes the tree after each test, since xUnit builds a new
 * instance per test. Each search builds a query for the PumpTest script and points the database at
 * local paths. It then starts the database and waits up to 20 seconds for SearchComplete before
 * reading Records. The tests cover filtering by date and result, and folders whose names contain
 * braces.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using EldaRix.Test;
using EldaRix.Test.Database;
using EldaRix.Test.Database.Record;
using EldaRix.Test.Database.Script;
using Xunit;

namespace EldaRix.Tests.Legacy
{
    public class TestRecordDatabaseTests : IDisposable
    {
        /// <summary>
        /// Root of the temporary tree, made unique with a GUID so repeated or parallel runs never
        /// share records.
        /// </summary>
        private readonly string m_base;

        public TestRecordDatabaseTests()
        {
            m_base = Path.Combine(Path.GetTempPath(), "EldaRixRecords_" + Guid.NewGuid().ToString("N"));
            // Records go in a subfolder named like the script key that every query selects.
            Directory.CreateDirectory(Path.Combine(m_base, "PumpTest"));
            writerecord("PumpTest_20240110_101500.xml", "Pass", new DateTime(2024, 1, 10, 10, 15, 0));
            writerecord("PumpTest_20240220_101500.xml", "Fail", new DateTime(2024, 2, 20, 10, 15, 0));
        }

        public void Dispose()
        {
            Directory.Delete(m_base, true);
        }

        /// <summary>
        /// Writes a minimal record: the result attribute, a title, the run time in "s" format (for
        /// example 2024-01-10T10:15:00) and one harness serial number that the tests read back.
        /// </summary>
        private void writerecord(string name, string result, DateTime runtime)
        {
            string path = Path.Combine(m_base, "PumpTest", name);
            File.WriteAllText(path,
                "<TestStarTestProcedure key=\"PumpTest\" result=\"" + result + "\">" +
                "<FullTitle>Pump test</FullTitle>" +
                "<InitialRunTime>" + runtime.ToString("s") + "</InitialRunTime>" +
                "<harnessSerialNumber>4711</harnessSerialNumber>" +
                "</TestStarTestProcedure>");
            // The last-write time is set to the run time too, so both the file date and the
            // recorded time fall in the same query range.
            File.SetLastWriteTime(path, runtime);
        }

        /// <summary>
        /// Returns a snapshot array of the found records. The assertion fails the test if the
        /// search doesn't complete within 20 seconds.
        /// </summary>
        private TestRecord[] search(DateTime start, DateTime end, bool passes, bool fails, bool other)
        {
            var query = new TestDatabaseQuery
            {
                SelectedTests = new[] { new TestScriptDatabaseItem { Key = "PumpTest", Title = "Pump", Type = TestScriptItemType.ModernScripted } },
                StartDate = start,
                EndDate = end,
                IncludePasses = passes,
                IncludeFails = fails,
                IncludeOther = other
            };
            var db = new TestRecordDatabase(query);
            db.AddLocalModernPaths(new[] { m_base });
            var done = new ManualResetEvent(false);
            // The handler is attached before Start so a quick completion can't be missed.
            db.SearchComplete += () => done.Set();
            db.Start();
            Assert.True(done.WaitOne(20000));
            return db.Records.ToArray();
        }

        [Fact]
        public void SearchFiltersRecordsByDateAndResult()
        {
            // Only passes across 2024 are selected: the February fail is dropped by result,
            // leaving the January record.
            var passes = search(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), true, false, false);
            var pass = Assert.Single(passes);
            Assert.Equal(TestFunctionStatus.Pass, pass.OverallResult);
            Assert.Equal(new DateTime(2024, 1, 10, 10, 15, 0), pass.RunTime);
            // The title comes from the query item ("Pump"), not from the record's FullTitle "Pump
            // test".
            Assert.Equal("Pump", pass.Title);
            Assert.Equal("4711", Assert.Single(pass.HarnessNumbers));

            // Other results also scan the script's Aborted folder, which need not exist.
            var february = search(new DateTime(2024, 2, 1), new DateTime(2024, 12, 31), true, true, true);
            // February onward with every result kind: the January pass falls before the start
            // date, so only the fail remains.
            Assert.Equal(TestFunctionStatus.Fail, Assert.Single(february).OverallResult);
        }

        [Fact]
        public void SearchReadsEveryRecordUnderAFolderWithBracesInItsName()
        {
            // The records are copied under a braced folder name, with their file times kept so the
            // date filter treats them like the originals.
            string braced = Path.Combine(m_base, "{Line 2}");
            Directory.CreateDirectory(Path.Combine(braced, "PumpTest"));
            foreach (string name in new[] { "PumpTest_20240110_101500.xml", "PumpTest_20240220_101500.xml" })
            {
                string target = Path.Combine(braced, "PumpTest", name);
                File.Copy(Path.Combine(m_base, "PumpTest", name), target);
                File.SetLastWriteTime(target, File.GetLastWriteTime(Path.Combine(m_base, "PumpTest", name)));
            }

            var query = new TestDatabaseQuery
            {
                SelectedTests = new[] { new TestScriptDatabaseItem { Key = "PumpTest", Title = "Pump", Type = TestScriptItemType.ModernScripted } },
                StartDate = new DateTime(2024, 1, 1),
                EndDate = new DateTime(2024, 12, 31),
                IncludePasses = true,
                IncludeFails = true
            };
            var db = new TestRecordDatabase(query);
            db.AddLocalModernPaths(new[] { braced });
            var done = new ManualResetEvent(false);
            db.SearchComplete += () => done.Set();
            db.Start();
            Assert.True(done.WaitOne(20000));

            // Both copies are found, the pass and the fail, since both result filters are on and
            // the range covers both run times.
            Assert.Equal(2, db.Records.Count);
        }
    }
}
