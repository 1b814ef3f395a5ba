/*
 * Turns a folder of logger .raw files, or a .zraw package read through its working folder, into
 * CSV reports, one set per logging session. Main checks the arguments and loads the .ec2 template
 * and the optional profile. It then runs an indexer task that groups the logger files into spans.
 * For each span it runs a loader task that decodes those files into a CSV generator, then lists
 * what was written. Each task is run to completion before the next starts, so the spans are
 * complete before the loop reads them.
 */
using System;
using System.IO;
using System.Threading;

using EldaRix.Compression;
using EldaRix.EC3;
using EldaRix.Logging.Onboard;
using EldaRix.Profiles;

namespace SdLogReport
{
    /// <summary>
    /// Indexes the Type3 logger files of an SD card's folder (or of a .zraw package) into
    /// sessions, then decodes every session with an .ec2 template into CSV reports, the way
    /// SD-Log Manager does for a selected range.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: SdLogReport <folder of .raw files | file.zraw> <template.ec2> <output folder> [profile.xml]");
                // Exit codes: 2 for too few arguments, 1 for an input or template that cannot be
                // read, 0 after all sessions.
                return 2;
            }

            string input = args[0];
            string folder = input;
            if (string.Equals(Path.GetExtension(input), ".zraw", StringComparison.OrdinalIgnoreCase))
            {
                ZRAWFile package = PackedFile.Open<ZRAWFile>(input, true);
                if (package == null)
                {
                    Console.WriteLine("Cannot open {0}.", input);
                    return 1;
                }
                // From here on a package is read through its working folder, exactly like a folder
                // argument.
                folder = package.WorkingFolder;
            }

            Ec3Document template = Ec3Document.FromEC2(args[1]);
            if (template == null)
            {
                Console.WriteLine("Cannot read the template {0}.", args[1]);
                return 1;
            }

            UserProfile profile = null;
            if (args.Length > 3)
            {
                // Without a fourth argument the profile stays null and is passed as null to the
                // generator and to every loader.
                profile = UserProfile.Open(args[3]);
            }

            string output = args[2];
            Directory.CreateDirectory(output);

            Type3DiskLoggerSpanLoaderTask indexer = new Type3DiskLoggerSpanLoaderTask(folder, false);
            run(indexer);
            Console.WriteLine("{0}: {1} logger files, {2} sessions.", input, indexer.NumberOfFilesIndexed, indexer.Spans.Count);

            // One settings object is shared by every session's generator and loader.
            Type3LoggerReportSettings settings = new Type3LoggerReportSettings();
            foreach (Type3LoggerSpan span in indexer.Spans)
            {
                Console.WriteLine("Session {0}: files {1:X8}-{2:X8}, {3}, about {4}.",
                    span.Session, span.StartFile, span.EndFile, span.StartDateTimeString, span.EstimatedDurationString);

                // Reports of a session go to the output folder under the span's base file name.
                Type3CSVReportGenerator generator = new Type3CSVReportGenerator(settings, profile, Path.Combine(output, span.BaseFilename));
                Type3DiskLoggerDataLoaderTask loader = new Type3DiskLoggerDataLoaderTask(folder, span.StartFile, span.NumberFiles,
                    settings, template, profile, generator, false, null);
                run(loader);

                // The pattern matches every CSV in the output folder whose name starts with the
                // generator's base name, so one session may list several files.
                foreach (string report in Directory.GetFiles(output, generator.BaseFilenameNoExt + "*.csv"))
                {
                    Console.WriteLine("  wrote {0} ({1} lines, {2})", report, File.ReadAllLines(report).Length, loader.CurrentResult);
                }
            }
            return 0;
        }

        /// <summary>
        /// Starts the task and polls IsAlive every 20 ms, blocking the caller until the task has
        /// finished.
        /// </summary>
        private static void run(Type3DiskLoggerTaskBase task)
        {
            task.Start();
            while (task.IsAlive)
            {
                Thread.Sleep(20);
            }
        }
    }
}
