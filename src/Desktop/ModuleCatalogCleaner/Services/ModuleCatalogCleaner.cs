/*
 * Prunes disabled module versions, old shell packages and stale cleanup logs from the module
 * repository. RemoveOldItems loads the module catalog and picks disabled modules that have been
 * installed too many times. It deletes each module's folder through TryDeleteFolder, which calls
 * TryDelete recursively. Only after a folder is gone does it drop the module and its installed
 * packages from the catalog, then saves once. Every deletion and failure is appended to a daily
 * log file, and a failure in one module does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PriraVik.Client.Infrastructure;
using PriraVik.Client.Infrastructure.ModuleRepository;
using PriraVik.Client.Infrastructure.Modules;

namespace PriraVik.Desktop.ModuleCatalogCleaner.Services
{
    class ModuleCatalogCleaner : Client.Infrastructure.Services.IModuleCatalogCleaner
    {
        /// <summary>
        /// Passed as a PackageGroupID to RemoveOldItems, which narrows the selection to modules of
        /// that group.
        /// </summary>
        private string pelvavioLocationProviderID = "99acfd9e-5ae9-408e-93e9-696dc88dc58c";

        private string _logFileName = "ToolboxModuleUninstallCleanup";
        /// <summary>
        /// Runs a pass over all groups that keeps two installs, then a pass scoped to the one group
        /// that keeps one.
        /// </summary>
        public void CleanModuleCatalogAndFolders()
        {
            this.RemoveOldItems();
            this.RemoveOldItems(pelvavioLocationProviderID, 1);
        }
        public void RemoveUnlinkedModuleFolders()
        {
            // Collapses the doubled backslash that ModulePath gets from joining SettingsPath with
            // a leading-backslash segment.
            string path = Paths.ModulePath.Replace("\\\\", "\\");
            foreach (var folder in Directory.GetDirectories(path))
            {
                var subFolders = Directory.GetDirectories(folder);
                // Only top-level module folders with no files and no subfolders are removed;
                // deeper empty folders are not checked.
                if (Directory.GetFiles(folder).Count() == 0 && subFolders.Count() == 0)
                {
                    TryDeleteFolder(folder);
                }
            }
        }
        public void RemoveOldItems()
        {
            // An empty ID means no group filter, so every disabled module is a candidate.
            this.RemoveOldItems("", 2);
        }
        public void RemoveOldItems(string moduleID)
        {
            this.RemoveOldItems(moduleID, 2);
        }
        public void RemoveOldItems(string moduleID, int numberToKeep)
        {
            // A module is selected when InstalledCount exceeds numberToKeep minus one. With
            // numberToKeep 2, keepCount is 1, so disabled modules installed two or more times
            // qualify. With 1, any disabled module installed at least once qualifies.
            int keepCount = numberToKeep - 1;

            ModuleCatalog catalog = new ModuleCatalog();
            catalog.Load();

            List<Module> all = catalog.Modules.Where(p => (p.Enabled == false) && (p.InstalledCount > keepCount)).ToList();
            if(all == null)
            {
                all = new List<Module>();
            }
            if (!string.IsNullOrEmpty(moduleID))
            {
                // If no candidate belongs to the requested group, the list is emptied and the
                // method returns without touching the catalog.
                if(all.Count(p => p.PackageGroupID == moduleID) > 0)
                {
                    all = all.Where(p => p.PackageGroupID == moduleID).ToList();
                }
                else
                {
                    all = new List<Module>();
                }
            }
            if (all.Count < 1)
            {
                return;
            }
            // Old cleanup logs are purged only when there is actual work to do.
            this.CleanLogFolder();

            foreach (Module module in all)
            {
                this.Log("Cleaning up module `" + module.ModuleName + "` version `" + module.ModuleVersion.ToString() + "`");
                // The catalog entry is kept when its folder cannot be fully removed, so the
                // catalog still points at leftover files.
                bool success = this.TryDeleteFolder(module.Folder);
                if (!success)
                {
                    this.Log(" !! Can not remove module and installed package because files and folder can not be removed.");
                    continue;
                }
                // This removes from the catalog's list, not from the separate `all` list being
                // iterated, so the loop is unaffected.
                catalog.Modules.Remove(module);
                if (catalog.InstalledPackages.Count(p => p.PackageID == module.PackageID) > 0)
                {
                    var packages = catalog.InstalledPackages.Where(p => p.PackageID == module.PackageID).ToList();
                    if (packages != null)
                    {
                        foreach (var item in packages)
                        {
                            catalog.InstalledPackages.Remove(item);
                        }
                    }
                }
            }
            // A single save at the end writes all removals; nothing is persisted if an exception
            // escapes earlier.
            catalog.Save();
        }
        private string LogFileName
        {
            get
            {
                // The file name is the base name plus a yyyyMMdd stamp, so each day appends to its
                // own file.
                var fileName = this._logFileName + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                return Path.Combine(Paths.LoggingPath, fileName);
            }
        }
        private void Log(string m)
        {
            if (string.IsNullOrEmpty(m))
                return;

            try
            {
                // Opening with append set to true adds to the day's file; write errors are ignored
                // so logging never breaks a cleanup.
                using (var sw = new StreamWriter(this.LogFileName, true))
                {
                    sw.WriteLine(m);
                }
            }
            catch (Exception)
            {
            }
        }
        public void CleanLogFolder()
        {
            try
            {

                foreach (var item in Directory.GetFiles(Paths.LoggingPath))
                {
                    if (item.Contains(this._logFileName))
                    {
                        FileInfo fi = new FileInfo(item);
                        // Files matching the base name that were created more than five days ago
                        // are deleted.
                        if (fi.CreationTime < DateTime.Now.AddDays(-5))
                        {
                            this.TryDelete(item);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        public bool TryDelete(string file)
        {
            // A file that does not exist counts as success, so the method returns false only when
            // a delete throws.
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                    this.Log("Deleted: " + file);
                }
                catch (Exception ex)
                {
                    this.Log("Failed to delete " + file + ":  " + ex.Message);
                    return false;
                }
            }
            return true;
        }
        public bool TryDeleteFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                try
                {
                    bool success = true;
                    // Subfolders are emptied depth-first before files. The first failure throws
                    // into the catch, which logs it and returns false, leaving the rest in place.
                    foreach (var f in Directory.GetDirectories(folder))
                    {
                        success = this.TryDeleteFolder(f);
                        if (!success)
                            throw new Exception("Can not remove folder `" + folder + "` it is not empty.");
                    }
                    foreach (var f in Directory.GetFiles(folder))
                    {
                        success = this.TryDelete(f);
                        if (!success)
                            throw new Exception("Can not remove folder `" + folder + "` it is not empty.");
                    }
                    if (success == true)
                    {
                        Directory.Delete(folder);
                    }
                    this.Log("Deleted folder: " + folder);
                }
                catch (Exception ex)
                {
                    this.Log("Failed to folder " + folder + ":  " + ex.Message);
                    return false;
                }
            }
            return true;
        }
        
        public void CleanShells()
        {
            this.CleanShells(2);
        }
        public void CleanShells(int toKeep)
        {
            ShellCatalog catalog = new ShellCatalog();
            catalog.Load();
            var active = catalog.ActiveVersion;
            // Sorted newest first, so the first toKeep entries are the versions kept.
            var shells = catalog.ShellVersions.OrderByDescending(k => k.ShellVersion).ToArray();
           
            // A toKeep below one deletes every shell's file, including the active one, and empties
            // the catalog list.
            if (toKeep < 1)
            {
                foreach (var shell in shells)
                {
                    this.Log("Cleaning up shell  version `" + shell.ShellVersion.ToString() + "`");
                    this.TryDelete(shell.ShellCompressedFile);
                }
                catalog.ShellVersions = new List<ShellCatalogItem>();
                catalog.Save();
            }
            else
            {
                if(catalog.ShellVersions.Count() <= toKeep)
                {
                    return;
                }
                // With five shells and toKeep 2, indexes 2 to 4 are deleted, except any entry
                // equal to the active version.
                for (int i = toKeep; i < shells.Count(); i++)
                {
                    var shell = shells[i];
                    if (shell.ShellVersion.CompareTo(active) == 0)
                        continue;
                    this.Log("Cleaning up shell  version `" + shell.ShellVersion.ToString() + "`");
                    this.TryDelete(shell.ShellCompressedFile);
                }
                // Any entry whose file is missing is dropped from the catalog. This includes kept
                // versions whose file was already gone, while files that failed to delete keep
                // their entries.
                foreach( var shell in shells)
                {
                    if (!File.Exists(shell.ShellCompressedFile))
                    {
                        catalog.ShellVersions.Remove(shell);
                    }
                }
                catalog.Save();
            }
        }
    }
}
