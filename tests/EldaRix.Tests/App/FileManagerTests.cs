/*
 * Checks how the host's FileManager sorts files into kinds by extension and picks default and
 * listed folders for each position. It also checks how it turns a template's full path into a path
 * relative to the default folders and back. Each test builds a fresh TestHost over its own random
 * folder under the temp directory, and Dispose deletes that folder with everything in it. The
 * shared xUnit collection keeps these tests from running in parallel with the other tests of that
 * collection.
 */
using System;
using System.IO;
using System.Linq;
using EldaRix.App.Files;
using Xunit;

namespace EldaRix.Tests.App
{
    [Collection("GarriNex")]
    public class FileManagerTests : IDisposable
    {
        private readonly string m_root;

        public FileManagerTests()
        {
            // A random name keeps test runs from sharing or clashing over one folder.
            m_root = Path.Combine(Path.GetTempPath(), "app-files-" + Path.GetRandomFileName());
            Directory.CreateDirectory(m_root);
        }

        public void Dispose()
        {
            // The delete is recursive, so the folders and files a test created go with it.
            Directory.Delete(m_root, true);
        }

        [Fact]
        public void FilesAreClassifiedByExtension()
        {
            var host = new TestHost(m_root);
            FileManager files = host.Files;

            // Extension matching ignores case ("PJX", "Box"), and a full path works as well as a
            // bare name. A name with no extension, or an unknown one, gives None.
            Assert.Equal(ApplicationFileType.Ec2Template, files.GetFileTypeFromPath(Path.Combine(m_root, "940BC05A.ec2")));
            Assert.Equal(ApplicationFileType.Project, files.GetFileTypeFromPath("rally.PJX"));
            Assert.Equal(ApplicationFileType.BoxFile, files.GetFileTypeFromPath("code.Box"));
            Assert.Equal(ApplicationFileType.None, files.GetFileTypeFromPath("readme.txt"));
            Assert.Equal(ApplicationFileType.None, files.GetFileTypeFromPath("noextension"));

            // A folder lists only the files of the kinds asked for.
            foreach (string name in new[] { "a.ec2", "b.EC3", "c.pjx", "d.txt" })
                File.WriteAllText(Path.Combine(host.UserFolder, name), "");
            // AllTemplates takes in both .ec2 and .EC3, so a.ec2 and b.EC3 are listed while c.pjx
            // and d.txt are left out.
            ApplicationFileFolder user = files.GetDefaultApplicationFolder(ApplicationFileType.AllTemplates, ApplicationFolderPosition.User);
            // The names are sorted so the check does not depend on the order GetFiles returns them
            // in.
            string[] templates = user.GetFiles(ApplicationFileType.AllTemplates).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "a.ec2", "b.EC3" }, templates);
        }

        [Fact]
        public void FoldersAreFoundByPosition()
        {
            var host = new TestHost(m_root);
            FileManager files = host.Files;

            Assert.Equal(host.ProgramFolder, files.GetDefaultApplicationFolder(ApplicationFileType.Ec2Template, ApplicationFolderPosition.Program).FolderUri);
            // The sum is asserted, not each list: between them the User and Program positions hold
            // two template folders.
            Assert.Equal(2, files.GetApplicationFolderList(ApplicationFileType.AllTemplates, ApplicationFolderPosition.User).Count
                          + files.GetApplicationFolderList(ApplicationFileType.AllTemplates, ApplicationFolderPosition.Program).Count);
            // No program folder is registered for projects, so the list is empty rather than null.
            Assert.Empty(files.GetApplicationFolderList(ApplicationFileType.Project, ApplicationFolderPosition.Program));
            // No Network folder is registered: the user folder stands in.
            Assert.Equal(host.UserFolder, files.GetDefaultApplicationFolder(ApplicationFileType.AllTemplates, ApplicationFolderPosition.Network).FolderUri);

            // A template is stored relative to the first default folder that holds it, and found again from there.
            string template = Path.Combine(host.ProgramFolder, "ecu", "940BC05A.ec2");
            Directory.CreateDirectory(Path.GetDirectoryName(template));
            File.WriteAllText(template, "");
            string relative = files.GetRelativePathToDefaultLocalFolders(template, ApplicationFileType.AllTemplates);
            Assert.Equal(Path.Combine("ecu", "940BC05A.ec2"), relative);
            Assert.Equal(template, files.GetFirstMatchingLocalFileInDefaultFolders(ApplicationFileType.AllTemplates, "940BC05A.ec2"));
            // A path outside the default folders gives null, though this file was never created.
            Assert.Null(files.GetRelativePathToDefaultLocalFolders(Path.Combine(m_root, "elsewhere.ec2"), ApplicationFileType.AllTemplates));

            ApplicationFolderPosition position;
            string localpath;
            // An http URL is the Online position, and localpath is the URL's path part,
            // "/templates/940BC05A.ec2".
            Assert.True(FileManager.GetPositionOfFile("http://127.0.0.1/templates/940BC05A.ec2", out position, out localpath));
            Assert.Equal(ApplicationFolderPosition.Online, position);
            Assert.Equal("/templates/940BC05A.ec2", localpath);
            // The static call has no host to ask. It reports this local file as User, though it
            // lies in the program folder, and hands back the path unchanged.
            Assert.True(FileManager.GetPositionOfFile(template, out position, out localpath));
            Assert.Equal(ApplicationFolderPosition.User, position);
            Assert.Equal(template, localpath);
        }

        /// <summary>
        /// A folder whose name only begins with a default folder's name is not inside it, so a
        /// template there has no path relative to the default folders.
        /// </summary>
        [Fact]
        public void AFolderThatOnlySharesANamePrefixIsNotInside()
        {
            var host = new TestHost(m_root);
            FileManager files = host.Files;

            // If UserFolder ends in "user", this folder ends in "user2": it shares the prefix but
            // is a sibling, not a subfolder.
            string template = Path.Combine(host.UserFolder + "2", "940BC05A.ec2");
            Directory.CreateDirectory(Path.GetDirectoryName(template));
            File.WriteAllText(template, "");
            Assert.Null(files.GetRelativePathToDefaultLocalFolders(template, ApplicationFileType.AllTemplates));
            // A file directly in the user folder gives its bare name, and it need not exist.
            Assert.Equal("940BC05A.ec2", files.GetRelativePathToDefaultLocalFolders(Path.Combine(host.UserFolder, "940BC05A.ec2"), ApplicationFileType.AllTemplates));
        }
    }
}
