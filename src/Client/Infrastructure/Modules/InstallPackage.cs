using System;
using System.Xml.Serialization;
using Microsoft.Practices.Prism.Modularity;

namespace PriraVik.Client.Infrastructure.Modules
{
    /// <summary>
    /// Represents a single module to be installed
    /// </summary>
    [Serializable()]
    public class InstallPackage
    {
        /// <summary>
        /// Fixed filename for the package.config file.  This represents the detailed
        /// breakdown of the package to be installed packaged up in the extension.
        /// </summary>
        public const string NAME = "package.config";
        public const string SETTING_NAME = "settingFile.XML";

        /// <summary>
        /// Filename for the installed package.
        /// </summary>
        public string ExtractFileName { get; set; }

        /// <summary>
        /// Name of the module for the module to be installed
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Version of the module to be installed
        /// </summary>
        public string VersionNumber { get; set; }

        /// <summary>
        /// Initialization mode for the modules - i.e. on demand or when available
        /// </summary>
        public InitializationMode InitMode { get; set; }
        
        /// <summary>
        /// Module Dependency 
        /// </summary>
        public string Dependency { get; set; }

        /// <summary>
        ///Assembly type - Full assembly class path and assembly name
        /// </summary>
        public string AssemblyName { get; set; }

        public InstallPackage()
        {
            ModuleName = "";
            VersionNumber ="";
            InitMode = InitializationMode.WhenAvailable; 
            Dependency = "";
            AssemblyName = "";
            ExtractFileName = "";
        }

    }
}
