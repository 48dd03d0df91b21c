/*
 * Describes one module offered by the online repository: flags, identifiers and the list of
 * published package groups in Versions. The latest version, its number and its publish date all
 * come from sorting Versions by Version in descending order and taking the first entry. The order
 * of the stored list therefore does not matter.
 */
using PriraVik.Encryption;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class OnlineModule
    {
        public bool CoreModule { get; set; }
        public bool DatabaseTemplateModule { get; set; }

        public bool PriraVikRestricted { get; set; }
        public bool DevelopmentRestricted { get; set; }


        public string ModuleID { get; set; }

        public string ImageID { get; set; }

        public string Description { get; set; }

        public string ModuleName { get; set; }
        public List<OnlinePackageGroup> Versions { get; set; }




        public bool InstallWizardVisible { get; set; }

        public bool Hidden { get; set; }
        public bool ThreeDigitProductCode { get; set; }
        public string ProductCodeCheckDigit { get; set; }
        public string ModuleUniqueSecurityGUID { get; set; }
        public string RepositoryID { get; set; }
        /// <summary>
        /// ModuleID gets a new GUID. ThreeDigitProductCode starts false here, while
        /// OnlinePackageGroup starts it true.
        /// </summary>
        public OnlineModule()
        {
            CoreModule = false;
            ModuleID = Guid.NewGuid().ToString();
            Description = "";
            ModuleName = "";
            ImageID = "";
            Versions = new List<OnlinePackageGroup>();
            PriraVikRestricted = false;
            DevelopmentRestricted = false;
            DatabaseTemplateModule = false;
            InstallWizardVisible = false;
            Hidden = false;
            ThreeDigitProductCode = false;
            ProductCodeCheckDigit = "";
            ModuleUniqueSecurityGUID = "";
            RepositoryID = "";
        }

        public string LatestPublishDate
        {
            get
            {
                if (this.Versions == null || this.Versions.Count == 0)
                    return "";
                // The list is sorted once for the null test and again to read the date. The date
                // is written as two-digit month, two-digit day and four-digit year, separated by
                // dots.
                if (this.Versions.OrderByDescending(k => k.Version).First().PublishDate != null)
                    return this.Versions.OrderByDescending(k => k.Version).First().PublishDate.Value.ToString("MM.dd.yyyy");

                return "";
            }
        }


        public ModuleVersion LatestVersionNumber
        {
            get
            {
                if (this.Versions == null || this.Versions.Count == 0)
                    return new ModuleVersion(0, 0, 0, 0);
                return this.Versions.OrderByDescending(k => k.Version).First().Version;
            }
        }

        public string LatestVersion
        {
            get
            {
                if (this.Versions == null || this.Versions.Count == 0)
                    return "";
                return this.Versions.OrderByDescending(k => k.Version).First().Version.ToString();
            }
        }
    }

}
