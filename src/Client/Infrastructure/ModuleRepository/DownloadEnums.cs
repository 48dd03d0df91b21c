/*
 * Enumerations for the kind of a download and for its state. DownloadItemType values step by five,
 * and the zip repository maps each one to a top-level bundle folder. DownloadStatus values carry
 * Description text for display.
 */
using PriraVik.Client.Infrastructure.Modules;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    public enum DownloadItemType
    {
        CoreLibrary = 5,
        Module = 10,
        Shell = 15,
        Image = 20,
        Seed = 25,
        HelpFile = 30,
        DatabaseInstaller = 35,
        Eula = 40
    }


    public enum DownloadStatus
    {
        [Description("Downloaded")]
        Downloaded,
        [Description("Error")]
        Error,
        [Description("Canceled")]
        Canceled,
        [Description("Pending")]
        Pending
    }
}
