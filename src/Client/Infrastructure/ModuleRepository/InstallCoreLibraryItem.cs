/*
 * Adds to a core library description the name of the archive file to install.
 */
namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    public class InstallCoreLibraryItem : CoreLibarayItem
    {
        public string FileName { get; set; }

        public InstallCoreLibraryItem()
        {
            FileName = "";
        }
    }
}
