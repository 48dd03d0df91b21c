/*
 * Tests seed installation using a seed class that is compiled at run time, zipped as a package,
 * and installed either directly through InstallSeed or inside a bundle through UpdateFromZIP. The
 * seed appends a line naming the ID it received to mark.txt in the database folder, so Mark()
 * shows whether the seed ran and with what ID. The tests also check that the seed is recorded in
 * LocalSeedList and that unrecorded seed folders are removed.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using PriraVik.Client.Infrastructure;
using PriraVik.Client.Infrastructure.DataProviders;
using PriraVik.Client.Infrastructure.ModuleRepository;
using PriraVik.Installer.CustomActions;
using PriraVik.Installer.CustomActions.ImportedCode;
using Xunit;

namespace PriraVik.UpdateEngine.Tests
{
    public class SeedTests : SettingsFolderTest
    {
        /// <summary>
        /// Seed writes "seeded " plus its argument and a newline, so an empty ID gives "seeded \n".
        /// </summary>
        private const string SeedSource = @"
public class MarkSeed : PriraVik.Client.Infrastructure.DataProviders.ISeedDatabase
{
    public string SeedName { get { return ""Mark""; } }
    public System.DateTime SeedCreateDate { get { return new System.DateTime(2026, 1, 1); } }
    public string TableName { get { return ""Marks""; } }
    public string ID { get { return ""mark-seed""; } }
    public string DescriptiveText { get { return ""Leaves a mark""; } }
    public void Seed(string seedID)
    {
        System.IO.File.AppendAllText(PriraVik.Client.Infrastructure.Paths.DatabasePath + ""mark.txt"", ""seeded "" + seedID + ""\n"");
    }
}";

        /// <summary>Compiles a seed DLL against the engine and zips it as a seed package.</summary>
        private static ZipBuilder SeedPackage()
        {
            // A new GUID in the name keeps each compiled DLL separate in the shared temp folder.
            var dll = Path.Combine(Path.GetTempPath(), "MarkSeed_" + Guid.NewGuid().ToString("N") + ".dll");
            // The assembly that defines ISeedDatabase is referenced by its Location so the
            // compiled class can implement the interface.
            var options = new CompilerParameters(new[] { "System.dll", typeof(ISeedDatabase).Assembly.Location }, dll);
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(options, SeedSource);
            // If compilation fails, the joined compiler error texts become the failure message.
            Assert.False(result.Errors.HasErrors, string.Join("; ", result.Errors.Cast<CompilerError>().Select(e => e.ErrorText)));
            // The DLL bytes are read into the builder before the file is deleted, so the package
            // no longer needs the temp file.
            var package = new ZipBuilder().Add(Path.GetFileName(dll), File.ReadAllBytes(dll));
            File.Delete(dll);
            return package;
        }

        /// <summary>
        /// Returns the seed's output, or an empty string when the seed never ran and the file does
        /// not exist.
        /// </summary>
        private string Mark()
        {
            var mark = Settings("Database/mark.txt");
            return File.Exists(mark) ? File.ReadAllText(mark) : "";
        }

        [Fact]
        public void InstallCompressedFileRunsRecordsAndKeepsOnlyRecordedSeedFolders()
        {
            var package = SeedPackage().Save(Path.Combine(Root, "seed.zip"));
            // No seed record points to this folder, so cleanup is expected to delete it.
            Directory.CreateDirectory(Settings("SEEDS/Stale"));

            // The third argument is the value Seed receives, so mark.txt must read "seeded job-7".
            new InstallSeed().InstallCompressedFile(package, new SeedItem { Description = "Mark Seed", SeedID = "s1" }, "job-7");
            InstallSeed.CleanUpSeedFolder();

            Assert.Equal("seeded job-7\n", Mark());
            var recorded = LocalSeedList.Load().Single();
            Assert.Equal("mark-seed", recorded.ID);
            Assert.True(File.Exists(recorded.Path));
            // Stale is gone while the recorded seed's file remains, so cleanup keeps only recorded
            // folders.
            Assert.False(Directory.Exists(Settings("SEEDS/Stale")));
        }

        [Fact]
        public void UpdateAllRunsBundleSeedsUnlessSeedsIsFalse()
        {
            var bundle = new RepositoryBundle();
            bundle.Seeds.Add(new SeedItem { FileName = "mark.zip", Description = "Mark Seed", SeedID = "s1" });
            // The package is nested in the bundle under SEEDS, matching the FileName in the seed
            // list.
            bundle.Files.Zip("SEEDS/mark.zip", SeedPackage());
            var file = bundle.Save(Path.Combine(Root, "bundle.zip"));

            // With Seeds false the bundle's seed must not run, so mark.txt is never created.
            new UpdateFromZIP(file).UpdateAll(new UpdateOptions { Seeds = false });
            Assert.Equal("", Mark());

            new UpdateFromZIP(file).UpdateAll(new UpdateOptions());
            // Through UpdateAll the seed receives an empty ID, leaving "seeded " and the newline.
            Assert.Equal("seeded \n", Mark());
            Assert.Equal("Mark", LocalSeedList.Load().Single().Name);
            // No temp-prefixed files may remain in SEEDS after the update.
            Assert.Empty(Directory.GetFiles(Settings("SEEDS"), "temp*"));
        }
    }
}
