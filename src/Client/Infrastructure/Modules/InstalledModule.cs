namespace PriraVik.Client.Infrastructure.Modules
{
    using System;
    using System.Collections.Generic;
    
    [Serializable()]
    public class InstalledModule
    {
        public InstalledModuleType ModuleType { get; set; }

        /// <summary>
        /// Unique ID, also previously referred to as the package group id
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The module being installed.  This is the ID within the RepositoryItem.
        /// </summary>
        public string ModuleID { get; set; }// added to support Unique ID changing from moduleID/PackageGroupID to a Guid.
        
        /// <summary>
        /// The date that the module was installed
        /// </summary>
        public DateTime InstallDate { get; set; }
       
        /// <summary>
        /// THe date that the ModuleItem was last published to the repository
        /// </summary>
        public DateTime PublishDate { get; set; }
        
        /// <summary>
        /// The version of ModuleItem and its packages that were installed
        /// </summary>
        public ModuleVersion Version { get; set; }

        /// <summary>
        /// Whether or not to automatically update this package to the latest version
        /// </summary>
        public bool AutoUpdate { get; set; }

        /// <summary>
        /// List of IDs for the packages included in the ModuleItem.  In sync with List of Packages.
        /// </summary>
        public List<string> PackageIDs { get; set; }

        /// <summary>
        /// The id of the repository that this module came from
        /// </summary>
        public string RepositoryID { get; set; }

        // not serialized
        // Custom Added Installed Modules are registered as being part of a custom repository.
        // Additionally bad/corrupted local repositories may be detected by the presence of other installed modules.
        // The purpose of this method is to identify 
        // those installed modules that were detected but were not part of the indicated repostiory.
        // This is only used at start up/ GUI load and the verification and potential correction process.
        // There will be a collection of those detected as not belonging.
        [System.Xml.Serialization.XmlIgnore]
        public bool FoundInCustomRepository
        {
            get
            {
                if (this.RepositoryID == null || this.RepositoryID.Trim() == "" || this.RepositoryID.Length < 4)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// An alternate name for the module
        /// </summary>
        public string ModuleName { get; set; }

        public InstalledModule()
        {
            this.ID = Guid.NewGuid().ToString();
            this.ModuleID = "";
            this.InstallDate = new DateTime(1900, 1, 1);
            this.PublishDate = new DateTime(1900,1,1);
            this.Version = new ModuleVersion();
            this.AutoUpdate = false;
            this.PackageIDs = new List<string>();
            this.ModuleName = "";
            ModuleType = InstalledModuleType.Published;
            RepositoryID = "";
        }
    }
}
