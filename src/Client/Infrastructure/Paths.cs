#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Linq;
using PriraVik.Client.Infrastructure;

#endregion
namespace PriraVik.Client.Infrastructure
{
    public static class Paths
    {
        public const string WizardInstallComplete = "WizardCompleted_41ED3F65-76FF-44AD-9D24-5983BE37EC77";
        public const string SchemaNameEnding = "SchemaUpdate.CFG";
        public const string SchemaNameDevEnding = "_DEV_SchemaUpdate.CFG";
        /// <summary>
        /// Gets the application launcher path.
        /// </summary>
        /// <value>The application launcher path.</value>
        public static string ApplicationLauncherPath
        {
            get
            {
                return SettingsPath + "ApplicationLauncherPath.cfg";
            }
        }

        /// <summary>
        /// Gets the language path.
        /// </summary>
        /// <value>The language path.</value>
        public static string LanguagePath
        {
            get
            {
                string result = CoreLibraryPath + @"Languages\";
                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Gets the language file path.
        /// </summary>
        /// <value>The language file path.</value>
        public static string LanguageFilePath
        {
            get
            {
                return LanguagePath + @"PriraVik.Languages.dll";
            }
        }
        /// <summary>
        /// Gets the express location service path.
        /// </summary>
        /// <value>The express location service path.</value>
        public static string LocationServiceExpress
        {
            get
            {
                string result = SettingsPath + @"LocationService\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }
        /// <summary>
        /// Gets the PELVAVIO files path.
        /// </summary>
        /// <value>The PELVAVIO files path.</value>
        public static string PELVAVIOPath
        {
            get
            {
                string result = SettingsPath + @"PELVAVIO\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Gets the location service PELVAVIO path.
        /// </summary>
        /// <value>The location service PELVAVIO path.</value>
        public static string LocationServicePELVAVIOPath
        {
            get
            {
                string result = PELVAVIOPath + @"LocationService\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Gets the installer setting files.
        /// </summary>
        /// <value>The installer setting files.</value>
        public static string InstallerSettingFiles
        {
            get
            {
                string result = SettingsPath + @"InstallerSettings\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }


        /// <summary>
        /// Gets the debug account mask.
        /// </summary>
        /// <value>The debug account mask.</value>
        public static string DebugAccountMask
        {
            get
            {
                return SettingsPath + @"MaskingSettings.cfg";
            }
        }

        /// <summary>
        /// Gets the default templates path.
        /// </summary>
        /// <value>The default templates path.</value>
        public static string DefaultTemplatesPath
        {
            get
            {
                string result = SettingsPath + @"DefaultTemplates\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// The Link Templates path
        /// </summary>
        public static string LinkTemplatesPath
        {
            get
            {
                string result = SettingsPath + @"LinkTemplates\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Gets the service availability path.
        /// </summary>
        /// <value>The service availability path.</value>
        public static string ServiceAvailabilityPath
        {
            get
            {
                string result = CoreLibraryPath + @"ServiceAvailability\";
                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Gets the labels path.
        /// </summary>
        /// <value>The labels path.</value>
        public static string LabelsPath
        {
            get
            {
                string result = SettingsPath + @"Labels\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Gets the document path.
        /// </summary>
        /// <value>The document path.</value>
        public static string DocumentPath
        {
            get
            {
                string result = SettingsPath + @"Documents\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Writes the application launcher path.
        /// </summary>
        /// <param name="path">The path.</param>
        public static void WriteApplicationLauncherPath(string path)
        {
            if (File.Exists(Paths.ApplicationLauncherPath))
                File.Delete(Paths.ApplicationLauncherPath);

            File.WriteAllText(Paths.ApplicationLauncherPath, path);
            FileIOSecurity.AdjustReadWriteFile(Paths.ApplicationLauncherPath);
        }
        public static string GetApplicationLauncherPath()
        {
            if (File.Exists(Paths.ApplicationLauncherPath))
                return File.ReadAllText(Paths.ApplicationLauncherPath);
            return "";
        }
        public static string NugetPackagePath
        {
            get
            {
                string result = ModulePath + @"NUGET Packages\";

                if (!Directory.Exists(result))
                {
                    try
                    {
                        Directory.CreateDirectory(result);
                    }
                    catch (Exception)
                    {
                        //You may get an error if the program is not admin or was not started as the administrator. The software does not really need it for anything
                        // so we catch and silently fail.
                    }
                }
                return result;
            }

        }
        public static string ShellAndRepositorySetings
        {
            get
            {
                return SettingsPath + @"\ShellAndRepositorySettings.XML";
            }
        }

        public static string EULAPath
        {
            get
            {
                string result = SettingsPath + @"EULAs\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        public static string OnlineCatalogPath
        {
            get
            {
                string result = SettingsPath + @"OnlineCatalogs\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// For future use this is just a placeholder
        /// </summary>
        public static string OnlineCatalogPath1
        {
            get
            {
                return OnlineCatalogPath;
            }
        }

        /// <summary>
        /// Test to see if we have entered the account.  This is how we know if new install or upgrade.
        /// </summary>
        public static bool NewInstallComplete
        {
            get
            {
                try
                {
                    PriraVik.Client.Infrastructure.Installer.InstallerStatus chk = new PriraVik.Client.Infrastructure.Installer.InstallerStatus();
                    chk.Load();
                    if (chk.Accounts == true)
                        return true;
                }
                catch (Exception)
                {


                }


                if (File.Exists(Paths.NewInstallConfigFile))
                {
                    if (File.ReadAllText(Paths.NewInstallConfigFile).Contains(WizardInstallComplete))
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Test to see if we have entered the account.  This is how we know if new install or upgrade.
        /// </summary>
        public static bool NewInstallCompletePELVAVIO
        {
            get
            {
                try
                {
                    PriraVik.Client.Infrastructure.Installer.PELVAVIO.InstallerStatus chk = new PriraVik.Client.Infrastructure.Installer.PELVAVIO.InstallerStatus();
                    chk.Load();
                    if (chk.Accounts == true)
                        return true;
                }
                catch (Exception)
                {


                }


                if (File.Exists(Paths.NewInstallConfigFilePELVAVIO))
                {
                    if (File.ReadAllText(Paths.NewInstallConfigFilePELVAVIO).Contains(WizardInstallComplete))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the shell path.
        /// </summary>
        /// <value>The shell path.</value>
        public static string ShellPath
        {
            get
            {
                string result = SettingsPath + @"Shells\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }
        /// <summary>
        /// New shell install flag 
        /// </summary>
        /// <remarks>
        /// This file is deleted when the application initialization process detects a change in the shell.
        /// </remarks>
        public static string NewInstalledShellPath
        {
            get
            {
                return SettingsPath + "NewShellInstallFlag.cfg";
            }
        }
        /// <summary>
        /// Gets the new install config file.
        /// </summary>
        /// <value>The new install config file.</value>
        public static string NewInstallConfigFile
        {
            get
            {
                return Paths.SettingsPath + "NewInstallState.cfg";
            }
        }
        public static string NewInstallConfigFilePELVAVIO
        {
            get
            {
                return Paths.SettingsPath + "PELVAVIOInstallState.cfg";
            }
        }

        /// <summary>
        /// Gets the os specific application data path and overrides it using the settings if present.
        /// </summary>
        /// <value>The application data path.</value>
        public static string ApplicationDataPath
        {
            get
            {
                string name = "SettingsPath.cfg";
                try
                {
                    string newSettingPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\PriraVikToolbox\\" + name;
                    if (File.Exists(newSettingPath))
                    {
                        string tmp = File.ReadAllText(newSettingPath);
                        tmp = tmp.Replace("\n", "").Replace("\r", "").Trim();
                        if (!Directory.Exists(tmp))
                            Directory.CreateDirectory(tmp);
                        return tmp;
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    string newSettingPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\PriraVikToolbox\\" + name;
                    if (File.Exists(newSettingPath))
                    {
                        string tmp = File.ReadAllText(newSettingPath);
                        tmp = tmp.Replace("\n", "").Replace("\r", "").Trim();
                        if (!Directory.Exists(tmp))
                            Directory.CreateDirectory(tmp);
                        return tmp;
                    }
                }
                catch (Exception)
                {

                }
                if (File.Exists(name))
                {
                    string tmp = File.ReadAllText(name);
                    tmp = tmp.Replace("\n", "").Replace("\r", "").Trim();
                    if (!Directory.Exists(tmp))
                        Directory.CreateDirectory(tmp);
                    return tmp;
                }

                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            }
        }
        /// <summary>
        /// Gets the error load path.
        /// </summary>
        /// <value>The error load path.</value>
        public static string ErrorLoadPath
        {
            get
            {
                return SettingsPath + @"StartupErrorLog.txt";
            }
        }

        /// <summary>
        /// Gets the first install.
        /// </summary>
        /// <value>The first install.</value>
        public static string FirstInstall
        {
            get
            {
                return SettingsPath + @"FistInstall.ini";
            }
        }

        /// <summary>
        /// Used for determining if we should show the database menu items.
        /// the database option will be disconnected on connection error but the bootstrapper will set this to true after update.
        /// </summary>
        public static string DatabaseMenuPath
        {
            get
            {
                return Paths.SettingsPath + "DatabaseJustInstalled.cfg";
            }
        }

        /// <summary>
        /// Gets the startup images.
        /// </summary>
        /// <value>The startup images.</value>
        public static string StartupImages
        {
            get
            {
                string result = CoreLibraryPath + @"StartupImages\";
                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Gets the application executable.
        /// </summary>
        /// <value>The application executable.</value>
        public static string ApplicationExecutable
        {
            get
            {
                return CoreLibraryPath + @"PriraVik.Desktop.Client.exe";
            }
        }

        /// <summary>
        /// Gets the core library path.
        /// </summary>
        /// <value>The core library path.</value>
        public static string CoreLibraryPath
        {
            get
            {
                string result = SettingsPath + @"CoreLibrary\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Gets the core library catalog path.
        /// </summary>
        /// <value>The core library catalog path.</value>
        public static string CoreLibraryCatalogPath
        {
            get
            {
                return CoreLibraryPath + @"CoreLibraryCatalog.XML";
            }
        }

        /// <summary>
        /// Gets the core library install path.
        /// </summary>
        /// <value>The core library install path.</value>
        public static string CoreLibraryInstallPath
        {
            get
            {
                string result = CoreLibraryPath + "ToInstall" + @"\";

                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Gets the managed CS projects path.
        /// </summary>
        /// <value>The managed CS projects path.</value>
        public static string ManagedCSProjectsPath
        {
            get
            {
                return Paths.SettingsPath + @"MangedProjectPaths.cfg";

            }
        }
        /// <summary>
        /// Gets the blocked module updates path.
        /// </summary>
        /// <value>The blocked module updates path.</value>
        public static string BlockedModuleUpdatesPath
        {
            get
            {
                return Paths.SettingsPath + @"BlockedUpdates.cfg";

            }
        }
        /// <summary>
        /// Writes the new settings path.
        /// </summary>
        /// <param name="folder">The folder.</param>
        public static void WriteNewSettingsPath(string folder, string launcherFolder = "")
        {
            var build = new StringBuilder();
            string name = "SettingsPath.cfg";
            if(string.IsNullOrEmpty(launcherFolder)|| string.IsNullOrWhiteSpace(launcherFolder))
            {
                try
                {
                    string newSettingPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\PriraVikToolbox\\" + name;
                    if (File.Exists(newSettingPath))
                    {
                        build.Append("del ").Append('"').Append(newSettingPath).Append('"').Append(Environment.NewLine);
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    string newSettingPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\PriraVikToolbox\\" + name;
                    if (File.Exists(newSettingPath))
                    {
                        if (File.Exists(newSettingPath))
                        {
                            build.Append("del ").Append('"').Append(newSettingPath).Append('"').Append(Environment.NewLine);
                        }
                    }
                }
                catch (Exception)
                {

                }
                string location = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                if (!location.EndsWith(@"\"))
                {
                    location += @"\";
                }
                try
                {
                    string newSettingPath = location + name;
                    if (File.Exists(newSettingPath))
                    {
                        if (File.Exists(newSettingPath))
                        {
                            build.Append("del ").Append('"').Append(newSettingPath).Append('"').Append(Environment.NewLine);
                        }

                    }
                }
                catch (Exception)
                {
                }
                if (!Directory.Exists(folder))
                {
                    build.Append("mkdir ").Append('"').Append(folder).Append('"').Append(Environment.NewLine);
                }

                string programX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\PriraVikToolbox\\";
                string program = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\PriraVikToolbox\\";
                if (Directory.Exists(programX86))
                {
                    string newSettingPath = programX86 + name;
                    build.Append("@echo ").Append(EscapeBatchText(folder)).Append(" > ").Append('"').Append(newSettingPath).Append('"').Append(Environment.NewLine);
                }
                else
                {
                    string newSettingPath = program + name;
                    build.Append("@echo ").Append(EscapeBatchText(folder)).Append(" > ").Append('"').Append(newSettingPath).Append('"').Append(Environment.NewLine);
                }
                string tempFile = System.IO.Path.GetTempPath() + @"\toolboxPath_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bat";
                tempFile = tempFile.Replace(@"\\", @"\").Trim();
                System.IO.File.WriteAllText(tempFile, build.ToString());
                var proc = new System.Diagnostics.ProcessStartInfo();
                proc.UseShellExecute = true;
                proc.WorkingDirectory = Environment.CurrentDirectory;
                proc.FileName = tempFile;
                proc.Verb = "runas";
                try
                {
                    System.Diagnostics.Process.Start(proc).WaitForExit();
                    System.IO.File.Delete(tempFile);
                }
                catch
                {
                }
            }
            else
            {
                if (!Directory.Exists(launcherFolder))
                {
                    build.Append("mkdir ").Append('"').Append(launcherFolder).Append('"').Append(Environment.NewLine);
                }
                string newSettingPath = launcherFolder + name;
                build.Append("@echo ").Append(EscapeBatchText(folder)).Append(" > ").Append('"').Append(newSettingPath).Append('"').Append(Environment.NewLine);
                string tempFile = System.IO.Path.GetTempPath() + @"\toolboxPath_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bat";
                tempFile = tempFile.Replace(@"\\", @"\").Trim();
                System.IO.File.WriteAllText(tempFile, build.ToString());
                var proc = new System.Diagnostics.ProcessStartInfo();
                proc.UseShellExecute = true;
                proc.WorkingDirectory = Environment.CurrentDirectory;
                proc.FileName = tempFile;
                proc.Verb = "runas";
                try
                {
                    System.Diagnostics.Process.Start(proc).WaitForExit();
                    System.IO.File.Delete(tempFile);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Escapes the batch file special characters so the text is echoed literally.
        /// </summary>
        private static string EscapeBatchText(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("^", "^^").Replace("%", "%%").Replace("&", "^&").Replace("|", "^|").Replace("<", "^<").Replace(">", "^>");
        }

        /// <summary>
        /// Gets the online catalog provider settings.
        /// </summary>
        /// <value>The online catalog provider settings.</value>
        public static string OnlineCatalogProviderSettings
        {
            get
            {
                return SettingsPath + @"Settings_OnlineCatalogProvider.XML";
            }
        }

        /// <summary>
        /// Defines if the toolbox is using beta updates.
        /// If this is a new install or does not exist the toolbox needs to check if the updates are based upon IR or
        /// if they are based upon release.
        /// If the toolboox is installed using IR then you want to enable this property to retrieve development updates.
        /// </summary>
        public static string BetaToolboxOnly
        {
            get
            {
                return SettingsPath + @"ForceBetaUpdates.cfg";

            }
        }

        /// <summary>
        /// Gets the window placement path.
        /// </summary>
        /// <value>The window placement path.</value>
        public static string WindowsPlacementPath
        {
            get
            {
                return SettingsPath + @"WindowPlacement.XML";
            }
        }

        /// <summary>
        /// Gets the settings path.
        /// </summary>
        /// <value>The settings path.</value>
        public static string SettingsPath
        {
            get
            {
                string result = ApplicationDataPath + @"\PriraVik Client\";
                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Gets the uninstall core library path.
        /// </summary>
        /// <value>The uninstall core library path.</value>
        public static string UninstallCoreLibraryPath
        {
            get
            {
                return CoreLibraryPath + @"UninstallLibrary.XML";
            }
        }

        /// <summary>
        /// Gets the database schema update flag path.
        /// </summary>
        /// <value>The database schema update flag path.</value>
        public static string DatabaseSchemaUpdateFlagPath
        {
            get
            {
                string path = SettingsPath + @"Schema Update Flags\";

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;

            }
        }

        /// <summary>
        /// Gets the image path.
        /// </summary>
        /// <value>The image path.</value>
        public static string ImagePath
        {
            get
            {
                string path = SettingsPath + @"\Images\";

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;

            }
        }

        /// <summary>
        /// Gets the help catalog path.
        /// </summary>
        /// <value>The help catalog path.</value>
        public static string HelpCatalogPath
        {
            get
            {
                return HelpPath + @"\InstalledHelpCatalog.XML";
            }
        }

        /// <summary>
        /// Gets the help path.
        /// </summary>
        /// <value>The help path.</value>
        public static string HelpPath
        {
            get
            {
                string path = SettingsPath + @"\Help\";

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;

            }
        }

        /// <summary>
        /// Gets the database SEED path.
        /// </summary>
        /// <value>The database SEED path.</value>
        public static string DatabaseSEEDPath
        {
            get
            {
                string path = SettingsPath + @"\SEEDS\";

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }
        }

        /// <summary>
        /// Gets the database path.
        /// </summary>
        /// <value>The database path.</value>
        public static string DatabasePath
        {
            get
            {
                string path = SettingsPath + @"\Database\";

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }
        }

        /// <summary>
        /// Gets the logging path.
        /// </summary>
        /// <value>The logging path.</value>
        public static string LoggingPath
        {
            get
            {
                string path = SettingsPath + @"\Logging\";

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }
        }

        /// <summary>
        /// Gets the name of the module catalog file.
        /// </summary>
        /// <value>The name of the module catalog file.</value>
        public static string ModuleCatalogFileName { get { return "ModuleCatalog.XML"; } }

        /// <summary>
        /// Backs up the module catalog.
        /// </summary>
        public static void ModuleCatalogBackup()
        {
            if (File.Exists(Paths.ModuleCatalogPath))
            {
                string name = ModuleCatalogBackupPath + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + ModuleCatalogFileName;
                if (File.Exists(name))
                    return;
                File.Copy(Paths.ModuleCatalogPath, name);

            }
        }

        /// <summary>
        /// Gets the module catalog path.
        /// </summary>
        /// <value>The module catalog path.</value>
        public static string ModuleCatalogPath
        {
            get
            {
                return SettingsPath + ModuleCatalogFileName;
            }

        }

        /// <summary>
        /// Gets the module catalog backup path.
        /// </summary>
        /// <value>The module catalog backup path.</value>
        public static string ModuleCatalogBackupPath
        {
            get
            {
                string path = SettingsPath + @"ModuleCatalogBackups\";

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }

        }

        /// <summary>
        /// Gets the development module catalog path.
        /// </summary>
        /// <value>The development module catalog path.</value>
        public static string DevelopmentModuleCatalogPath
        {
            get
            {
                return SettingsPath + @"DevModuleCatalog.XML";
            }
        }
        /// <summary>
        /// Gets the local module download catalog.
        /// </summary>
        /// <value>The local module download catalog.</value>
        public static string LocalModuleDownloadCatalog
        {
            get
            {
                return ModulePath + @"LocalModuleDownloadCatalog.XML";
            }
        }

        /// <summary>
        /// Gets the last automatic update.
        /// </summary>
        /// <value>The last automatic update.</value>
        public static string LastAutoUpdate
        {
            get
            {
                return SettingsPath + @"LastAutoUpdateTime.ini";
            }
        }

        /// <summary>
        /// Gets the installed module package catalog.
        /// </summary>
        /// <value>The installed module package catalog.</value>
        public static string InstalledModulePackageCatalog
        {
            get
            {
                return SettingsPath + @"InstalledModulePackageCatalog.XML";
            }
        }
        /// <summary>
        /// Gets the module install log.
        /// </summary>
        /// <value>The module install log.</value>
        public static string ModuleInstallLog
        {
            get
            {
                return LoggingPath + @"ModuleInstallLog.txt";
            }
        }

        /// <summary>
        /// Gets the seed install log.
        /// </summary>
        /// <value>The seed install log.</value>
        public static string SeedInstallLog
        {
            get
            {
                return LoggingPath + @"SeedInstallLog.txt";
            }
        }

        /// <summary>
        /// Gets the module delete path.
        /// </summary>
        /// <value>The module delete path.</value>
        public static string ModuleDeletePath
        {
            get { return ModulePath + "ModulesToDelete.ini"; }
        }
        /// <summary>
        /// Gets the transaction store path.
        /// </summary>
        /// <value>The transaction store path.</value>
        public static string TransactionStorePath
        {
            get
            {
                return FormatTransactionStorePath(SettingsPath);
            }
        }

        /// <summary>
        /// For future growth this formats the path to be custom.
        /// </summary>
        /// <value>The format transaction store path.</value>
        public static string FormatTransactionStorePath(string s)
        {
            return s + "TransactionStoreSettings.XML";
        }

        /// <summary>
        /// Gets the module path.
        /// </summary>
        /// <value>The module path.</value>
        public static string ModulePath
        {
            get
            {
                string result = SettingsPath + @"\Modules\";
                if (Directory.Exists(result))
                {
                    return result;
                }
                else
                {
                    Directory.CreateDirectory(result);
                    return result;
                }
            }
        }

        /// <summary>
        /// Gets the download path.
        /// </summary>
        /// <value>The download path.</value>
        public static string DownloadPath
        {
            get
            {
                string result = SettingsPath + @"\Downloads\";
                if (Directory.Exists(result))
                {
                    return result;
                }
                else
                {
                    Directory.CreateDirectory(result);
                    return result;

                }
            }
        }


    }
    [SerializableAttribute]
    public class ShellInstallStatus
    {
        /// <summary>
        /// The file name
        /// </summary>
        public const string FileName = "ShellInstallStatus.XML";

        /// <summary>
        /// If this flag is true then the install is for a JIT on the next startup.
        /// </summary>
        /// <value><c>true</c> if [install new shell]; otherwise, <c>false</c>.</value>
        public bool InstallNewShell { get; set; }

        /// <summary>
        /// If the InstallNewShell is true and flag is true then the install is for a JIT on the next startup.
        /// </summary>
        /// <value>The install new shell path.</value>
        public string InstallNewShellPath { get; set; }

        /// <summary>
        /// If this flag is true the toolbox has a smaller memory foot print and should check for delted file probe references in config file.
        /// </summary>
        /// <value><c>true</c> if [adjust file probes]; otherwise, <c>false</c>.</value>
        public bool AdjustFileProbes { get; set; }

        /// <summary>
        /// Gets or sets the application launcher version.
        /// </summary>
        /// <value>The application launcher version.</value>
        public int ApplicationLauncherVersion { get; set; }

        /// <summary>
        /// Gets or sets the shell files installed.
        /// </summary>
        /// <value>The shell files installed.</value>
        public List<string> ShellFilesInstalled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [first time install].
        /// </summary>
        /// <value><c>true</c> if [first time install]; otherwise, <c>false</c>.</value>
        public bool FirstTimeInstall { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShellInstallStatus"/> class.
        /// </summary>
        public ShellInstallStatus()
        {
            this.InstallNewShell = false;
            this.InstallNewShellPath = "";
            this.AdjustFileProbes = false;
            this.ApplicationLauncherVersion = 0;
            ShellFilesInstalled = new List<string>();
            FirstTimeInstall = false;
        }
    }
}
