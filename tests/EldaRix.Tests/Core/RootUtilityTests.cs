/*
 * Checks several core utilities, each on its own resources: a GUID-named temp folder, registry key
 * or lock name. The log test changes the shared CoreEvents.Log, so it saves the detail setting and
 * restores it in finally.
 */
using System;
using System.IO;
using System.Linq;
using EldaRix;
using EldaRix.Document;
using Microsoft.Win32;
using Xunit;

namespace EldaRix.Tests.Core
{
    /// <summary>
    /// The log test turns the process-wide TSV file on and off, which would fail the writes of
    /// tests running beside it, so this class runs alone.
    /// </summary>
    [CollectionDefinition("CoreEvents log", DisableParallelization = true)]
    public class CoreEventsLogCollection
    {
    }

    /// <summary>
    /// The utilities directly in 003_EldaRix/src: XML filing, the log, the text dictionary,
    /// CRC16, registry settings and the application lock.
    /// </summary>
    [Collection("CoreEvents log")]
    public class RootUtilityTests
    {
        /// <summary>
        /// A GUID-named folder under the temp path keeps the files of separate tests and runs
        /// apart.
        /// </summary>
        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "eldarix-core-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void XmlFilerWritesAFolderSnapshotAndReadsItBack()
        {
            string folder = NewFolder();
            string templates = Path.Combine(folder, "templates");
            Directory.CreateDirectory(Path.Combine(templates, "IF70"));
            File.WriteAllText(Path.Combine(templates, "list.txt"), "x");
            File.WriteAllText(Path.Combine(Path.Combine(templates, "IF70"), "IF70123M.ec2"), "[HISTORY]");

            string xml = Path.Combine(folder, "snapshot.xml");
            Assert.True(XmlFiler<FolderSnapshot>.Write(xml, new FolderSnapshot(templates)));

            FolderSnapshot read = XmlFiler<FolderSnapshot>.Read(xml);
            Assert.NotNull(read);
            read.PostRead();
            Assert.Equal(templates, read.Path);
            // AllFiles lists the top-level file before the one in IF70, and that file's Parent is
            // the very object held as the first SubFolders entry.
            Assert.Equal(new[] { "list.txt", "IF70123M.ec2" }, read.AllFiles.Select(f => f.Filename).ToArray());
            Assert.Same(read.SubFolders.First.Value, read.AllFiles.Last.Value.Parent);

            // A file that is not XML of the type reads as null rather than throwing.
            File.WriteAllText(xml, "<Other/>");
            Assert.Null(XmlFiler<FolderSnapshot>.Read(xml));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CoreEventsLogWritesFilteredEventsToATsvFile()
        {
            string folder = NewFolder();
            string path = Path.Combine(folder, "log.tsv");
            CoreEvents log = CoreEvents.Log;
            CoreEvents.LoggerDetail detail = log.Detail;
            try
            {
                // With these three flags on, each row carries Category, Level and Caller columns
                // between the leading tab and the message.
                log.Detail = CoreEvents.LoggerDetail.Category | CoreEvents.LoggerDetail.Level | CoreEvents.LoggerDetail.Caller;
                log.StartTSVFile(path);
                log.Add(CoreEvents.CommonEventType.ECUCommsWarning, "logger not answering");
                // Secret events stay out while the security level is Public.
                log.Add(CoreEvents.CommonEventType.CommsByteData, "0A 0B");
            }
            finally
            {
                // Runs in finally, so the process-wide log stops writing to this file even if Add
                // throws, before the file is read back.
                log.StopTSVFile();
                log.Detail = detail;
            }

            string[] lines = File.ReadAllLines(path);
            Assert.Equal("\tCategory\tType & Subset\tCaller\tMessage", lines[0]);
            string entry = lines.Single(l => l.EndsWith("logger not answering"));
            // Caller holds the calling class and method, and "Warning, Medium" is the level text
            // written for ECUCommsWarning.
            Assert.Equal("\tComms\tWarning, Medium\tRootUtilityTests.CoreEventsLogWritesFilteredEventsToATsvFile\tlogger not answering", entry);
            Assert.DoesNotContain(lines, l => l.Contains("0A 0B"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TextDictionaryLooksUpATranslationAndFallsBackToTheKey()
        {
            TextDictionary dictionary = new TextDictionary();
            dictionary.Add("save settings", "einstellungen speichern", "Button text");

            // "Save Settings" finds the entry added as "save settings", so keys match regardless
            // of case, and CapitaliseFirst raises the first letter of the stored translation.
            Assert.Equal("Einstellungen speichern", dictionary.Lookup("Save Settings", TextDictionary.LookupFormat.CapitaliseFirst));
            // With no entry for "open", the key itself comes back, made upper-case.
            Assert.Equal("OPEN", dictionary.Lookup("open", TextDictionary.LookupFormat.MakeUpper));
        }

        [Fact]
        public void ComputeCRC16MatchesTheByteWiseTableUpdate()
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes("123456789");

            Assert.Equal(0x2189, ChecksumUtility.ComputeCRC16(data, data.Length, 0));
            // A CRC carried from one block into the next gives the CRC of the whole.
            ushort first = ChecksumUtility.ComputeCRC16(data, 4, 0xFFFF);
            Assert.Equal(ChecksumUtility.ComputeCRC16(data, 9, 0xFFFF),
                ChecksumUtility.ComputeCRC16(data.Skip(4).ToArray(), 5, first));
        }

        [Fact]
        public void RegistryStringValueIsWrittenAndReadBack()
        {
            // The GUID keeps each run's key apart. The finally block removes the whole subtree,
            // and passing false means a missing key raises no error.
            string path = "EldaRixTests\\" + Guid.NewGuid().ToString("N");
            RegistryKey key = RegistryUtility.OpenOrCreateCurrentUserSoftwareKey(path);
            Assert.NotNull(key);
            try
            {
                Assert.True(RegistryUtility.SetStringValue(key, "UserFolder", "/home/user/EldaRix"));
                // Closing and reopening shows the value was stored rather than only held by the
                // open key object.
                key.Close();

                RegistryKey again = RegistryUtility.OpenOrCreateCurrentUserSoftwareKey(path);
                Assert.Equal("/home/user/EldaRix", RegistryUtility.GetStringValue(again, "UserFolder"));
                // A name never written reads back as null.
                Assert.Null(RegistryUtility.GetStringValue(again, "SettingsFolder"));
                again.Close();
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree("Software\\" + path, false);
            }
        }

        [Fact]
        public void ApplicationLockIsSeenByASecondLock()
        {
            string id = "{" + Guid.NewGuid().ToString() + "}";
            ApplicationLock first = new ApplicationLock(id);
            Assert.False(first.IsAnotherInstanceRunning);

            ApplicationLock second = new ApplicationLock(id);
            // While the first lock is held, a second one with the same id sees another instance.
            // Both are closed at the end, second first.
            Assert.True(second.IsAnotherInstanceRunning);
            second.Close();
            first.Close();
        }
    }
}
