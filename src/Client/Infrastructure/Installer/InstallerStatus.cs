/*
 * Records which setup-wizard steps are done and stores them as an encrypted file through
 * EncryptionHelper. Save writes the whole object. Load reads into a temporary instance and copies
 * each flag onto this one, so existing references see the restored values. Both use the same file
 * under the settings folder, whose directory is created when first needed.
 */
using PriraVik.Client.Common;
using System.IO;

namespace PriraVik.Client.Infrastructure.Installer
{
    public class InstallerStatus
    {
        /// <summary>
        /// Printers is not assigned here and keeps the bool default of false.
        /// </summary>
        public InstallerStatus()
        {
            Welcome = false;
            EULA = false;
            ProductCodes = false;
            Databases = false;
            Accounts = false;
            Updates = false;
        }

        public bool Welcome
        {
            get;
            set;
        }
        public bool EULA
        {
            get;
            set;
        }
        public bool ProductCodes
        {
            get;
            set;
        }
        public bool Updates
        {
            get;
            set;
        }
        public bool Databases
        {
            get;
            set;
        }
        public bool Accounts
        {
            get;
            set;
        }
        public bool Printers
        {
            get;
            set;
        }


        public void Save()
        {
            EncryptionHelper.WriteObject(path, this);
        }
        public void Load()
        {
            InstallerStatus temp = new InstallerStatus();
            temp = EncryptionHelper.ReadObject<InstallerStatus>(path);
            // A missing file, or one that cannot be decrypted or parsed, leaves the current flags
            // untouched. Right after construction that means every step reads as not done.
            if (temp == null)
                return;
            Welcome = temp.Welcome;
            EULA = temp.EULA;
            ProductCodes = temp.ProductCodes;
            Databases = temp.Databases;
            Accounts = temp.Accounts;
            Updates = temp.Updates;
            Printers = temp.Printers;
        }
        static string path
        {
            get
            {
                return NewInstallSettingsFolder + "\\InstallState.cfg";
            }
        }

        static string NewInstallSettingsFolder
        {
            get
            {
                string settingFilePath = Paths.SettingsPath;
                settingFilePath += "\\NewInstallSettings\\";
                // The folder is created on every access, so Save can write without a separate
                // setup call.
                if (!Directory.Exists(settingFilePath))
                    Directory.CreateDirectory(settingFilePath);
                return settingFilePath;
            }
        }
    }
}
