/*
 * Describes one file being downloaded and reports its progress to bound UI through
 * INotifyPropertyChanged. Setting BytesDownloaded or FileSizeInBytes raises a change for that
 * property and for PercentDownloaded, which has no setter and is computed from the two. The
 * constructor gives each instance a fresh GUID and a temporary .tmp path built from it under
 * Paths.DownloadPath. FileLocation maps FileType to a folder name through Constants.GetFolder.
 */
using System;
using System.ComponentModel;
using System.IO;
using PriraVik.Client.Common;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable()]
    public class DownloadFile : INotifyPropertyChanged
    {

        #region Properties

        public string Name { get; set; }

        public DownloadItemType FileType { get; set; }

        public string FileUniqueID { get; set; }


        public string SubFolder { get; set; }

        private string _DownloadPath;
        /// <summary>
        /// Get What The Path Should be for the file
        /// </summary>
        public string DownloadPath
        {
            get
            {
                return _DownloadPath;
            }
            set
            {
                // Collapses each doubled backslash to one and then trims the spaces at both ends.
                // For example, a path written with double backslashes and a trailing space comes
                // back with single separators and no trailing space. A null value is stored as
                // null.
                _DownloadPath = value;
                if (_DownloadPath != null)
                    _DownloadPath = _DownloadPath.Replace("\\\\", "\\").Trim();
            }

        }

        public DownloadStatus Status { get; set; }

        public string Message { get; set; }

        public string ModuleID { get; set; }

        public string PackageID { get; set; }

        public DateTime? PublishDate { get; set; }

        public string FileName { get; set; }

        public ModuleVersion Version { get; set; }

        public string ModuleRepositoryID { get; set; }

        private double? _BytesDownloaded;
        public Nullable<double> BytesDownloaded
        {
            get
            {
                return _BytesDownloaded;
            }
            set
            {
                _BytesDownloaded = value;
                OnPropertyChanged("BytesDownloaded");
                // PercentDownloaded is derived from this value, so listeners need its change event
                // as well.
                OnPropertyChanged("PercentDownloaded");


            }
        }

        public string UnzippedFileName { get; set; }

        public double PercentDownloaded
        {
            get
            {
                // Example: 512 of 2048 bytes gives 0.25 * 100 = 25. One byte of 3 gives 33.333…,
                // which is formatted to 33.33 and parsed back. A missing value on either side, or
                // a size of zero, gives 0.
                if (FileSizeInBytes.HasValue && BytesDownloaded.HasValue)
                {
                    if (FileSizeInBytes.Value > 0)
                        return Convert.ToDouble(((BytesDownloaded.Value / FileSizeInBytes.Value) * 100).ToString("0.00"));
                    else
                        return 0;
                }
                else
                    return 0;

            }

        }


        private double? _FileSize;
        public Nullable<double> FileSizeInBytes
        {
            get
            {
                return _FileSize;
            }
            set
            {
                _FileSize = value;
                OnPropertyChanged("FileSizeInBytes");
                OnPropertyChanged("PercentDownloaded");

            }
        }

        public string FileLocation
        {
            get
            {
                return Constants.GetFolder(this.FileType);
            }
        }

        [System.ComponentModel.Description("Download Error")]
        public bool DownloadError { get; set; }

        #endregion
        #region Constructor

        public DownloadFile()
        {
            Name = "unknown file";
            Status = DownloadStatus.Pending;
            FileType = DownloadItemType.Module;
            // With the hyphens removed the GUID is 32 hex characters. That string also names the
            // .tmp file on the next line.
            FileUniqueID = System.Guid.NewGuid().ToString().Replace("-", "");
            SubFolder = "";
            DownloadPath = Paths.DownloadPath + FileUniqueID + ".tmp";
            Message = "";
            ModuleID = "";
            PackageID = "";
            PublishDate = null;
            Version = new ModuleVersion();
            // Both values start at 0, so PercentDownloaded stays 0 until a size is set. These
            // setters raise events, but no handler can be attached yet at this point.
            FileSizeInBytes = 0;
            BytesDownloaded = 0;
            DownloadError = false;
            UnzippedFileName = "";
            ModuleRepositoryID = "";
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

}
