/*
 * Checks that each local catalog saves and reloads its items, starts empty on a fresh settings
 * folder and copes with missing or damaged data. The help catalog test also runs a shell script,
 * so it needs a system with chmod and sh. Several checks build a new instance to read back what an
 * earlier instance wrote.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PriraVik.Client.Infrastructure;
using PriraVik.Client.Infrastructure.Help;
using PriraVik.Client.Infrastructure.ModuleRepository;
using PriraVik.Client.Infrastructure.Modules;
using Xunit;

namespace PriraVik.UpdateEngine.Tests
{
    public class CatalogTests : SettingsFolderTest
    {
        [Fact]
        public void HelpFileCatalogKeysByModuleAndOpensInstalledFiles()
        {
            var folder = Settings("Help/m1/");
            Directory.CreateDirectory(folder);
            // The script writes opened.txt beside itself, which is how the test sees that Open ran
            // the file. chmod makes it executable.
            File.WriteAllText(folder + "help.sh", "#!/bin/sh\necho opened > \"$(dirname \"$0\")/opened.txt\"\n");
            Process.Start("chmod", "+x \"" + folder + "help.sh\"").WaitForExit();
            var catalog = new HelpFileCatalog();
            // Both m1 entries share one module ID, yet the count is 2 and Open runs help.sh, so a
            // later Add for the same ID replaces the earlier entry.
            catalog.Add(new HelpFile { ModuleHelpFileID = "m1", FileName = "old.sh", FolderName = folder });
            catalog.Add(new HelpFile { ModuleHelpFileID = "m1", FileName = "help.sh", FolderName = folder });
            catalog.Add(new HelpFile { ModuleHelpFileID = "m2", FileName = "missing.sh", FolderName = folder });

            Assert.Equal(2, catalog.Catalog.Count);
            Assert.True(catalog.Open("m1"));
            // Open returns before the script has run, so the test polls up to 50 × 100 ms, about 5
            // s, for its output.
            for (var i = 0; i < 50 && !File.Exists(folder + "opened.txt"); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(folder + "opened.txt"));
            // m2 is in the catalog but its file is absent, and m3 is not in the catalog at all;
            // Open returns false for both.
            Assert.False(catalog.Open("m2"));
            Assert.False(catalog.Open("m3"));

            // Delete saves the catalog, since a reload shows only m2. It also removes the folder,
            // even though m2 names the same folder.
            catalog.Delete(catalog.Catalog.First(h => h.ModuleHelpFileID == "m1"));
            catalog.Load();
            Assert.Equal("m2", catalog.Catalog.Single().ModuleHelpFileID);
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void LocalCatalogsRoundTripAndStartEmpty()
        {
            Directory.CreateDirectory(Settings("Shells/v1Shell"));
            Directory.CreateDirectory(Settings("Shells/Keep"));
            var shells = new ShellCatalog();
            shells.Load();
            // Loading on a fresh folder takes the assembly's version as ActiveVersion. It removes
            // the "v1Shell" folder and keeps "Keep".
            Assert.Equal(typeof(ShellCatalog).Assembly.GetName().Version.ToString(), shells.ActiveVersion.ToString());
            Assert.False(Directory.Exists(Settings("Shells/v1Shell")));
            Assert.True(Directory.Exists(Settings("Shells/Keep")));
            shells.AutoUpdateShell = false;
            shells.AddShell(new ShellCatalogItem { ShellVersion = new ModuleVersion(2, 0, 0, 0) });
            shells.AddShell(new ShellCatalogItem { ShellVersion = new ModuleVersion(3, 0, 0, 0) });
            shells.Save();
            shells = new ShellCatalog();
            shells.Load();
            Assert.False(shells.AutoUpdateShell);
            Assert.Equal("3.0.0.0", shells.ShellVersions[0].ShellVersion.ToString());

            var eulas = new EULACatalog();
            eulas.Load();
            Assert.Empty(eulas.Eulas);
            eulas.Add(new EulaItem { Title = "Terms" });
            eulas.Save();
            eulas = new EULACatalog();
            eulas.Load();
            Assert.Equal("Terms", eulas.Eulas.Single().Title);

            // Add and RemoveLibrary show up in new instances without a Save call. RemoveLibrary
            // with an item ID removes that one item; with only the library ID it removes them all.
            Assert.Empty(new CoreLibraryRepository().Items);
            var libraries = new CoreLibraryRepository();
            libraries.Add(new CoreLibarayItem { LibraryGUID = "lib", ItemGUID = "a" });
            libraries.Add(new CoreLibarayItem { LibraryGUID = "lib", ItemGUID = "b" });
            libraries.RemoveLibrary("lib", "a");
            Assert.Equal("b", new CoreLibraryRepository().Items.Single().ItemGUID);
            libraries.RemoveLibrary("lib");
            Assert.Empty(new CoreLibraryRepository().Items);
            // A damaged catalog file reads as empty, but Add throws and leaves the file untouched
            // rather than overwriting it.
            File.WriteAllText(Paths.CoreLibraryCatalogPath, "damaged");
            Assert.Empty(new CoreLibraryRepository().Items);
            Assert.ThrowsAny<Exception>(() => libraries.Add(new CoreLibarayItem { LibraryGUID = "new" }));
            Assert.Equal("damaged", File.ReadAllText(Paths.CoreLibraryCatalogPath));

            Assert.Empty(LocalSeedList.Load());
            // The two paths differ only by a doubled backslash and count as one seed, so the
            // second entry replaces the first.
            LocalSeedList.Add(new SeedRepositoryItem { Path = "SEEDS\\\\a\\s.dll", Name = "first" });
            LocalSeedList.Add(new SeedRepositoryItem { Path = "SEEDS\\a\\s.dll", Name = "second" });
            Assert.Equal("second", LocalSeedList.Load().Single().Name);

            var modules = new ModuleCatalog();
            modules.Load();
            Assert.Empty(modules.Modules);
            // absent.dll does not exist under Root, so after a reload the module reports Missing.
            modules.Modules.Add(new Module { ModuleName = "M", Folder = Root, FileName = "absent.dll", ModuleVersion = new ModuleVersion("1.2.3.4") });
            modules.Save();
            modules = new ModuleCatalog();
            modules.Load();
            Assert.Equal("1.2.3.4", modules.Modules.Single().ModuleVersion.ToString());
            Assert.True(modules.Modules.Single().Missing);
        }
    }
}
