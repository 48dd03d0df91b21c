/*
 * Groups the pieces that may go with one download: an image, package, seed or help entry, plus a
 * file name string. Because it is a struct, assigning it copies all of them.
 */
using System.Xml.Serialization;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    public struct DownloadItem
    {
        public OnlineImageItem ImageItem { get; set; }
        public string file { get; set; }

        public OnlinePackageRepositoryItem Item { get; set; }

        public SeedItem Seed { get; set; }

        public OnlineHelpItem HelpFile { get; set; }
    }
}
