/*
 * Two enums for update downloads, one for the kind of item downloaded and one for its status, each
 * value carrying a Description string.
 */
using System.ComponentModel;

namespace UpdateToolbox.ImprotedCode
{
    /// <summary>
    /// Explicit values step by 5 and leave gaps, so casting an unlisted integer yields an unnamed
    /// value.
    /// </summary>
    public enum DownloadItemType
    {
        [Description("Core Library")]
        CoreLibrary = 5,
        [Description("Module")]
        Module = 10,
        [Description("Shell")]
        Shell = 15,
        [Description("Image")]
        Image = 20,
        [Description("Database Seed")]
        Seed = 25,
        [Description("Help File")]
        HelpFile = 30,
        [Description("Database Installer")]
        DatabaseInstaller = 35,
        [Description("Toolbox EULA")]
        Eula = 40
    }

    /// <summary>
    /// The numbering differs from the module manager's DownloadStatus, where Canceled is 0 and
    /// Completed is 2, so integers must not be cast between the two.
    /// </summary>
    public enum DownloadStatus
    {
        [Description("Downloaded")]
        Downloaded = 0,
        [Description("Error")]
        Error = 1,
        [Description("Canceled")]
        Canceled = 2,
        [Description("Pending")]
        Pending = 3
    }
}
