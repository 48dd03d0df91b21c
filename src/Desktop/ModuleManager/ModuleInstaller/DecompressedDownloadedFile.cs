namespace PriraVik.Desktop.ModuleManager.ModuleInstaller
{
    using System.Collections.Generic;
    using PriraVik.Client.Infrastructure.ModuleRepository;
    using PriraVik.Client.Infrastructure.Modules;

    /// <summary>
    /// Gets and sets the DecompressedDownloadedFile class.
    /// </summary>
    public class DecompressedDownloadedFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DecompressedDownloadedFile" /> class.
        /// </summary>
        public DecompressedDownloadedFile()
        {
            this.DecompressionPath = string.Empty;
            this.File = new DownloadFile();
            this.Error = false;
            this.Message = string.Empty;
            this.Modules = new List<Module>();
        }

        /// <summary>
        /// Gets or sets the DecompressionPath.
        /// </summary>
        public string DecompressionPath { get; set; }

        /// <summary>
        /// Gets or sets the File.
        /// </summary>
        public DownloadFile File { get; set; }

        /// <summary>
        /// Gets or sets the Modules.
        /// </summary>
        public List<Module> Modules { get; set; }

        /// <summary>
        /// Gets or sets the Error.
        /// </summary>
        public bool Error { get; set; }

        /// <summary>
        /// Gets or sets the Message.
        /// </summary>
        public string Message { get; set; }
    }
}
