/*
 * Reads a file's description from the lines between a [HISTORY] marker and an [end HISTORY]
 * marker, and reports that descriptions cannot be written back. GetDescription reads the file
 * once, line by line. It starts recording at the start marker and stops at the end marker or at
 * end of file.
 */
using System;
using System.IO;

using EldaRix.Document;

namespace EldaRix.DeviceDescription.EC2
{
    /// <summary>
    /// Provides a description for a file, taken from the text of its
    /// HISTORY section.
    /// </summary>
    public class EC2FileDescriber : IFileDescriber
    {
        public EC2FileDescriber()
        {
            return;
        }

        public string GetDescription(string filepath)
        {
            string linetext;
            string resulttext = null;
            StreamReader reader = null;
            bool recording = false;

            // A missing file, or one that cannot be opened, yields null rather than an exception.
            if (File.Exists(filepath) == false)
            {
                return null;
            }
            try
            {
                reader = File.OpenText(filepath);
            }
            catch (Exception e)
            {
                e.GetType();
                return null;
            }
            while ((linetext = reader.ReadLine()) != null)
            {
                linetext = linetext.Trim();
                // Markers are matched case-insensitively after trimming, so "  [history]" also
                // starts recording. Lines before the marker are skipped.
                if ((recording == false) && (string.Compare("[HISTORY]", linetext, true) == 0))
                {
                    recording = true;
                    continue;
                }
                if ((recording == true) && (string.Compare("[end HISTORY]", linetext, true) == 0))
                {
                    break;
                }
                if (recording == false)
                {
                    continue;
                }
                // Recorded lines are trimmed and then rejoined with CRLF. If the section is absent
                // or has no lines, the result stays null.
                linetext += "\r\n";
                resulttext += linetext;
            }
            reader.Close();
            return resulttext;
        }

        public bool CanSetDescription(string filepath)
        {
            // Writing is not supported, and SetDescription likewise returns false.
            return false;
        }

        public bool SetDescription(string filepath, string description)
        {
            return false;
        }
    }
}
