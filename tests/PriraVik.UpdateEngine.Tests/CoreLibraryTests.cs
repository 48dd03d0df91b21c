/*
 * Checks the path of a core library from queued download to installed files to removal.
 * InstallCoreLibrary only queues a download. CoreInstallOnStartup.Install then extracts the queue,
 * and the Uninstall overloads remove files, folder and catalog record by library ID, by item ID or
 * from an uninstall list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using PriraVik.Client.Infrastructure;
using PriraVik.Client.Infrastructure.ModuleRepository;
using PriraVik.Client.Infrastructure.Services;
using PriraVik.Desktop.ModuleManager.ModuleInstaller;
using Xunit;

namespace PriraVik.UpdateEngine.Tests
{
    public class CoreLibraryTests : SettingsFolderTest
    {
        private void Queue(string libraryID, string subFolder, ZipBuilder zip)
        {
            var log = new StringBuilder();
            var download = new DownloadFile
            {
                FileType = DownloadItemType.CoreLibrary,
                DownloadPath = zip.Save(Path.Combine(Root, libraryID + ".zip")),
                ModuleID = libraryID,
                FileUniqueID = libraryID + "-item",
                Name = libraryID,
                SubFolder = subFolder,
                Version = new ModuleVersion(1, 0, 0, 0)
            };
            var status = new ToolboxPackageInstaller().InstallCoreLibrary(new List<DownloadFile> { download }, ref log).Single();
            Assert.False(status.Error, status.Message);
        }

        [Fact]
        public void QueuedLibraryInstallsAtStartupAndUninstalls()
        {
            Queue("lib", "CoreTwo", new ZipBuilder().Add("two.dll", "two").Add("Nested/deep.txt", "deep"));

            // Install extracts into CoreLibrary/<SubFolder>, keeping nested paths, and empties
            // ToInstall. It records the item with its subfolder and the list of files it wrote.
            new CoreInstallOnStartup().Install();

            Assert.Equal("deep", File.ReadAllText(Settings("CoreLibrary/CoreTwo/Nested/deep.txt")));
            Assert.Empty(Directory.GetFiles(Settings("CoreLibrary/ToInstall")));
            var item = new CoreLibraryRepository().Items.Single();
            Assert.Equal("CoreTwo", item.SubFolder);
            Assert.Equal(2, item.Files.Count(File.Exists));

            var log = new StringBuilder();
            new CoreInstallOnStartup().Uninstall("lib", ref log);

            Assert.False(File.Exists(Settings("CoreLibrary/CoreTwo/Nested/deep.txt")));
            Assert.False(File.Exists(Settings("CoreLibrary/CoreTwo/two.dll")));
            Assert.Empty(new CoreLibraryRepository().Items);
        }

        [Fact]
        public void UninstallByItemAndByUninstallListRemoveFilesFolderAndRecord()
        {
            Queue("one", "One", new ZipBuilder().Add("one.dll", "1"));
            Queue("two", "Two", new ZipBuilder().Add("two.dll", "2"));
            new CoreInstallOnStartup().Install();
            Assert.Equal(2, new CoreLibraryRepository().Items.Count);

            var log = new StringBuilder();
            // An item ID that does not match leaves the files in place. The matching "one-item"
            // removes the whole folder.
            new CoreInstallOnStartup().Uninstall("one", "other-item", ref log);
            Assert.True(File.Exists(Settings("CoreLibrary/One/one.dll")));
            new CoreInstallOnStartup().Uninstall("one", "one-item", ref log);
            Assert.False(Directory.Exists(Settings("CoreLibrary/One")));

            var remove = new List<OnlineCoreLibraryItem> { new OnlineCoreLibraryItem { LibraryUniqueID = "two", ItemUniqueID = "two-item" } };
            // The parameterless Uninstall reads UninstallLibrary.XML, a serialized
            // List<OnlineCoreLibraryItem>, and removes each library it names.
            using (var writer = new StreamWriter(Settings("CoreLibrary/UninstallLibrary.XML")))
            {
                new XmlSerializer(remove.GetType()).Serialize(writer, remove);
            }
            new CoreInstallOnStartup().Uninstall();

            Assert.False(Directory.Exists(Settings("CoreLibrary/Two")));
            Assert.Empty(new CoreLibraryRepository().Items);
        }
    }
}
