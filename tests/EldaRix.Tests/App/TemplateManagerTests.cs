/*
 * Checks that the template manager finds the best local template for a device across the program
 * and user folders, loads it, and keeps it for that device. The test copies one sample .ec2 under
 * several names into the two folders, adds a file that is not a template, and then compares the
 * chosen path, the loaded document and later lookups.
 */
using System;
using System.IO;
using EldaRix.EC3;
using EldaRix.Identifiers;
using Xunit;

namespace EldaRix.Tests.App
{
    /// <summary>
    /// TestHost sets static GarriNex hooks, so this test shares the collection that keeps such
    /// tests from running at the same time.
    /// </summary>
    [Collection("GarriNex")]
    public class TemplateManagerTests : IDisposable
    {
        private readonly string m_root;

        public TemplateManagerTests()
        {
            // A random folder name gives each test instance its own tree under the temp path.
            m_root = Path.Combine(Path.GetTempPath(), "app-templates-" + Path.GetRandomFileName());
            Directory.CreateDirectory(m_root);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes the user and program folders that
            // TestHost creates under the root.
            Directory.Delete(m_root, true);
        }

        /// <summary>
        /// The best local template for a device is the one of its firmware group with the highest
        /// revision, from the program and user folders together; loading it converts the .ec2 once
        /// and keeps it for the device.
        /// </summary>
        [Fact]
        public void BestTemplateForADeviceIsFoundInTheFoldersAndLoaded()
        {
            var host = new TestHost(m_root);
            File.Copy(ProjectTests.SampleTemplate, Path.Combine(host.ProgramFolder, "940BC05A.ec2"));
            File.Copy(ProjectTests.SampleTemplate, Path.Combine(host.ProgramFolder, "940BC04D.ec2"));
            File.Copy(ProjectTests.SampleTemplate, Path.Combine(host.UserFolder, "940BC05C.ec2"));
            File.Copy(ProjectTests.SampleTemplate, Path.Combine(host.UserFolder, "950AC05D.ec2"));
            File.WriteAllText(Path.Combine(host.UserFolder, "readme.txt"), "");
            DeviceClassIdentifier device = DeviceClassIdentifier.TryMakeDeviceId("#940BC052");

            // The expected pick is the file in the user folder, not one of the two in the program
            // folder, so both folders are searched as one set; the 950A file and readme.txt are
            // not chosen.
            DeviceTemplateFileIdentifier best = host.Templates.GetBestTemplateFromLocalFoldersForDevice(device);
            Assert.Equal(Path.Combine(host.UserFolder, "940BC05C.ec2"), best.Path);
            // No file matches this id, and the lookup gives null rather than throwing.
            Assert.Null(host.Templates.GetBestTemplateFromLocalFoldersForDevice(DeviceClassIdentifier.TryMakeDeviceId("#940BC030")));

            bool witherrors;
            Ec3Document template = host.Templates.LoadTemplateForDevice(best, device, out witherrors);
            Assert.NotNull(template);
            Assert.False(witherrors);
            Assert.NotNull(template.UserInterface.GetUserItem("RPM"));
            // After the load, the manager returns the same identifier object for the device.
            Assert.Same(best, host.Templates.GetExistingTemplateIdForDevice(device));
            // A second load gives the same document object, so the .ec2 is not converted again.
            Assert.Same(template, host.Templates.LoadTemplateForDevice(best, device, out witherrors));
        }
    }
}
