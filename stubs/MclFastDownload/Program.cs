// STAND-IN PROGRAM (tests only): the outside fast download program that
// CANECUFastDataLoadConfiguration.StartFastLoad starts with its config file as the only argument.
// It is no rebuilt program: there is no USB-CAN interface, no speed change and no timing. For each
// logger segment range of the config it copies segment n from the disk folder of the device
// stand-in (file "%08X.raw" of ELDARIX_LOGGER_FOLDER, 64 KiB, erased (0xFF) past what the file
// holds) to offset n * 65536 of the output image, then writes the result log the app reads back.
using System;
using System.IO;

using EldaRix;
using EldaRix.IO;
using EldaRix.IO.CAN;

namespace MclFastDownload
{
    public static class Program
    {
        const int SegmentSize = 0x10000;

        public static int Main(string[] args)
        {
            CANECUFastDataLoadConfiguration config = XmlFiler<CANECUFastDataLoadConfiguration>.Read(args[0]);
            string folder = Environment.GetEnvironmentVariable("ELDARIX_LOGGER_FOLDER");
            CANECUFastDataLoadResultLog log = new CANECUFastDataLoadResultLog();
            log.Result = CANECUFastDataLoadProcessResult.Success;

            // Erased (0xFF) wherever no segment is written.
            byte[] image = new byte[config.RawFileSize];
            for (long i = 0; i < image.LongLength; i++)
                image[i] = 0xFF;
            foreach (CANECUFastDataLoadConfiguration.SegmentRange range in config.SegmentRanges)
            {
                if (range.RangeDataClass != DataClass.Logger)
                    continue;
                log.TotalBytes += (uint)range.NumberSegments * SegmentSize;
                for (int n = range.StartSegment; n < range.StartSegment + range.NumberSegments; n++)
                {
                    string path = Path.Combine(folder, string.Format("{0:X8}.raw", n));
                    if (!File.Exists(path))
                    {
                        log.Result = CANECUFastDataLoadProcessResult.ReadDataFail;
                        log.Message = path + " is missing.";
                        continue;
                    }
                    byte[] written = File.ReadAllBytes(path);
                    Array.Copy(written, 0, image, (long)n * SegmentSize, Math.Min(written.Length, SegmentSize));
                    log.NumberBytesRead += SegmentSize;
                }
            }

            if (log.Result == CANECUFastDataLoadProcessResult.Success)
                File.WriteAllBytes(config.OutputFile, image);
            XmlFiler<CANECUFastDataLoadResultLog>.Write(config.LogFile, log);
            return 0;
        }
    }
}
