/*
 * Holds one catalog entry for a module: where its file lives, how it is initialized, which package
 * and repository it came from, and its version. The constructor gives every stored string an empty
 * value or a new GUID, so an instance written by the catalog's XmlSerializer has no null fields.
 * The string Version property is a text view over ModuleVersion; reading and writing either one
 * touches the same value.
 */
using System;
using Microsoft.Practices.Prism.Modularity;

namespace PriraVik.Client.Infrastructure.Modules
{
    [Serializable()]
    public class Module
    {
        #region properties

        /// <summary>
        /// Load in the catalog sets this to true when Folder\FileName is absent on disk, and never
        /// sets it back to false.
        /// </summary>
        public bool Missing { get; set; }

        public string AssemblyName { get; set; }

        public string Folder { get; set; }

        public bool Enabled { get; set; }

        public string FileName { get; set; }

        public InitializationMode InitMode { get; set; }
        
        public string ModuleName { get; set; }

        public string Dependency { get; set; }

        public bool SettingsModule { get; set; }

        public int InstalledCount { get; set; }
        
        // depreciated use ModuleVersion
        [Obsolete()]
        public string Version
        {
            get { return this.ModuleVersion.ToString(); }
            set
            {
                // A null value is ignored and leaves ModuleVersion unchanged.
                if (value != null)
                {
                    this.ModuleVersion = new ModuleVersion(value);
                }
            }
        }

        public int RequiredShellVersion { get; set; }

        #region IDs

        public string PackageInstallationGroupID { get; set; }//becomes unique ID.
        public string PackageGroupID { get; set; }//becomes Module ID.
        public string PackageID { get; set; }//unique ID for package info within module catalog.   javascriptCommands.XML is created by package.xml. 

        #endregion IDs

        public ModuleVersion ModuleVersion { get; set; }

        public DateTime? PublishDate { get; set; }

        public string RepositoryID { get; set; }

        #endregion

        /// <summary>
        /// Creates a new instance of the module information 
        /// </summary>
        public Module()
        {
            this.Enabled = true;
            this.AssemblyName = "";
            this.InitMode = InitializationMode.WhenAvailable;
            this.ModuleName = "";
            this.Dependency ="";
            this.Missing = false;
            this.Folder = "";
            this.FileName = "";
            this.RequiredShellVersion = 0;
            this.PackageInstallationGroupID = "";
            this.PackageGroupID = "";
            this.PackageID = ""; 
            // PackageID ends up as a fresh GUID string, so two Modules built here never share one.
            PackageID = Guid.NewGuid().ToString();
            ModuleVersion = new ModuleVersion();
            PublishDate = null;
            SettingsModule = false;
            InstalledCount = 0;
            RepositoryID = "";
        }

    }
}
