/*
 * Describes one module package offered by a repository catalog. The zip repository reads its
 * archive from Modules/FolderName/FileName. Every string starts empty and Version is non-null, so
 * FormattedName can always be built.
 */
using System;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    /// <summary>
    /// This Online Repository Item is essentially the container that describes an actual
    /// module that is on line to be downloaded to the client machine.
    /// </summary>
    public class OnlinePackageRepositoryItem
    {
        public string FolderName { get; set; }
        public string PackageID { get; set; }
        public string Name { get; set; }
        public ModuleVersion Version { get; set; }
        public string FileName { get; set; }
        public string UpdateID { get; set; }

        public OnlinePackageRepositoryItem()
        {
            FolderName = "";
            PackageID = "";
            Version = new ModuleVersion();
            Name = "";
            FileName = "";
            UpdateID = "";
        }

        /// <summary>
        /// Yields Name, then " ver. ", then the text of the version's ToString.
        /// </summary>
        public string FormattedName
        {
            get
            {
                return Name + " ver. " + Version.ToString();
            }
        }


    }
}
