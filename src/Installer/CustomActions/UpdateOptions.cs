namespace PriraVik.Installer.CustomActions
{
    /// <summary>
    /// Describes the options that define what will be updated by UpdateCore.
    /// </summary>
    public class UpdateOptions
    {
        /// <summary>
        /// Gets or sets a value that indicates whether the update process should include modules.
        /// </summary>
        public bool Modules { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the update process should include the core library.
        /// </summary>
        public bool CoreLibrary { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the update process should include images.
        /// </summary>
        public bool Images { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the update process should include shells.
        /// </summary>
        public bool Shells { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the update process should include help files.
        /// </summary>
        public bool Help { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the update process should include seeds.
        /// </summary>
        public bool Seeds { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateOptions"/> class, with all options enabled by default.
        /// </summary>
        public UpdateOptions()
        {
            Modules = true;
            CoreLibrary = true;
            Images = true;
            Shells = true;
            Help = true;
            Seeds = true;
        }
    }
}
