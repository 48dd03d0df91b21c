/*
 * Download outcome states for the module manager, each carrying a Description attribute string
 * that can be read through reflection.
 */
using System.ComponentModel;

namespace PriraVik.Desktop.ModuleManager.Models
{
    public enum DownloadStatus
    {
        [Description("Download Canceled")]
        Canceled,
        [Description("Download Error")]
        Error,
        [Description("Download Completed")]
        Completed,
        [Description("Download Pending")]
        Pending
    }
}
