using System;
using System.Linq;
using System.IO;

namespace PriraVik.Client.Infrastructure.Modules
{
    [Serializable()]
    public class InstalledPackage
    {
        #region properties

        // yes this is redundant set it for each package.  do not leave it to only it's
        // containing group record.  This is because a package may be installed
        // or move to another group.
        public string RepositoryID { get; set; }
        public InstalledModuleType PackageType { get; set; }

        // ID is the globally Unique ID for the package.  if may or may not be in the manifest.
        public string ID { get; set; }
        //Id from manifest.  Not guaranteed to be unique in repostitory.
        //yet tested.  Likely that it is not needed, but just in case.
        public string PackageID { get; set; }
        // modulegroupid is the now globally Unique ID from group.  SHould be after Release 2015.2 of dlkb.  Some packages are missing.
        public string InstallationPackageGroupID { get; set; }
        /// <summary>
        /// Version of the package.
        /// </summary>
        public ModuleVersion Version { get; set; }
        /// <summary>
        /// The date the package was published
        /// </summary>
        public DateTime PublishDate { get; set; }
        /// <summary>
        /// The date the package was installed
        /// </summary>
        public DateTime InstallDate { get; set; }
        /// <summary>
        /// The file name for the physical package 
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The folder for the physical package
        /// </summary>
        public string Folder { get; set; }

        public string Name { get; set; }
        /// <summary>
        /// Identifies the package as part of the settings module.  For installation and uninstallation purposes.
        /// </summary>
        public bool SettingsModule { get; set; }

        /// <summary>
        /// Indicates whether or not the package is physically present
        /// in the package store
        /// </summary>
        public bool Missing 
        { 
            get
            {
                if(FileName == null || FileName == "") return true;
                return !File.Exists(Folder + "\\" + FileName);
            }
        }

        #endregion

        /// <summary>
        /// Creates a new instance of the installed package information class
        /// </summary>
        public InstalledPackage()
        {
            this.ID = Guid.NewGuid().ToString();
            this.Version = new ModuleVersion();
            this.PublishDate = new DateTime(1900,1,1);
            this.InstallDate = new DateTime(1900,1,1);
            this.InstallationPackageGroupID = "";
            this.FileName = "";
            this.Name = "";
            this.Folder = "";
            this.SettingsModule = false;
            this.PackageType = InstalledModuleType.Published;
            this.RepositoryID = "";
        }
    }
}
