/*
 * Builds a template index from a folder of empty .ec2 files plus one unrelated file, then checks
 * which template is picked for a device id.
 */
using System.IO;

using EldaRix.Identifiers;
using Xunit;

namespace EldaRix.Tests.Log
{
    public class TemplateMatchingTests
    {
        [Fact]
        public void TheBestTemplateForADeviceIdIsTheLatestRevisionOfItsFirmware()
        {
            string folder = LoggerFiles.NewFolder();
            foreach (string name in new string[] { "940BC05A.ec2", "940BC05C.ec2", "940BC04D.ec2", "950AC05A.ec2", "readme.txt" })
            {
                // The files are empty, so only their names can place them in the list.
                File.WriteAllText(Path.Combine(folder, name), "");
            }

            // BuildDatabase also writes index.xml into the folder, as the check below confirms.
            DeviceTemplateFileList list = DeviceTemplateFileList.BuildDatabase(folder, "index.xml", false);
            DeviceClassIdentifier id = DeviceClassIdentifier.TryMakeDeviceId("#940BC050");

            // Four templates are listed: the four .ec2 files, without readme.txt.
            Assert.Equal(4, list.Templates.Count);
            Assert.True(File.Exists(Path.Combine(folder, "index.xml")));
            // For #940BC050 the pick is 940BC05C.ec2, not 940BC05A.ec2 or 940BC04D.ec2, and
            // 950AC05A.ec2 is not chosen.
            Assert.Equal("940BC05C.ec2", Path.GetFileName(list.GetBestTemplateForDeviceId(id).Path));
        }
    }
}
