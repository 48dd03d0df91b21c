/*
 * Holds catalog data for one module's help file: its version, an optional publish date, the owning
 * module's name, its ID, and the file and folder names. Strings start empty, Version is non-null,
 * and a null PublishDate means no date is known.
 */
using System;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class HelpFile
    {
        public ModuleVersion Version { get; set; }
        public DateTime? PublishDate { get; set; }
        public string ModuleName { get; set; }
        public string ModuleHelpFileID { get; set; }
        public string FileName { get; set; }
        public string FolderName { get; set; }

        public HelpFile()
        {
            Version = new ModuleVersion();
            PublishDate = null;
            ModuleName = "";
            ModuleHelpFileID = "";
            FileName = "";
            FolderName = "";
        }

    }
}
