/*
 * Keeps the shell settings: the active shell version, the auto-update flag and the list of shell
 * zip versions. They are stored as ShellCatalog.XML in the settings folder through XmlSerializer.
 * Load fills the current instance from that file. When the file is absent, Load treats the run as
 * a first start: it records the executing assembly's version as active, writes a new catalog, and
 * removes an older settings file and old shell folders. AddShell keeps the version list ordered
 * newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class ShellCatalog
    {
        private const string FilePath = "ShellCatalog.XML";

        public bool AutoUpdateShell { get; set; }

        /// <summary>
        /// Contains the active shell version.
        /// </summary>
        public ModuleVersion ActiveVersion { get; set; }

        /// <summary>
        /// Contains a list of zip files that can be applied.  Each zip file contains a shell version.
        /// </summary>
        public List<ShellCatalogItem> ShellVersions { get; set; }

        public void AddShell(ShellCatalogItem item)
        {
            if (ShellVersions == null) ShellVersions = new List<ShellCatalogItem>();

            ShellVersions.Add(item);

            // Re-sorts the whole list after each add, so index 0 holds the highest ShellVersion
            // under ModuleVersion's default comparer. Items with equal versions stay as separate
            // entries.
            ShellVersions = ShellVersions.OrderByDescending(k => k.ShellVersion).ToList();
        }

        public ShellCatalog()
        {
            ShellVersions = new List<ShellCatalogItem>();
            AutoUpdateShell = true;
            ActiveVersion = new ModuleVersion();
        }

        /// <summary>
        /// Any existing file is deleted before writing, and permissions are adjusted only after the
        /// writer is closed.
        /// </summary>
        public void Save()
        {
            string path = Paths.SettingsPath + "\\" + ShellCatalog.FilePath;
            if (File.Exists(path))
                File.Delete(path);

            using (StreamWriter writer = new StreamWriter(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ShellCatalog));
                serializer.Serialize(writer, this);
            }
            FileIOSecurity.AdjustReadWriteFile(path);
        }

        /// <summary>
        /// Every exception inside Load is swallowed, so an unreadable file leaves the instance with
        /// whatever values it already held, such as the constructor defaults.
        /// </summary>
        public void Load()
        {
            try
            {
                var file = Paths.SettingsPath + "\\" + ShellCatalog.FilePath;

                if (File.Exists(file))
                {
                    ShellCatalog temp = new ShellCatalog();
                    using (StreamReader reader = new StreamReader(file))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ShellCatalog));
                        temp = (ShellCatalog)serializer.Deserialize(reader);
                        // Deserialization produces a separate object, so its three properties are
                        // copied onto this instance one by one. Any new persisted property needs
                        // the same copy here.
                        this.ActiveVersion = temp.ActiveVersion;
                        this.AutoUpdateShell = temp.AutoUpdateShell;
                        this.ShellVersions = temp.ShellVersions;
                    }
                }
                else
                {
                    // First start: the active version is built from the four version parts of the
                    // executing assembly.
                    var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    var version = new ModuleVersion
                    {
                        Build = assemblyVersion.Build,
                        Major = assemblyVersion.Major,
                        Minor = assemblyVersion.Minor,
                        Revision = assemblyVersion.Revision
                    };

                    this.ActiveVersion = version;
                    this.ShellVersions = new List<ShellCatalogItem>();
                    this.AutoUpdateShell = true;

                    // Saving first means later calls find the file and skip this branch, so the
                    // cleanup below runs only once, provided the save succeeds.
                    Save();
                    if (File.Exists(Paths.ShellAndRepositorySetings))
                    {
                        try {
                            File.Delete(Paths.ShellAndRepositorySetings);
                        }
                        catch (Exception) { 
                            // Something happened, but at least we are here. 
                        }
                    }

                    // Now that we've finally moved to a better framework.  We should remove all of our old "version 1" stuff.
                    if (Directory.Exists(Paths.ShellPath))
                    {
                        foreach (var dir in Directory.GetDirectories(Paths.ShellPath))
                        {
                            // The name is the full folder path with the ShellPath text and a leading separator removed,
                            // then lowercased. For example, with a ShellPath ending in a
                            // separator, a folder V1Shell gives v1shell, and that folder is
                            // deleted with all its contents.
                            var name = dir.Replace(Paths.ShellPath, "").TrimStart(Path.DirectorySeparatorChar).ToLower();
                            if (name.StartsWith("v1") || name.StartsWith("v2"))
                            {
                                try
                                {
                                    Directory.Delete(dir,true);
                                }
                                catch (Exception) { 

                                    // Something went wrong, but keep going anyway.
                                }
                            }
                        }
                    }

                }

            }
            catch (Exception) { 
            }
        }
    }
}
