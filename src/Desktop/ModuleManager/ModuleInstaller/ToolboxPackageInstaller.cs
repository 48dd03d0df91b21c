/*
 * Installs downloaded packages of several kinds into the client's folders and catalogs: modules,
 * help files, EULAs, images, shell builds and core library items. The list-based Install methods
 * filter their DownloadFile list by FileType and collect InstallStatus entries as they go. They
 * also append progress text to a caller-supplied StringBuilder, which TryLogInstall prepends to a
 * bounded log file. Module installs run in stages on one in-memory ModuleCatalog passed by ref
 * between the helpers: verify the downloads, extract each zip into a unique folder, disable the
 * old versions, register the new entries, prune old disabled versions, then save once. Overloads
 * without a catalog parameter load the catalog, do the same work and save it.
 */
using PriraVik.Client.Infrastructure;
using PriraVik.Client.Infrastructure.Adapters.Logging;
using PriraVik.Client.Infrastructure.Help;
using PriraVik.Client.Infrastructure.ModuleRepository;
using PriraVik.Client.Infrastructure.Modules;
using PriraVik.Client.Infrastructure.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using TraceEventType = PriraVik.Client.Infrastructure.Adapters.Logging.TraceEventType;

namespace PriraVik.Desktop.ModuleManager.ModuleInstaller
{
    /// <summary>
    /// Holds no state beyond the fixed path strings below, so each call builds the catalogs it
    /// needs. The overloads taking a ref catalog leave saving that catalog to the caller.
    /// </summary>
    internal class ToolboxPackageInstaller
    {
        /// <summary>
        /// Prefix of the temporary extraction folders that module and help installs create under
        /// Paths.ModulePath. A timestamp and a GUID follow the prefix, so repeated runs get
        /// distinct folders.
        /// </summary>
        public const string TempModulePath = "GarbageTempModule_";

        /// <summary>
        /// Used only to shorten log text. CopyFolder and TryLogInstall strip this prefix, and the
        /// variant with a doubled separator, from logged paths so entries show short module paths.
        /// </summary>
        private string defaultModulePath = @"C:\ProgramData\PriraVik Client\Modules\";
        private string defaultModulePathDoubled = @"C:\ProgramData\PriraVik Client\\Modules\";

        /// <summary>
        /// Per-kind log files that InstallHelp, InstallEULAs and InstallImages hand to
        /// TryLogInstall. The shell and core-library installs build their own log paths inside
        /// those methods.
        /// </summary>
        private string HelpLogFile = Paths.LoggingPath + @"\InstallLog_HELP.log";
        private string EULALogFile = Paths.LoggingPath + @"\InstallLog_EULA.log";
        private string ImageLogFile = Paths.LoggingPath + @"\InstallLog_IMAGE.log";

        /// <summary>
        /// Merges a package group into the catalog by ModuleID. If a group with that ModuleID
        /// exists, it is updated in place: the install date is set to now, and the repository,
        /// publish date and version are overwritten from the new record. Otherwise the given object
        /// itself is added. A null group is ignored.
        /// </summary>
        public void AddInstalledPackageGroup(InstalledModule m, ref ModuleCatalog catalog)
        {
            if (m == null)
            {
                return;
            }

            if (catalog.InstalledPackageGroups.Where(k => k.ModuleID == m.ModuleID).Count() > 0)
            {
                InstalledModule i = catalog.InstalledPackageGroups.Where(k => k.ModuleID == m.ModuleID).First();
                i.InstallDate = System.DateTime.Now;
                i.RepositoryID = m.RepositoryID;
                // IDs are appended, not replaced, so the group accumulates the IDs of every
                // install. IDs whose InstalledPackage has since been removed are pruned later by
                // CleanupOrphanedPackageIDs at the end of InstallModules.
                i.PackageIDs.AddRange(m.PackageIDs);
                i.PublishDate = m.PublishDate;
                i.Version = m.Version;
            }
            else
            {
                catalog.InstalledPackageGroups.Add(m);
            }
            StatusUpdate("Updating installed package group: " + m.ModuleName);
        }

        /// <summary>
        /// Console.Write adds no line break, so consecutive status updates run together on one
        /// console line.
        /// </summary>
        public void StatusUpdate(string s)
        {
            Console.Write(s);
        }

