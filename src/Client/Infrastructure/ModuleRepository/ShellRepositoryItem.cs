/*
 * Repository catalog entry for one shell archive, read from Shells/Catalog.XML. PublishDate starts
 * 500 years before construction, earlier than any real date, until the data sets it.
 */
using System;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class ShellRepositoryItem
    {
        public DateTime PublishDate { get; set; }
        public string FileName { get; set; }
        public ModuleVersion ShellVersion { get; set; }

        public ShellRepositoryItem()
        {
            PublishDate = DateTime.Now.AddYears(-500);
            FileName = "";
            ShellVersion = new ModuleVersion();
        }
    }
}
