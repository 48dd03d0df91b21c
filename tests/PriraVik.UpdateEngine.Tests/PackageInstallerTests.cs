/*
 * Checks that help, EULA, image and shell downloads are copied into the settings folder and
 * recorded in their catalogs. It also checks how each installer reports a missing download, a null
 * list or a package of the wrong type. Results come back one per input, in input order, so a
 * failed item does not stop the items after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PriraVik.Client.Infrastructure;
using PriraVik.Client.Infrastructure.Help;
using PriraVik.Client.Infrastructure.ModuleRepository;
using PriraVik.Desktop.ModuleManager.ModuleInstaller;
using Xunit;

namespace PriraVik.UpdateEngine.Tests
{
    public class PackageInstallerTests : SettingsFolderTest
    {
        /// <summary>
        /// This helper's name hides System.IO.File in this class, hence the fully qualified calls.
        /// It writes the bytes to a random name under Root and gives every download ModuleID m1.
        /// </summary>
        private DownloadFile File(DownloadItemType type, string name, byte[] content)
        {
            var path = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            System.IO.File.WriteAllBytes(path, content);
            return new DownloadFile { FileType = type, DownloadPath = path, Name = name, FileName = name, UnzippedFileName = name, ModuleID = "m1", PackageID = "p1", PublishDate = new DateTime(2026, 1, 1) };
        }

        [Fact]
        public void HelpEulaImageAndShellAreCopiedAndCataloged()
        {
            var installer = new ToolboxPackageInstaller();
            // The help zip extracts into Help/<ModuleID>, keeping subfolders, and is cataloged
            // under m1 with its file name.
            var help = File(DownloadItemType.HelpFile, "guide.txt", new ZipBuilder().Add("guide.txt", "guide").Add("pics/a.png", "a").ToBytes());
            Assert.False(installer.InstallHelp(new List<DownloadFile> { help }).Single().Error);
            Assert.Equal("a", System.IO.File.ReadAllText(Settings("Help/m1/pics/a.png")));
            var helpCatalog = new HelpFileCatalog();
            helpCatalog.Load();
            Assert.Equal("guide.txt", helpCatalog.Catalog.Single(h => h.ModuleHelpFileID == "m1").FileName);

            Assert.False(installer.InstallEULAs(new List<DownloadFile> { File(DownloadItemType.Eula, "eula.rtf", new byte[] { 1 }) }).Single().Error);
            var eulas = new EULACatalog();
            eulas.Load();
            Assert.True(eulas.Eulas.Single().FileExists);

            // "tempImage_logo.png.image" is stored and cataloged as logo.png, with the prefix and
            // the ".image" suffix dropped.
            Assert.False(installer.InstallImages(new List<DownloadFile> { File(DownloadItemType.Image, "tempImage_logo.png.image", new byte[] { 2 }) }).Single().Error);
            Assert.True(System.IO.File.Exists(Settings("Images/logo.png")));
            Assert.Equal("logo.png", ReadXml<List<OnlineImageItem>>(Settings("Images/ImageCatalog.xml")).Single().FileName);

            // A leftover ShellToInstall_ folder is gone once the shells are installed, since no
            // folders remain under Shells.
            Directory.CreateDirectory(Settings("Shells/ShellToInstall_old"));
            var log = new StringBuilder();
            for (var i = 1; i <= 5; i++)
            {
                var shell = File(DownloadItemType.Shell, "shell.zip", new ZipBuilder().Add("Shell.exe", "shell " + i).ToBytes());
                shell.Version = new ModuleVersion(1, 0, 0, i);
                Assert.False(installer.InstallShell(shell, ref log).Error);
            }
            var shells = new ShellCatalog();
            shells.Load();
            Assert.Equal("1.0.0.5", shells.ActiveVersion.ToString());
            Assert.Equal(new[] { "1.0.0.5", "1.0.0.4", "1.0.0.3" }, shells.ShellVersions.Select(s => s.ShellVersion.ToString()));
            Assert.Equal(3, Directory.GetFiles(Settings("Shells")).Length);
            Assert.Empty(Directory.GetDirectories(Settings("Shells")));
            Assert.Equal("shell 5", System.IO.File.ReadAllText(Settings("CoreLibrary/Shell.exe")));
        }

        [Fact]
        public void MissingDownloadsAndWrongPackagesAreReported()
        {
            var installer = new ToolboxPackageInstaller();
            var log = new StringBuilder();
            var missing = new DownloadFile { FileType = DownloadItemType.HelpFile, DownloadPath = Path.Combine(Root, "none.zip") };

            var help = File(DownloadItemType.HelpFile, "guide.txt", new ZipBuilder().Add("guide.txt", "guide").ToBytes());
            // The missing file fails in its own slot, and the valid help after it still installs.
            var helpResults = installer.InstallHelp(new List<DownloadFile> { missing, help });
            Assert.Contains("does not exist", helpResults[0].Message);
            Assert.Equal(new[] { true, false }, helpResults.Select(r => r.Error));
            missing.FileType = DownloadItemType.Image;
            var image = File(DownloadItemType.Image, "logo.png", new byte[] { 2 });
            Assert.Equal(new[] { true, false }, installer.InstallImages(new List<DownloadFile> { missing, image }).Select(r => r.Error));
            missing.FileType = DownloadItemType.Eula;
            Assert.True(installer.InstallEULAs(new List<DownloadFile> { missing }).Single().Error);
            // A null list gives a single error result rather than an exception.
            Assert.True(installer.InstallHelp(null).Single().Error);
            missing.FileType = DownloadItemType.Shell;
            Assert.Contains("is missing or failed to download", installer.InstallShell(missing, ref log).Message);

            // InstallShell rejects a download whose type is not Shell. Across these failures no
            // shell catalog file is created.
            var notShell = File(DownloadItemType.Module, "m.zip", new byte[] { 1 });
            Assert.Equal("File supplied was not a shell package.", installer.InstallShell(notShell, ref log).Message);
            Assert.False(System.IO.File.Exists(Settings("ShellCatalog.XML")));
        }
    }
}
