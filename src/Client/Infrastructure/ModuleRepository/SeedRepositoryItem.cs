/*
 * Record of one installed seed in the local seed catalog, which LocalSeedList keys by Path. IsFile
 * is the negation of ClassLibrary. Because it is get-only, XmlSerializer does not write it, so
 * only ClassLibrary is stored.
 */
using System;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class SeedRepositoryItem
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public string ID { get; set; }
        public DateTime? DownloadDate { get; set; }
        public DateTime? SeedDate { get; set; }
        public bool ClassLibrary { get; set; }
        public string Description { get; set; }
        public bool IsFile { get { return !this.ClassLibrary; } }

        public SeedRepositoryItem()
        {
            Path = "";
            Name = "";
            ID = "";
            DownloadDate = null;
            SeedDate = null;
            ClassLibrary = false;
            Description = "";
        }
    }
}
