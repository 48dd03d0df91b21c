/*
 * Catalog entry for one core library file offered by the repository, with its subfolder, version
 * and Retired flag. Each new instance gets fresh random library and item GUIDs; when it is read
 * from XML, values present in the data replace them.
 */
using System;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class OnlineCoreLibraryItem
    {
        public string FileName { get; set; }
        public ModuleVersion Version { get; set; }
        public DateTime? PublishDate { get; set; }
        public string LibraryName { get; set; }
        public string LibraryUniqueID { get; set; }
        public string ItemUniqueID { get; set; }
        public string SubFolder { get; set; }
        public bool Retired { get; set; }

        public OnlineCoreLibraryItem()
        {
            Version = new ModuleVersion();
            PublishDate = null;
            LibraryName = "";
            LibraryUniqueID = Guid.NewGuid().ToString();
            ItemUniqueID = Guid.NewGuid().ToString();
            SubFolder = "";
            FileName = "";
            Retired = false;
        }
    }
}
