/*
 * Records that a core library item, identified by its library and item GUIDs, was retired.
 * RetiredDate defaults to the local time of construction unless the data sets it.
 */
using System;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class RetiredCoreLibraryItem
    {
        public string LibraryName { get; set; }
        public string LibraryGUID { get; set; }
        public string ItemGUID { get; set; }
        public DateTime RetiredDate { get; set; }

        public RetiredCoreLibraryItem()
        {
            this.LibraryName = "";
            this.LibraryGUID = "";
            this.ItemGUID = "";
            this.RetiredDate = DateTime.Now;
        }
    }
}
