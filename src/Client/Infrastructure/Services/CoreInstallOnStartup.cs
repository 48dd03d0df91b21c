/*
 * Installs and removes core library packages and records the files each one placed in a
 * CoreLibraryRepository catalog. Install scans for manifest files and removes any earlier copy of
 * the same library. It then unpacks the zip into a temporary module folder, copies the contents
 * under the core library path with MoveDirectory, records the copied files, and deletes the
 * manifest and zip. The Uninstall overloads remove entries by library, by library and item, or
 * from a serialized pending list. Progress goes into StringBuilders that Log prepends to a capped
 * log file, and most file errors are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using PriraVik.Client.Infrastructure.ModuleRepository;

using PriraVik.Client.Infrastructure.Security;

namespace PriraVik.Client.Infrastructure.Services
{
    public class CoreInstallOnStartup
    {
        /// <summary>
        /// Name of the log file under Paths.LoggingPath, used by both the constructor and Log.
        /// </summary>
        private const string CoreLogFile = "Core_InstallOnStartup.log";

        /// <summary>
        /// Install picks up only files in Paths.CoreLibraryInstallPath whose names end with this
        /// suffix.
        /// </summary>
        public const string FileEnding = @"_CoreToInstall.XML";
        /// <summary>
        /// Prefix of the extraction folder that each manifest gets under Paths.ModulePath.
        /// </summary>
        public const string TempModulePath = @"GarbageTempModule_";

        public CoreInstallOnStartup()
        {
            string logFile = Paths.LoggingPath + CoreInstallOnStartup.CoreLogFile;

            if (File.Exists(logFile))
            {
                // Compares the file's creation time, not its last write. A log created 13 hours
                // ago is deleted and restarted with a start line, while a 2-hour-old log keeps
                // growing. When no log exists, nothing is written here.
                if (File.GetCreationTime(logFile) < DateTime.Now.AddHours(-12))
                {
                    StringBuilder b = new StringBuilder();

                    this.tryDelete(logFile, ref b);
                    Log("Core Install Started: " + DateTime.Now.ToString());
                }
            }
        }

        /// <summary>
        /// Removes every catalog entry for a library GUID together with its recorded files, and
        /// appends progress to the caller's builder. Unlike the parameterless Uninstall, this drops
        /// and saves the entries even when some file deletions failed.
        /// </summary>
        public void Uninstall(string id, ref StringBuilder sb)
        {
            //need to remove the item from the library
            CoreLibraryRepository repository = new CoreLibraryRepository();

            if (repository.Items.Count(k => k.LibraryGUID == id) > 0)
            {
                // Copies the matches into a new list, so the loop works on a fixed snapshot.
                List<CoreLibarayItem> tempRemove = new List<CoreLibarayItem>(repository.Items.Where(k => k.LibraryGUID == id));

                foreach (CoreLibarayItem remove in tempRemove)
                {
                    if (remove.Files != null)
                    {
                        foreach (string file in remove.Files)
                        {
                            sb.Append("\t\tUninstalling: " + file).Append(System.Environment.NewLine);

                            this.tryDelete(file, ref sb);
                        }
                    }

                    string folder = Paths.CoreLibraryPath;

                    // The subfolder is used only when it is non-blank and, after path
                    // normalization, inside the core library folder. A value such as "..\Other" is
                    // therefore never touched.
                    if (remove.SubFolder != null && remove.SubFolder.Trim() != "" && IsInsideFolder(folder + remove.SubFolder, folder))
                    {
                        folder = folder + remove.SubFolder + '\\';

                        string[] currentFiles = Directory.GetFiles(folder);
                        string[] currentFolders = Directory.GetDirectories(folder);

                        // The folder is removed only when it is empty. A subfolder still holding
                        // other files or folders is kept.
                        if (currentFiles.Length == 0 && currentFolders.Length == 0)
                        {
                            //Last remove it
                            try
                            {
                                sb.Append("\t\tRemoving folder: " + folder).Append(System.Environment.NewLine);
                                Directory.Delete(folder, true);
                            }
                            catch (Exception eek)
                            {
                                string message = "";
                                this.FormatException(eek, ref message);
                                sb.Append("\t\t\tFolder Removal Error: " + message).Append(System.Environment.NewLine);
                            }
                        }
                    }
                }

                // The catalog is updated once, after every matching entry's files have been tried.
                repository.RemoveLibrary(id);
                repository.Save();

                sb.Append("\t\t\tInstalled Catalog Updated").Append(System.Environment.NewLine);
            }
        }

        /// <summary>
        /// Follows the same steps as the library-wide overload, but only for entries that match
        /// both the library GUID and the item GUID.
        /// </summary>
        public void Uninstall(string libraryID, string itemID, ref StringBuilder sb)
        {
            //need to remove the item from the library
            CoreLibraryRepository repository = new CoreLibraryRepository();

            if (repository.Items.Where(k => k.LibraryGUID == libraryID && k.ItemGUID == itemID).Count() > 0)
            {
                List<CoreLibarayItem> tempRemove = new List<CoreLibarayItem>(repository.Items.Where(k => k.LibraryGUID == libraryID && k.ItemGUID == itemID));

                foreach (CoreLibarayItem remove in tempRemove)
                {
                    if (remove.Files != null)
                    {
                        foreach (string file in remove.Files)
                        {
                            sb.Append("\t\tUninstalling: " + file).Append(System.Environment.NewLine);

                            this.tryDelete(file, ref sb);
                        }
                    }

                    string folder = Paths.CoreLibraryPath;

                    if (remove.SubFolder != null && remove.SubFolder.Trim() != "" && IsInsideFolder(folder + remove.SubFolder, folder))
                    {
                        folder = folder + remove.SubFolder + '\\';

                        string[] currentFiles = Directory.GetFiles(folder);
                        string[] currentFolders = Directory.GetDirectories(folder);

                        if (currentFiles.Length == 0 && currentFolders.Length == 0)
                        {
                            //Last remove it
                            try
                            {
                                sb.Append("\t\tRemoving folder: " + folder).Append(System.Environment.NewLine);
                                Directory.Delete(folder, true);
                            }
                            catch (Exception eek)
                            {
                                string message="";
                                this.FormatException(eek, ref message);
                                sb.Append("\t\t\tFolder Removal Error: " + message).Append(System.Environment.NewLine);
                            }
                        }
                    }
                }

                repository.RemoveLibrary(libraryID, itemID);
                repository.Save();

                sb.Append("\t\t\tInstalled Catalog Updated").Append(System.Environment.NewLine);
            }
        } 

        /// <summary>
        /// Reads a pending-removal list serialized as OnlineCoreLibraryItem at
        /// Paths.UninstallCoreLibraryPath; a missing file means an empty list. Each catalog entry
        /// matching both item and library id has its files deleted. The entry is removed and the
        /// catalog saved right away only if every file went; otherwise it stays and an error line
        /// is recorded. All messages end up in one log entry.
        /// </summary>
        public void Uninstall()
        {
            StringBuilder sb = new StringBuilder();

            List<ModuleRepository.OnlineCoreLibraryItem> toUninstall = new List<OnlineCoreLibraryItem>();

            if (File.Exists(Paths.UninstallCoreLibraryPath))
            {
                using (StreamReader reader = new StreamReader(Paths.UninstallCoreLibraryPath))
                {
                    XmlSerializer xsCore = new XmlSerializer(toUninstall.GetType());
                    toUninstall = (List<ModuleRepository.OnlineCoreLibraryItem>)xsCore.Deserialize(reader);
                }
            }

            ModuleRepository.CoreLibraryRepository repository = new ModuleRepository.CoreLibraryRepository();
            // Calls Load explicitly before Items is read.
            repository.Load();

            foreach (OnlineCoreLibraryItem library in toUninstall)
            {
                if (repository.Items.Count(k => k.ItemGUID == library.ItemUniqueID && k.LibraryGUID == library.LibraryUniqueID) > 0)
                {
                    // ToList takes a snapshot. Removing from repository.Items while enumerating it
                    // directly would throw InvalidOperationException.
                    foreach (CoreLibarayItem item in repository.Items.Where(k => k.ItemGUID == library.ItemUniqueID && k.LibraryGUID == library.LibraryUniqueID).ToList())
                    {
                        bool notRemoved = false;
                        foreach (string file in item.Files)
                        {
                            // tryDelete counts an already-missing file as removed, so only files
                            // that exist and fail to delete keep the entry.
                            if (!this.tryDelete(file, ref sb))
                            {
                                //We did not remove this
                                notRemoved = true;
                            }
                        }
                        if (item.SubFolder != null && item.SubFolder.Length > 0 && IsInsideFolder(Paths.CoreLibraryPath + item.SubFolder, Paths.CoreLibraryPath))
                        {
                            string path = Paths.CoreLibraryPath + item.SubFolder;

                            // Deletes the folder only if it is empty. The result is not checked,
                            // so a non-empty folder does not stop the entry from being removed.
                            tryDeleteFolder(path);
                        }

                        if (notRemoved)
                        {
                            sb.Append("Error removing library: " + item.LibraryGUID + " `" + item.LibraryName + "`").Append(System.Environment.NewLine);
                        }
                        else
                        {
                            repository.Items.Remove(item);
                            repository.Save();

                            sb.Append("Removed from library: " + item.LibraryGUID + " `" + item.LibraryName + "`").Append(System.Environment.NewLine);
                        }
                    }
                }
            }
            this.Log(sb.ToString());
        }
        /// <summary>
        /// Deletes a folder only when it exists and is empty, and returns true only in that case.
        /// It refuses null, the core library root itself, and any path shorter than 10 characters.
        /// Errors are swallowed and give false.
        /// </summary>
        internal bool tryDeleteFolder(string path)
        {
            if (path == null)
            {
                return false;
            }

            if (path == Paths.CoreLibraryPath)
            {
                return false;
            }

            if (path.Length < 10)
            {
                return false;
            }

            try
            {
                if (Directory.Exists(path))
                {
                    string[] files = Directory.GetFiles(path);
                    string[] folders = Directory.GetDirectories(path);

                    if (files != null && folders != null)
                    {
                        if (files.Length == 0 && folders.Length == 0)
                        {
                            Directory.Delete(path);
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            return false;
        }
        /// <summary>
        /// Returns true when the file is gone afterwards, whether it was deleted or never existed.
        /// Returns false only if File.Exists or File.Delete throws.
        /// </summary>
        internal bool tryDeleteFile(string file)
        {
            bool retVal = false;

            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                return true;
            }
            catch (Exception e)
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Handles each manifest separately: its work and errors go into its own builder and log
        /// entry, so one failing library does not stop the rest. A failure before the final deletes
        /// leaves the manifest in place, so a later Install run finds it again.
        /// </summary>
        [System.Security.Permissions.FileIOPermission(System.Security.Permissions.SecurityAction.Demand, Unrestricted = true)]
        public void Install()
        {
            StringBuilder sb = new StringBuilder();

            string[] coreLibraryFiles = Directory.GetFiles(Paths.CoreLibraryInstallPath, "*" + CoreInstallOnStartup.FileEnding);

            //List of core libraries to install
            foreach (string library in coreLibraryFiles)
            {
                StringBuilder sb_innards = new StringBuilder();
                // A timestamp plus a new GUID keeps each extraction folder distinct, even for
                // manifests handled in the same instant.
                string tempPath = Paths.ModulePath + TempModulePath + DateTime.Now.ToString("MMddyyyhhmmssfffff_") + Guid.NewGuid().ToString();

                try
                {
                    InstallCoreLibraryItem item = null;
                    using (StreamReader reader = new StreamReader(library))
                    {
                        sb_innards.Append("Reading: " + library).Append(System.Environment.NewLine);

                        XmlSerializer xsCore = new XmlSerializer(typeof(InstallCoreLibraryItem));
                        item = (InstallCoreLibraryItem)xsCore.Deserialize(reader);
                    }

                    // Before anything is placed, the library-wide Uninstall clears the previous
                    // install's files and catalog entries, so files from an older version do not
                    // stay beside the new ones.
                    if (item != null)
                    {
                        //uninstall
                        this.Uninstall(item.LibraryGUID, ref sb_innards);

                        sb_innards.Append("Installing " + item.LibraryName + " " + item.LibraryGUID + " version: " + item.Version).Append(System.Environment.NewLine);

                        string folder = Paths.CoreLibraryPath;

                        if (item.SubFolder != null && item.SubFolder.Trim() != "")
                        {
                            // A rejected subfolder throws into the catch below, which logs it and
                            // moves on to the next manifest.
                            if (!IsInsideFolder(folder + item.SubFolder, folder))
                            {
                                throw new Exception("Sub folder is outside the core library folder: " + item.SubFolder);
                            }

                            folder = folder + item.SubFolder + '\\';
                        }

                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                            sb_innards.Append("\tCreated folder: " + folder).Append(System.Environment.NewLine);
                        }

                        //We are going to assume all subfolder structure is built in the zip file
                        ZipFile.ExtractToDirectory(item.FileName, tempPath);
                        // By this point the zip named in item.FileName has been unpacked, with its
                        // folder layout, into tempPath. files collects the full path of each
                        // copied file and becomes the record that a later uninstall deletes.
                        List<string> files = new List<string>();

                        this.MoveDirectory(tempPath, folder, ref files, ref sb_innards);

                        CoreLibraryRepository repository = new CoreLibraryRepository();
                        // Drops any record still held for this library GUID before the new entry
                        // is added.
                        repository.RemoveLibrary(item.LibraryGUID);

                        CoreLibarayItem installedItem = new CoreLibarayItem();
                        installedItem.InstallDate = DateTime.Now;
                        installedItem.ItemGUID = item.ItemGUID;
                        installedItem.LibraryGUID = item.LibraryGUID;
                        installedItem.LibraryName = item.LibraryName;
                        installedItem.SubFolder = item.SubFolder;
                        installedItem.Version = item.Version;
                        installedItem.Files = files;

                        repository.Add(installedItem);
                        repository.Save();

                        sb_innards.Append("\tAdded new core library: " + installedItem.LibraryName + "  " + installedItem.LibraryGUID + "  " + installedItem.Version).Append(System.Environment.NewLine);

                        // The manifest and zip are deleted only after the catalog has been saved.
                        this.tryDelete(library, ref sb_innards);
                        this.tryDelete(item.FileName, ref sb_innards);
                    }
                }
                catch (Exception eek)
                {
                    string message = "";
                    this.FormatException(eek, ref message);
                    sb_innards.Append("\tGeneral Error: " + message).Append(System.Environment.NewLine);
                }

                Log(sb_innards.ToString());
            }
        }

        /// <summary>
        /// Copies a directory tree into dest, creating folders as needed, and appends the path of
        /// each installed file to files. Returns quietly if the source is missing. A file that
        /// fails to copy is logged and skipped, so files holds only files that were copied.
        /// </summary>
        [System.Security.Permissions.FileIOPermission(System.Security.Permissions.SecurityAction.Demand, Unrestricted = true)]
        internal void MoveDirectory(string directory, string dest, ref List<string> files, ref StringBuilder sb)
        {
            const string ZIPDir = "ZIPDirectoryProperties.xml";
            const string ZIPFL = "ZIPFileProperties.xml";
            const string TYPE = "[Content_Types].xml";

            if (!Directory.Exists(directory))
            {
                return;
            }

            if (!Directory.Exists(dest))
            {
                sb.Append("Creating Directory(" + dest + ")").Append(System.Environment.NewLine);
                Directory.CreateDirectory(dest);

                sb.Append("Directory Created").Append(System.Environment.NewLine);
            }
            else
            {
                sb.Append("Directory Exists: ").Append(dest).Append(System.Environment.NewLine);
            }

            string[] sourceFiles = Directory.GetFiles(directory);
            foreach (string f in sourceFiles)
            {
                string just_file_name = Path.GetFileName(f);

                // These four names are package metadata and are never copied or recorded.
                if (just_file_name != "package.config" &&
                    just_file_name != ZIPDir &&
                    just_file_name != TYPE &&
                    just_file_name != ZIPFL)
                {
                    string path = dest + '\\' + just_file_name;
                    // Any existing target is deleted first. If that fails, the overwriting copy
                    // below still runs.
                    tryDelete(path, ref sb);

                    try
                    {
                        File.Copy(f, path, true);

                        // Added only after a successful copy, so the uninstall record lists only
                        // files that were actually placed.
                        files.Add(path);

                        sb.Append("\t\tInstalled File: " + f + " into " + path).Append(System.Environment.NewLine);

                        FileIOSecurity.AdjustReadWriteFile(path);
                    }
                    catch (Exception eek)
                    {
                        string message = "";
                        this.FormatException(eek, ref message);
                        sb.Append("\t\tFile install Error: " + f + " into " + path + " --->").Append(System.Environment.NewLine);
                        sb.Append("---------------------- ERROR ----------------------").Append(System.Environment.NewLine);
                        sb.Append(message).Append(System.Environment.NewLine);
                        sb.Append("---------------------------------------------------").Append(System.Environment.NewLine);

                        continue;
                    }
                }
            }

            string[] sourceFolders = Directory.GetDirectories(directory);
            foreach (string d in sourceFolders)
            {
                string subFolder = d.Replace(@"\\", @"\");

                if (subFolder.EndsWith(@"\"))
                {
                    subFolder = d.Substring(d.Length - 1);
                }

                // The text after the last separator becomes the subfolder name under dest, so the
                // source tree is rebuilt below dest one level per recursive call.
                int last = subFolder.LastIndexOfAny(new[] { '\\', Path.DirectorySeparatorChar });
                string folderName = subFolder.Substring(last);
                string destFolder = dest + '\\' + folderName + '\\';

                // Writes straight to Log instead of sb, so each subfolder move is its own log
                // entry.
                this.Log("\t\tMoving Sub Folder: " + d + " into " + destFolder);

                this.MoveDirectory(d, destFolder, ref files, ref sb);
            }
        }

        /// <summary>
        /// Resolves both paths with Path.GetFullPath, trims trailing separators, appends exactly
        /// one, and compares prefixes ignoring case. With base C:\Lib: C:\Lib\Sub and C:\Lib are
        /// inside. C:\Lib\..\Other resolves to C:\Other\ and is outside. C:\LibX is outside because
        /// the added separator blocks a partial-name match. An empty base means the current
        /// directory, and any exception gives false.
        /// </summary>
        private static bool IsInsideFolder(string path, string baseFolder)
        {
            try
            {
                string root = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd('\\', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path).TrimEnd('\\', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Appends the message of e and of each inner exception, outermost first, one per line. An
        /// outer "A" wrapping "B" turns "" into "A\nB\n". A null s is treated as empty.
        /// </summary>
        internal void FormatException(Exception e, ref string s)
        {
            if (s == null)
            {
                s = "";
            }

            s = s + e.Message + "\n";

            if (e.InnerException != null)
            {
                this.FormatException(e.InnerException, ref s);
            }
        }

        /// <summary>
        /// Returns true when the file was deleted or did not exist. Returns false only when
        /// File.Delete throws. Either outcome is written to sb.
        /// </summary>
        [System.Security.Permissions.FileIOPermission(System.Security.Permissions.SecurityAction.Demand, Unrestricted = true)]
        internal bool tryDelete(string file, ref StringBuilder sb)
        {
            bool deleted = false;

            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                    sb.Append("\tDeleted: " + file).Append(System.Environment.NewLine);
                    deleted = true;
                }
                catch (Exception eek)
                {
                    string message = "";
                    this.FormatException(eek, ref message);
                    sb.Append("\tErroring deleting: " + file + ": " + message).Append(System.Environment.NewLine);
                }
            }
            else
            {
                deleted = true;
            }

            return deleted;
        }

        /// <summary>
        /// Puts s at the top of the log so the newest entry comes first. It reads the old lines,
        /// deletes the file, and writes s followed by earlier lines. Any failure is swallowed, so
        /// logging never interrupts an install or uninstall.
        /// </summary>
        internal void Log(string s)
        {
            try
            {
                // Shortens two fixed install-folder prefixes to "..\" so log lines stay short.
                s = s.Replace(@"C:\ProgramData\PriraVik Client\\Modules\", @"..\");
                s = s.Replace(@"C:\ProgramData\PriraVik Client\CoreLibrary\\", @"..\");

                string logFile = Paths.LoggingPath + CoreInstallOnStartup.CoreLogFile;
                string[] items = new string[0];

                if (File.Exists(logFile))
                {
                    items = File.ReadAllLines(logFile);
                }

                StringBuilder sb = new StringBuilder();
                this.tryDelete(logFile, ref sb);

                using (StreamWriter writer = new StreamWriter(logFile, true))
                {
                    writer.WriteLine(s);

                    int count = 0;
                    foreach (string line in items)
                    {
                        count++;

                        // count < 300 keeps at most 299 earlier lines. A 500-line log keeps its
                        // first 299 after the new entry, which drops the oldest ones.
                        if (count < 300)
                        {
                            writer.WriteLine(line);
                        }
                    }
                }
                FileIOSecurity.AdjustReadWriteFile(logFile);
            }
            catch(Exception e)
            {

            }
        }
    }
}
