/*
 * Checks that the installer's maintenance calls and the catalog cleaner change the saved module
 * and shell catalogs as expected. Each test installs real module packages through the same
 * installer that is under test, then runs one maintenance step at a time. The catalog is reloaded
 * from disk after each step, so every assertion checks what was saved, not an object in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PriraVik.Client.Infrastructure;
using PriraVik.Client.Infrastructure.ModuleRepository;
using PriraVik.Client.Infrastructure.Modules;
using PriraVik.Client.Infrastructure.Services;
using PriraVik.Desktop.ModuleCatalogCleaner.Services;
using PriraVik.Desktop.ModuleManager.ModuleInstaller;
using PriraVik.Installer.CustomActions;
using Xunit;

namespace PriraVik.UpdateEngine.Tests
{
    public class CatalogMaintenanceTests : SettingsFolderTest
    {
        /// <summary>
        /// Builds a package zip under Root with a unique name and installs it as a single module
        /// download. It asserts that the install reported no error, so the later steps start from
        /// real catalog entries and module folders.
        /// </summary>
        private void Install(string moduleID, string version)
        {
            var zip = ModulePackage(moduleID, version).Save(Path.Combine(Root, Guid.NewGuid() + ".zip"));
            var log = new StringBuilder();
            var download = new DownloadFile { FileType = DownloadItemType.Module, DownloadPath = zip, ModuleID = moduleID, Name = moduleID, Version = new ModuleVersion(version) };
            Assert.False(new ToolboxPackageInstaller().InstallModules(new List<DownloadFile> { download }, ref log).Single().Error);
        }

        [Fact]
        public void InstallerMaintenanceCallsChangeTheCatalog()
        {
            Install("mod", "1.0.0.0");
            Install("other", "1.0.0.0");
            var installer = new ToolboxPackageInstaller();

            // Only the group "mod" gets the repository ID; "other" keeps an empty one, and the
            // test checks both.
            installer.UpdateModulesRepository("mod", "repo-9");
            var catalog = LoadModuleCatalog();
            Assert.All(catalog.Modules.Where(m => m.PackageGroupID == "mod"), m => Assert.Equal("repo-9", m.RepositoryID));
            Assert.Equal("repo-9", catalog.InstalledPackageGroups.Single(g => g.ModuleID == "mod").RepositoryID);
            Assert.Equal("", catalog.InstalledPackageGroups.Single(g => g.ModuleID == "other").RepositoryID);
            // Clears the repository ID on every installed package, whichever group it belongs to.
            installer.ResetRepositoriyIDs();
            Assert.All(LoadModuleCatalog().InstalledPackages, p => Assert.Equal("", p.RepositoryID));

            // BackDateModuleCatalog needs an UpdateFromZIP instance, so a bundle with nothing
            // added is saved just to build one. Every installed package group then reads 0.0.0.0.
            new UpdateFromZIP(new RepositoryBundle().Save(Path.Combine(Root, "b.zip"))).BackDateModuleCatalog();
            Assert.All(LoadModuleCatalog().InstalledPackageGroups, g => Assert.Equal("0.0.0.0", g.Version.ToString()));

            installer.DisableModules("mod");
            // Disabling an ID with nothing installed must not throw, and it must leave "other"
            // enabled.
            installer.DisableModules("nothing-installed");
            Assert.False(LoadModuleCatalog().Modules.Single(m => m.PackageGroupID == "mod").Enabled);
            Assert.True(LoadModuleCatalog().Modules.Single(m => m.PackageGroupID == "other").Enabled);

            // The folder is read before deletion because its path is expected as the only line of
            // ModulesToDelete.ini afterwards.
            var folder = LoadModuleCatalog().Modules.Single(m => m.PackageGroupID == "mod").Folder;
            installer.DeleteInstalledModule("nothing-installed");
            installer.DeleteInstalledModule("mod");
            catalog = LoadModuleCatalog();
            Assert.DoesNotContain(catalog.Modules, m => m.PackageGroupID == "mod");
            Assert.DoesNotContain(catalog.InstalledPackageGroups, g => g.ModuleID == "mod");
            // Only the package of "other" is left.
            Assert.Single(catalog.InstalledPackages);
            Assert.Equal(folder, File.ReadAllLines(Settings("Modules/ModulesToDelete.ini")).Single());
        }

        [Fact]
        public void OldDisabledModulesAndShellsAreCleaned()
        {
            for (var i = 1; i <= 5; i++)
                Install("mod", "1.0.0." + i);
            var catalog = LoadModuleCatalog();
            Assert.Equal(new[] { "1.0.0.2", "1.0.0.3", "1.0.0.4", "1.0.0.5" }, catalog.Modules.Select(m => m.ModuleVersion.ToString()).OrderBy(v => v));
            Assert.False(Directory.Exists(Settings("Modules/mod/1.0.0.1")));

            var disabled = catalog.Modules.Single(m => m.ModuleVersion.ToString() == "1.0.0.2");
            disabled.InstalledCount = -1;
            catalog.Save();
            var log = new StringBuilder();
            new ToolboxPackageInstaller().DeleteOldModules(ref catalog, ref log);
            Assert.Equal(4, LoadModuleCatalog().Modules.Count); // saving is left to the caller, as in an install
            new ToolboxPackageInstaller().DeleteOldModules();
            Assert.Equal(3, LoadModuleCatalog().Modules.Count);
            Assert.False(Directory.Exists(Settings("Modules/mod/1.0.0.2")));

            IModuleCatalogCleaner cleaner = new ModuleCatalogCleaner();
            cleaner.RemoveOldItems("nothing-installed");
            Assert.Equal(3, LoadModuleCatalog().Modules.Count);
            cleaner.RemoveOldItems();
            Assert.Equal(new[] { "1.0.0.4", "1.0.0.5" }, LoadModuleCatalog().Modules.Select(m => m.ModuleVersion.ToString()).OrderBy(v => v));
            Assert.False(Directory.Exists(Settings("Modules/mod/1.0.0.3")));
            // An empty folder under Modules that no catalog entry points to is removed by
            // RemoveUnlinkedModuleFolders.
            Directory.CreateDirectory(Settings("Modules/Empty"));
            cleaner.RemoveUnlinkedModuleFolders();
            Assert.False(Directory.Exists(Settings("Modules/Empty")));

            var shells = new ShellCatalog();
            shells.Load();
            for (var i = 1; i <= 3; i++)
            {
                var zip = Settings("Shells/v" + i + ".ZIP");
                File.WriteAllText(zip, "shell");
                shells.AddShell(new ShellCatalogItem { ShellCompressedFile = zip, ShellVersion = new ModuleVersion(1, 0, 0, i) });
            }
            shells.ActiveVersion = new ModuleVersion(1, 0, 0, 2); // rolled back
            shells.Save();
            new ModuleCatalogCleaner().CleanShells(1);
            shells.Load();
            Assert.Equal(new[] { "1.0.0.3", "1.0.0.2" }, shells.ShellVersions.Select(s => s.ShellVersion.ToString()));
            Assert.True(File.Exists(Settings("Shells/v2.ZIP")));
            Assert.False(File.Exists(Settings("Shells/v1.ZIP")));
        }
    }
}
