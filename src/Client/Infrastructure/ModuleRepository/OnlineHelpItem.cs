/*
 * Describes one help file offered online for a module, with its version, publish date and
 * identifiers. The constructor sets every string to empty text and gives HelpFileUniqueID a new
 * GUID, so only PublishDate starts as null.
 */
using System;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class OnlineHelpItem
    {

        public string FileName { get; set; }

        public ModuleVersion Version { get; set; }

        public DateTime? PublishDate { get; set; }
        public string ModuleName { get; set; }

        public string HelpFileUniqueID { get; set; }

        public string ModuleID { get; set; }

        public string HelpFileName { get; set; }
        public OnlineHelpItem()
        {
            Version = new ModuleVersion();
            PublishDate = null;
            ModuleName = "";
            HelpFileUniqueID = System.Guid.NewGuid().ToString();
            ModuleID = "";
            FileName = "";
            HelpFileName = "";
        }

    }
}
