/*
 * Holds the wider wizard state of the PELVAVIO setup and saves it under its own file name in the
 * same NewInstallSettings folder as the general InstallerStatus. Save and Load follow the same
 * pattern: the Installer EncryptionHelper writes the whole object encrypted, and Load reads into a
 * fresh instance and copies values onto this one. Besides boolean step flags it holds
 * ShippingEngine as text.
 */
using PriraVik.Client.Common;
using PriraVik.Client.Infrastructure.Installer;
using System.IO;

namespace PriraVik.Client.Infrastructure.Installer.PELVAVIO
{
    public class InstallerStatus
    {
        /// <summary>
        /// Every listed flag starts false. ShippingEngine and Printers are left at their type
        /// defaults, null and false.
        /// </summary>
        public InstallerStatus()
        {
            Welcome = false;
            EULA = false;
            ProductCodes = false;
            Databases = false;
            Accounts = false;
            Updates = false;
            AdvancedFeatures = false;
            MIBEVIOMigration = false;
            MIBEVIOMigrationExecuted = false;
            Configuration = false;
            CreateConNote = false;
            ImportPELVAVIOSettings = false;
            CreatePELVAVIOSenders = false;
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
        public string ShippingEngine
        {
            get;
            set;
        }
        public bool AdvancedFeatures
        {
            get;
            set;
        }
        public bool MIBEVIOMigration
        {
            get;
            set;
        }
        public bool CreateConNote
        {
            get;
            set;
        }
        public bool CreatePELVAVIOSenders
        {
            get;
            set;
        }
        public bool ImportPELVAVIOSettings
        {
            get;
            set;
        }

        public bool MIBEVIOMigrationExecuted
        {
            get;
            set;
        }

        public bool Configuration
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
            // InstallerStatus here resolves to this PELVAVIO type, the nearest one in scope, so
            // the type matches the root element that Save wrote.
            temp = EncryptionHelper.ReadObject<InstallerStatus>(path);
            // A missing or unreadable file keeps whatever values this instance already has.
            if (temp == null)
                return;
            Welcome = temp.Welcome;
            EULA = temp.EULA;
            ProductCodes = temp.ProductCodes;
            Databases = temp.Databases;
            Accounts = temp.Accounts;
            Updates = temp.Updates;
            Printers = temp.Printers;
            ShippingEngine = temp.ShippingEngine;
            AdvancedFeatures = temp.AdvancedFeatures;
            MIBEVIOMigration = temp.MIBEVIOMigration;
            MIBEVIOMigrationExecuted = temp.MIBEVIOMigrationExecuted;
            Configuration = temp.Configuration;
            CreateConNote = temp.CreateConNote;
            ImportPELVAVIOSettings = temp.ImportPELVAVIOSettings;
            CreatePELVAVIOSenders = temp.CreatePELVAVIOSenders;
        }
        static string path
        {
            get
            {
                // This file name differs from the one the general InstallerStatus uses, so both
                // states can sit in the same folder without overwriting each other.
                return NewInstallSettingsFolder + "\\PELVAVIOInstallState.cfg";
            }
        }

        /// <summary>
        /// This property is public and creates the directory whenever it is read. Example: with a
        /// settings path of C:\S it returns C:\S\NewInstallSettings\ with a trailing separator.
        /// </summary>
        public static string NewInstallSettingsFolder
        {
            get
            {
                string settingFilePath = Paths.SettingsPath;
                settingFilePath += "\\NewInstallSettings\\";
                if (!Directory.Exists(settingFilePath))
                    Directory.CreateDirectory(settingFilePath);
                return settingFilePath;
            }
        }
    }
}
