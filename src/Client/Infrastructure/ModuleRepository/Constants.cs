/*
 * Holds fixed folder names and catalog file names for the module repository, plus GetFolder, which
 * maps a DownloadItemType to its folder name. DownloadFile.FileLocation goes through GetFolder.
 * Changing a folder constant therefore changes the folder reported for every file of that type.
 */
using System;
using System.Xml.Serialization;
using System.IO;


namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    public static class Constants
    {
        #region Types of Files

        public const string CORE_LIBRARY = "CoreLibrary";
        public const string MODULE = "Modules";
        public const string SHELL = "Shells";
        public const string IMAGE = "Images";
        public const string SEEDS = "SEEDS";
        public const string HELP_FILES = "Help";
        public const string EULAs = "EULA";
        public const string DATABASE_INSTALLER = "DatabaseInstallers";

        #endregion

        #region  File Names By Type

        public const string PACKAGE_CATALOG = "PackageCatalog.XML";
        /// <summary>
        /// MODULE_CATALOG and SHELL_CATALOG have the same value.
        /// </summary>
        public const string MODULE_CATALOG = "Catalog.XML";
        public const string ZIPPED_PACKAGE_CATALOG = "ModuleCatalog.ZIP";
        public const string SEED_LIST = "SeedList.XML";
        public const string SHELL_CATALOG = "Catalog.XML";
        public const string CORE_LIBRARY_CATALOG = "CoreLibraryCatalog.XML";
        public const string IMAGE_CATALOG = "ImageCatalog.XML";
        public const string HELP_FILE_CATALOG = "HelpFileCatalog.XML";
        /// <summary>
        /// This is the same file name that EULACatalog uses for its own file.
        /// </summary>
        public const string EULA_Catalog = "EULACatalog.XML";
        public const string LAST_UPDATE_TIME = "LastUpdateTime.XML";
        #endregion

        #region Static Methods

        public static string GetFolder(DownloadItemType ty)
        {
            switch (ty)
            {
                case DownloadItemType.CoreLibrary:
                    return Constants.CORE_LIBRARY;
                case DownloadItemType.DatabaseInstaller:
                    return Constants.DATABASE_INSTALLER;
                case DownloadItemType.HelpFile:
                    return Constants.HELP_FILES;
                case DownloadItemType.Image:
                    return Constants.IMAGE;
                case DownloadItemType.Module:
                    return Constants.MODULE;
                case DownloadItemType.Seed:
                    return Constants.SEEDS;
                case DownloadItemType.Shell:
                    return Constants.SHELL;
                // Any type without a case here maps to an empty folder name instead of throwing.
                default:
                    return "";
            }
        }
        #endregion

    }
}
