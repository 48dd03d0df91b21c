/*
 * Shared test support: SettingsFolderTest gives each test its own settings root, ZipBuilder
 * assembles zips in memory, and RepositoryBundle writes a repository zip with its XML catalogs.
 * Tests add items to a bundle's lists and extra files to its Files builder, then call Save, which
 * adds each catalog and writes the zip. Parallel runs are turned off for the assembly because
 * every test rewrites the same SettingsPath.cfg in the working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Serialization;
using PriraVik.Client.Infrastructure.Modules;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriraVik.UpdateEngine.Tests
{
    /// <summary>
    /// Points SettingsPath.cfg in the working directory at a new folder for each test.
    /// </summary>
    public abstract class SettingsFolderTest : IDisposable
    {
        /// <summary>
        /// A new temp folder for each test; the code under test finds it through SettingsPath.cfg
        /// and keeps its files in the "PriraVik Client" subfolder.
        /// </summary>
        protected readonly string Root;

        protected SettingsFolderTest()
        {
            Root = Path.Combine(Path.GetTempPath(), "pv_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // The path is relative to the working directory, so this overwrites whatever the
            // previous test wrote there.
            File.WriteAllText("SettingsPath.cfg", Root);
        }

        /// <summary>A file or folder below the settings folder, given with '/' separators.</summary>
        protected string Settings(string relative)
        {
            // Path.Combine leaves the '/' separators inside relative unchanged.
            return Path.Combine(Root, "PriraVik Client", relative);
        }

        /// <summary>A package.config package of one module file, Mod.dll.</summary>
        protected static ZipBuilder ModulePackage(string moduleName, string version)
        {
            // One package entry names Mod.dll as both the extracted file and the assembly,
            // matching the single file added next.
            var packages = new List<InstallPackage>
            {
                new InstallPackage { ExtractFileName = "Mod.dll", ModuleName = moduleName, VersionNumber = version, AssemblyName = "Mod.dll" }
            };
            // The file text includes the version, so tests can tell which version was installed by
            // reading it.
            return new ZipBuilder().Xml("package.config", packages).Add("Mod.dll", "module " + version);
        }

        protected static ModuleCatalog LoadModuleCatalog()
        {
            var catalog = new ModuleCatalog();
            catalog.Load();
            return catalog;
        }

        protected static T ReadXml<T>(string file)
        {
            using (var reader = new StreamReader(file))
            {
                // The type T must match the type the file was serialized from, as done by Xml<T>
                // for catalogs.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public void Dispose()
        {
            // Errors are swallowed because a file still held open would otherwise fail the test
            // after its asserts passed.
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Writes zips: plain files, XML serialized from objects and nested zips.
    /// </summary>
    public class ZipBuilder
    {
        /// <summary>
        /// Maps entry name to content; adding the same name again replaces the earlier content, so
        /// each name appears once in the zip.
        /// </summary>
        private readonly Dictionary<string, byte[]> _entries = new Dictionary<string, byte[]>();

        public ZipBuilder Add(string entry, string text)
        {
            _entries[entry] = Encoding.UTF8.GetBytes(text);
            return this;
        }

        public ZipBuilder Add(string entry, byte[] bytes)
        {
            _entries[entry] = bytes;
            return this;
        }

        public ZipBuilder Xml<T>(string entry, T value)
        {
            using (var ms = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(ms, value);
                // The whole XML document is serialized to memory and stored as one entry.
                return Add(entry, ms.ToArray());
            }
        }

        public ZipBuilder Zip(string entry, ZipBuilder inner)
        {
            // The inner builder is converted to bytes now, so later Adds to inner do not change
            // this entry.
            return Add(entry, inner.ToBytes());
        }

        public byte[] ToBytes()
        {
            using (var ms = new MemoryStream())
            {
                // leaveOpen keeps ms usable after the archive is disposed.
                using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (var e in _entries)
                    {
                        using (var s = archive.CreateEntry(e.Key).Open())
                        {
                            s.Write(e.Value, 0, e.Value.Length);
                        }
                    }
                }
                // This comes after the archive's using block because the zip's closing records are
                // written only when the archive is disposed.
                return ms.ToArray();
            }
        }

        public string Save(string file)
        {
            File.WriteAllBytes(file, ToBytes());
            return file;
        }
    }
}

namespace PriraVik.UpdateEngine.Tests
{
    using PriraVik.Client.Infrastructure.ModuleRepository;

    /// <summary>
    /// A repository bundle in the layout ZipFileRepository reads; every catalog starts empty.
    /// </summary>
    public class RepositoryBundle
    {
        /// <summary>
        /// Each list becomes one XML catalog at Save, and an empty list still produces an empty
        /// catalog.
        /// </summary>
        public readonly List<OnlineCoreLibraryItem> CoreLibraries = new List<OnlineCoreLibraryItem>();
        public readonly List<EulaItem> Eulas = new List<EulaItem>();
        public readonly List<OnlineModule> Modules = new List<OnlineModule>();
        public readonly List<OnlineImageItem> Images = new List<OnlineImageItem>();
        public readonly List<OnlineHelpItem> Help = new List<OnlineHelpItem>();
        public readonly List<ShellRepositoryItem> Shells = new List<ShellRepositoryItem>();
        public readonly List<SeedItem> Seeds = new List<SeedItem>();
        public readonly ZipBuilder Files = new ZipBuilder();

        /// <summary>
        /// Save re-adds every catalog to Files, replacing earlier copies, so a bundle can be
        /// changed and saved again under another name.
        /// </summary>
        public string Save(string file)
        {
            return Files
                .Xml("CoreLibrary/CoreLibraryCatalog.XML", CoreLibraries)
                .Xml("EULA/EULACatalog.XML", Eulas)
                .Xml("Modules/Catalog.XML", Modules)
                .Xml("Modules/PackageCatalog.XML", new List<OnlinePackageRepositoryItem>())
                .Xml("Images/ImageCatalog.XML", Images)
                .Xml("Help/HelpFileCatalog.XML", Help)
                .Xml("Shells/Catalog.XML", Shells)
                .Xml("SEEDS/SeedList.XML", Seeds)
                .Save(file);
        }
    }
}
