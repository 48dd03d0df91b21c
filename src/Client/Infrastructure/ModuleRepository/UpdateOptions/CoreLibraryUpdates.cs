/*
 * Core library steps of an update from a repository: back-dating the installed catalog, and the
 * list of repository libraries to download and install.
 */
using System.Collections.Generic;
using System.Linq;

namespace PriraVik.Client.Infrastructure.ModuleRepository.UpdateOptions
{
    public static class CoreLibraryUpdates
    {
        /// <summary>
        /// Sets every installed core library to version 0.0.0.0, so the repository's count as newer.
        /// </summary>
        public static void BackDateCoreLibraryCatalog()
        {
            var catalog = new CoreLibraryRepository();
            foreach (var item in catalog.Items)
            {
                item.Version = new ModuleVersion(0, 0, 0, 0);
            }
            catalog.Save();
        }

        /// <summary>
        /// The repository's core libraries that are not retired and not installed at that version or newer.
        /// </summary>
        public static List<DownloadFile> GetCoreLibrary(IWebRepository repository)
        {
            var installed = new CoreLibraryRepository().Items;

            return repository.GetCoreLibraryList()
                .Where(k => !k.Retired && !installed.Any(i => i.LibraryGUID == k.LibraryUniqueID && !(i.Version < k.Version)))
                .Select(k => new DownloadFile
                {
                    FileType = DownloadItemType.CoreLibrary,
                    FileName = k.FileName,
                    ModuleID = k.LibraryUniqueID,
                    FileUniqueID = k.ItemUniqueID,
                    Name = k.LibraryName,
                    SubFolder = k.SubFolder,
                    Version = k.Version,
                    PublishDate = k.PublishDate
                })
                .ToList();
        }
    }
}
