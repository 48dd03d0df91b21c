/*
 * Keeps the modules, installed module groups and installed packages in one XML file, which
 * XmlSerializer reads and writes as a whole. Load replaces all three lists with what the file
 * holds and flags modules whose file is gone. Save writes the current lists back. Both reading and
 * saving retry up to five times with growing pauses. Each save copies the existing file to a
 * timestamped backup, deletes the original and writes the new one, then removes the backup or, on
 * failure, puts it back. The file path is fixed when the catalog is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Threading;

namespace PriraVik.Client.Infrastructure.Modules
{
    #region Module Catalog
    /// <summary>
    /// Module catalog.  
    /// Legacy support -  "App Config Module" -  formally known as Module Catalog for Prism.
    /// </summary>
    [Serializable()]
    public class ModuleCatalog
    {
        /// <summary>
        /// The three public lists are the serialized content; XmlSerializer writes only public
        /// members, so _catalogPath is never stored in the file.
        /// </summary>
        public List<Module> Modules;
        public List<InstalledModule> InstalledPackageGroups;
        public List<InstalledPackage> InstalledPackages;

        private string _catalogPath = "";

        /// <summary>
        /// XmlSerializer creates instances through this parameterless constructor when
        /// deserializing, so a loaded copy always points at Paths.ModuleCatalogPath whatever path
        /// the caller used; Load copies only the lists and keeps this instance's own path.
        /// </summary>
        public ModuleCatalog()
        {
            this.Modules = new List<Module>();
            InstalledPackageGroups = new List<InstalledModule>();
            InstalledPackages = new List<InstalledPackage>();
            _catalogPath = Paths.ModuleCatalogPath;
        }

        /// <summary>
        /// A call to new ModuleCatalog() with no argument binds to the parameterless constructor
        /// above, because C# prefers the overload that needs no default value; both fall back to
        /// Paths.ModuleCatalogPath.
        /// </summary>
        public ModuleCatalog(string catalogPath = "")
        {
            this.Modules = new List<Module>();
            InstalledPackageGroups = new List<InstalledModule>();
            InstalledPackages = new List<InstalledPackage>();
            _catalogPath = catalogPath;
            if (_catalogPath == null || _catalogPath == "") _catalogPath = Paths.ModuleCatalogPath;
        }

        /// <summary>
        /// Returns null when the file does not exist. Otherwise it tries to deserialize up to five
        /// times, sleeping 300 × n ms after the n-th failure (300, 600, 900, 1200, 1500, about 4.5
        /// s in all). Once all five attempts fail, it throws with only the last error message.
        /// </summary>
        private ModuleCatalog TryLoad()
        {
            ModuleCatalog loaded = null;
            string finalMessage = "Error loading module catalog after 5 attempts.  Please attempt loading the catalog at a later point.";
            if (File.Exists(_catalogPath))
            {
                int failCount = 0;
                string error = "";
                while (failCount < 5)
                {
                    failCount++;
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(this.GetType());
                        using (StreamReader reader = new StreamReader(_catalogPath))
                        {
                            loaded = (ModuleCatalog)serializer.Deserialize(reader);
                        }
                        return loaded;
                    }
                    catch (Exception e)
                    {
                        Thread.Sleep(300 * failCount);
                        error = e.Message;
                    }
                }
                throw new Exception(finalMessage + " " + error);
            }
            return loaded;
        }

        /// <summary>
        /// Does nothing when the file is absent, leaving the lists this instance already has. A
        /// file that vanishes between this check and the one in TryLoad makes TryLoad return null,
        /// which is turned into an exception here.
        /// </summary>
        public void Load()
        {
            if (File.Exists(_catalogPath))
            {
                ModuleCatalog catalog = TryLoad();
                if (catalog == null)
                {
                    throw new Exception("NULL module catalog.  Catalog may not exist.");
                }
                // The lists are taken by reference from the loaded copy. They replace what this
                // instance held and are not merged with it.
                this.InstalledPackageGroups = catalog.InstalledPackageGroups;
                this.InstalledPackages = catalog.InstalledPackages;
                this.Modules = catalog.Modules;
                // Check for modules that don't exist anymore - mark those as missing
                foreach (Module mod in this.Modules)
                {
                    // Folder and FileName are joined with a backslash; for example, Folder C:\Mods
                    // and FileName A.dll are checked as C:\Mods\A.dll. Modules that are found keep
                    // whatever Missing value the file recorded.
                    if (!File.Exists(mod.Folder + "\\" + mod.FileName))
                    {
                        mod.Missing = true;
                    }
                }
            }
        }

        /// <summary>
        /// Calls SaveCatalog up to five times, sleeping 300 × n ms after the n-th failure, and
        /// throws with the last error if all attempts fail. A success is followed by a 100 ms pause
        /// before returning true. A failed SaveCatalog has already tried to restore the backup, so
        /// a retry starts from the restored file when that restore worked.
        /// </summary>
        public bool Save()
        {
            int failCount = 0;
            string error = "";
            while (failCount < 5)
            {
                failCount++;
                try
                {
                    SaveCatalog();
                    error = "";
                    System.Threading.Thread.Sleep(100);
                    return true;
                }
                catch (Exception e)
                {
                    error = e.Message;
                    System.Threading.Thread.Sleep(300 * failCount);
                }
            }
            if (error.Length > 0)
            {
                throw new Exception("Error saving moduel catalog: " + error);
            }
            return false;
        }

        private void CleanUpCatalogs()
        {
            try
            {
                string catalogFileName = Paths.ModuleCatalogFileName;
                string catalogDestination = Paths.ModuleCatalogBackupPath;
                string[] catalogFiles = Directory.GetFiles(catalogFileName);
                foreach(string file in catalogFiles)
                {
                    if (file.Contains(catalogFileName))
                    {
                    }
                }
            }
            catch (Exception) { } // Don't need any old catalogs.
        }

        /// <summary>
        /// This class exists in the EXE and in the core App, so please do not
        /// update this file in the EXE (UpdateToolbox), modify
        /// PriraVik.Shipping.UICore.Infrastructure.Modules.ModuleCatalog
        /// instead and then copy that file into this project.
        /// </summary>
        private bool SaveCatalog()
        {
            // When no catalog exists yet, BackupModuleCatalog returns no path. In that case there
            // is nothing to restore on failure, and the final delete finds no file.
            string saveBack = "";
            try
            {
                saveBack = BackupModuleCatalog();
                // The old file is removed before writing. If it cannot be removed, TryDeleteFile
                // throws and control reaches the restore branch before anything has been written.
                TryDeleteFile(_catalogPath, 5);
                
                XmlSerializer serializer = new XmlSerializer(this.GetType());
                using (StreamWriter writer = new StreamWriter(_catalogPath))
                {
                    serializer.Serialize(writer, this);
                }
                FileIOSecurity.AdjustReadWriteFile(_catalogPath);
            }
            catch (Exception e)
            {
                string err = "Error saving Toolbox application features after installing features. " + Environment.NewLine + "Error: " + e.Message;
                // The backup is copied back over the catalog path only when it exists. A failed
                // restore appends its message to the error. Either way, the original exception is
                // kept as the inner exception.
                if (File.Exists(saveBack))
                {
                    try
                    {
                        RestoreCatalog(saveBack);
                        err += Environment.NewLine + "Application features/module catalog has been restored.  Please restart the application and try again.";
                    }
                    catch (Exception ex) 
                    {
                        err += ex.Message;
                    }
                }
                else
                {
                    err += Environment.NewLine + "Unable to restore backup features catalog.  You may need to restore your settings manually.";
                }
                throw new Exception(err, e);
            }
            // The backup is deleted only after a successful write. If that delete throws, the
            // exception reaches Save, which retries the whole save.
            TryDeleteFile(saveBack,5);
            return true;
        }

        /// <summary>
        /// Replaces the catalog file with the given backup and then deletes the backup, pausing 200
        /// ms before and after the copy. A missing backup and any I/O error both surface as one
        /// wrapped exception.
        /// </summary>
        private void RestoreCatalog(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    TryDeleteFile(_catalogPath, 5);
                    System.Threading.Thread.Sleep(200);
                    File.Copy(fileName, _catalogPath);
                    System.Threading.Thread.Sleep(200);
                    File.Delete(fileName);
                }
                else 
                {
                    throw new Exception("Module catalog to restore `" + fileName + "` does not exist.  Please verify that the correct catalog is being restored.");
                }
            }
            catch (Exception e) 
            {
                throw new Exception("Error restoring module catalog after installation failure.  Error: " + e.Message, e);
            }
        }

        /// <summary>
        /// Attempt to delete the file "n" number of times.  Throws error if cannot delete file.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="n"></param>
        private void TryDeleteFile(string file, int n = 5)
        {
            // Makes up to five delete attempts, stopping early once the file is gone and sleeping
            // 500 ms after each failed one. A file still present afterwards raises an exception; a
            // file that never existed returns quietly.
            int failCount = 0;
            if (File.Exists(file))
            {
                while (failCount < 5 && File.Exists(file))
                {
                    failCount++;
                    try
                    {
                        File.Delete(file);
                    }
                    catch(Exception) 
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            if (File.Exists(file)) 
            {
                throw new Exception("Unable to delete file after " + n.ToString() + " times.  Please verify that you have permission to remove the file and that the file is not in use by another process." +
                    Environment.NewLine + "File: " + file + "not removed.");
            }
        }

        // private for now, may be useful to be accessible for recovery if catalog exists but is somehow corrupt.
        private string BackupModuleCatalog()
        {
            try
            {
                //save a backup:
                if (File.Exists(_catalogPath))
                {
                    // The backup name is the catalog file name prefixed with a
                    // yyyyMMdd_HHmmssfffff timestamp and "_save_backup_", placed in
                    // Paths.ModuleCatalogBackupPath. The fractional-second digits keep names from
                    // repeated saves apart, and File.Copy throws rather than overwrite if a name
                    // still collides. An empty path is returned when there was no catalog to copy.
                    string destPath = Paths.ModuleCatalogFileName;
                    destPath = DateTime.Now.ToString("yyyyMMdd_HHmmssfffff") + "_save_backup_" + destPath;
                    destPath = Paths.ModuleCatalogBackupPath + destPath;
                    File.Copy(_catalogPath, destPath);
                    return destPath;
                }
            }
            catch (Exception e) 
            {
                throw new Exception("Unable to back up the module catalog before saving it.  Error: " + e.Message, e);
            }
            return "";
        }

        private bool trySave()
        {
            try
            {
                if (File.Exists(_catalogPath))
                {
                    BackupModuleCatalog();
                    File.Delete(_catalogPath);
                }
                XmlSerializer serializer = new XmlSerializer(this.GetType());
                using (StreamWriter writer = new StreamWriter(_catalogPath))
                {
                    serializer.Serialize(writer, this);
                }
                FileIOSecurity.AdjustReadWriteFile(_catalogPath);
            }
            catch (Exception) 
            {
                return false;
            }
            return true;
        }

    }
    #endregion
}
