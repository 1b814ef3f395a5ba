/*
 * Writes a project file by hand, with two devices sharing one template file and two views, opens
 * it and checks what the open produced. It then saves a copy and loads it back to compare field by
 * field. A second test names a template that is not in any folder and checks that the open fails.
 * Each test has its own random folder under the temp directory, and Dispose stops the host's
 * communications, when a test made a host, before deleting that folder.
 */
using System;
using System.IO;
using System.Linq;
using EldaRix.App;
using EldaRix.App.Projects;
using Xunit;

namespace EldaRix.Tests.App
{
    /// <summary>
    /// A .PJX project opened through the host's AppManager, as a program opens it: the project is
    /// read, the template of each device is loaded by the LoadAllTemplatesForProjectTask, the
    /// devices are created, and the views are read.
    /// </summary>
    [Collection("GarriNex")]
    public class ProjectTests : IDisposable
    {
        /// <summary>
        /// The sample template comes from the Data/EC folder of the test output; a test copies it
        /// into the user folder when it needs it.
        /// </summary>
        public static readonly string SampleTemplate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "EC", "940BC05A.ec2");

        private readonly string m_root;
        private TestHost m_host;

        public ProjectTests()
        {
            m_root = Path.Combine(Path.GetTempPath(), "app-project-" + Path.GetRandomFileName());
            Directory.CreateDirectory(m_root);
        }

        public void Dispose()
        {
            // m_host stays null when a test fails before making a host, so the null check keeps
            // Dispose from throwing.
            if (m_host != null) m_host.StopComms();
            Directory.Delete(m_root, true);
        }

        /// <summary>
        /// Writes rally.pjx into the user folder and names templatefile, as given, as both devices'
        /// TemplateFile. Only MAIN has the variant B and CAN channel 2. The first view is a
        /// RelativeFile path, and the current view matches the Internal "Gauges" view.
        /// </summary>
        private string writeproject(string templatefile)
        {
            string path = Path.Combine(m_host.UserFolder, "rally.pjx");
            File.WriteAllText(path,
                "<HostProject guid=\"5b023576-e2e2-42d1-97d1-0fd8aff5b37d\" Revision=\"2\" title=\"Rally\">" +
                "<Devices>" +
                "<Device key=\"MAIN\" type=\"Main\" model=\"940\"><Variants><Variant>B</Variant></Variants>" +
                "<StandardCANChannel>2</StandardCANChannel><TemplateFile>" + templatefile + "</TemplateFile></Device>" +
                "<Device key=\"AUX0\" type=\"Auxillary\" model=\"940\"><TemplateFile>" + templatefile + "</TemplateFile></Device>" +
                "</Devices>" +
                "<Views>" +
                "<View path=\"views/engine.xml\" location=\"RelativeFile\" type=\"DashboardView\" />" +
                "<View path=\"Gauges\" location=\"Internal\" type=\"DashboardView\" />" +
                "</Views>" +
                "<CurrentView path=\"Gauges\" location=\"Internal\" type=\"DashboardView\" />" +
                "</HostProject>");
            return path;
        }

        [Fact]
        public void ProjectSavedAndLoadedKeepsItsDevicesAndViews()
        {
            m_host = new TestHost(m_root);
            File.Copy(SampleTemplate, Path.Combine(m_host.UserFolder, "940BC05A.ec2"));
            string path = writeproject("940BC05A.ec2");

            Assert.True(m_host.OpenProject(path));
            Project opened = m_host.Projects.CurrentProject;
            // The devices keep their file order, and each one gets both a Template and an ECU once
            // opened.
            Assert.Equal(new[] { "MAIN", "AUX0" }, opened.Devices.Select(d => d.Key).ToArray());
            Assert.All(opened.Devices, d => Assert.NotNull(d.Template));
            Assert.All(opened.Devices, d => Assert.NotNull(d.ECU));
            // The RelativeFile view is joined to the project's folder, here the user folder; the
            // view file itself need not exist.
            Assert.Equal(Path.Combine(m_host.UserFolder, "views/engine.xml"), opened.Views.First.Value.FullPathname);

            string copy = Path.Combine(m_host.UserFolder, "copy.pjx");
            Assert.True(Project.Save<HostProject>((HostProject)opened, copy));
            HostProject loaded = Project.Load<HostProject>(copy);

            Assert.Equal("Rally", loaded.Title);
            Assert.Equal(opened.Guid, loaded.Guid);
            Assert.Equal(2, loaded.Devices.Count);
            // Project.MainDeviceKey finds the device written with key MAIN: only it has variant B.
            ProjectDeviceAssociation main = loaded.GetProjectDeviceAssociation(Project.MainDeviceKey);
            Assert.Equal(ProjectDeviceType.Main, main.DeviceType);
            Assert.Equal("940", main.Model);
            Assert.Equal("B", main.SpecificVariants.Single());
            // The channel is compared as 2u because StandardCANChannel is unsigned.
            Assert.Equal(2u, main.StandardCANChannel);
            Assert.Equal("940BC05A.ec2", main.TemplateFile);
            Assert.Equal(ProjectDeviceType.Auxillary, loaded.GetProjectDeviceAssociation("AUX0").DeviceType);
            Assert.Equal(2, loaded.Views.Count);
            Assert.Equal(Path.Combine(m_host.UserFolder, "views/engine.xml"), loaded.Views.First.Value.FullPathname);
            // The current view is the last one read, the Internal "Gauges" view.
            Assert.True(loaded.Views.Last.Value.IsSameView(loaded.CurrentView));
        }

        /// <summary>
        /// When a device's template cannot be found (a project brought from another machine), the
        /// template task reports the failure, the host is told why, and the project is not kept.
        /// </summary>
        [Fact]
        public void ProjectWhoseTemplateFailsToLoadIsNotOpened()
        {
            m_host = new TestHost(m_root);
            // 940BC05B.ec2 is never copied into any folder, so no template can be found for either
            // device.
            string path = writeproject("940BC05B.ec2");

            Assert.False(m_host.OpenProject(path));
            // Exactly one message reaches the host, the template failure, and no other.
            Assert.Equal(new[] { StandardUserMessage.ProjectControl_FailedToLoadProjectTemplates }, m_host.Messages.ToArray());
            Assert.False(m_host.Projects.HasCurrentProject);
        }
    }
}
