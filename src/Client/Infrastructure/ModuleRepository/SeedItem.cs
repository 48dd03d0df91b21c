/*
 * Catalog entry for one database seed file, which the zip repository reads from
 * SEEDS/SeedList.XML. Required defaults to true, so an entry counts as required unless its data
 * says false.
 */
using System;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class SeedItem
    {
        public string FileName { get; set; }
        public string Description { get; set; }
        public string SeedID { get; set; }
        public DateTime? PublishDate { get; set; }
        public string DescriptiveText { get; set; }
        public bool Required { get; set; }

        public SeedItem()
        {
            FileName = "";
            Description = "";
            SeedID = "";
            PublishDate = null;
            DescriptiveText = "";
            Required = true;
        }
    }
}
