/*
 * One shell version that the local ShellCatalog can apply: the zip file holding it, its version
 * and its publish date. ShellCatalog.AddShell orders these items by ShellVersion, newest first.
 */
using System;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class ShellCatalogItem
    {
        /// <summary>
        /// Contains the date this shell was published to the repository
        /// </summary>
        public DateTime PublishDate { get; set; }

        /// <summary>
        /// Contains the name of the shell zip file.
        /// </summary>
        public string ShellCompressedFile { get; set; }

        /// <summary>
        /// Contains the version of this shell.
        /// </summary>
        public ModuleVersion ShellVersion { get; set; }

        public ShellCatalogItem()
        {
            // Defaults to 500 years before construction, so an item without a date compares
            // earlier than any real one.
            this.PublishDate = DateTime.Now.AddYears(-500);
            this.ShellCompressedFile = "";
            this.ShellVersion = new ModuleVersion();
        }

    }
}
