/*
 * Tests UpdateFromZIP.UpdateAll, which reads a bundle zip and installs core libraries, shells,
 * help, images and modules into the settings folder. FullBundle builds a bundle with one item of
 * each kind, a retired library and two shell versions; AddModule adds a module package at a given
 * version. The tests check each installed part, a module upgrade from a later bundle, that an
 * option set to false skips its part, and that a blocked module is neither installed nor upgraded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PriraVik.Client.Infrastructure;
using PriraVik.Client.Infrastructure.Help;
using PriraVik.Client.Infrastructure.ModuleRepository;
using PriraVik.Client.Infrastructure.Modules;
using PriraVik.Installer.CustomActions;
using Xunit;

namespace PriraVik.UpdateEngine.Tests
{
    public class UpdateFromZipTests : SettingsFolderTest
    {
        /// <summary>
        /// Shared by the module and its help item, and the key used by BlockedModuleUpdates in the
        /// blocking test.
        /// </summary>
        private const string ModuleID = "mod-1";

        private static void AddModule(RepositoryBundle bundle, string version, bool core = true)
        {
            bundle.Files.Zip("Modules/Mod/Mod_" + version + ".zip", ModulePackage("Mod", version));
            var group = new OnlinePackageGroup { Version = new ModuleVersion(version), PublishDate = DateTime.Now };
            group.Packages.Add(new OnlinePackageRepositoryItem { FolderName = "Mod", FileName = "Mod_" + version + ".zip", Name = "Mod", PackageID = "pkg-1", Version = new ModuleVersion(version) });
            bundle.Modules.Add(new OnlineModule { ModuleID = ModuleID, ModuleName = "Mod", CoreModule = core, Versions = new List<OnlinePackageGroup> { group } });
        }

        private string FullBundle(string name, string moduleVersion)
        {
            var bundle = new RepositoryBundle();
            bundle.CoreLibraries.Add(new OnlineCoreLibraryItem { FileName = "CoreOne.zip", LibraryName = "Core One", LibraryUniqueID = "lib-1", SubFolder = "CoreOne", Version = new ModuleVersion(1, 0, 0, 0) });
            // Marked retired, so UpdateAll must not leave an Old folder in CoreLibrary.
            bundle.CoreLibraries.Add(new OnlineCoreLibraryItem { FileName = "Old.zip", LibraryName = "Old", LibraryUniqueID = "lib-2", SubFolder = "Old", Retired = true });
            bundle.Files.Zip("CoreLibrary/CoreOne.zip", new ZipBuilder().Add("core.dll", "core").Add("Data/conf.txt", "conf"));
            bundle.Files.Zip("CoreLibrary/Old.zip", new ZipBuilder().Add("old.dll", "old"));
            foreach (var v in new[] { "1.10.0.0", "1.9.0.5" })
            {
                bundle.Shells.Add(new ShellRepositoryItem { FileName = "shell" + v + ".zip", ShellVersion = new ModuleVersion(v), PublishDate = DateTime.Now });
                bundle.Files.Zip("Shells/shell" + v + ".zip", new ZipBuilder().Add("Shell.exe", "shell " + v));
            }
            bundle.Help.Add(new OnlineHelpItem { FileName = "help.zip", HelpFileName = "help.txt", ModuleID = ModuleID, ModuleName = "Mod", Version = new ModuleVersion(1, 0, 0, 0) });
            bundle.Files.Zip("Help/help.zip", new ZipBuilder().Add("help.txt", "help"));
            bundle.Images.Add(new OnlineImageItem { FileName = "logo.png", ImageGUID = "img-1", Description = "Logo" });
            // The image is stored at Images/Images/logo.png in the bundle but expected to install
            // to Images/logo.png.
            bundle.Files.Add("Images/Images/logo.png", "png");
            AddModule(bundle, moduleVersion);
            return bundle.Save(Path.Combine(Root, name));
        }

        [Fact]
        public void UpdateAllInstallsEachPartAndUpdatesModules()
        {
            new UpdateFromZIP(FullBundle("b1.zip", "1.0.0.0")).UpdateAll(new UpdateOptions());

            Assert.Equal("conf", File.ReadAllText(Settings("CoreLibrary/CoreOne/Data/conf.txt")));
            var libraries = new CoreLibraryRepository().Items;
            Assert.Equal("lib-1", libraries.Single().LibraryGUID);
            // The recorded paths must point to existing files, not to a temporary extraction
            // folder.
            Assert.Contains(libraries[0].Files, f => Path.GetFileName(f) == "conf.txt" && File.Exists(f) && !f.Contains("GarbageTempModule"));
            Assert.False(Directory.Exists(Settings("CoreLibrary/Old")));

            var shells = new ShellCatalog();
            shells.Load();
            Assert.Equal("1.10.0.0", shells.ActiveVersion.ToString());
            Assert.Equal("shell 1.10.0.0", File.ReadAllText(Settings("CoreLibrary/Shell.exe")));

            var help = new HelpFileCatalog();
            help.Load();
            // FolderName is joined to the file name by plain concatenation, so it must end with a
            // separator.
            Assert.Equal("help", File.ReadAllText(help.Catalog.Single().FolderName + "help.txt"));
            Assert.True(File.Exists(Settings("Images/logo.png")));
            Assert.Equal("img-1", ReadXml<List<OnlineImageItem>>(Settings("Images/ImageCatalog.xml")).Single().ImageGUID);

            var modules = new ModuleCatalog();
            modules.Load();
            Assert.Equal("1.0.0.0", modules.Modules.Single(m => m.Enabled).ModuleVersion.ToString());

            var second = FullBundle("b2.zip", "2.0.0.0");
            // The update must still read the bundle while another handle holds it open; the stream
            // closes when UpdateAll returns.
            using (File.OpenRead(second))   // a reader elsewhere holds the bundle open
                new UpdateFromZIP(second).UpdateAll(new UpdateOptions());
            modules.Load();
            var enabled = modules.Modules.Single(m => m.Enabled);
            Assert.Equal("2.0.0.0", enabled.ModuleVersion.ToString());
            Assert.Equal("module 2.0.0.0", File.ReadAllText(Path.Combine(enabled.Folder, enabled.FileName)));
            // After the upgrade, only the newest package group is still recorded as installed.
            Assert.Equal("2.0.0.0", modules.InstalledPackageGroups.Single().Version.ToString());
            // Downloaded files are removed once installed.
            Assert.Empty(Directory.GetFiles(Settings("Downloads")));
        }

        [Fact]
        public void UpdateOptionSetToFalseLeavesItsPartOut()
        {
            // Help is still on, so its catalog is written while the image and module catalogs are
            // not.
            new UpdateFromZIP(FullBundle("b.zip", "1.0.0.0")).UpdateAll(new UpdateOptions { Images = false, Modules = false });

            Assert.False(File.Exists(Settings("Images/ImageCatalog.xml")));
            Assert.False(File.Exists(Settings("ModuleCatalog.XML")));
            Assert.True(File.Exists(Settings("Help/InstalledHelpCatalog.XML")));
        }

        [Fact]
        public void BlockedModuleIsLeftAloneByUpdates()
        {
            // Adding an existing ID again replaces its name instead of adding a second entry, and
            // deleting by ID removes only that entry.
            BlockedModuleUpdates.Add("other", "Other");
            BlockedModuleUpdates.Add(ModuleID, "Mod");
            BlockedModuleUpdates.Add(ModuleID, "Mod renamed");
            BlockedModuleUpdates.DeleteBlockedItem("other");
            Assert.Equal("Mod renamed", BlockedModuleUpdates.GetBlocked().Single().ModuleName);

            var bundle = new RepositoryBundle();
            AddModule(bundle, "1.0.0.0");
            // The module is blocked, so even a first install is skipped and the catalog stays
            // empty.
            new UpdateFromZIP(bundle.Save(Path.Combine(Root, "b1.zip"))).UpdateAll(new UpdateOptions());
            var modules = new ModuleCatalog();
            modules.Load();
            Assert.Empty(modules.Modules);

            BlockedModuleUpdates.DeleteBlockedItem(ModuleID);
            // The same bundle is saved under a new name and now installs, because the block was
            // removed.
            new UpdateFromZIP(bundle.Save(Path.Combine(Root, "b2.zip"))).UpdateAll(new UpdateOptions());
            modules.Load();
            Assert.Single(modules.Modules);

            BlockedModuleUpdates.Add(ModuleID, "Mod");
            bundle = new RepositoryBundle();
            AddModule(bundle, "2.0.0.0");
            new UpdateFromZIP(bundle.Save(Path.Combine(Root, "b3.zip"))).UpdateAll(new UpdateOptions());
            modules.Load();
            var module = modules.Modules.Single();
            Assert.Equal("module 1.0.0.0", File.ReadAllText(Path.Combine(module.Folder, module.FileName)));
        }
    }
}
