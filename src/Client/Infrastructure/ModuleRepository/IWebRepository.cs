/*
 * Contract for an online module repository. It returns catalog lists by item kind and downloads
 * items into a given path, either directly or asynchronously with cancellation. It also exposes
 * the repository's identity, its catalog path and its settings, which are applied through
 * SetRepositorySettings. Credential and key fields are described by pairs of a visibility flag and
 * a text string.
 */
using System;
using System.Collections.Generic;
using PriraVik.Desktop.ModuleManager.Models;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    public interface IWebRepository
    {
        DateTime LastUpdate { get; }
        List<SeedItem> GetSeedList();
        List<OnlineModule> GetModuleList();
        List<OnlinePackageRepositoryItem> GetPackageList();
        List<OnlineHelpItem> GetHelpList();
        List<OnlineImageItem> GetImageList();
        List<ShellRepositoryItem> GetShellList();
        List<OnlineCoreLibraryItem> GetCoreLibraryList();
        List<EulaItem> GetEULAList();
        /// <summary>
        /// Returns the same OnlineModule type as GetModuleList.
        /// </summary>
        List<OnlineModule> GetCoreModules();
        /// <summary>
        /// A package group yields a list of download results, whereas the single-item overloads
        /// below return one DownloadItem each.
        /// </summary>
        List<DownloadItem> Download(OnlinePackageGroup p, string Path);
        DownloadItem Download(OnlineHelpItem p, string Path);
        DownloadItem Download(SeedItem p, string Path);
        DownloadItem Download(OnlineImageItem p, string Path);

        string RepositoryID { get; }
        string CatalogPath { get; }
        void CancelAsyncDownload();
        void AsyncDownload(DownloadFile file);

        string RepositoryURL { get; }
        void SetRepositorySettings(ModuleRepositorySettingItem s);

        string RepositoryName { get; }

        /// <summary>
        /// Each credential field pairs a visibility flag with a text string, and the same pattern
        /// repeats for Key1 through Key10.
        /// </summary>
        bool UserNameVisible { get; }
        string UserNameText { get; }

        bool MachineNameVisible { get; }
        string MachineNameText { get; }

        bool PasswordVisible { get; }
        string PasswordText { get; }

        bool Key1Visible { get; }
        string Key1Text { get; }

        bool Key2Visible { get; }
        string Key2Text { get; }

        bool Key3Visible { get; }
        string Key3Text { get; }

        bool Key4Visible { get; }
        string Key4Text { get; }

        bool Key5Visible { get; }
        string Key5Text { get; }

        bool Key6Visible { get; }
        string Key6Text { get; }

        bool Key7Visible { get; }
        string Key7Text { get; }

        bool Key8Visible { get; }
        string Key8Text { get; }

        bool Key9Visible { get; }
        string Key9Text { get; }

        bool Key10Visible { get; }
        string Key10Text { get; }
    }
}
