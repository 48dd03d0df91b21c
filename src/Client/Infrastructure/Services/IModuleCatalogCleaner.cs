/*
 * Contract for pruning module catalog entries and folders: old items for one module or for all
 * modules, and folders that no entry links.
 */
namespace PriraVik.Client.Infrastructure.Services
{
    public interface IModuleCatalogCleaner
    {
        void CleanModuleCatalogAndFolders();
        void RemoveOldItems(string moduleID, int numberToKeep);
        void RemoveOldItems(string moduleID);
        void RemoveOldItems();
        void RemoveUnlinkedModuleFolders();
    }
}