        /// <summary>
        /// Runs the full module install and returns one InstallStatus per decompressed module, plus
        /// a single error entry if a stage throws. The stages run in a fixed order on one catalog:
        /// verify the downloads, decompress all modules, disable each downloaded module's current
        /// group, install the decompressed modules, and save only when none failed. The log goes to
        /// the module install log before returning, except on the early return for an empty module
        /// list.
        /// </summary>
        public List<InstallStatus> InstallModules(List<DownloadFile> files, ref System.Text.StringBuilder sbLog)
        {
            StatusUpdate("Installing " + files.Count + " modules");
            List<InstallStatus> results = new List<InstallStatus>();
            Log("Starting install of modules");
            // With no Module-type entries the method returns a single error status at once. It
            // does not check downloads, touch the catalog or write the install log file.
            if (files.Where(k => k.FileType == DownloadItemType.Module).Count() < 1)
            {
                sbLog.Append("No modules to install.").Append(Environment.NewLine);
                Log("No modules to install.");
                InstallStatus s = new InstallStatus();
                s.Error = true; s.Message = "No modules to install";
                results.Add(s);
                return results;
            }

            try
            {
                StatusUpdate("Installing " + files.Count + " modules");
                // Checks every entry in the list, not just modules, and throws one exception that
                // lists each missing or empty file. The catch below turns that exception into a
                // single error status.
                CheckFilesAreDownloaded(files);
                StatusUpdate("Module Install:  Checking downloads.");

                sbLog.Append("Loading module catalog");
                StatusUpdate("Loading Module Catalog");
                // The catalog is loaded once and passed by ref to every helper below. All catalog
                // changes therefore stay in memory until the Save after the install loop.
                ModuleCatalog catalog = new ModuleCatalog();
                catalog.Load();
                StatusUpdate("Module Install:  Loading Module Catalog");

                StatusUpdate("Decompressing Module Catalog");
                List<DecompressedDownloadedFile> decompressedFiles = new List<DecompressedDownloadedFile>();
                foreach (DownloadFile f in files.Where(k => k.FileType == DownloadItemType.Module))
                {
                    StatusUpdate("Decompressing Module: " + f.Name);
                    DecompressedDownloadedFile d = DecompressDownloadedFile(f, ref sbLog);
                    // Throwing here jumps to the catch, so no module is disabled or registered if
                    // any package fails to extract. Files already copied into install folders by
                    // earlier iterations stay on disk.
                    if (d.Error) { throw new Exception("Installation has been halted because there is an error in decompression of module: " + f.Name); }
                    decompressedFiles.Add(d);
                }
                StatusUpdate("Disabling downloaded modules");
                // Every existing module in each downloaded group is disabled before any new entry
                // is added. The new entries are added already enabled.
                foreach (DownloadFile f in files.Where(k => k.FileType == DownloadItemType.Module))
                {
                    DisableModules(f.ModuleID, ref catalog);
                }

                // Once one module fails, the later modules are not installed. Each still gets an
                // error status saying so, which keeps results aligned one-to-one with
                // decompressedFiles.
                bool failure = false;
                foreach (DecompressedDownloadedFile d in decompressedFiles)
                {
                    if (!(failure))
                    {
                        StatusUpdate("Installing Module: " + d.File.Name);
                        InstallStatus s = InstallDecompressedModule(d, ref catalog, ref sbLog);
                        results.Add(s);
                        if (s.Error)
                        {
                            Log("Module install error.\n" + d.File.FileName + "\n" + s.Message, Priority.High, TraceEventType.Error);
                            failure = true;
                            sbLog.Append("*********** Module Install Failure flag set *********").Append(Environment.NewLine);
                        }
                    }
                    else
                    {
                        InstallStatus s = new InstallStatus();
                        s.Error = true;
                        s.Message = "Install not attempted because previous module failed to install. " + d.File.Name;
                        results.Add(s);
                        sbLog.Append("**" + s.Message).Append(Environment.NewLine);
                    }
                }
                // The catalog is saved only when every module installed. On failure all in-memory
                // changes, including the disabling above, are dropped, and the saved catalog stays
                // as it was.
                if (!(failure))
                {
                    // Runs before Save, so package IDs that AddInstalledPackageGroup appended but
                    // that no longer match an installed package are dropped first. Its returned
                    // status list is not used here.
                    CleanupOrphanedPackageIDs(ref catalog);
                    StatusUpdate("Saving Module Catalog");
                    sbLog.Append("---------------------- Save Catalog -----------------------------").Append(Environment.NewLine);
                    catalog.Save();
                    sbLog.Append("All modules installed. Saving module catalog.").Append(Environment.NewLine);
                    sbLog.Append("---------------------- END Save Catalog -------------------------").Append(Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the stages above becomes one error status. Its message chains
                // the messages of the exception and all its inner exceptions, one per line.
                string msg = "Error: ";
                FormatException(ex, ref msg);

                sbLog.Append(msg).Append(Environment.NewLine);
                results.Add(new Client.Infrastructure.Services.InstallStatus { Error = true, Message = msg });
            }
            // Prepends this run's log text to the module install log file, keeping older entries
            // below it.
            TryLogInstall(sbLog.ToString(), Client.Infrastructure.Paths.ModuleInstallLog);
            return results;
        }

        /// <summary>
        /// Loads the catalog, disables every module whose PackageGroupID matches, and saves. Only
        /// the Enabled flag changes; files and installed-package records stay.
        /// </summary>
        public void DisableModules(string moduleID)
        {
            ModuleCatalog catalog = new ModuleCatalog();
            catalog.Load();
            foreach (Module m in catalog.Modules.Where(k => k.PackageGroupID == moduleID))
            {
                m.Enabled = false;
            }
            catalog.Save();
        }

        /// <summary>
        /// Same work on the caller's catalog without saving. InstallModules uses it before
        /// registering new versions of a group.
        /// </summary>
        public void DisableModules(string moduleID, ref ModuleCatalog catalog)
        {
            foreach (Module m in catalog.Modules.Where(k => k.PackageGroupID == moduleID))
            {
                m.Enabled = false;
            }
        }

        /// <summary>
        /// Removes from each installed package group every package ID that no InstalledPackage
        /// carries, and returns one non-error status per removed ID. The inner loop walks a ToArray
        /// copy, because removing from the list being enumerated would throw. Any exception stops
        /// the scan and adds one error status instead of propagating.
        /// </summary>
        public List<InstallStatus> CleanupOrphanedPackageIDs(ref ModuleCatalog catalog)
        {
            List<InstallStatus> l = new List<InstallStatus>();
            try
            {
                foreach (InstalledModule m in catalog.InstalledPackageGroups)
                {
                    foreach (string id in m.PackageIDs.ToArray())
                    {
                        if (catalog.InstalledPackages.Count(k => k.ID == id) < 1)
                        {
                            m.PackageIDs.Remove(id);
                            l.Add(new InstallStatus() { Error = false, Message = m.ModuleName + " removed orphaned id: " + id });
                        }
                    }
                }
            }
            catch (Exception e) { l.Add(new InstallStatus() { Error = true, Message = "Clean up orphaned package id error: " + e.Message }); }
            return l;
        }

        /// <summary>
        /// Polls every 50 ms until the file exists or one minute has passed, whichever comes first.
        /// It returns silently in both cases, so callers must check for the file themselves.
        /// </summary>
        private void WhileFileDoesNotExist(string file)
        {
            DateTime stopChecking = DateTime.Now.AddMinutes(1);
            while (!(System.IO.File.Exists(file)) && DateTime.Now < stopChecking)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Loads the catalog, points one package group at a repository and saves.
        /// </summary>
        public void UpdateModulesRepository(string modulePackageID, string repositoryID)
        {
            ModuleCatalog catalog = new ModuleCatalog();
            catalog.Load();
            UpdateModulesRepository(modulePackageID, repositoryID, ref catalog);
            catalog.Save();
        }

        /// <summary>
        /// Sets repositoryID on three catalog collections: modules matched by PackageGroupID,
        /// installed packages by InstallationPackageGroupID, and groups by ModuleID. Exceptions are
        /// swallowed, so a partial update can remain in the caller's catalog.
        /// </summary>
        public void UpdateModulesRepository(string modulePackageID, string repositoryID, ref ModuleCatalog catalog)
        {
            try
            {
                foreach (Module m in catalog.Modules.Where(k => k.PackageGroupID == modulePackageID))
                {
                    m.RepositoryID = repositoryID;
                }
                foreach (InstalledPackage p in catalog.InstalledPackages.Where(k => k.InstallationPackageGroupID == modulePackageID))
                {
                    p.RepositoryID = repositoryID;
                }
                foreach (InstalledModule g in catalog.InstalledPackageGroups.Where(k => k.ModuleID == modulePackageID))
                {
                    g.RepositoryID = repositoryID;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Loads the catalog, removes the module group from it and saves. Folders are not deleted
        /// here; some are queued in the module delete file instead.
        /// </summary>
        public void DeleteInstalledModule(string moduleID)
        {
            Client.Infrastructure.Modules.ModuleCatalog catalog = new ModuleCatalog();
            catalog.Load();
            DeleteInstalledModule(moduleID, ref catalog);
            catalog.Save();
        }

        /// <summary>
        /// Removes a module group in three layers. First go the InstalledModule records with this
        /// ModuleID, then every InstalledPackage whose ID is in those groups' package lists, then
        /// every Module sharing a removed package's PackageID. A module ID with no group changes
        /// nothing.
        /// </summary>
        public void DeleteInstalledModule(string moduleID, ref ModuleCatalog catalog)
        {

            List<string> foldersToDelete = new List<string>();
            List<string> idsToDelete = new List<string>();

            if (catalog.InstalledPackageGroups.Count(k => k.ModuleID == moduleID) > 0)
            {
                // ToList snapshots the matches, so removing from the underlying collection inside
                // the loop does not break the enumeration; the nested loops below use the same
                // pattern.
                foreach (InstalledModule im in catalog.InstalledPackageGroups.Where(k => k.ModuleID == moduleID).ToList())
                {
                    catalog.InstalledPackageGroups.Remove(im);
                    idsToDelete.AddRange(im.PackageIDs);
                }
            }

            // The module root with doubled separators collapsed, used below to test whether a
            // module's folder lies under it. Example: C:\M\\Mods\ becomes C:\M\Mods\.
            string modulePath = Paths.ModulePath.Replace(@"\\", @"\");
            foreach (string id in idsToDelete)
            {

                if (catalog.InstalledPackages.Count(k => k.ID == id) > 0)
                {
                    foreach (InstalledPackage remove in catalog.InstalledPackages.Where(k => k.ID == id).ToList())
                    {
                        foldersToDelete.Add(remove.Folder);
                        catalog.InstalledPackages.Remove(remove);

                        if (catalog.Modules.Count(k => k.PackageID == remove.PackageID) > 0)
                        {
                            foreach (Module m in catalog.Modules.Where(k => k.PackageID == remove.PackageID).ToList())
                            {
                                catalog.Modules.Remove(m);
                                // The delete list file is opened in append mode once per removed
                                // module, so entries from earlier deletions accumulate. A folder
                                // is written only under the conditions below.
                                using (StreamWriter sw = new StreamWriter(Paths.ModuleDeletePath, true))
                                {
                                    // Settings modules always queue their folder. Another module
                                    // queues its folder only when all three conditions hold after
                                    // doubled separators are collapsed: the folder contains the
                                    // module root, is not the root itself, and still holds the
                                    // module's file.
                                    if (m.SettingsModule)
                                    {
                                        sw.WriteLine(m.Folder);
                                    }
                                    else if(m.Folder.Replace(@"\\", @"\").Contains(modulePath) && m.Folder.Replace(@"\\", @"\") != modulePath && File.Exists(m.Folder + @"\" + m.FileName))
                                    {
                                        // adding this check here to protect against removing needed shell files if just an assembly added to TB root folder.
                                        sw.WriteLine(m.Folder);
                                    }
                                }
                                FileIOSecurity.AdjustReadWriteFile(Paths.ModuleDeletePath);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Loads the catalog, clears the repository ID on every module, installed package and
        /// group, and saves.
        /// </summary>
        public void ResetRepositoriyIDs()
        {
            ModuleCatalog catalog = new ModuleCatalog();
            catalog.Load();
            ResetRepositoriyIDs(ref catalog);
            catalog.Save();
        }

        /// <summary>
        /// Sets every repository ID to an empty string on the caller's catalog; exceptions are
        /// swallowed.
        /// </summary>
        public void ResetRepositoriyIDs(ref ModuleCatalog catalog)
        {
            try
            {
                foreach (Module m in catalog.Modules)
                {
                    m.RepositoryID = "";
                }
                foreach (InstalledPackage p in catalog.InstalledPackages)
                {
                    p.RepositoryID = "";
                }
                foreach (InstalledModule g in catalog.InstalledPackageGroups)
                {
                    g.RepositoryID = "";
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Registers the extracted modules of one package in the caller's catalog and returns its
        /// status. Each module gets the file's ModuleID as PackageGroupID, plus a matching
        /// InstalledPackage with its own GUID ID. Afterwards the group record is added or merged,
        /// old disabled versions are pruned, and the collected package IDs go to EnablePackageIDs.
        /// Any exception sets Error and the exception message, and steps already applied to the
        /// catalog stay.
        /// </summary>
        public InstallStatus InstallDecompressedModule(DecompressedDownloadedFile file, ref ModuleCatalog catalog, ref System.Text.StringBuilder sbLog)
        {
            InstallStatus s = new InstallStatus();
            try
            {
                List<string> packageIDList = new List<string>();
                string repositoryID = "";
                // One GUID per install serves as every module's PackageInstallationGroupID and as
                // the new group record's ID, which ties the modules registered together.
                string tempPackageGroupID = System.Guid.NewGuid().ToString();
                // A missing publish date falls back to now. The value is therefore never null, so
                // the later .Value reads cannot throw.
                DateTime? publishDate = file.File.PublishDate ?? System.DateTime.Now;
                ModuleVersion moduleVersion = new ModuleVersion();

                // The group version starts at the file's version, or at a default ModuleVersion,
                // and is raised below to the highest module version in the package.
                if (file.File.Version == null)
                {
                    moduleVersion = new ModuleVersion();
                }
                else
                {
                    moduleVersion = file.File.Version;
                }
                if (file.File.ModuleRepositoryID != null) { repositoryID = file.File.ModuleRepositoryID.Trim(); }

                foreach (Module m in file.Modules)
                {
                    sbLog.Append("--- Starting Decompressed Module Install -----").Append(Environment.NewLine);
                    sbLog.Append("Installing `" + m.FileName + "` version " + m.ModuleVersion + " into module catalog").Append(Environment.NewLine);
                    m.PackageGroupID = file.File.ModuleID;
                    m.PackageInstallationGroupID = tempPackageGroupID;
                    m.PublishDate = publishDate;
                    m.Enabled = true;
                    m.RepositoryID = repositoryID;

                    // The assignment at the end of each iteration replaces this running message,
                    // so the returned message names only the last module.
                    s.Message += "Installed: " + m.AssemblyName + "\n";
                    InstalledPackage p = new InstalledPackage
                    {
                        FileName = m.FileName,
                        Folder = m.Folder,
                        ID = System.Guid.NewGuid().ToString(),
                        InstallDate = System.DateTime.Now,
                        Name = m.ModuleName,
                        PackageID = m.PackageID,
                        PublishDate = m.PublishDate.Value,
                        InstallationPackageGroupID = file.File.ModuleID,
                        Version = m.ModuleVersion,
                        SettingsModule = m.SettingsModule,
                        RepositoryID = repositoryID
                    };

                    // Order within the loop matters. This package's older entries in the group are
                    // disabled, and DisableAssemblies ranks prior versions, before AddModule
                    // inserts the new entry. The new module is therefore never disabled or ranked
                    // itself.
                    DisableModulePackage(file.File.ModuleID, m.PackageID, ref catalog, ref sbLog);

                    // Example: a file version of 1.0 with modules at 1.2 and 1.5 leaves
                    // moduleVersion at 1.5. The existing group record is updated on every
                    // iteration, so it ends at that maximum.
                    if (moduleVersion < m.ModuleVersion) { moduleVersion = m.ModuleVersion; }
                    UpdateInstalledPackageGroupVersion(file.File.ModuleID, moduleVersion, repositoryID, ref catalog, ref sbLog);

                    // The InstalledPackage IDs collected here become the new group's PackageIDs
                    // list and are also passed to EnablePackageIDs at the end.
                    packageIDList.Add(p.ID);
                    AddInstalledPackage(p, ref catalog);
                    DisableAssemblies(m.FileName, m.ModuleName, ref catalog, ref sbLog);
                    sbLog.Append("Adding DB Schema update for assembly `" + m.AssemblyName).Append(Environment.NewLine);
                    // Writes one schema update flag file per module, named from the current time;
                    // see WriteDatabaseSchemaUpdateFlag.
                    WriteDatabaseSchemaUpdateFlag(m.AssemblyName);
                    AddModule(m, ref catalog, ref sbLog);
                    s.Error = false;
                    s.Message = "Installed: " + m.ModuleName;
                }

                // This point is reached only without an exception, so s.Error is false here
                // whenever the package had modules. The group record is then created or merged by
                // ModuleID.
                if (!(s.Error))
                {
                    InstalledModule pg = new InstalledModule
                    {
                        AutoUpdate = true,
                        ID = tempPackageGroupID,
                        InstallDate = System.DateTime.Now,
                        ModuleID = file.File.ModuleID,
                        ModuleName = file.File.Name,
                        PackageIDs = packageIDList,
                        PublishDate = publishDate.Value,
                        Version = moduleVersion,
                        RepositoryID = repositoryID
                    };

                    AddInstalledPackageGroup(pg, ref catalog);

                }


                // Pruning runs after every package. It removes the modules that DisableAssemblies
                // marked with InstalledCount -1, together with their folders and installed-package
                // records.
                DeleteOldModules(ref catalog, ref sbLog);
                EnablePackageIDs(packageIDList, ref catalog, ref sbLog);

                return s;
            }
            catch (Exception e)
            {
                s.Error = true;
                s.Message = e.Message;
                sbLog.Append("Error installing decompressed module into catalog: " + e.Message).Append(Environment.NewLine);
            }

            return s;
        }

        /// <summary>
        /// Loads the catalog, prunes with a throwaway log builder, and saves.
        /// </summary>
        public void DeleteOldModules()
        {
            ModuleCatalog catalog = new ModuleCatalog();
            catalog.Load();
            StringBuilder sb = new StringBuilder();
            DeleteOldModules(ref catalog, ref sb);
            catalog.Save();
        }

        /// <summary>
        /// Removes every disabled module whose InstalledCount is negative, which DisableAssemblies
        /// sets for the fourth-newest and older versions of a module. Non-settings modules also
        /// lose their folder on disk, recursively and with errors ignored. InstalledPackages with
        /// the same PackageID and Folder are removed as well; removal failures are logged and
        /// skipped.
        /// </summary>
        public void DeleteOldModules(ref ModuleCatalog catalog, ref StringBuilder sb)
        {
            List<Module> modulesToDelete = new List<Module>();
            foreach (Module m in catalog.Modules)
            {
                // Example: a disabled module with InstalledCount -1 is removed. A disabled one
                // with count 2 stays, and so does any enabled module.
                if ((!(m.Enabled)) && m.InstalledCount < 0) { modulesToDelete.Add(m); }
            }
            List<InstalledPackage> packageToRemove = new List<InstalledPackage>();
            foreach (Module d in modulesToDelete)
            {
                catalog.Modules.Remove(d);

                string loggingMsg = d.ModuleName + " id: " + d.PackageID + " is marked for deletion version: " + d.ModuleVersion;
                sb.Append(loggingMsg).Append(Environment.NewLine);
                Log(loggingMsg, Priority.High, TraceEventType.Information);
                // Settings modules keep their folder on disk even though their catalog entry is
                // removed.
                if (!(d.SettingsModule)) { tryDeleteFolder(d.Folder); }
                if (catalog.InstalledPackages.Count(k => k.PackageID == d.PackageID && k.Folder == d.Folder) > 0)
                {
                    foreach (InstalledPackage p in catalog.InstalledPackages.Where(k => k.PackageID == d.PackageID && k.Folder == d.Folder))
                    {
                        packageToRemove.Add(p);
                    }
                }

                foreach (InstalledPackage remove in packageToRemove)
                {
                    try
                    {
                        catalog.InstalledPackages.Remove(remove);
                    }
                    catch (Exception r)
                    {
                        string msg = "";
                        FormatException(r, ref msg);
                        msg = "* Delete Installed Package Error: " + msg;
                        sb.Append(msg).Append(Environment.NewLine);
                        Log(msg, Priority.High, TraceEventType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Overload that discards the log text.
        /// </summary>
        public void DisableAssemblies(string fileName, string moduleName, ref ModuleCatalog catalog)
        {
            System.Text.StringBuilder sb = new StringBuilder();
            DisableAssemblies(fileName, moduleName, ref catalog, ref sb);
        }

        /// <summary>
        /// Disables every catalog module with the same ModuleName and FileName and ranks them
        /// newest first: the three highest versions get InstalledCount 1 to 3 and the rest get -1,
        /// which marks them for DeleteOldModules. Example: versions 5, 4, 3, 2 and 1 get 1, 2, 3,
        /// -1 and -1, so versions 2 and 1 are pruned. A blank name skips everything. Exceptions are
        /// formatted into a local string that is not returned.
        /// </summary>
        public void DisableAssemblies(string fileName, string moduleName, ref ModuleCatalog catalog, ref System.Text.StringBuilder sbLog)
        {
            if (fileName == null || fileName.Trim() == "")
            {
                return;
            }
            if (moduleName == null || moduleName.Trim() == "")
            {
                return;
            }

            string tempErrors = "";
            try
            {
                List<Module> matchingModules = catalog.Modules.Where(k => k.ModuleName == moduleName && k.FileName == fileName).OrderByDescending(k => k.ModuleVersion).ToList();
                int counter = 0;
                foreach (Module m in matchingModules)
                {
                    m.Enabled = false;
                    sbLog.Append("Disabling Assemblies " + m.ModuleName + " version " + m.ModuleVersion).Append(Environment.NewLine);
                    counter++;
                    m.InstalledCount = counter;
                    if (counter > 3) { m.InstalledCount = -1; }
                }
            }
            catch (Exception d) { FormatException(d, ref tempErrors); }
        }

        /// <summary>
        /// Non-settings modules are always appended, so several versions of one module can coexist.
        /// A settings module updates the version and publish date of an existing settings module
        /// with the same PackageInstallationGroupID. It is appended only when no such module
        /// exists.
        /// </summary>
        public void AddModule(Module m, ref ModuleCatalog catalog, ref System.Text.StringBuilder sbLog)
        {
            if (m.SettingsModule == true)
            {
                if (catalog.Modules.Count(k => k.SettingsModule == true && k.PackageInstallationGroupID == m.PackageInstallationGroupID) > 0)
                {
                    Module existingModule = catalog.Modules.First(k => k.SettingsModule == true && k.PackageInstallationGroupID == m.PackageInstallationGroupID);
                    existingModule.ModuleVersion = m.ModuleVersion;
                    existingModule.PublishDate = m.PublishDate;
                    existingModule.SettingsModule = true;
                    sbLog.Append("Updating Module to catalog module:" + m.ModuleName + " version " + m.ModuleVersion + " settings module=Yes").Append(Environment.NewLine);
                }
                else
                {
                    catalog.Modules.Add(m);
                    sbLog.Append("Add Module to catalog module:" + m.ModuleName + " version " + m.ModuleVersion + " settings module=Yes").Append(Environment.NewLine);
                }
            }
            else { catalog.Modules.Add(m); }
        }

        /// <summary>
        /// Mirrors AddModule for installed packages. A settings package updates the existing record
        /// with the same InstallationPackageGroupID (version, install date, publish date,
        /// repository); any other package is appended. Single throws when more than one record
        /// matches, and in InstallDecompressedModule that ends in an error status for the package.
        /// </summary>
        public void AddInstalledPackage(InstalledPackage package, ref ModuleCatalog catalog)
        {

            if (package.SettingsModule)
            {
                if (catalog.InstalledPackages.Count(k => k.InstallationPackageGroupID == package.InstallationPackageGroupID) > 0)
                {
                    InstalledPackage existingPackage = catalog.InstalledPackages.Single(k => k.InstallationPackageGroupID == package.InstallationPackageGroupID);
                    existingPackage.Version = package.Version;
                    existingPackage.InstallDate = System.DateTime.Now;
                    existingPackage.PublishDate = package.PublishDate;
                    existingPackage.RepositoryID = package.RepositoryID;
                }
                else
                {
                    catalog.InstalledPackages.Add(package);
                }
            }
            else
            {
                catalog.InstalledPackages.Add(package);
            }
        }

        /// <summary>
        /// Writes a flag file containing the assembly name without its last extension; for example
        /// Alpha.Beta.dll gives Alpha.Beta. Normal files get a time-based name under
        /// DatabaseSchemaUpdateFlagPath. Dev mode uses a fixed name per assembly under
        /// SettingsPath, so repeated dev writes replace each other. A name with no dot makes
        /// Substring throw, and that, like any write failure, is only logged.
        /// </summary>
        public void WriteDatabaseSchemaUpdateFlag(string assemblyName, bool dev = false)
        {
            try
            {
                string initFile = Paths.DatabaseSchemaUpdateFlagPath + System.DateTime.Now.ToString("MMddyyyyhhmmssfffff") + "_SchemaUpdate.CFG";
                if (dev == true)
                {
                    initFile = Paths.SettingsPath + assemblyName + "__DEV_SchemaUpdate.CFG";
                }
                string content = assemblyName.Substring(0, assemblyName.LastIndexOf("."));
                System.IO.File.WriteAllText(initFile, content);
                FileIOSecurity.AdjustReadWriteFile(initFile);
            }
            catch (Exception e) { Log("Error writing schema update flag: " + e.Message, Priority.High, TraceEventType.Error); }
        }

        /// <summary>
        /// Disables the existing catalog entries of one package inside one group, matching both
        /// PackageGroupID and PackageID. Other groups that use the same package ID are untouched.
        /// </summary>
        public void DisableModulePackage(string moduleID, string packageID, ref ModuleCatalog catalog, ref System.Text.StringBuilder sblog)
        {
            foreach (Module m in catalog.Modules.Where(k => k.PackageGroupID == moduleID && k.PackageID == packageID))
            {
                m.Enabled = false;
                sblog.Append("Disabling " + m.ModuleName + " version " + m.ModuleVersion).Append(Environment.NewLine);
            }
        }

        /// <summary>
        /// Enables every catalog module whose PackageID equals the given value, across all groups.
        /// </summary>
        public void EnablePackageID(string packageID, ref ModuleCatalog catalog, ref System.Text.StringBuilder sblog)
        {
            foreach (Module m in catalog.Modules.Where(k => k.PackageID == packageID))
            {
                m.Enabled = true;
                sblog.Append("Enabling " + m.ModuleName + " version " + m.ModuleVersion).Append(Environment.NewLine);
            }
        }
        /// <summary>
        /// Calls EnablePackageID for each ID in turn; an empty list does nothing.
        /// </summary>
        public void EnablePackageIDs(List<string> s, ref ModuleCatalog catalog, ref System.Text.StringBuilder sb)
        {
            foreach (string p in s)
            {
                EnablePackageID(p, ref catalog, ref sb);
            }
        }
        /// <summary>
        /// Updates version and repository on existing group records only. If no group with this
        /// ModuleID exists yet, nothing happens here, and AddInstalledPackageGroup creates the
        /// group later with the final version.
        /// </summary>
        public void UpdateInstalledPackageGroupVersion(string moduleID, ModuleVersion version, string repositoryID, ref ModuleCatalog catalog, ref System.Text.StringBuilder sblog)
        {
            if (catalog.InstalledPackageGroups.Count(k => k.ModuleID == moduleID) > 0)
            {
                foreach (InstalledModule im in
                    (from k in catalog.InstalledPackageGroups
                        where k.ModuleID == moduleID
                        select k))
                {
                    im.Version = version;
                    im.RepositoryID = repositoryID;
                    sblog.Append("Updating package group version " + im.ModuleName + " version " + im.Version).Append(Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Collects every missing or zero-length download into one message and throws once, so the
        /// caller sees all bad files together. An empty list passes.
        /// </summary>
        private void CheckFilesAreDownloaded(List<DownloadFile> files)
        {
            string errorsFound = "";
            foreach (DownloadFile f in files)
            {
                if (!System.IO.File.Exists(f.DownloadPath) || new FileInfo(f.DownloadPath).Length < 1)
                {
                    errorsFound += f.Name + "   file error.  File `" + f.DownloadPath + "` is missing or failed to download." + Environment.NewLine;
                }
            }
            if (errorsFound.Length > 0) { throw new Exception(errorsFound); }
        }

        /// <summary>
        /// Turns one downloaded zip into install-ready module entries. The download is copied to a
        /// unique temp zip and extracted into a unique temp folder under the module root. The
        /// marker file it contains decides what happens next: settingFile.XML yields one settings
        /// module, package.config lists assembly modules, and neither is an error. Errors after the
        /// temp copy are returned through d.Error and d.Message.
        /// </summary>
        private DecompressedDownloadedFile DecompressDownloadedFile(DownloadFile file, ref System.Text.StringBuilder sbLog)
        {
            DecompressedDownloadedFile d = new DecompressedDownloadedFile();
            d.File = file;

            // A null download returns at once, with File null and no modules.
            if (file == null) { return d; }
            // Work is done on a copy of the download, which tryDeleteFile removes at the end. A
            // missing download throws here, before the try block, so the error reaches the caller.
            string fileName = CreateTempCopy(file.DownloadPath);

            // The folder is made unique by a timestamp plus a GUID. It ends with a separator,
            // which lets the marker file checks below append plain file names.
            string decompressionPath = Client.Infrastructure.Paths.ModulePath + TempModulePath + System.DateTime.Now.ToString("MMddyyyhhmmssfffff_") + System.Guid.NewGuid().ToString() + @"\";
            sbLog.Append(file.Name + " decompression started to: ").Append(Environment.NewLine);
            sbLog.Append("\t").Append(decompressionPath).Append(Environment.NewLine);
            try
            {
                // decompression.
                d.DecompressionPath = decompressionPath + @"\";
                try
                {
                    // Failure gets one retry into the same folder with no pause. A second failure
                    // propagates to the outer catch.
                    ZipFile.ExtractToDirectory(fileName, decompressionPath);
                    sbLog.Append("decompression completed. ").Append(Environment.NewLine);
                }
                catch (Exception deCompressionError)
                {
                    sbLog.Append("Error:  Initial Decompression Failed: " + deCompressionError.Message).Append(Environment.NewLine);
                    sbLog.Append("Second Attempt:  " + file.Name + " decompression started").Append(Environment.NewLine);
                    ZipFile.ExtractToDirectory(fileName, decompressionPath);
                    sbLog.Append("decompression completed. ").Append(Environment.NewLine);
                }

                Thread.Sleep(500);

                if (SettingsFileExists(decompressionPath))
                {
                    sbLog.Append("Package contains settings file").Append(Environment.NewLine);
                    ModuleSettingsFile mf = ReadModuleSettingsFile(decompressionPath);

                    // The settings Folder value is checked after full path resolution, so a value
                    // such as ..\x that leaves the module root is rejected before anything is
                    // copied.
                    string installFolder = Paths.ModulePath + @"\" + mf.Folder;
                    if (!IsInsideFolder(Paths.ModulePath, installFolder))
                    {
                        throw new Exception("Settings folder name `" + mf.Folder + "` does not resolve to a folder inside the module path.");
                    }
                    // GetFolder creates the folder and adds a _copy_N suffix when the name is
                    // taken, so an install never writes into an existing folder.
                    installFolder = GetFolder(installFolder);
                    d.File = file;
                    CopyFolder(decompressionPath, installFolder, ref sbLog);
                    d.DecompressionPath = installFolder;

                    // A settings package becomes one synthetic module: AssemblyName is Settings.
                    // plus the folder name, FileName is the folder name, and the version comes
                    // from the settings file.
                    Module m = new Module();
                    m.AssemblyName = "Settings." + mf.Folder;
                    m.Dependency = "";
                    m.Enabled = true;
                    m.FileName = mf.Folder;
                    m.Folder = installFolder;
                    m.InitMode = Microsoft.Practices.Prism.Modularity.InitializationMode.WhenAvailable;
                    m.Missing = false;
                    m.ModuleName = file.Name;
                    m.ModuleVersion = mf.Version;
                    m.SettingsModule = true;

                    sbLog.Append("Copied module `" + m.AssemblyName + "` to folder `" + m.Folder + "` version " + m.ModuleVersion).Append(Environment.NewLine);
                    d.Error = false;
                    d.Message = "Succcess";
                    d.Modules.Add(m);
                    // Actions run after the module is recorded in d, and their failures are only
                    // logged, so a failed action does not set d.Error.
                    ExecuteSettingsActions(mf, installFolder, ref sbLog);
                }
                else
                {
                    if (PackageFileExists(decompressionPath))
                    {
                        sbLog.Append("Package contains package list file").Append(Environment.NewLine);
                        List<InstallPackage> packages = ReadPackageSettingsFile(decompressionPath);
                        // An empty list is an error, because the install folder is named from the
                        // first entry.
                        if (packages.Count == 0)
                        {
                            throw new Exception(file.Name + " (" + file.DownloadPath + ") package list is empty.");
                        }
                        // The install folder is the module root, then the first entry's
                        // ModuleName, then its VersionNumber. For example, ModuleName Reports with
                        // VersionNumber 2.1 gives <root>Reports\2.1, which GetFolder then makes
                        // unique.
                        string installFolder = Paths.ModulePath + packages[0].ModuleName + @"\" + packages[0].VersionNumber;
                        if (!IsInsideFolder(Paths.ModulePath, installFolder))
                        {
                            throw new Exception(file.Name + " (" + file.DownloadPath + ") package module name or version does not resolve to a folder inside the module path.");
                        }
                        installFolder = GetFolder(installFolder);
                        CopyFolder(decompressionPath, installFolder, ref sbLog);
                        sbLog.Append("Copy folder `" + decompressionPath + "` to folder `" + installFolder).Append(Environment.NewLine);
                        foreach (InstallPackage pack in packages)
                        {
                            // Each listed file must resolve inside the install folder and exist
                            // after the copy. The first failure throws and marks the whole package
                            // as an error, although modules already added to d stay in its list.
                            string path = installFolder + @"\" + pack.ExtractFileName;
                            if (!IsInsideFolder(installFolder, path))
                            {
                                throw new Exception("File `" + pack.ExtractFileName + "` does not resolve to a file inside the install folder.");
                            }
                            if (!(File.Exists(path)))
                            {
                                throw new Exception("File `" + path + "` missing from extraction path.  Please verify the file is included in the package and the package settings file is correct.");
                            }
                            Module m = new Module
                            {
                                AssemblyName = pack.AssemblyName,
                                Dependency = pack.Dependency,
                                Enabled = true,
                                FileName = pack.ExtractFileName,
                                Folder = installFolder,
                                InitMode = pack.InitMode,
                                Missing = false,
                                ModuleName = pack.ModuleName,
                                ModuleVersion = new ModuleVersion(pack.VersionNumber)
                            };
                            d.Modules.Add(m);
                            string logInfo = "Copied module `" + m.AssemblyName + "` to folder `" + m.Folder + "` version " + m.ModuleVersion;
                            sbLog.Append(logInfo).Append(Environment.NewLine);
                            Log(logInfo, Priority.Medium, TraceEventType.Information);
                        }
                    }
                    else
                    {
                        string m = "Error installing: " + file.Name + " (" + file.DownloadPath + ") package file is missing.";
                        Log(m, Priority.High, TraceEventType.Error);
                        throw new Exception(m);
                    }
                }
            }
            catch (Exception e)
            {
                string m = "Error: ";
                FormatException(e, ref m);
                sbLog.Append(m).Append(Environment.NewLine);
                d.Error = true;
                d.Message = m;
            }
            // Runs after success or a caught error alike, so temp zip copies do not pile up in the
            // download folder.
            tryDeleteFile(fileName);

            return d;
        }

        /// <summary>
        /// Resolves both paths to full form with one trailing separator, then requires the path to
        /// be strictly longer than the base and to start with it, ignoring case. Example: base C:\M
        /// and path C:\M\a\..\..\x resolve to C:\M\ and C:\x\, so the result is false. The base
        /// itself is also false, because the lengths are equal. An empty base means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return fullPath.Length > fullBase.Length && fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Recursive delete with every error ignored; a missing or locked folder is simply left.
        /// </summary>
        private static void tryDeleteFolder(string s)
        {
            try { System.IO.Directory.Delete(s, true); } catch (Exception) { }
        }

        /// <summary>
        /// Makes up to seven delete attempts while the file exists. It sleeps 50 ms after each
        /// attempt that does not throw and 200 ms after one that does, and it never throws itself.
        /// A directory path does nothing, because File.Exists is false for directories.
        /// </summary>
        private static void tryDeleteFile(string s)
        {
            try
            {
                int tries = 0;
                while (System.IO.File.Exists(s) && tries < 7)
                {
                    tries++;
                    try
                    {
                        System.IO.File.Delete(s);
                        System.Threading.Thread.Sleep(50);
                    }
                    catch (Exception)
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes priority, trace type and message to the console only.
        /// </summary>
        private void Log(string msg, Priority priority = Priority.Low, TraceEventType traceType = TraceEventType.Information)
        {
            Console.WriteLine(priority.ToString() + ": " + traceType.ToString() + " : " + msg);
        }

        /// <summary>
        /// Appends the exception's message and then each inner exception's message, one per line,
        /// through recursion. Example: msg "Error: " with outer message A and inner message B ends
        /// as "Error: A\nB\n".
        /// </summary>
        private void FormatException(Exception e, ref string msg)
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
                this.FormatException(e.InnerException, ref msg);
            }
        }

        /// <summary>
        /// Runs the post-install actions listed in a settings file from the install folder. After a
        /// fixed three-second wait, an optional top-most message box shows the notification text
        /// and blocks until dismissed. Each action must resolve inside the install folder. It is
        /// started with the runas verb, except .msi files, which get no verb, and each process must
        /// exit before the next starts. A failing action is logged and the rest still run.
        /// </summary>
        private void ExecuteSettingsActions(ModuleSettingsFile settingFile, string path, ref System.Text.StringBuilder sbLog)
        {
            if (settingFile.ExecutionActions == null || settingFile.ExecutionActions.Count < 1)
            {
                sbLog.Append("Setting file does not contain any execute actions.").Append(Environment.NewLine);
                return;
            }
            Thread.Sleep(3000);

            if (settingFile.NotifyActionExecution)
            {
                // A throwaway top-most form owns the box so it appears above other windows; the
                // form is disposed right after.
                using (Form owner = new Form { TopMost = true })
                {
                    MessageBox.Show(owner, settingFile.NotifyActionMessage, "Module Install", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                }
            }

            foreach (string s in settingFile.ExecutionActions)
            {
                string actionPath = path + @"\" + s;
                // Doubled separators from the join are collapsed before the containment check.
                actionPath = actionPath.Replace(@"\\", @"\").Trim();
                try
                {
                    if (!IsInsideFolder(path, actionPath))
                    {
                        throw new Exception("Action `" + s + "` does not resolve to a file inside the install folder.");
                    }
                    sbLog.Append("Executing action: " + actionPath + " with wait for exit").Append(Environment.NewLine);
                    string verb = "runas";
                    if (s.ToUpper().EndsWith(".MSI")) { verb = ""; }
                    using (Process p = new Process())
                    {
                        p.StartInfo = new ProcessStartInfo();
                        p.StartInfo.FileName = actionPath;
                        p.StartInfo.Verb = verb;
                        p.Start();
                        p.WaitForExit();
                    }
                    sbLog.Append("executed action has completed.").Append(Environment.NewLine);
                }
                catch (Exception e)
                {
                    sbLog.Append("Error executing action: " + e.Message).Append(Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Creates and returns a new folder path ending in a separator. If the requested folder
        /// exists, the suffixes _copy_0, _copy_1 and so on are tried until one is free. Example: if
        /// Reports\2.1 and Reports\2.1_copy_0 both exist, the result is Reports\2.1_copy_1\.
        /// </summary>
        private string GetFolder(string idealname)
        {
            idealname = idealname.Replace(@"\\", @"\").Trim();
            if (idealname.EndsWith(@"\")) { idealname = idealname.Substring(0, idealname.Length - 1); }
            string originalFolderRequest = idealname;
            int counter = 0;
            while (Directory.Exists(idealname))
            {
                idealname = originalFolderRequest + "_copy_" + counter;
                counter++;
            }
            Directory.CreateDirectory(idealname);
            return idealname + @"\";
        }

        /// <summary>
        /// Overloads without a log builder pass a fresh StringBuilder, so the text still reaches
        /// the log file but not the caller.
        /// </summary>
        public List<InstallStatus> InstallHelp(List<DownloadFile> item)
        {
            System.Text.StringBuilder null_sbLog = new StringBuilder();
            return InstallHelp(item, ref null_sbLog);
        }

        /// <summary>
        /// Installs each HelpFile entry. The download is copied to a temp zip, extracted into a
        /// unique temp folder under the module root (with one retry after 200 ms), and copied into
        /// HelpPath\&lt;ModuleID&gt;\. The entry joins the help catalog only if UnzippedFileName's
        /// file exists there. Each help file yields one status, the catalog is then saved, and the
        /// log is written to the help log file on every path.
        /// </summary>
        public List<InstallStatus> InstallHelp(List<DownloadFile> item, ref System.Text.StringBuilder sbLog)
        {
            List<InstallStatus> results = new List<InstallStatus>();
            InstallStatus s = new InstallStatus();

            if (item == null)
            {
                Log("Help item is null.", Priority.High, TraceEventType.Error);
                s.Error = true;
                s.Message = "Help item is null";
                results.Add(s);
                TryLogInstall(sbLog.ToString(), HelpLogFile);
                return results;
            }

            HelpFileCatalog catalog = new HelpFileCatalog();
            catalog.Load();

            foreach (DownloadFile f in item.Where(k => k.FileType == DownloadItemType.HelpFile))
            {
                s = new InstallStatus();
                try
                {
                    StatusUpdate("Installing " + f.Name + " Help File");
                    if (File.Exists(f.DownloadPath))
                    {
                        string fileName = CreateTempCopy(f.DownloadPath);

                        string path = Paths.ModulePath + TempModulePath + System.DateTime.Now.ToString("MMddyyyhhmmssfffff_") + System.Guid.NewGuid().ToString() + @"\";
                        try
                        {
                            if (!(Directory.Exists(path))) { Directory.CreateDirectory(path); }
                            sbLog.Append("Attempting help file decompression.").Append(Environment.NewLine);
                            ZipFile.ExtractToDirectory(fileName, path);
                            sbLog.Append("Decompression complete").Append(Environment.NewLine);
                        }
                        catch (Exception)
                        {
                            sbLog.Append("Error decompressing: " + f.DownloadPath + " attempting second decompression.").Append(Environment.NewLine);
                            Thread.Sleep(200);
                            ZipFile.ExtractToDirectory(fileName, path);
                            sbLog.Append("2nd decompression complete.").Append(Environment.NewLine);
                        }
                        tryDeleteFile(fileName);

                        string helpFolder = Paths.HelpPath + @"\" + f.ModuleID + @"\";

                        sbLog.Append("Install Folder: ").Append(helpFolder).Append(Environment.NewLine);
                        tryDeleteFile(helpFolder);

                        if (!(Directory.Exists(helpFolder))) { Directory.CreateDirectory(helpFolder); }
                        CopyFolder(path, helpFolder, ref sbLog);

                        // Only the file-name part of UnzippedFileName is used, so any folder in
                        // that value does not change where the file is looked for.
                        if (File.Exists(helpFolder + Path.GetFileName(f.UnzippedFileName)))
                        {
                            HelpFile hf = new HelpFile();
                            hf.FolderName = helpFolder;
                            hf.ModuleHelpFileID = f.ModuleID;
                            hf.FileName = f.UnzippedFileName;
                            hf.ModuleName = f.Name;
                            hf.PublishDate = f.PublishDate;
                            if (f.Version == null) { hf.Version = new ModuleVersion(); } else { hf.Version = f.Version; }

                            catalog.Add(hf);

                            s.Error = false;
                            s.Message = "Installed help `" + f.UnzippedFileName + "`";
                        }
                        else
                        {
                            throw new Exception(f.Name + " was missing from the download package.");
                        }
                    }
                    else
                    {
                        throw new Exception(f.DownloadPath + " does not exist.");
                    }
                }
                catch (Exception ex)
                {
                    s.Error = true;
                    string msg = "Error installing help:";
                    FormatException(ex, ref msg);
                    s.Message = msg;
                    sbLog.Append(msg).Append(Environment.NewLine);
                }
                results.Add(s);
            }

            // A save that throws is retried up to five times, 500 ms apart. After the fifth
            // failure the method returns anyway, and only the log, not the results, shows it.
            bool tryAgain = true;
            for (int i = 0; tryAgain && i < 5; i++)
            {
                try
                {
                    sbLog.Append("->Catalog save attempt: ").Append(i.ToString()).Append(Environment.NewLine);
                    catalog.Save();
                    tryAgain = false;
                    sbLog.Append("Help catalog saved.").Append(Environment.NewLine);
                }
                catch (Exception ex)
                {
                    sbLog.Append("Error saving help catalog: " + ex.Message + " sleeping 500ms and attempting again").Append(Environment.NewLine);
                    System.Threading.Thread.Sleep(500);
                }
            }

            TryLogInstall(sbLog.ToString(), HelpLogFile);
            return results;
        }

        public List<InstallStatus> InstallEULAs(List<DownloadFile> item)
        {
            System.Text.StringBuilder null_sbLog = new StringBuilder();
            return InstallEULAs(item, ref null_sbLog);
        }

        /// <summary>
        /// Installs each Eula entry by copying the download itself, without extraction, into
        /// Paths.EULAPath under the file name of UnzippedFileName. It replaces any existing file
        /// and adds an EulaItem to the EULA catalog. Each EULA yields one status. The catalog save
        /// is retried like the help catalog's, and the log goes to the EULA log file.
        /// </summary>
        public List<InstallStatus> InstallEULAs(List<DownloadFile> item, ref System.Text.StringBuilder sbLog)
        {
            List<InstallStatus> results = new List<InstallStatus>();

            InstallStatus s = new InstallStatus();
            if (item == null)
            {
                Log("EULA item is null.", Priority.High, TraceEventType.Error);
                s.Error = true;
                s.Message = "EULA item is null";
                results.Add(s);
                TryLogInstall(sbLog.ToString(), EULALogFile);
                return results;
            }

            EULACatalog catalog = new EULACatalog();
            catalog.Load();

            foreach (DownloadFile f in item.Where(k => k.FileType == DownloadItemType.Eula))
            {
                s = new InstallStatus();
                StatusUpdate("Installing " + f.Name + " EULA");

                try
                {
                    if (File.Exists(f.DownloadPath))
                    {
                        string path = Paths.EULAPath;
                        sbLog.Append("Install Folder: ").Append(path).Append(Environment.NewLine);
                        if (!(Directory.Exists(path))) { Directory.CreateDirectory(path); }
                        string fileName = (path + Path.GetFileName(f.UnzippedFileName));
                        if (File.Exists(fileName))
                        {
                            sbLog.Append("Trying to remove existing eula file`" + fileName).Append(Environment.NewLine);
                            tryDeleteFile(fileName);
                        }

                        Thread.Sleep(200);
                        sbLog.Append("Attempting copy of `" + fileName).Append(" from ").Append(f.DownloadPath).Append(Environment.NewLine);
                        // File.Copy does not overwrite here. If the delete attempts above left the
                        // old file in place, this throws and the EULA is reported as an error.
                        File.Copy(f.DownloadPath, fileName);
                        sbLog.Append("Copy Completed.").Append(Environment.NewLine);
                        FileIOSecurity.AdjustReadWriteFile(fileName);

                        StatusUpdate("Copying " + f.DownloadPath + " EULA");
                        if (File.Exists(fileName))
                        {

                            EulaItem ei = new EulaItem
                            {
                                DownloadFileName = f.Name,
                                EULAGroupID = f.ModuleID,
                                FilePath = fileName,
                                PublishDate = f.PublishDate,
                                UniqueEULAID = f.PackageID,
                                Version = f.Version,
                                Title = f.Name
                            };

                            catalog.Add(ei);
                            sbLog.Append("EULA addded to catalog.").Append(Environment.NewLine);
                            s.Error = false;
                            s.Message = "Installed EULA `" + fileName + "`";
                        }
                        else
                        {
                            throw new Exception(f.Name + " was missing from the download package.");
                        }
                    }
                    else
                    {
                        throw new Exception(f.DownloadPath + " does not exist.");
                    }
                }
                catch (Exception ex)
                {
                    s.Error = true;
                    string msg = "Error installing EULA:";
                    FormatException(ex, ref msg);
                    s.Message = msg;
                    sbLog.Append(msg).Append(Environment.NewLine);
                }
                results.Add(s);
            }

            bool tryAgain = true;
            for (int i = 0; tryAgain && i < 5; i++)
            {
                try
                {
                    sbLog.Append("->Catalog save attempt: ").Append(i.ToString()).Append(Environment.NewLine);
                    catalog.Save();
                    tryAgain = false;
                    sbLog.Append("EULA catalog saved.").Append(Environment.NewLine);
                }
                catch (Exception ex)
                {
                    sbLog.Append("Error saving eula catalog: " + ex.Message + " sleeping 500ms and attempting again").Append(Environment.NewLine);
                    System.Threading.Thread.Sleep(500);
                }
            }

            TryLogInstall(sbLog.ToString(), EULALogFile);
            return results;
        }

        public List<InstallStatus> InstallImages(List<DownloadFile> item)
        {
            System.Text.StringBuilder null_sbLog = new StringBuilder();
            return InstallImages(item, ref null_sbLog);
        }

        /// <summary>
        /// Installs each Image entry by copying the download into Paths.ImagePath and recording it
        /// in an XML image catalog under SettingsPath\Images. The catalog is read first, and a
        /// missing or unreadable catalog starts as an empty list that replaces the file on save.
        /// Each image's entry is added before its file is copied, so a failed copy gives an error
        /// status while the entry is still saved.
        /// </summary>
        public List<InstallStatus> InstallImages(List<DownloadFile> item, ref System.Text.StringBuilder sbLog)
        {

            List<InstallStatus> results = new List<InstallStatus>();
            InstallStatus s = new InstallStatus();

            if (item == null)
            {
                Log("Image item is null.", Priority.High, TraceEventType.Error);
                s.Error = true;
                s.Message = "Image item is null";
                results.Add(s);
                TryLogInstall(sbLog.ToString(), ImageLogFile);
                return results;

            }

            string imagePath = Paths.SettingsPath + @"\Images\";
            string imageCatalogPath = imagePath + "ImageCatalog.xml";
            if (!(Directory.Exists(imagePath))) { Directory.CreateDirectory(imagePath); }

            List<OnlineImageItem> imageCatalog = new List<OnlineImageItem>();
            if (File.Exists(imagePath + "ImageCatalog.xml"))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(imageCatalogPath))
                    {
                        XmlSerializer serializer = new XmlSerializer(imageCatalog.GetType());
                        imageCatalog = (List<OnlineImageItem>)serializer.Deserialize(sr);
                    }
                }
                catch (Exception)
                { }
            }

            foreach (DownloadFile f in item.Where(k => k.FileType == DownloadItemType.Image))
            {
                s = new InstallStatus();
                StatusUpdate("Installing image: " + f.Name);

                try
                {
                    if (File.Exists(f.DownloadPath))
                    {
                        string fileName = Path.GetFileName(f.FileName);
                        // Strips a trailing .image (six characters, any case) and the tempImage_
                        // marker. For example, tempImage_logo.png.image becomes logo.png.
                        if (fileName.ToUpper().EndsWith(".IMAGE")) { fileName = fileName.Substring(0, fileName.Length - 6); }
                        fileName = fileName.Replace("tempImage_", "").Trim();
                        OnlineImageItem img = new OnlineImageItem();
                        img.Description = f.Name;
                        img.FileName = fileName;
                        img.ImageGUID = f.ModuleID;
                        img.PublishDate = f.PublishDate;
                        // Entries are appended without checking for an existing entry with the
                        // same ImageGUID, so installing an image again adds another entry.
                        imageCatalog.Add(img);


                        s.Error = false;
                        s.Message = "Installed image: " + fileName;

                        try
                        {
                            string destFile = Paths.ImagePath + fileName;
                            destFile = destFile.Replace("tempImage_", "");
                            // An existing image is deleted first, because File.Copy below does not
                            // overwrite.
                            if (File.Exists(destFile))
                            {
                                sbLog.Append("Attempting delete of existing file:").Append(destFile).Append(Environment.NewLine);
                                File.Delete(destFile);
                                sbLog.Append("Delete Completed.").Append(Environment.NewLine);
                            }
                            sbLog.Append("Attempting copy of image to: ").Append(destFile).Append("  from: ").Append(f.DownloadPath).Append(Environment.NewLine);
                            File.Copy(f.DownloadPath, destFile);
                            sbLog.Append("Copy Completed.").Append(Environment.NewLine);

                            Client.Infrastructure.FileIOSecurity.AdjustReadWriteFile(destFile);
                        }
                        catch (Exception e)
                        {
                            s.Error = true;
                            s.Message = "Install failure image: " + fileName + ":  " + e.Message;
                            sbLog.Append(s.Message).Append(Environment.NewLine);
                        }
                    }
                    else
                    {
                        throw new Exception(f.DownloadPath + " does not exist.");
                    }
                }
                catch (Exception ex)
                {
                    s.Error = true;
                    string msg = "Error installing Image:";
                    FormatException(ex, ref msg);
                    s.Message = msg;
                    sbLog.Append(msg).Append(Environment.NewLine);
                }
                results.Add(s);
            }

            bool tryAgain = true;
            for (int i = 0; tryAgain && i < 5; i++)
            {
                try
                {
                    sbLog.Append("->Catalog save attempt: ").Append(i.ToString()).Append(Environment.NewLine);
                    // The old catalog file is deleted before writing, and the serializer then
                    // writes the whole in-memory list. The file ends up holding exactly what was
                    // loaded plus this run's entries.
                    if (System.IO.File.Exists(imageCatalogPath))
                    {
                        System.IO.File.Delete(imageCatalogPath);
                    }
                    using (StreamWriter sw = new StreamWriter(imageCatalogPath))
                    {
                        XmlSerializer serializer = new XmlSerializer(imageCatalog.GetType());
                        serializer.Serialize(sw, imageCatalog);
                    }
                    Client.Infrastructure.FileIOSecurity.AdjustReadWriteFile(imageCatalogPath);
                    sbLog.Append("Image catalog saved").Append(Environment.NewLine);
                    tryAgain = false;
                }
                catch (Exception ex)
                {
                    sbLog.Append("Error saving image catalog: " + ex.Message + " sleeping 500ms and attempting again").Append(Environment.NewLine);
                    System.Threading.Thread.Sleep(500);
                }
            }

            TryLogInstall(sbLog.ToString(), ImageLogFile);
            return results;
        }

        /// <summary>
        /// Recursively copies a folder's contents into dest, creating dest when missing and
        /// overwriting files. Zip packaging files ([Content_Types].xml and the two ZIP properties
        /// files) are skipped by a substring match on the full path. A failed copy is tolerated
        /// when the target file already exists; otherwise it is rethrown, which aborts the rest of
        /// the copy.
        /// </summary>
        private void CopyFolder(string source, string dest, ref System.Text.StringBuilder sbLog)
        {
            dest = dest + @"\";
            string removePackageFile = "[Content_Types].xml";
            string removeZipDirProperties = "ZIPDirectoryProperties.xml";
            string removeZipFileProperties = "ZIPFileProperties.xml";

            // Collapsing doubled separators also repairs the subfolder destinations built below,
            // which carry an extra separator.
            source = source.Replace(@"\\", @"\").Trim();
            dest = dest.Replace(@"\\", @"\").Trim();
            string shrinkPath = @"..\";
            StatusUpdate("Creating Module Folder");
            if (!(Directory.Exists(dest)))
            {
                Directory.CreateDirectory(dest);
                sbLog.Append("Create Folder: ").Append(dest.Replace(defaultModulePath, "").Replace(defaultModulePathDoubled, "")).Append(Environment.NewLine);
            }
            else
            {
                sbLog.Append("Destination Folder Exists: ").Append(dest.Replace(defaultModulePath, "").Replace(defaultModulePathDoubled, "")).Append(Environment.NewLine);
            }

            if (Directory.Exists(source))
            {
                foreach (string files in Directory.GetFiles(source))
                {
                    if (!(files.Contains(removePackageFile)) && !(files.Contains(removeZipDirProperties)) && !(files.Contains(removeZipFileProperties)))
                    {
                        string dest_file = dest + System.IO.Path.GetFileName(files);

                        try
                        {
                            File.Copy(files, dest_file, true);
                            StatusUpdate("Copying  file: " + System.IO.Path.GetFileName(dest_file));
                            sbLog.Append("\tCopied: " + dest_file.Replace(defaultModulePath, shrinkPath).Replace(defaultModulePathDoubled, shrinkPath)).Append(Environment.NewLine);
                        }
                        catch (Exception ex)
                        {
                            if (File.Exists(dest_file))
                            {
                                sbLog.Append(dest_file.Replace(defaultModulePath, shrinkPath).Replace(defaultModulePathDoubled, shrinkPath)).Append(" already existed.  Copy failed.").Append(Environment.NewLine);
                            }
                            else
                            {
                                sbLog.Append("File copy fail: " + dest_file.Replace(defaultModulePath, shrinkPath).Replace(defaultModulePathDoubled, shrinkPath)).Append(Environment.NewLine);
                                sbLog.Append("... Abort copy folder. ").Append(ex.Message).Append(Environment.NewLine);
                                throw ex;
                            }
                        }
                        // Also runs after a tolerated copy failure, on the file that was already
                        // there.
                        FileIOSecurity.AdjustReadWriteFile(dest_file);
                    }
                }

                foreach (string folders in Directory.GetDirectories(source))
                {
                    string source_folder = folders.Trim();
                    if (source_folder.EndsWith("\\"))
                    {
                        source_folder = source_folder.Substring(0, folders.Length - 1);
                    }

                    // Substring from the last separator keeps that separator, so the child
                    // destination gets a doubled one that the recursive call collapses. Example:
                    // source C:\T\x\sub with dest C:\M\F\ gives C:\M\F\\sub\, which becomes
                    // C:\M\F\sub\ in the next call.
                    int index = source_folder.LastIndexOfAny(new[] { '\\', Path.DirectorySeparatorChar });
                    string dest_folder = dest + source_folder.Substring(index) + @"\";
                    this.CopyFolder(folders, dest_folder, ref sbLog);
                }
            }
        }

        /// <summary>
        /// Reads settingFile.XML from the extraction folder, whose path must end with a separator.
        /// Deserialization errors are rethrown with the path in the message and the original error
        /// as the inner exception. A missing or empty Folder is also an error, since the install
        /// folder is named from it.
        /// </summary>
        private ModuleSettingsFile ReadModuleSettingsFile(string extractionPath)
        {
            ModuleSettingsFile f = new ModuleSettingsFile();
            string path = extractionPath + "settingFile.XML";
            XmlSerializer serializer = new XmlSerializer(f.GetType());
            using (StreamReader sr = new StreamReader(path))
            {
                try
                {
                    f = (ModuleSettingsFile)serializer.Deserialize(sr);
                }
                catch (Exception e) { throw new Exception("Unable to read settings file: " + path + "  Error: " + e.Message, e); }
            }

            if (f.Folder == null || f.Folder == "")
            {
                throw new Exception("Settings folder name was not specified in: " + path);
            }

            return f;
        }

        private bool SettingsFileExists(string extractionPath)
        {
            return System.IO.File.Exists(extractionPath + "settingFile.XML");
        }

        /// <summary>
        /// Reads package.config as an XML list of InstallPackage entries, rethrowing parse errors
        /// with the path in the message. An empty list is returned as is, and the caller rejects
        /// it.
        /// </summary>
        private List<InstallPackage> ReadPackageSettingsFile(string extractionPath)
        {
            string path = extractionPath + "package.config";
            List<InstallPackage> packages = new List<InstallPackage>();
            XmlSerializer serializer = new XmlSerializer(packages.GetType());
            using (StreamReader sr = new StreamReader(path))
            {
                try
                {
                    packages = (List<InstallPackage>)serializer.Deserialize(sr);
                }
                catch (Exception e) { throw new Exception("Unable to read package list: " + path + "  Error: " + e.Message, e); }
            }
            return packages;
        }

        private bool PackageFileExists(string extractionPath)
        {
            return System.IO.File.Exists(extractionPath + "package.config");
        }

        /// <summary>
        /// Copies a file to an unused temp zip name in Paths.DownloadPath and returns that name.
        /// The counter changes the name only if a generated name already exists. Throws when the
        /// source is missing.
        /// </summary>
        private string CreateTempCopy(string fileName)
        {
            string newName = "";
            if (File.Exists(fileName))
            {
                int count = 0;
                newName = buildTempModuleName(count);
                while (File.Exists(newName))
                {
                    count++;
                    newName = buildTempModuleName(count);
                }

                File.Copy(fileName, newName);
            }
            else
            {
                throw new Exception("File `" + fileName + "` does not exist.");
            }
            return newName;
        }

        /// <summary>
        /// Builds the name from tempModule_, the current time, the counter and a GUID without
        /// dashes, ending in .zip, under Paths.DownloadPath.
        /// </summary>
        private string buildTempModuleName(int i = 0)
        {
            string u = System.Guid.NewGuid().ToString().Replace("-", "");
            return Paths.DownloadPath + "tempModule_" + System.DateTime.Now.ToString("MMddyyyhhmmssfffff") + "_" + i.ToString() + "_" + u + ".zip";
        }

        /// <summary>
        /// Prepends a timestamped entry to a log file and keeps at most the first 800 lines of the
        /// previous content beneath it, so the newest entry is on top and the file stays bounded.
        /// The default module root in the text is shortened to ..\. The old file is read and
        /// deleted before being rewritten. A failed write is swallowed and still returns true,
        /// while an exception before writing returns false after a 100 ms pause.
        /// </summary>
        public bool TryLogInstall(string s, string fileName)
        {
            try
            {
                s = s.Replace(defaultModulePathDoubled, "..\\");
                s = s.Replace(defaultModulePath, "..\\");

                string content = System.DateTime.Now.ToString("MM.dd.yyyy hh:mm:ss") + Environment.NewLine;

                string[] newLines = new string[0];

                if (File.Exists(fileName))
                {
                    newLines = File.ReadAllLines(fileName);
                    tryDeleteFile(fileName);
                }
                try
                {
                    using (StreamWriter writer = new StreamWriter(fileName))
                    {
                        writer.WriteLine(content + ":  " + s);
                        int lines = newLines.Length;
                        if (lines > 800) { lines = 800; }
                        for (int i = 0; i < lines; i++)
                        {
                            writer.WriteLine(newLines[i]);
                        }
                    }
                }
                catch (Exception) { }

                return true;
            }
            catch (Exception)
            {
                System.Threading.Thread.Sleep(100);
                return false;
            }
        }

        /// <summary>
        /// Keeps the three newest shell versions at or below the active version and removes the
        /// others from the catalog, deleting their zip files when present. Versions newer than the
        /// active one are never touched. Example: versions 7, 6, 5, 4 and 3 with active 6 drop 7,
        /// keep 6, 5 and 4, and remove 3. With three or fewer candidates nothing happens. The
        /// caller saves the catalog.
        /// </summary>
        public void ShellCleanUpOldVersions(ref System.Text.StringBuilder sbLog, ref ShellCatalog catalog)
        {
            List<ShellCatalogItem> cleanUp = catalog.ShellVersions.OrderByDescending(k => k.ShellVersion).ToList();

            ModuleVersion compareVersion = catalog.ActiveVersion;
            cleanUp.RemoveAll(k => k.ShellVersion > compareVersion);

            if (cleanUp.Count > 3)
            {
                cleanUp.RemoveRange(0, 3);
            }
            else
            {
                return;
            }

            foreach (ShellCatalogItem i in cleanUp)
            {
                if (File.Exists(i.ShellCompressedFile))
                {
                    sbLog.Append("Removing old shell: " + i);
                    tryDeleteFile(i.ShellCompressedFile);
                }

                catalog.ShellVersions.Remove(i);
            }
        }

        /// <summary>
        /// Sets the install-new-shell flag and path in the shell install status XML under
        /// SettingsPath. It keeps the file's other values when the existing file reads correctly,
        /// and starts from a new object otherwise. The file is deleted and then rewritten whole.
        /// </summary>
        private void WriteShellNewInstallFolder(string folder)
        {
            ShellInstallStatus shellInstallStatus = new ShellInstallStatus();
            string shellInstallStatusFile = Paths.SettingsPath + ShellInstallStatus.FileName;
            XmlSerializer serializer = new XmlSerializer(typeof(ShellInstallStatus));
            if (File.Exists(shellInstallStatusFile))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(shellInstallStatusFile))
                    {
                        shellInstallStatus = (ShellInstallStatus)serializer.Deserialize(sr);
                    }
                }
                catch (Exception) { }
            }

            shellInstallStatus.InstallNewShell = true;
            shellInstallStatus.InstallNewShellPath = folder;

            if (File.Exists(shellInstallStatusFile)) { File.Delete(shellInstallStatusFile); }

            using (StreamWriter sw = new StreamWriter(shellInstallStatusFile))
            {
                serializer.Serialize(sw, shellInstallStatus);
            }
            FileIOSecurity.AdjustReadWriteFile(shellInstallStatusFile);
        }

        /// <summary>
        /// Installs one shell package and keeps a copy of its zip in Paths.ShellPath, named from
        /// version and publish date. The download is extracted into a fresh ShellToInstall_ folder,
        /// and its top-level files are copied into Paths.CoreLibraryPath, replacing existing ones;
        /// subfolders are not copied. The new version is then recorded as active in the shell
        /// catalog and old versions are pruned. Exceptions become an error status, and the log goes
        /// to ShellInstall.log except on the two early returns.
        /// </summary>
        public InstallStatus InstallShell(DownloadFile shellFile, ref System.Text.StringBuilder sbLog)
        {
            string logFile = Paths.LoggingPath + @"\ShellInstall.log";

            InstallStatus installShellStatus = new InstallStatus();
            try
            {
                // A missing or empty download throws here and is reported by the catch, so the
                // later existence check only sees files that passed this one.
                CheckFilesAreDownloaded(new List<DownloadFile> { shellFile });
                StatusUpdate("Toolbox Shell Install:  " + shellFile.Version);

                if (shellFile.FileType != DownloadItemType.Shell)
                {
                    sbLog.Append("Shell install failed because supplied package was not a shell installer.").Append(Environment.NewLine);
                    return new InstallStatus() { Error = true, Message = "File supplied was not a shell package." };
                }

                if (!File.Exists(shellFile.DownloadPath))
                {
                    sbLog.Append("Shell install failed because the supplied file is missing `" + shellFile.DownloadPath + "`").Append(Environment.NewLine);
                    installShellStatus.Error = true;
                    installShellStatus.Message = "The compressed package file is missing.";
                    return installShellStatus;
                }

                Log("Shell install starting", Priority.Low, TraceEventType.Information);

                DateTime publishDate = DateTime.Now;
                if (shellFile.PublishDate != null) { publishDate = shellFile.PublishDate.Value; }

                shellFile.DownloadPath = shellFile.DownloadPath.Replace(@"\\", @"\");
                // The archive copy is named v, the version, a dash, the publish date formatted
                // yyyyMMdd_mmss, then .ZIP. An existing file with that name is replaced.
                string localFile = "v" + shellFile.Version + "-" + publishDate.ToString("yyyyMMdd_mmss") + ".ZIP";

                string shellFilePath = Paths.ShellPath + localFile;

                if (File.Exists(shellFilePath))
                {
                    File.Delete(shellFilePath);
                }

                sbLog.Append("Copying shell installer to: " + shellFilePath).Append(Environment.NewLine);
                File.Copy(shellFile.DownloadPath, shellFilePath);
                sbLog.Append("Copy Complete").Append(Environment.NewLine);

                try
                {
                    // Leftover ShellToInstall folders from earlier runs are deleted first, with
                    // any error ignored.
                    foreach (string d in Directory.GetDirectories(Paths.ShellPath))
                    {
                        if (d.Replace(Paths.ShellPath, "").TrimStart(Path.DirectorySeparatorChar).StartsWith("ShellToInstall"))
                        {
                            tryDeleteFolder(d);
                        }
                    }
                }
                catch (Exception) { }

                string unCompressedPath = Paths.ShellPath + @"ShellToInstall_" + DateTime.Now.ToString("yyyyMMdd_mmss") + @"\";
                if (Directory.Exists(unCompressedPath)) { Directory.Delete(unCompressedPath, true); }

                Directory.CreateDirectory(unCompressedPath);
                Thread.Sleep(200);

                try
                {
                    ZipFile.ExtractToDirectory(shellFile.DownloadPath, unCompressedPath);
                    sbLog.Append("Shell Decompressed to `" + unCompressedPath + "`").Append(Environment.NewLine);
                }
                catch (Exception e)
                {
                    string msg = "";
                    FormatException(e, ref msg);
                    sbLog.Append("Shell Decompress Failed: " + msg).Append(Environment.NewLine);
                    ZipFile.ExtractToDirectory(shellFile.DownloadPath, unCompressedPath);
                    sbLog.Append("Shell Decompressed to `" + unCompressedPath + "`").Append(Environment.NewLine);
                }

                // Only files directly in the extraction folder are copied. Each existing target is
                // deleted first, because File.Copy does not overwrite.
                string installPath = Paths.CoreLibraryPath;
                foreach (string file in Directory.GetFiles(unCompressedPath))
                {
                    string fileName = Path.GetFileName(file);
                    string destFile = Path.Combine(installPath, fileName);
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                        sbLog.Append("Deleting old file: " + destFile);
                    }
                    File.Copy(file, destFile);
                    sbLog.Append("Copied new file: " + destFile);

                }
                tryDeleteFolder(unCompressedPath);

                ShellCatalogItem newItem = new ShellCatalogItem();
                newItem.ShellCompressedFile = shellFilePath;
                newItem.ShellVersion = shellFile.Version;
                if (shellFile.PublishDate != null) { newItem.PublishDate = shellFile.PublishDate.Value; }
                else { newItem.PublishDate = DateTime.Now; }

                // The catalog is loaded only after the files are in place, so a failure while
                // copying leaves the shell catalog unchanged.
                ShellCatalog catalog = new ShellCatalog();
                catalog.Load();
                catalog.AddShell(newItem);
                catalog.ActiveVersion = newItem.ShellVersion;

                ShellCleanUpOldVersions(ref sbLog, ref catalog);

                sbLog.Append("Attempting shell catalog save.").Append(Environment.NewLine);
                catalog.Save();
                sbLog.Append("Shell catalog saved with version " + newItem.ShellVersion).Append(Environment.NewLine);

                installShellStatus.Error = false;
                installShellStatus.Message = "Installed shell: " + newItem.ShellVersion;

                Log("Shell install complete", Priority.Low, TraceEventType.Information);
            }
            catch (Exception e)
            {
                string msg = "Error: ";
                FormatException(e, ref msg);
                sbLog.Append(msg).Append(Environment.NewLine);
                installShellStatus.Error = true;
                installShellStatus.Message = msg;
            }
            TryLogInstall(sbLog.ToString(), logFile);
            return installShellStatus;
        }

        /// <summary>
        /// Stages each CoreLibrary download under Paths.CoreLibraryInstallPath: the zip is copied
        /// to a unique name, the original download is deleted, and an XML description of the item
        /// is written beside it with the suffix _CoreToInstall.XML. Each staged item gets a status
        /// saying a restart is required. A missing download is only logged and adds no status. A
        /// failed download check adds one general error and stages nothing.
        /// </summary>
        public List<InstallStatus> InstallCoreLibrary(List<DownloadFile> files, ref System.Text.StringBuilder sbLog)
        {
            List<InstallStatus> installStatusList = new List<InstallStatus>();
            string logFile = Paths.LoggingPath + @"CoreLibraryInstall.log";

            List<DownloadFile> l = files.Where(k => k.FileType == DownloadItemType.CoreLibrary).ToList();
            try
            {
                // Throws on any missing or empty file before anything is staged; the outer catch
                // turns that into one error status.
                CheckFilesAreDownloaded(l);

                foreach (DownloadFile f in l)
                {
                    InstallCoreLibraryItem item = new InstallCoreLibraryItem
                    {
                        FileName = f.DownloadPath,
                        InstallDate = DateTime.Now,
                        ItemGUID = f.FileUniqueID,
                        LibraryGUID = f.ModuleID,
                        LibraryName = f.Name,
                        SubFolder = f.SubFolder,
                        Version = f.Version,
                    };

                    StatusUpdate("Core Library Install:  " + f.Name);

                    // A timestamp plus a GUID gives one base name per item, shared by the staged
                    // zip and its XML file.
                    string tempFolder = Paths.CoreLibraryInstallPath + System.DateTime.Now.ToString("MMddyyyhhmmssfffff") + System.Guid.NewGuid().ToString();
                    string xmlDesignFile = tempFolder + "_CoreToInstall.XML";
                    string tempFile = tempFolder + ".ZIP";
                    if (File.Exists(f.DownloadPath))
                    {
                        InstallStatus tempInstallStatus = new InstallStatus();
                        try
                        {
                            sbLog.Append("Core file exists: `" + f.FileName + "` attempting copy").Append(Environment.NewLine);
                            File.Copy(f.DownloadPath, tempFile);
                            sbLog.Append("Core file copied: `" + f.FileName + "` to `" + tempFile).Append(Environment.NewLine);
                            tryDeleteFile(f.DownloadPath);
                            // The serialized description points at the staged zip, not at the
                            // download deleted just above.
                            item.FileName = tempFile;
                            FileIOSecurity.AdjustReadWriteFile(tempFile);

                            using (StreamWriter sw = new StreamWriter(xmlDesignFile))
                            {
                                XmlSerializer serializer = new XmlSerializer(item.GetType());
                                serializer.Serialize(sw, item);
                            }

                            FileIOSecurity.AdjustReadWriteFile(xmlDesignFile);

                            sbLog.Append("Core install reference written to " + xmlDesignFile).Append(Environment.NewLine);
                            // A ShellLaunchConfiguration is created with UpdateProbePath set;
                            // nothing else is done with it in this method.
                            ShellLaunchConfiguration launchConfig = new ShellLaunchConfiguration();
                            launchConfig.UpdateProbePath = true;
                            sbLog.Append("Core assembly probe path updated").Append(Environment.NewLine);
                            tempInstallStatus.Error = false;
                            tempInstallStatus.Message = "Installed: Toolbox restart required.";
                        }
                        catch (Exception e)
                        {
                            string msg = "";
                            FormatException(e, ref msg);
                            sbLog.Append("Error installing core file: " + msg + " file" + f.DownloadPath);
                            tempInstallStatus.Error = true;
                            tempInstallStatus.Message = "Error installing core file: " + msg + " file" + f.DownloadPath;
                        }
                        installStatusList.Add(tempInstallStatus);
                    }
                    else
                    {
                        sbLog.Append("Unable to install core item due to file `" + f.FileName + "` not existing.").Append(Environment.NewLine);
                    }
                }
            }
            catch (Exception e)
            {
                InstallStatus tempInstallStatus = new InstallStatus();
                tempInstallStatus.Error = true;
                string msg = "";
                FormatException(e, ref msg);
                tempInstallStatus.Message = msg;
                sbLog.Append("Core library general error: " + msg);
                installStatusList.Add(tempInstallStatus);
            }

            TryLogInstall(sbLog.ToString(), logFile);
            return installStatusList;

        }



    }
}
