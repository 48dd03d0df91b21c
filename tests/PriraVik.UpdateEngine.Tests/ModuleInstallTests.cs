/*
 * Checks the module installers. ToolboxPackageInstaller.InstallModules installs module and
 * settings packages, disables older versions and reports a failure in its result and log.
 * UpdateFromZIP.InstallModules does the same for packages found inside a repository bundle.
 * Downloads are zips built in the test and saved under Root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PriraVik.Client.Infrastructure;
using PriraVik.Client.Infrastructure.ModuleRepository;
using PriraVik.Client.Infrastructure.Modules;
using PriraVik.Desktop.ModuleManager.ModuleInstaller;
using PriraVik.Installer.CustomActions;
using Xunit;

namespace PriraVik.UpdateEngine.Tests
{
    public class ModuleInstallTests : SettingsFolderTest
    {
        /// <summary>
        /// The resource text carries the version, so installs of different versions can be told
        /// apart on disk.
        /// </summary>
        private static ZipBuilder Package(string version)
        {
            return ModulePackage("Mod", version).Add("Res/strings.txt", "strings " + version);
        }

        /// <summary>
        /// Each zip gets a unique name, so repeated calls never overwrite each other.
        /// </summary>
        private DownloadFile Download(string moduleID, string name, ZipBuilder zip, string version = "1.0.0.0")
        {
            return new DownloadFile
            {
                FileType = DownloadItemType.Module,
                DownloadPath = zip.Save(Path.Combine(Root, Guid.NewGuid().ToString("N") + ".zip")),
                ModuleID = moduleID,
                Name = name,
                Version = new ModuleVersion(version),
                PublishDate = DateTime.Now
            };
        }

        [Fact]
        public void InstallModulesInstallsPackagesAndSettingsAndDisablesOlderVersions()
        {
            // A settings package is a settingFile.XML naming a folder, plus its files. It installs
            // into Modules/<Folder> and is cataloged as a settings module named "Settings." +
            // folder.
            var settings = new ZipBuilder()
                .Xml("settingFile.XML", new ModuleSettingsFile { Folder = "MySettings", Version = new ModuleVersion(3, 0, 0, 0) })
                .Add("Sub/value.cfg", "value");
            var log = new StringBuilder();
            var installer = new ToolboxPackageInstaller();

            var help = Download("help", "Help", new ZipBuilder().Add("help.txt", "help"));
            help.FileType = DownloadItemType.HelpFile;
            // The help download gives no result (two results for three downloads), so
            // InstallModules skips downloads that are not module types.
            var results = installer.InstallModules(new List<DownloadFile> { Download("mod", "Mod", Package("1.0.0.0")), help, Download("set", "My Settings", settings) }, ref log);

            Assert.Equal(2, results.Count);
            Assert.All(results, r => Assert.False(r.Error, r.Message));
            Assert.Equal("strings 1.0.0.0", File.ReadAllText(Settings("Modules/Mod/1.0.0.0/Res/strings.txt")));
            Assert.Equal("value", File.ReadAllText(Settings("Modules/MySettings/Sub/value.cfg")));
            var catalog = LoadModuleCatalog();
            Assert.Equal("Settings.MySettings", catalog.Modules.Single(m => m.SettingsModule).AssemblyName);
            Assert.Equal(2, catalog.InstalledPackageGroups.Count);

            results = installer.InstallModules(new List<DownloadFile> { Download("mod", "Mod", Package("2.0.0.0"), "2.0.0.0") }, ref log);

            Assert.False(results.Single().Error, results[0].Message);
            catalog = LoadModuleCatalog();
            var mods = catalog.Modules.Where(m => m.PackageGroupID == "mod").ToList();
            Assert.False(mods.Single(m => m.ModuleVersion.ToString() == "1.0.0.0").Enabled);
            Assert.True(mods.Single(m => m.ModuleVersion.ToString() == "2.0.0.0").Enabled);
            Assert.Equal("module 2.0.0.0", File.ReadAllText(Settings("Modules/Mod/2.0.0.0/Mod.dll")));
        }

        [Fact]
        public void InstallModulesReportsErrors()
        {
            var log = new StringBuilder();
            var installer = new ToolboxPackageInstaller();

            // An empty list still returns one result: an error reading "No modules to install".
            var none = installer.InstallModules(new List<DownloadFile>(), ref log).Single();
            Assert.True(none.Error);
            Assert.Equal("No modules to install", none.Message);

            var missing = Download("mod", "Mod", Package("1.0.0.0"));
            // The zip is deleted after it is built, so the download path no longer exists.
            File.Delete(missing.DownloadPath);
            var notDownloaded = installer.InstallModules(new List<DownloadFile> { missing }, ref log).Single();
            Assert.True(notDownloaded.Error);
            Assert.Contains("is missing or failed to download", notDownloaded.Message);

            // A package.config with an empty list halts the install and logs why.
            var empty = new ZipBuilder().Xml("package.config", new List<InstallPackage>());
            var emptyList = installer.InstallModules(new List<DownloadFile> { Download("mod", "Mod", empty) }, ref log).Single();
            Assert.True(emptyList.Error);
            Assert.Contains("halted", emptyList.Message);
            Assert.Contains("package list is empty", log.ToString());

            // A zip without package.config fails too. Across all these failures the module catalog
            // file is never written.
            var noFiles = installer.InstallModules(new List<DownloadFile> { Download("mod", "Mod", new ZipBuilder().Add("readme.txt", "x")) }, ref log).Single();
            Assert.True(noFiles.Error);
            Assert.Contains("package file is missing", log.ToString());
            Assert.False(File.Exists(Settings("ModuleCatalog.XML")));
        }

        [Fact]
        public void UpdateFromZipInstallModulesInstallsBundlePackages()
        {
            var bundle = new RepositoryBundle();
            // The package sits in the bundle at Modules/<SubFolder>/<FileName>. The download gives
            // only those two names and no DownloadPath, and UpdateFromZIP finds the file in the
            // bundle.
            bundle.Files.Zip("Modules/Mod/Mod.zip", Package("1.0.0.0"));
            var file = bundle.Save(Path.Combine(Root, "bundle.zip"));
            var log = new StringBuilder();
            var download = new DownloadFile { FileType = DownloadItemType.Module, SubFolder = "Mod", FileName = "Mod.zip", ModuleID = "mod", Name = "Mod", Version = new ModuleVersion(1, 0, 0, 0) };

            var help = new DownloadFile { FileType = DownloadItemType.HelpFile, SubFolder = "Help", FileName = "help.zip", Name = "Help" };
            // The help item gives no result, so a single result is expected.
            var results = new UpdateFromZIP(file).InstallModules(new List<DownloadFile> { download, help }, ref log);

            Assert.False(results.Single().Error, results[0].Message);
            var module = LoadModuleCatalog().Modules.Single();
            Assert.True(module.Enabled);
            Assert.Equal("module 1.0.0.0", File.ReadAllText(Path.Combine(module.Folder, "Mod.dll")));

            var none = new UpdateFromZIP(file).InstallModules(new List<DownloadFile>(), ref log).Single();
            Assert.Equal("No modules to install", none.Message);
        }
    }
}
