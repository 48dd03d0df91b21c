/*
 * Catalog entry for one repository image; the zip repository copies FileName from Images/Images/
 * in the bundle. ImageGUID identifies the item in download error messages.
 */
using System;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class OnlineImageItem
    {
        public string Description { get; set; }
        public string FileName { get; set; }
        public DateTime? PublishDate { get; set; }
        public string ImageGUID { get; set; }

        public OnlineImageItem()
        {
            FileName = "";
            PublishDate = null;
            ImageGUID = "";
            Description = "";
        }
    }
}
