/*
 * Describes one published version of a module and the packages that make it up. OnlineModule keeps
 * a list of these in Versions and ranks them by Version. ThreeDigitProductCode starts true here.
 */
using System;
using System.Collections.Generic;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class OnlinePackageGroup
    {

        public ModuleVersion Version { get; set; }
        public string ParentGroupID { get; set; }
        public string PackageGroupID { get; set; }
        public List<OnlinePackageRepositoryItem> Packages { get; set; }

        public DateTime? PublishDate { get; set; }

        public string FeatureChanges { get; set; }

        public bool ThreeDigitProductCode { get; set; }
        public string ProductCodeCheckDigit { get; set; }
        public string ModuleUniqueSecurityGUID { get; set; }
        public OnlinePackageGroup()
        {
            Version = new ModuleVersion();
            ParentGroupID = "";
            // Each group gets a new GUID as its own ID, while ParentGroupID starts empty.
            PackageGroupID = System.Guid.NewGuid().ToString();
            Packages = new List<OnlinePackageRepositoryItem>();
            PublishDate = null;
            FeatureChanges = "";
            ThreeDigitProductCode = true;
            ProductCodeCheckDigit = "";
            ModuleUniqueSecurityGUID = "";
        }

        public string PackageNames
        {
            get
            {
                // Example: packages whose FormattedName values are A and B give "A\nB\n", with a
                // newline after the last name too. Null or empty Packages give an empty string.
                string temp = "";
                if (Packages != null)
                {
                    foreach (OnlinePackageRepositoryItem r in Packages)
                    {
                        temp += r.FormattedName + "\n";
                    }
                }
                return temp;
            }
        }


    }
}
