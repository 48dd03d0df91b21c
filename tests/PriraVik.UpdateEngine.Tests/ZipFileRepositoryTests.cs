/*
 * Tests ZipFileRepository, which serves catalogs and downloads from a single bundle zip. The first
 * test fills a bundle with one entry of each kind and checks the lists, package information from a
 * nested package.config, each kind of download, and the repository ID. The second test uses an
 * empty bundle to check error messages and download status when entries are missing, and that a
 * bundle with an unreadable catalog cannot be opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PriraVik.Client.Infrastructure;
using PriraVik.Client.Infrastructure.ModuleRepository;
using PriraVik.Client.Infrastructure.Modules;
using Xunit;

namespace PriraVik.UpdateEngine.Tests
{
    public class ZipFileRepositoryTests : SettingsFolderTest
    {
        [Fact]
        public void BundleListsAndDownloadsComeFromTheZip()
        {
            var bundle = new RepositoryBundle();
            // Catalog items give only a FileName; the repository looks for each file under its
            // kind's folder in the zip, such as SEEDS/seed.zip.
            bundle.Seeds.Add(new SeedItem { FileName = "seed.zip", SeedID = "s1" });
            bundle.Help.Add(new OnlineHelpItem { FileName = "help.zip", HelpFileUniqueID = "h1" });
            bundle.Images.Add(new OnlineImageItem { FileName = "logo.png", ImageGUID = "i1" });
            bundle.CoreLibraries.Add(new OnlineCoreLibraryItem { FileName = "core.zip" });
            var package = new List<InstallPackage> { new InstallPackage { ModuleName = "Mod", VersionNumber = "1.0.0.0" } };
            var group = new OnlinePackageGroup();
            group.Packages.Add(new OnlinePackageRepositoryItem { FolderName = "Mod", FileName = "mod.zip" });
            // Only this module is marked core, so GetCoreModules returns one module while
            // GetModuleList returns both.
            bundle.Modules.Add(new OnlineModule { ModuleID = "core-mod", CoreModule = true, Versions = new List<OnlinePackageGroup> { group } });
            bundle.Modules.Add(new OnlineModule { ModuleID = "plain" });
            bundle.Files.Zip("Modules/Mod/mod.zip", new ZipBuilder().Xml("package.config", package))
                .Add("SEEDS/seed.zip", "seed").Add("Help/help.zip", "help").Add("Images/Images/logo.png", "logo").Add("CoreLibrary/core.zip", "core");
            var repository = new ZipFileRepository(bundle.Save(Path.Combine(Root, "bundle.zip")));

            Assert.Equal("core-mod", repository.GetCoreModules().Single().ModuleID);
            Assert.Equal(2, repository.GetModuleList().Count);
            // No EULA was added, but an empty catalog is still saved, so the list comes back empty
            // instead of failing.
            Assert.Empty(repository.GetEULAList());
            Assert.Equal("Mod", repository.GetPackageInformation("Modules/Mod/mod.zip").Single().ModuleName);

            Assert.Equal("seed", File.ReadAllText(repository.Download(repository.GetSeedList()[0], Root).file));
            Assert.Equal("help", File.ReadAllText(repository.Download(repository.GetHelpList()[0], Root).file));
            // Images are read from Images/Images in the zip and written to Images under the
            // target; GetFullPath normalizes separators before the comparison.
            Assert.Equal(Path.Combine(Root, "Images", "logo.png"), Path.GetFullPath(repository.Download(repository.GetImageList()[0], Root).file));
            Assert.Equal(1, repository.Download(group, Root).Count);
            var download = new DownloadFile { FileType = DownloadItemType.CoreLibrary, FileName = "core.zip" };
            // The download has finished when the call returns, since status and file are checked
            // immediately afterward.
            repository.AsyncDownload(download);
            Assert.Equal(DownloadStatus.Downloaded, download.Status);
            Assert.Equal("core", File.ReadAllText(download.DownloadPath));

            repository.SetRepositorySettings(null);
            // With null settings the repository uses a fixed ID; settings with a UniqueID replace
            // it.
            Assert.Equal("ZIP_REPO_HANDLER_20201008", repository.RepositoryID);
            repository.SetRepositorySettings(new ModuleRepositorySettingItem { UniqueID = "repo-1" });
            Assert.Equal("repo-1", repository.RepositoryID);
        }

        [Fact]
        public void MissingEntriesRaiseTheDocumentedErrors()
        {
            var bundle = new RepositoryBundle();
            var file = bundle.Save(Path.Combine(Root, "bundle.zip"));
            var repository = new ZipFileRepository(file);

            var download = new DownloadFile { FileType = DownloadItemType.Shell, FileName = "none.zip" };
            // The Shell type maps to the Shells folder, as the quoted path shows, and the status
            // stays Pending after the failure.
            var error = Assert.Throws<Exception>(() => repository.AsyncDownload(download));
            Assert.StartsWith("Error downloading the file `Shells/none.zip` from the online repository.", error.Message);
            Assert.NotNull(error.InnerException);
            Assert.Equal(DownloadStatus.Pending, download.Status);

            // The seed error message starts with the seed's ID.
            Assert.StartsWith("Error downloading: s9,", Assert.Throws<Exception>(() => repository.Download(new SeedItem { FileName = "none.zip", SeedID = "s9" }, Root)).Message);
            var group = new OnlinePackageGroup();
            group.Packages.Add(new OnlinePackageRepositoryItem { FolderName = "A", FileName = "a.zip" });
            group.Packages.Add(new OnlinePackageRepositoryItem { FolderName = "B", FileName = "b.zip" });
            // Both missing packages are reported in one exception, one line each, instead of
            // stopping at the first.
            Assert.Equal(2, Assert.Throws<Exception>(() => repository.Download(group, Root)).Message.Split('\n').Count(l => l.StartsWith("Error downloading")));

            // The zip holds only a module catalog whose content does not match its expected type,
            // so opening the repository must throw.
            File.WriteAllBytes(file, new ZipBuilder().Add("Modules/Catalog.XML", "<x/>").ToBytes());
            Assert.ThrowsAny<Exception>(() => new ZipFileRepository(file));
        }
    }
}
