/*
 * Updates a local installation offline from one ZIP archive, covering core libraries, the desktop
 * shell, help files, images, modules and database seed files. UpdateAll is the entry point: it
 * runs each selected catalog update in a fixed order, then removes leftover temporary files,
 * cleans the module catalog and shell folders, and adjusts probe paths in two configuration files.
 * Module updates take a separate path. Catalog entries are first back-dated; the archive's module
 * list is then compared with the local ModuleCatalog. Each chosen package is extracted from a ZIP
 * nested inside the update archive, turned into Module records and written into the catalog
 * through the shared ToolboxPackageInstaller. Every step appends its progress to one
 * StringBuilder, which is passed by ref and finally written to an install log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using PriraVik.Client.Infrastructure;
using PriraVik.Client.Infrastructure.Adapters.Logging;
using PriraVik.Client.Infrastructure.Modules;
using PriraVik.Client.Infrastructure.ModuleRepository;
using PriraVik.Client.Infrastructure.Services;
using PriraVik.Desktop.ModuleCatalogCleaner.Services;
using PriraVik.Desktop.ModuleManager.ModuleInstaller;
using PriraVik.Installer.CustomActions.ImportedCode;
using System.Threading;
using System.Diagnostics;
using PriraVik.Client.Infrastructure.ModuleRepository.UpdateOptions;
using PriraVik.Client.Common;
using System.Windows.Forms;
using System.Security.Permissions;
using TraceEventType = PriraVik.Client.Infrastructure.Adapters.Logging.TraceEventType;

namespace PriraVik.Installer.CustomActions
{
    /// <summary>
    /// Holds the archive path, a repository that reads item lists from that archive, and one
    /// installer instance shared by the module install methods.
    /// </summary>
    public class UpdateFromZIP
    {
        /// <summary>
        /// Fails fast when the archive path does not exist, so no repository or installer is ever
        /// built over a missing file.
        /// </summary>
        public UpdateFromZIP(string file)
        {

            _ZipFile = file;

            if (!File.Exists(_ZipFile))
            {
                // A plain Exception is thrown, so callers cannot tell this case apart from other
                // failures by type.
                throw new Exception(_ZipFile + " update catalog does not exist.");
            }

            _ZipRepository = new ZipFileRepository(_ZipFile);
            _installer = new ToolboxPackageInstaller();
        }

        /// <summary>
        /// Runs the selected steps in this order: core libraries, shell, help, images, modules,
        /// seeds. A null options object is replaced by a default UpdateOptions, so the flags it
        /// turns on by default decide what runs. Exceptions from any step are not caught here, so a
        /// failure skips the later steps and the cleanup at the end.
        /// </summary>
        public void UpdateAll(UpdateOptions u)
        {

            // One log buffer is shared by all steps. Only UpdateModuleCatalog writes it to a file,
            // and at that point it also holds the text added by the steps that ran before it.
            var sbLog = new StringBuilder();

            if (u == null)
            {
                u = new UpdateOptions();
            }

            if (u.CoreLibrary)
            {
                UpdateCoreLibraryCatalog(ref sbLog);
            }

            if (u.Shells)
            {
                UpdateShellCatalog(ref sbLog);
            }

            if (u.Help)
            {
                UpdateHelpCatalog(ref sbLog);
            }

            if (u.Images)
            {
                UpdateImageCatalog(ref sbLog);
            }

            if(u.Modules)
            {
                UpdateModuleCatalog(ref sbLog);
            }

            if (u.Seeds)
            {
                UpdateSEEDCatalog(ref sbLog);
            }

            

            // Cleanup runs only after every selected step has finished, so the temporary downloads
            // and extraction folders those steps created are still present while they are needed.
            DeleteDownloadPath();       //delete Residual files in downloads
            var cleaner = new ModuleCatalogCleaner();   //do some catalog cleaning
            // The argument 1 is passed unchanged to CleanShells; its meaning is defined inside
            // ModuleCatalogCleaner.
            cleaner.CleanShells(1);
            cleaner.CleanModuleCatalogAndFolders();

            // Both executables' config files get their probe path adjusted, so assemblies placed
            // by this update can be found when those programs start.
            var conf = new Client.Infrastructure.ShellLaunchConfiguration();
            conf.AdjustProbePath("PriraVik.Desktop.Client.exe.config");
            conf.AdjustProbePath("ToolboxService.exe.config");
        }




        /// <summary>
        /// Rebuilds the schema-update flag folder. It deletes the existing folder, then for each
        /// enabled module writes a file named timestamp_assembly_SchemaUpdate.CFG whose content is
        /// the assembly name without its extension. Every error is swallowed, so a failure simply
        /// leaves fewer flag files.
        /// </summary>
        void WriteMigrationFlags()
        {
            try
            {

                tryDeleteFolder(PriraVik.Client.Infrastructure.Paths.DatabaseSchemaUpdateFlagPath);


                var moduleInitCatalog = new ModuleCatalog();  //log all enabled modules in schema FLAG list
                moduleInitCatalog.Load();

                // All flag files written in one call share this timestamp, which keeps their names
                // distinct from files written by earlier runs.
                var sfiledate = DateTime.Now.ToString("MMddyyyyhhmmssfffff");

                foreach (var module in moduleInitCatalog.Modules)
                {

                    if (module.Enabled)
                    {

                        // Cuts at the last dot: "Foo.Bar.dll" becomes "Foo.Bar". A name with no
                        // dot makes Substring throw, and the outer catch then ends the whole loop.
                        var modFileName = module.AssemblyName.Substring(0, module.AssemblyName.LastIndexOf(".")); //remove .DLL if that's how it's written

                        var flagFile = Paths.DatabaseSchemaUpdateFlagPath + sfiledate + "_" + modFileName + "_SchemaUpdate.CFG";

                        // If a flag file with the same name already exists, it is left as it is
                        // and its permissions are not changed.
                        if(!File.Exists(flagFile))
                        {
                            System.IO.File.WriteAllText(flagFile, modFileName);
                            FileIOSecurity.AdjustReadWriteFile(flagFile); //give all users write permissions
                        }
                    }
                }


            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Removes temporary leftovers from three places. Every file in the download folder goes.
        /// Module subfolders go when their full path contains "GarbageTempModule" or "TempHelp".
        /// Seed files go when their full path contains "temp". The Contains checks are
        /// case-sensitive and test the whole path, not just the last segment.
        /// </summary>
        void DeleteDownloadPath()
        {
            var downloadFolder = Paths.DownloadPath;
            var moduleFolder = Paths.ModulePath;
            var seedFolder = Paths.DatabaseSEEDPath;



            // Directory.GetFiles throws if a folder is missing, and nothing here catches that, so
            // a missing folder aborts the cleanup and UpdateAll.
            var downloads = Directory.GetFiles(downloadFolder);       //clean downloads
            foreach (var file in downloads)
            {
                tryDeleteFile(file);
            }

            var moduleFolders = Directory.GetDirectories(moduleFolder); //clean module path temprorary
            foreach (var folder in moduleFolders)
            {
                if (folder.Contains("GarbageTempModule") || folder.Contains("TempHelp"))
                {
                    tryDeleteFolder(folder);
                }
            }


            var seedFiles = Directory.GetFiles(seedFolder);       //DB Seed folder
            foreach (var file in seedFiles)
            {
                if (file.Contains("temp"))
                {
                    tryDeleteFile(file);
                }
            }





        }


        void UpdateModuleCatalog(ref StringBuilder sbLog)
        {


            DemandPermissions(Paths.ModulePath);


            BackDateModuleCatalog(); //set all modules to v0.0.0.0 and date 01/01/2000


            // Uses its own catalog load, so this list is built from the back-dated state on disk.
            var files = GetModulesToUpdateFromRepositoryCatalog();

            var moduleCatalog = new ModuleCatalog();
            moduleCatalog.Load();

            // Unlike InstallModules, this loop does not disable modules first and does not stop on
            // an error status. An exception thrown by BuildDecompressedFile leaves this method
            // before the catalog is saved.
            foreach (var item in files)
            {
                var decompressedFile = BuildDecompressedFile
                                        (
                                              item
                                            , ref sbLog
                                        );

                InstallDecompressedModule
                    (
                          decompressedFile
                        , ref moduleCatalog
                        , ref sbLog
                    );
            }

            // Saves once, after all packages are processed, so a partial run that throws writes
            // nothing to the module catalog.
            moduleCatalog.Save();

            var logFile = Paths.LoggingPath + "ModuleCatalogZIPUpdateInstall.log";


            // The log goes to a file separate from the one InstallModules uses, so offline ZIP
            // updates can be read on their own.
            _installer.TryLogInstall(sbLog.ToString(), logFile);




        }

        /// <summary>
        /// Installs a batch in phases. All module-type files are extracted first, and any
        /// decompression error halts the batch before the catalog changes. Next, every affected
        /// module is disabled. Packages are then installed one by one; after the first failure the
        /// rest get a "not attempted" status, and the catalog is saved only if none failed. The
        /// returned list has one status per attempted or skipped package, or a single error status
        /// when the batch holds no modules or an exception occurs.
        /// </summary>
        public List<InstallStatus> InstallModules
            (
                  List<DownloadFile> files
                , ref StringBuilder sbLog
            )
        {
            Log("Installing " + files.Count.ToString() + " modules");
            var ret = new List<InstallStatus>();

            Log("Starting install of modules"
                , Priority.Low
                , TraceEventType.Information);

            // Only entries whose FileType is Module count. A list holding only other item types
            // therefore returns one error status, and no install log file is written.
            if (files.Where(k => k.FileType == DownloadItemType.Module).Count() < 1)
            {
                sbLog.Append("No modules to install.").Append(Environment.NewLine);
                Log("No modules to install.");
                var tr = new InstallStatus();

                tr.Error = true;
                tr.Message = "No modules to install";
                ret.Add(tr);

                return ret;
            }

            try
            {

                Log("Installing " + files.Count.ToString() + " modules");
                Log("Module Install:  Checking downloads.");
                sbLog.Append(@"Loading module catalog");
                Log("Loading Module Catalog");
                var moduleCatalog = new ModuleCatalog();
                moduleCatalog.Load();

                Log("Module Install:  Loading Module Catalog");

                Log("Decompressing Module Catalog");

                var decompressedFileList = new List<DecompressedDownloadedFile>();
                // Decompressing everything before touching the catalog means one bad archive stops
                // the batch while the catalog is still unchanged.
                foreach (var item in files.Where(k => k.FileType == DownloadItemType.Module))
                {

                    Log("Decompressing Module: " + item.Name);

                    var decompressedFile = BuildDecompressedFile(item, ref sbLog); ;

                    // The exception thrown here is caught below and turned into an error status.
                    // The catalog is not saved in that case.
                    if (decompressedFile.Error)
                    {
                        throw new Exception("Installation has been halted because there is an error in decompression of module: " + item.Name);
                    }
                    else
                    {
                        decompressedFileList.Add(decompressedFile);
                    }
                }


                Log("Disabling downloaded modules");
                // Modules are disabled by ModuleID before any install, so old versions of all
                // affected modules are switched off together. A module that appears in several
                // files is disabled once per file.
                foreach (var item in files.Where(k => k.FileType == DownloadItemType.Module))  //go through each module
                {
                    _installer.DisableModules(item.ModuleID, ref moduleCatalog);
                }

                var failure = false;
                foreach (var item in decompressedFileList)
                {
                    // Once failure is set, no later package is installed, but each still gets its
                    // own status entry. The returned list therefore lines up with
                    // decompressedFileList.
                    if (!failure)
                    {

                        Log("Installing Module: " + item.File.Name);
                        // do this for each module being installed
                        var result = InstallDecompressedModule
                                        (item
                                        , ref moduleCatalog
                                        , ref sbLog);

                        ret.Add(result);

                        if (result.Error)
                        {
                            Log("Module install error.\n" + item.File.FileName + "\n" + result.Message,
                                Priority.High,
                                TraceEventType.Error);
                            failure = true;
                            sbLog.Append("*********** Module Install Failure flag set *********").Append(Environment.NewLine);
                        }
                    }
                    else
                    {
                        var tr = new InstallStatus();
                        tr.Error = true;
                        tr.Message = "Install not attempted because previous module failed to install. " + item.File.Name;
                        ret.Add(tr);
                        sbLog.Append("**" + tr.Message).Append(Environment.NewLine);
                    }
                }

                // Orphan cleanup and the save both depend on every package succeeding. On failure
                // the in-memory changes are dropped, and the catalog on disk keeps its earlier
                // state.
                if (!failure)
                {
                    _installer.CleanupOrphanedPackageIDs(ref moduleCatalog);

                    Log("Saving Module Catalog");
                    sbLog.Append("---------------------- Save Catalog -----------------------------").Append(Environment.NewLine);

                    moduleCatalog.Save();

                    sbLog.Append("All modules installed. Saving module catalog.").Append(Environment.NewLine);
                    sbLog.Append("---------------------- END Save Catalog -------------------------").Append(Environment.NewLine);
                }




            }
            catch (Exception e)
            {
                var msg = "Error: " + ExceptionHelper.FormattedException(e);
                sbLog.Append(msg).Append(Environment.NewLine);

                ret.Add(new InstallStatus() { Error = true, Message = msg });
            }

            // Runs on success, on failure and after an exception alike, so the install log always
            // covers the attempt. The early "no modules" return skips it.
            _installer.TryLogInstall(sbLog.ToString(), Paths.ModuleInstallLog);
            return ret;
        }

        /// <summary>
        /// Every read builds a new path under the module folder, made of the temp-module prefix, a
        /// timestamp and a fresh GUID. Two reads never return the same folder, so callers must read
        /// it once and keep the value.
        /// </summary>
        private static string GetTempFile
        {
            get
            {
                return Paths.ModulePath +
                        ToolboxPackageInstaller.TempModulePath +
                        DateTime.Now.ToString("MMddyyyhhmmssfffff_") +
                         Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Replaces one core library. The previous copy is uninstalled by LibraryGUID, the
        /// downloaded ZIP is unpacked into a unique temp folder, and the files are moved into the
        /// core library folder (or its SubFolder). The repository record is then replaced and the
        /// downloaded ZIP deleted. The list of moved files is stored with the record, which gives
        /// the uninstall step a record of the library's files.
        /// </summary>
        void InstallCoreLibraryModule(DownloadFile coreItem
                                        , ref StringBuilder sbLog)
        {
            var cInstall = new CoreInstallOnStartup();
            // The temp folder is read once and reused, because every read of GetTempFile yields a
            // new path.
            var tempFolder = GetTempFile;


            var cr = new InstallCoreLibraryItem()
            {
                FileName = coreItem.DownloadPath,
                InstallDate = DateTime.Now,
                ItemGUID = coreItem.FileUniqueID,
                LibraryGUID = coreItem.ModuleID,
                LibraryName = coreItem.Name,
                SubFolder = coreItem.SubFolder,
                Version = coreItem.Version
            };


            // The old copy is removed before extraction, so files left over from an earlier
            // version do not mix with the new ones.
            cInstall.Uninstall(cr.LibraryGUID, ref sbLog);

            sbLog.Append("Installing " + cr.LibraryName + " " + cr.LibraryGUID + " version: " + cr.Version).Append(Environment.NewLine);

            var libFolder = Paths.CoreLibraryPath;

            // A null or blank SubFolder installs straight into CoreLibraryPath. Otherwise the
            // subfolder name plus a backslash is appended; for example "Reports" gives
            // CoreLibraryPath + "Reports\".
            if (cr.SubFolder != null && cr.SubFolder.Trim() != "")
            {
                libFolder += cr.SubFolder + @"\";
            }


            if (!Directory.Exists(libFolder))
            {
                Directory.CreateDirectory(libFolder);
                sbLog.Append("\tCreated folder: " + libFolder).Append(Environment.NewLine);
            }

            // Reads the ZIP from the coreItem's DownloadPath, which the caller fills just before
            // by downloading from the update archive.
            ZipFile.ExtractToDirectory(cr.FileName, tempFolder); //decompress to temp folder


            var libFiles = new List<string>();

            // libFiles is filled by MoveDirectory, which is why it is passed by ref and saved into
            // the repository record below.
            cInstall.MoveDirectory(tempFolder, libFolder, ref libFiles, ref sbLog);


            var repros = new CoreLibraryRepository();
            // The previous entry is removed before the new one is added, so the repository keeps
            // one record per LibraryGUID.
            repros.RemoveLibrary(cr.LibraryGUID);

            var installedItem = new CoreLibarayItem()
            {
                InstallDate = DateTime.Now,
                ItemGUID = cr.ItemGUID,
                LibraryGUID = cr.LibraryGUID,
                LibraryName = cr.LibraryName,
                SubFolder = cr.SubFolder,
                Version = cr.Version,
                Files = libFiles
            };

            repros.Add(installedItem);
            repros.Save();

            sbLog.Append("\tAdded new core library: " + installedItem.LibraryName + "  " + installedItem.LibraryGUID + "  " + installedItem.Version).Append(Environment.NewLine);


            // The downloaded ZIP is deleted only after the library is installed and recorded.
            cInstall.tryDelete(cr.FileName, ref sbLog);

        }





        /// <summary>
        /// Checks read and write access to the three folders it touches, back-dates the core
        /// library catalog, then installs every core library listed in the archive. Each item is
        /// downloaded from the archive and then installed before the next one starts.
        /// </summary>
        void UpdateCoreLibraryCatalog(ref StringBuilder sbLog)
        {


            DemandPermissions(Paths.ModulePath);
            DemandPermissions(Paths.DownloadPath);
            DemandPermissions(Paths.CoreLibraryCatalogPath);



            CoreLibraryUpdates.BackDateCoreLibraryCatalog();


            var files = CoreLibraryUpdates.GetCoreLibrary(_ZipRepository);

            foreach (var coreItem in files)
            {
                // Writes the item to its DownloadPath. InstallCoreLibraryModule reads that file
                // right after this call returns.
                _ZipRepository.AsyncDownload(coreItem);

                InstallCoreLibraryModule(coreItem
                                            , ref sbLog);

            }




        }



        /// <summary>
        /// Deletes a folder and everything under it, and ignores any failure, including a folder
        /// that does not exist.
        /// </summary>
        private static void tryDeleteFolder(string s)
        {
            try
            {
                Directory.Delete(s, true);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Tries up to 7 times while the file still exists. It waits 50 ms after each delete call
        /// and 200 ms after each failed attempt. A file that stays locked costs 7 × 200 ms = 1.4 s
        /// and is then left in place without any error.
        /// </summary>
        private static void tryDeleteFile(string s)
        {
            try
            {
                var tries = 0;

                while (File.Exists(s) && tries < 7)
                {
                    tries++;
                    try
                    {
                        File.Delete(s);
                        Thread.Sleep(50);
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(200);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Joins the messages of an exception and its inner exceptions, one per line, outermost
        /// first. For example, an outer "A" with inner "B" gives "A\nB\n".
        /// </summary>
        private void FormatException(Exception e, ref String msg)
        {
            if (msg == null)
            {
                msg = "";
            }

            if (e != null)
            {
                msg += e.Message + "\n";
            }

            if (e.InnerException != null)
            {
                FormatException(e.InnerException, ref msg);
            }
        }

        /// <summary>
        /// Installs only the newest shell in the archive, the one with the highest ShellVersion. It
        /// is copied to a timestamped ZIP in the shell folder, handed to the installer, and the
        /// temporary ZIP is then deleted.
        /// </summary>
        void UpdateShellCatalog(ref StringBuilder sbLog)
        {
            DemandPermissions(Paths.SettingsPath);
            DemandPermissions(Paths.ShellPath);
            DemandPermissions(Paths.CoreLibraryPath);

            var shellRepository = _ZipRepository.GetShellList();
            // Sorting descending puts the highest version at index 0, which is the only shell
            // used.
            var shells = shellRepository.OrderByDescending(k => k.ShellVersion).ToList();

            if (shells.Count() > 0)
            {

                var shellItem = shells[0];

                //download shell file, use generic value since we install from ZIP file which is not used here

                var tempShell = Paths.ShellPath + @"v" + shellItem.ShellVersion.ToString() + "_offline_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip";



                // The shell comes from no catalog entry, so it is given fresh GUIDs for ModuleID
                // and PackageID and a fixed display name.
                var shellDownloadFile = new DownloadFile
                {
                    DownloadPath = tempShell,
                    FileType = DownloadItemType.Shell,
                    SubFolder = "",
                    FileName = shellItem.FileName,
                    ModuleID = Guid.NewGuid().ToString(),
                    PackageID = Guid.NewGuid().ToString(),
                    PublishDate = shellItem.PublishDate,
                    Name = "Desktop Shell",
                    Version = shellItem.ShellVersion
                };


                var installer = new ToolboxPackageInstaller();

                _ZipRepository.AsyncDownload(shellDownloadFile);
                installer.InstallShell
                    (
                    shellDownloadFile
                    , ref sbLog
                    );

                // Removes the copied ZIP whether or not the install produced errors, because
                // InstallShell reports through the log rather than by throwing.
                tryDeleteFile(tempShell);

            }
            else
            {   //no shells, tell ourselves..
                // No newline is appended, so the next log line continues on this one.
                sbLog.Append("Shell list is empty.  Not updating the shell.");
            }
        }


        /// <summary>
        /// Installs every help item in the archive in ascending version order, so when two items
        /// install over the same target, the newer one is written last. Each item is downloaded and
        /// installed on its own, and every returned status message is added to the log.
        /// </summary>
        void UpdateHelpCatalog(ref StringBuilder sbLog)
        {
            DemandPermissions(Paths.SettingsPath);
            DemandPermissions(Paths.HelpCatalogPath);
            DemandPermissions(Paths.ModuleCatalogPath);

            var installer = new ToolboxPackageInstaller();

            var helpItems = _ZipRepository.GetHelpList().OrderBy(k => k.Version);


            foreach (var item in helpItems)

            {
                // The download goes to the download folder under a "tempHelp_" prefix.
                // DeleteDownloadPath later removes such files along with everything else in that
                // folder.
                var hFile = new DownloadFile
                {
                    DownloadPath = Paths.DownloadPath + @"tempHelp_" + item.FileName,
                    FileType = DownloadItemType.HelpFile,
                    SubFolder = "",
                    FileName = item.FileName,
                    ModuleID = item.ModuleID,
                    PackageID = item.HelpFileUniqueID,
                    PublishDate = item.PublishDate,
                    Name = "Help " + item.ModuleName,
                    Version = item.Version
                };


                _ZipRepository.AsyncDownload(hFile);

                // UnzippedFileName is set after the download and before the install, so
                // InstallHelp knows which extracted file to use.
                hFile.UnzippedFileName = item.HelpFileName;
                foreach (var x in installer.InstallHelp
                        (
                            new List<DownloadFile>()
                                {
                                    hFile
                                }
                        )
                    )
                {
                    sbLog.Append(x.Message);
                }
            }
        }


        /// <summary>
        /// Downloads every image listed in the archive and then installs them all in one batch. An
        /// image whose download fails is logged and left out of the batch, and the rest still
        /// install.
        /// </summary>
        void UpdateImageCatalog(ref StringBuilder sbLog)
        {
            DemandPermissions(Paths.SettingsPath);
            DemandPermissions(Paths.ImagePath);
            DemandPermissions(Paths.ModulePath);

            var installer = new ToolboxPackageInstaller();



            var images = _ZipRepository.GetImageList();


            var imageFiles = new List<DownloadFile>();
            foreach (var item in images)
            {
                try
                {
                    var image = new DownloadFile
                    {
                        DownloadPath = Paths.DownloadPath + @"tempImage_" + item.FileName,
                        FileType = DownloadItemType.Image,
                        SubFolder = "",
                        FileName = item.FileName,
                        ModuleID = item.ImageGUID,
                        PackageID = "",
                        PublishDate = item.PublishDate,
                        Name = "Image " + item.Description,
                        Version = new ModuleVersion() //0.0.0.0
                    };



                    // Download errors are caught inside the loop, so one bad entry does not stop
                    // the others.
                    _ZipRepository.AsyncDownload(image);


                    imageFiles.Add(image);

                }
                catch (Exception e)
                {
                    sbLog.Append(@"Image update: " + e.Message);

                }
            }

            // The install runs even when imageFiles is empty. Its status messages are appended
            // with no separators.
            foreach (var x in installer.InstallImages(imageFiles))
            {
                sbLog.Append(x.Message);
            }
        }



        /// <summary>
        /// Downloads each seed listed in the archive into the seed folder and imports it. The seed
        /// folder is then tidied through InstallSeed.CleanUpSeedFolder.
        /// </summary>
        void UpdateSEEDCatalog(ref StringBuilder sbLog)
        {
            DemandPermissions(Paths.SettingsPath);
            DemandPermissions(Paths.DatabaseSEEDPath);



            var SEEDs = _ZipRepository.GetSeedList();


            var importer = new InstallSeed();
            foreach (var item in SEEDs)
            {
                // The returned object carries both the written file and its seed description, and
                // both are passed to the importer.
                var download = _ZipRepository.Download(item, Paths.DatabaseSEEDPath);


                importer.InstallCompressedFile(download.file, download.Seed, "");

            }

            InstallSeed.CleanUpSeedFolder();
        }


        /// <summary>
        /// Writes one decompressed package into the in-memory catalog. For each Module it stamps
        /// group IDs and the publish date, disables the old package, records the installed package,
        /// disables clashing assemblies, sets a schema-update flag and adds the module. After the
        /// loop it records the package group and enables the new package IDs. Any exception becomes
        /// an error status instead of propagating, and all detail text goes to both the caller's
        /// log and the console.
        /// </summary>
        InstallStatus InstallDecompressedModule
            (
                  DecompressedDownloadedFile file
                , ref ModuleCatalog catalog
                , ref StringBuilder sbLog
            )
        {
            var sb = new StringBuilder();

            var result = new InstallStatus();


            try
            {

                // Collects the IDs of the packages added in this call, so that only these are
                // enabled at the end and listed in the group record.
                var installedPackageIDs = new List<string>();

                // One new ID ties every module of this install to the group record created after
                // the loop.
                var installationGroupID = Guid.NewGuid().ToString();

                var publishDate = file.File.PublishDate;

                // A missing publish date falls back to now, so the .Value reads below do not fail.
                if (publishDate == null) //Past this point, we should always have a value, adding default just in case.
                {
                    publishDate = DateTime.Now;
                }

                ModuleVersion version;

                if (file.File.Version == null) //default this setting in case something calls in here without it
                {
                    version = new ModuleVersion();
                }
                else
                {
                    version = file.File.Version;
                }



                var repoItemID = "";


                // The repository ID is trimmed and stamped on every module, package and group
                // record of this install. It stays "" when the file carries none.
                if (file.File.ModuleRepositoryID != null)  //pull the repro ID over in case we have a core module.  
                {
                    repoItemID = file.File.ModuleRepositoryID.Trim();
                }


                //NOW, stick data in database
                foreach (var module in file.Modules)
                {
                    sb.Append("--- Starting Decompressed Module Install -----").Append(Environment.NewLine);
                    sb.Append("Installing `" + module.FileName + "` version " + module.ModuleVersion + " into module catalog").Append(Environment.NewLine);


                    module.PackageGroupID = file.File.ModuleID;
                    module.PackageInstallationGroupID = installationGroupID;
                    module.PublishDate = publishDate;
                    module.Enabled = true;


                    result.Message += "Installed: " + module.AssemblyName + "\n";

                    module.RepositoryID = repoItemID; //stamp repro ID if pulled. "" for !coreMod

                    var installedPackage = new InstalledPackage
                    {
                        FileName = module.FileName,
                        Folder = module.Folder,

                        ID = Guid.NewGuid().ToString(),
                        InstallDate = DateTime.Now,
                        Name = module.ModuleName,
                        PackageID = module.PackageID,
                        PublishDate = module.PublishDate.Value,

                        InstallationPackageGroupID = file.File.ModuleID,
                        Version = module.ModuleVersion,
                        SettingsModule = module.SettingsModule,
                        RepositoryID = repoItemID
                    };

                    _installer.DisableModulePackage
                        (
                            file.File.ModuleID,
                            module.PackageID,
                            ref catalog,
                            ref sb
                        );

                    if (version < module.ModuleVersion)
                    {
                        version = module.ModuleVersion;
                    }

                    // Called once per module with the running maximum, so the group's stored
                    // version ends at the highest version in the package.
                    _installer.UpdateInstalledPackageGroupVersion
                    (
                         file.File.ModuleID
                        , version
                        , repoItemID
                        , ref catalog
                        , ref sb
                    );


                    installedPackageIDs.Add(installedPackage.ID);
                    // The installed package must be in the catalog before the module that belongs
                    // to it is added.
                    _installer.AddInstalledPackage(installedPackage, ref catalog); //need to add install package first to catalog
                    _installer.DisableAssemblies(module.FileName, module.ModuleName, ref catalog, ref sb);

                    sb.Append("Adding DB Schema update for assembly `" + module.AssemblyName).Append(Environment.NewLine);
                    // Flags the assembly for a database schema update so the schema can be brought
                    // up to date for the new module.
                    _installer.WriteDatabaseSchemaUpdateFlag(module.AssemblyName, false);

                    _installer.AddModule(module, ref catalog, ref sb);
                    result.Error = false;
                    // Each module overwrites Message, so after the loop it names only the last
                    // module installed.
                    result.Message = "Installed: " + module.ModuleName;

                }

                // The group record is added after all modules, so it lists every package ID
                // collected above.
                if (!result.Error)

                {
                    var installGroup = new InstalledModule()    //this is set AFTER the individual modules 
                    {
                        AutoUpdate = true,
                        ID = installationGroupID,
                        InstallDate = DateTime.Now,
                        ModuleID = file.File.ModuleID,
                        ModuleName = file.File.Name,
                        PackageIDs = installedPackageIDs,
                        PublishDate = publishDate.Value,
                        Version = version,
                        RepositoryID = repoItemID
                    };


                    _installer.AddInstalledPackageGroup(installGroup, ref catalog);
                }

                // Runs after the new records are in place and before the new packages are enabled.
                _installer.DeleteOldModules(ref catalog, ref sb);

                _installer.EnablePackageIDs(installedPackageIDs, ref catalog, ref sb);
            }
            catch (Exception e)
            {
                result.Error = true;
                result.Message = e.Message;
                sb.Append("Error installing decompressed module into catalog: " + e.Message).Append(Environment.NewLine);


            }


            // Collected in a local buffer first, so the caller's log gets this install's text as
            // one block, even when an exception cut it short.
            sbLog.Append(sb.ToString());
            Log(sb.ToString());


            return result;
        }


        /// <summary>
        /// One-argument calls such as Log("x") bind to the single-parameter overload at the end of
        /// the class. This one is used only when a priority or trace type is passed, and it
        /// prefixes both to the console line.
        /// </summary>
        void Log(string msg
                , Priority priority = Priority.Low
                , TraceEventType traceType = TraceEventType.Information)
        {
            Console.WriteLine(priority.ToString() + ": " + traceType.ToString() + " : " + msg);
        }

        /// <summary>
        /// Extracts one package from the update archive into a new folder and describes its
        /// contents as Module records. A settingFile.XML makes a single settings module and runs
        /// its actions. Otherwise package.config lists the assemblies, and each must be present
        /// after extraction. Extraction failure, an empty or missing package list, or a missing
        /// assembly throws instead of returning an error result.
        /// </summary>
        DecompressedDownloadedFile BuildDecompressedFile(DownloadFile file
                                                            , ref StringBuilder sbLog)
        {
            var decompressedFile = new DecompressedDownloadedFile();

            decompressedFile.File = file;
            // The entry path inside the update archive is built from SubFolder and FileName.
            // DownloadPath is not used for reading and only shows up in error messages.
            var zipFile = @"Modules/" + file.SubFolder + @"/" + file.FileName;

            // Every call creates a new folder, so repeated installs of the same version never
            // share an extraction path.
            var extractionPath = FindExtractFolder(file.Name, file.Version.ToString());

            if (!ExtractChildZipFile(zipFile, extractionPath))
            {
                throw new Exception("Unable to extract Toolbox module.  Install aborted.");
            }


            // A settings file takes precedence: when both files are present, package.config is
            // ignored.
            if (SettingsFileExists(extractionPath))
            {
                Log("Package contains settings file");
                var settingFile = ReadModuleSettingsFile(extractionPath);
                decompressedFile.File = file;
                decompressedFile.DecompressionPath = extractionPath;

                var module = new Module()
                {
                    AssemblyName = "Settings." + settingFile.Folder,
                    Dependency = "",
                    Enabled = true,
                    FileName = settingFile.Folder,
                    Folder = extractionPath,
                    InitMode = Microsoft.Practices.Prism.Modularity.InitializationMode.WhenAvailable,
                    Missing = false,
                    ModuleName = file.Name,
                    ModuleVersion = settingFile.Version,
                    SettingsModule = true
                };


                Log("Copied module `" + module.AssemblyName + "` to folder `" + module.Folder + "` version " + module.ModuleVersion.ToString());
                decompressedFile.Error = false;
                decompressedFile.Message = "Succcess";
                decompressedFile.Modules.Add(module);

                // Actions run before the module reaches the catalog, so a long-running installer
                // started here delays the whole catalog update.
                ExecuteSettingsActions(settingFile, extractionPath);

                return decompressedFile;

            }
            else if (PackageFileExists(extractionPath))
            {
                Log("Package contains package list file");
                var packageFile = ReadPackageSettingsFile(extractionPath);

                // An empty package list is rejected here, because it would add nothing to the
                // catalog and still count as a success.
                if (packageFile.Count == 0)
                {
                    throw new Exception(file.Name + " (" + file.DownloadPath + ") package list is empty.");
                }

                foreach (var package in packageFile)
                {


                    // Files are extracted flat into the extraction folder, so ExtractFileName is
                    // looked up directly under it.
                    var assembly = extractionPath + @"\" + package.ExtractFileName;
                    if (!File.Exists(assembly))
                    {
                        throw new Exception(@"File `" + assembly + "` missing from extraction path.  Please verify the file is included in the package and the package settings file is correct.");
                    }

                    var module = new Module()
                    {
                        AssemblyName = package.AssemblyName,
                        Dependency = package.Dependency,
                        Enabled = true,
                        FileName = package.ExtractFileName,
                        Folder = extractionPath,
                        InitMode = package.InitMode,
                        Missing = false,
                        ModuleName = package.ModuleName, //only used if nothing else precludes it
                        ModuleVersion = new ModuleVersion(package.VersionNumber),
                    };



                    decompressedFile.Modules.Add(module);
                    var message = "Copied module `" + module.AssemblyName + "` to folder `" + module.Folder + "` version " + module.ModuleVersion.ToString();
                    Log(message);

                }

            }
            else
            {
                var msg = "Error installing: " + file.Name + " (" + file.DownloadPath + ") package file is missing.";
                Log(msg);
                throw new Exception(msg);
            }

            return decompressedFile;
        }







        /// <summary>
        /// Reads settingFile.XML from the extraction folder. A missing file makes the StreamReader
        /// throw outside the try, so that error is not wrapped. A parse error is rethrown with the
        /// file path and the original exception as its inner one. A blank Folder is rejected,
        /// because the settings module's assembly name depends on it.
        /// </summary>
        ModuleSettingsFile ReadModuleSettingsFile(string extractionPath)
        {

            var settingFile = new ModuleSettingsFile();

            var destFile = Path.Combine(extractionPath, @"settingFile.XML");

            var settingsSerializer = new XmlSerializer(settingFile.GetType());
            using (var file = new StreamReader(destFile))
            {
                try
                {
                    settingFile = (ModuleSettingsFile)settingsSerializer.Deserialize(file);
                }
                catch (Exception e)
                {
                    throw new Exception("Unable to read settings file: " + destFile + "  Error: " + e.Message, e);
                }

            }


            if (settingFile.Folder == null || settingFile.Folder == "")
            {
                throw new Exception("Settings folder name was not specified in: " + destFile);
            }


            return settingFile;

        }

        /// <summary>
        /// Builds ModulePath\name\version_offline_t plus a timestamp to the minute. If that folder
        /// already exists, it appends _Copy1, _Copy2 and so on, using the first free one. For
        /// example, with the base and base_Copy1 both taken, the result is base_Copy2. The chosen
        /// folder is created before returning.
        /// </summary>
        string FindExtractFolder
            (
                string moduleName
                , string version
            )
        {
            var extractionPath = Paths.ModulePath + @"\" + moduleName + @"\" + version + @"_offline_t" + DateTime.Now.ToString("yyyyMMdd_HHmm");

            if (Directory.Exists(extractionPath))
            {
                var count = 1; //what we want to call next
                var checkExtract = extractionPath + "_Copy" + count.ToString(); //new endpoint, can't use the fallback one since it may be taken
                while (Directory.Exists(checkExtract))
                {
                    count++;
                    checkExtract = extractionPath + "_Copy" + count;
                }

                extractionPath = checkExtract;

            }

            // Collapses the doubled backslash that forms when ModulePath already ends with one.
            extractionPath = extractionPath.Replace(@"\\", @"\");

            Directory.CreateDirectory(extractionPath);

            return extractionPath;
        }

        /// <summary>
        /// package.config must sit directly in the extraction folder, not in a subfolder.
        /// </summary>
        bool PackageFileExists(string extractionPath)
        {

            return File.Exists(Path.Combine(extractionPath, "package.config"));
        }

        bool SettingsFileExists(string extractionPath)
        {

            return File.Exists(Path.Combine(extractionPath, "settingFile.XML"));
        }

        /// <summary>
        /// The XML root must deserialize as a list of InstallPackage. An empty list is returned as
        /// is, and BuildDecompressedFile rejects it.
        /// </summary>
        List<InstallPackage> ReadPackageSettingsFile(string extractionPath)
        {
            var destFile = Path.Combine(extractionPath, "package.config");

            var packageFile = new List<InstallPackage>();

            var packageSerializer = new XmlSerializer(packageFile.GetType());
            using (var file = new StreamReader(destFile))
            {
                try
                {
                    packageFile = (List<InstallPackage>)packageSerializer.Deserialize(file);
                }
                catch (Exception e)
                {
                    throw new Exception("Unable to read package list: " + destFile + "  Error: " + e.Message, e);
                }

            }

            return packageFile;
        }

        /// <summary>
        /// Runs the executables listed in a settings file one after another, waiting for each to
        /// exit. Paths are relative to the extraction folder. An action that fails to start is
        /// logged and the rest still run.
        /// </summary>
        void ExecuteSettingsActions(ModuleSettingsFile settingFile, string path)
        {
            if (settingFile.ExecutionActions == null || settingFile.ExecutionActions.Count < 1)
            {
                Log("Setting file does not contain any execute actions.");
                return;
            }

            // Waits 3 seconds before any action starts, giving time after extraction.
            Thread.Sleep(3000);  //give CPU a second to catch up

            if (settingFile.NotifyActionExecution)
            {
                // A throw-away TopMost form is used as owner so the message box appears above
                // other windows. The install waits until the user clicks OK.
                using (var notificationForm = new Form() { TopMost = true })
                {
                    MessageBox.Show(notificationForm,
                                     caption: "Module Install",
                                     text: settingFile.NotifyActionMessage,
                                     icon: MessageBoxIcon.Asterisk,
                                     buttons: MessageBoxButtons.OK,
                                     defaultButton: MessageBoxDefaultButton.Button1
                                     );
                }
            }

            foreach (var runner in settingFile.ExecutionActions)
            {
                var exc = path + @"\" + runner;
                // Removes the doubled backslash that appears when the action name starts with one,
                // and trims surrounding spaces.
                exc = exc.Replace(@"\\", @"\").Trim();

                try
                {
                    Log("Executing action: " + exc + " with wait for exit");

                    var verb = @"runas"; //run as admin by default
                    // The check ignores case, so "setup.msi" and "SETUP.MSI" both start without
                    // the runas verb. Every other file is started with runas, which asks for
                    // elevation.
                    if (runner.ToUpper().EndsWith(@".MSI"))
                    {
                        verb = ""; //MSI files are started without runas
                    }
                    using (var p = new Process())
                    {
                        p.StartInfo = new ProcessStartInfo();
                        p.StartInfo.FileName = exc;
                        p.StartInfo.Verb = verb;
                        p.Start();

                        // Without a timeout, an action that never exits stops the whole update
                        // here.
                        p.WaitForExit();
                    }
                    Log("executed action has completed.");

                }
                catch (Exception e)
                {
                    Log("Error executing action: " + e.Message);
                }
            }
        }


        /// <summary>
        /// Opens the update archive read-only, finds the nested ZIP at entryFilePath and extracts
        /// its entries into one flat folder. Entries whose names contain the ZIPFileProperties,
        /// ZIPDirectoryProperties or [Content_Types markers are skipped. Any exception, including a
        /// missing entry, is logged on one line and turns into false.
        /// </summary>
        bool ExtractChildZipFile
            (
                string entryFilePath
                , string decompressionFolder
            )
        {


            try
            {
                // FileShare.Read lets other readers open the archive while this extraction runs.
                using (FileStream zipToOpen = File.Open(_ZipFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var archive = new ZipArchive(zipToOpen);
                    // GetEntry returns null when the path is missing. The resulting exception is
                    // caught below and reported as false.
                    var innerArchive = new ZipArchive(archive. //archive 
                                                                GetEntry(entryFilePath).//inner archive
                                                                Open()); //open inner archive

                    foreach (var file in innerArchive.Entries)
                    {

                        if (!(file.Name.Contains("ZIPFileProperties")
                                || file.Name.Contains("ZIPDirectoryProperties")
                                || file.Name.Contains("[Content_Types")))
                        {
                            // Only the entry's file name is used, so folder structure inside the
                            // nested ZIP is dropped. Two entries with the same name in different
                            // folders end up as one file, and the later one wins.
                            var destinationFile = Path.Combine(decompressionFolder, file.Name);

                            // ExtractToFile without overwrite throws on an existing file, so the
                            // old file is deleted first.
                            if (File.Exists(destinationFile))
                            {
                                Log("File `" + destinationFile + "` already exists.  Attempting delete");
                                File.Delete(destinationFile);
                                Log("   ~deletion successful~");
                            }


                            file.ExtractToFile(destinationFile);
                            Log("Extracted: " + destinationFile);

                        }

                    }

                    archive.Dispose();
                    innerArchive.Dispose();
                }

                return true;
            }
            catch (Exception e)
            {
                var msg = ExceptionHelper.FormattedException(e);

                // Line breaks become "; " so the whole exception text stays on one console line.
                Log("Error: " + msg.Replace(Environment.NewLine, "; "));
            }
            return false;


        }

        /// <summary>
        /// Builds the list of packages to install from the archive in two passes. First, core
        /// modules that are not in the catalog and not blocked are added with every package of
        /// their latest version. Second, each auto-update group that is not blocked, is found in
        /// the archive and is older than the archive's latest version is added, skipping ModuleID
        /// and PackageID pairs already listed.
        /// </summary>
        List<DownloadFile> GetModulesToUpdateFromRepositoryCatalog()
        {
            var files = new List<DownloadFile>();


            var blockedCount = 0;


            //Pull any blocked assignments

            var blockedList = BlockedModuleUpdates.GetBlocked();


            //Pull the current module catalog and update the modules

            var catalog = new ModuleCatalog();
            catalog.Load();





            //********************** loop through all modules and generate a list of
            //modules to install or update ***********************
            var modules = _ZipRepository.GetModuleList();
            //CORE modules INSTALL, exists in catalog or disabled
            foreach (var onlineModuleGroup in modules.Where(k => k.CoreModule))
            {

                // Presence is judged by package groups, so a core module whose group record still
                // exists is not re-added in this pass, even if it is disabled.
                var local = catalog.InstalledPackageGroups.Where(g => g.ModuleID == onlineModuleGroup.ModuleID).Count();

                if (local < 1) //not found in the catalog
                {
                    if (blockedList.Where(
                                    l => l.ModuleID == onlineModuleGroup.ModuleID
                                    ).Count() > 0)
                    { // is it blocked
                        blockedCount++;
                    }
                    else
                    {
                        // First throws when no version matches LatestVersionNumber. In this pass
                        // that exception is not caught, so it ends the whole list building.
                        var pack = onlineModuleGroup.Versions.First(k => k.Version == onlineModuleGroup.LatestVersionNumber);

                        foreach (var item in pack.Packages)
                        {
                            // DownloadPath holds a marker value because BuildDecompressedFile
                            // reads the package from inside the archive by SubFolder and FileName.
                            var download = new DownloadFile()
                            {
                                DownloadPath = "DoNotUse",
                                FileType = DownloadItemType.Module,
                                SubFolder = item.FolderName,
                                FileName = item.FileName,
                                ModuleID = onlineModuleGroup.ModuleID,
                                PackageID = item.PackageID,
                                PublishDate = pack.PublishDate,
                                Name = item.Name,
                                ModuleRepositoryID = "",
                                Version = pack.Version

                            };

                            files.Add(download);
                        }
                    }
                }

            }


            //go through any packages that should auto update or existing core modules
            //FIND the latest online module version and install
            var installedList = catalog.InstalledPackageGroups.Where(k => k.AutoUpdate).ToList();

            foreach (var packageGroup in installedList)
            {
                // A blocked module is skipped and only counted, so a blocked group is never
                // updated from the archive.
                if (blockedList.Where(
                                l => l.ModuleID == packageGroup.ModuleID
                                ).Count() > 0)
                {// is it blocked
                    blockedCount++;
                }
                else if (modules.Where(k => k.ModuleID == packageGroup.ModuleID).Count() > 0) // exists
                {
                    // A version lookup that throws in this pass is swallowed, so that group is
                    // skipped and the others are still checked.
                    try
                    {
                        var onlineModuleGroup = modules.First(k => k.ModuleID == packageGroup.ModuleID);

                        var onlinePackageGroup = onlineModuleGroup.Versions.First(k => k.Version == onlineModuleGroup.LatestVersionNumber);

                        var moduleName = onlineModuleGroup.ModuleName;

                        if (packageGroup.Version < onlinePackageGroup.Version)
                        {
                            //Loop through all Packages

                            foreach (var package in onlinePackageGroup.Packages)
                            {
                                //download package -@package.FolderName/package.FileName into temp folder for processing
                                var item = new DownloadFile();
                                item.DownloadPath = "DoNotUse";
                                item.FileType = DownloadItemType.Module;
                                item.SubFolder = package.FolderName;
                                item.FileName = package.FileName;
                                item.ModuleID = onlineModuleGroup.ModuleID;
                                item.PackageID = package.PackageID;
                                item.PublishDate = onlinePackageGroup.PublishDate;
                                item.Name = package.Name;
                                item.Version = onlinePackageGroup.Version;
                                item.ModuleRepositoryID = ""; //online modules do not have a repo ID

                                // The dedupe key is ModuleID plus PackageID, so a core module
                                // added in the first pass is not listed twice.
                                if (files.Where(k => k.ModuleID == item.ModuleID &&
                                                        k.PackageID == item.PackageID).Count() < 1) //if not already added to the list
                                {
                                    files.Add(item);
                                }
                            }


                        }
                    }
                    catch (Exception)
                    {
                    }


                }
                //if it doesn't exist in the catalog as a module, do nothing
                //If the module isn't on a computer, it's been disabled and should not be pulled 
                // which is why we're not checking the module version this way 
            }



            return files;
        }

        /// <summary>
        /// A code-access demand for read and write on the path. If the permission is not granted,
        /// it throws a SecurityException, and the update step stops before touching files there.
        /// </summary>
        void DemandPermissions(string path)
        {
            var per = new FileIOPermission(FileIOPermissionAccess.Read | FileIOPermissionAccess.Write, path);
            per.Demand();
        }

        public void BackDateModuleCatalog()
        {
            //Do not update our settings modules, leave it alone. -BY DESIGN!
            var catalog = new ModuleCatalog();
            catalog.Load();

            var d = new DateTime(2000, 1, 1, 1, 1, 1);

            foreach (var item in catalog.Modules)
            {
                if (!item.SettingsModule)
                {
                    item.ModuleVersion = new ModuleVersion(0, 0, 0, 0);
                    item.PublishDate = d;
                }
            }

            foreach (var item in catalog.InstalledPackages)
            {
                if (!item.SettingsModule)
                {
                    item.Version = new ModuleVersion(0, 0, 0, 0);
                    item.PublishDate = d;
                }
            }

            foreach (var item in catalog.InstalledPackageGroups)
            {
                item.Version = new ModuleVersion(0, 0, 0, 0);
                item.PublishDate = d;
            }
            catalog.Save();
        }

        /// <summary>
        /// Deletes files first, then subfolders recursively, then the folder itself, so each
        /// directory is empty when Directory.Delete is called. Failures are ignored, so a locked
        /// file leaves its folders in place.
        /// </summary>
        void DeleteFolder(string folder)
        {
            if (Directory.Exists(folder))
            {

                var files = Directory.GetFiles(folder);
                foreach (var item in files)
                {
                    DeleteFile(item);
                }

                var subFolders = Directory.GetDirectories(folder);
                foreach (var item in subFolders)
                {
                    DeleteFolder(item);
                }

                try
                {
                    Directory.Delete(folder);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Deletes one file if present and ignores any error.
        /// </summary>
        void DeleteFile(string file)
        {
            try
            {
                if (File.Exists(file))
                {

                    File.Delete(file);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates the folder only when it is missing. Directory.CreateDirectory also creates any
        /// missing parent folders.
        /// </summary>
        void CreateFolder(string path)
        {
            if (Directory.Exists(path))
            {
                return;
            }
            else
            {
                Directory.CreateDirectory(path);
            }
        }


        /// <summary>
        /// Chosen for every one-argument Log call in this class, which prints the message with no
        /// priority or trace prefix.
        /// </summary>
        void Log(string message)
        {
            System.Console.WriteLine(message);
        }


        /// <summary>
        /// Path of the update archive. ExtractChildZipFile reopens it for each package instead of
        /// keeping it open.
        /// </summary>
        readonly string _ZipFile;
        /// <summary>
        /// Reads item lists from the archive and copies items to their DownloadPath. Every catalog
        /// update method shares it.
        /// </summary>
        readonly ZipFileRepository _ZipRepository;
        /// <summary>
        /// Shared by the module install methods, so their catalog edits and install logging go
        /// through one instance. The shell, help and image steps create their own installers.
        /// </summary>
        private ToolboxPackageInstaller _installer;
    }

}
