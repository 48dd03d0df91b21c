/*
 * Serves the repository interface from a single local zip bundle. The constructor extracts each
 * catalog XML entry to a temporary file, deserializes it and deletes the file, so every list
 * getter afterwards returns the same cached list. The Download overloads and AsyncDownload build
 * an entry path from a fixed top-level folder plus the item's file name. They pass it through
 * DownloadFile to GetEntry, which reopens the zip for every read and writes the entry to the
 * requested path. Within each Download overload, failures are gathered into one message and thrown
 * as a single exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.IO;
using System.Xml.Serialization;
using PriraVik.Client.Infrastructure.Adapters.Logging;
using PriraVik.Client.Infrastructure.Modules;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    public class ZipFileRepository : IWebRepository
    {
        /// <summary>
        /// The catalog caches are filled once by the constructor and never refreshed. The getters
        /// hand out these same list instances, so a change one caller makes is seen by every later
        /// caller.
        /// </summary>
        List<OnlineCoreLibraryItem> _CoreLibraries;
        List<EulaItem> _Eulas;
        List<OnlineModule> _Modules;
        List<OnlineImageItem> _Images;
        List<OnlineHelpItem> _Help;
        List<ShellRepositoryItem> _Shells;
        List<SeedItem> _Seeds;
        List<OnlinePackageRepositoryItem> _PackageList;
        /// <summary>
        /// Every read reopens the zip at this path, so the bundle must stay in place for the
        /// lifetime of this object.
        /// </summary>
        string _zipFile = "";
        /// <summary>
        /// This default ID is reported until SetRepositorySettings replaces it with the settings'
        /// UniqueID.
        /// </summary>
        private string _RepositoryID = "ZIP_REPO_HANDLER_20201008";

        /// <param name="file">The zip file that contains a repository</param>
        public ZipFileRepository(string file)
        {
            // This must be assigned before the catalog reads below, because GetEntry opens the
            // archive named here. An exception from any of these reads leaves the constructor, and
            // no instance is created.
            this._zipFile = file;
            _CoreLibraries = GetZipEntry<List<OnlineCoreLibraryItem>>("CoreLibrary/CoreLibraryCatalog.XML");
            _Eulas = GetZipEntry<List<EulaItem>>("EULA/EULACatalog.XML");
            _Modules = GetZipEntry<List<OnlineModule>>("Modules/Catalog.XML");
            _Images = GetZipEntry<List<OnlineImageItem>>("Images/ImageCatalog.XML");
            _Help = GetZipEntry<List<OnlineHelpItem>>("Help/HelpFileCatalog.XML");
            _Shells = GetZipEntry<List<ShellRepositoryItem>>("Shells/Catalog.XML");
            _Seeds = GetZipEntry<List<SeedItem>>("SEEDS/SeedList.XML");
            _PackageList = GetZipEntry<List<OnlinePackageRepositoryItem>>("Modules/PackageCatalog.XML");
        }

        /// <summary>
        /// Reads an install manifest from a zip nested inside the bundle. entryFileName names an
        /// inner zip entry, which is opened as its own archive straight from the outer stream. The
        /// package.config at its root is then deserialized as a list of InstallPackage, without
        /// extracting anything to disk.
        /// </summary>
        public List<InstallPackage> GetPackageInformation(string entryFileName)
        {

            // This empty list only supplies the runtime type for the serializer and is then
            // replaced by the deserialized result.
            List<InstallPackage> packages = new List<InstallPackage>();

            using (var fileStream = File.Open(_zipFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var archive = new ZipArchive(fileStream))
            {
                var innerStream = archive.GetEntry(entryFileName).Open();

                using (var innerArchive = new ZipArchive(innerStream))
                {
                    using (var packageConfig = innerArchive.GetEntry("package.config").Open())
                    {
                        XmlSerializer serializer = new XmlSerializer(packages.GetType());
                        packages = (List<InstallPackage>)serializer.Deserialize(packageConfig);
                    }
                }
            }

            return packages;
        }

        /// <summary>
        /// Log messages go only to the console.
        /// </summary>
        private void Log(string s)
        {
            Console.WriteLine(s);
        }

        /// <summary>
        /// This routine extracts a given entry `path` from the zip file. The result is then 
        /// deserialized into `T` and returned when done.  Once completed the temporary file 
        /// the zip file content was extracted to is then deleted.
        /// </summary>
        /// <typeparam name="T">datatype the zipentry deserializes to</typeparam>
        /// <param name="path">path to the zip entry</param>
        /// <returns>The deserialized content of the entry.</returns>
        private T GetZipEntry<T>(string path)
        {
            Log("Finding Zip entry `" + path + "`");
            var tempFile = GetEntry(path);
            Log("Zip Entry saved to: `" + tempFile + "`");
            var entry = DeSeralizedFile<T>(tempFile);
            // The temp file is deleted after the deserializer has closed its reader. TryDelete
            // swallows failures, so a leftover file does not fail the catalog load.
            TryDelete(tempFile);
            return entry;
        }

        /// <summary>
        /// Extracts a file inside the given bundle and stores it off at a temp path.
        /// You should delete that temp file when you're down with it.
        /// </summary>
        /// <param name="entryPath"></param>
        /// <returns>The path of the temp file containing the extracted contents.</returns>
        internal string GetEntry(string entryPath, string fileName = null)
        {
            var returnFile = "";
            //Open the Zip archive
            using (ZipArchive archive = ZipFile.Open(_zipFile, ZipArchiveMode.Read))
            {
                //Find the requested entry
                ZipArchiveEntry requestedEntry = archive.GetEntry(entryPath);
                var f = "";
                // Without a target name, the entry goes to the system temp folder with a timestamp
                // prefix. For example, Help/HelpFileCatalog.XML becomes the temp folder plus the
                // dateString text plus HelpFileCatalog.XML, so repeated extractions of one entry
                // get different names.
                if (string.IsNullOrEmpty(fileName))
                {

                     f = Path.Combine(Path.GetTempPath(), dateString + Path.GetFileName(requestedEntry.FullName));
                }
                else
                {
                    f = fileName;
                }
                
                // ExtractToFile without the overwrite flag throws if the target already exists.
                // DownloadFile deletes its target first for this reason, and the timestamp prefix
                // serves the same end for temp files.
                requestedEntry.ExtractToFile(f);
                returnFile = f;
                Log("Zip entry " + requestedEntry.FullName + " ExTrAcTeD To: " + returnFile);
            }
            return returnFile;
        }

        /// <summary>
        /// Evaluated anew on every read. It gives a sortable timestamp down to five
        /// fractional-second digits, ending in an underscore that separates it from the entry's
        /// file name.
        /// </summary>
        private string dateString { get {
                return DateTime.Now.ToString("yyyyMMdd_HHmmssfffff_");
            } }

        /// <summary>
        /// Only SetRepositorySettings changes the ID after construction.
        /// </summary>
        public string RepositoryID { get { return _RepositoryID; } private set { _RepositoryID = value; } }
        
        /// <summary>
        /// The remaining interface members are fixed. LastUpdate is the current time on each read,
        /// CatalogPath and RepositoryURL are empty, and every credential or key prompt reports
        /// itself hidden with a fixed label.
        /// </summary>
        public DateTime LastUpdate
        {
            get { return DateTime.Now; }
        }
        public string CatalogPath
        {
            get { return ""; }
        }
        public string RepositoryURL
        {
            get { return ""; }
        }
        public string RepositoryName
        {
            get { return "ZIP File Repo"; }
        }
        public bool UserNameVisible
        {
            get { return false; }
        }
        public string UserNameText
        {
            get { return "User Name"; }
        }
        public bool MachineNameVisible
        {
            get { return false; }
        }
        public string MachineNameText
        {
            get { return "Machine Name"; }
        }
        public bool PasswordVisible
        {
            get { return false; }
        }
        public string PasswordText
        {
            get { return "Password"; }
        }
        public bool Key1Visible
        {
            get { return false; }
        }
        public string Key1Text
        {
            get { return "User Key 1"; }
        }
        public bool Key2Visible
        {
            get { return false; }
        }
        public string Key2Text
        {
            get { return "User Key 2"; }
        }
        public bool Key3Visible
        {
            get { return false; }
        }
        public string Key3Text
        {
            get { return "User Key 3"; }
        }
        public bool Key4Visible
        {
            get { return false; }
        }
        public string Key4Text
        {
            get { return "User Key 4"; }
        }
        public bool Key5Visible
        {
            get { return false; }
        }
        public string Key5Text
        {
            get { return "User Key 5"; }
        }
        public bool Key6Visible
        {
            get { return false; }
        }
        public string Key6Text
        {
            get { return "User Key 6"; }
        }
        public bool Key7Visible
        {
            get { return false; }
        }
        public string Key7Text
        {
            get { return "User Key 7"; }
        }
        public bool Key8Visible
        {
            get { return false; }
        }
        public string Key8Text
        {
            get { return "User Key 8"; }
        }
        public bool Key9Visible
        {
            get { return false; }
        }
        public string Key9Text
        {
            get { return "User Key 9"; }
        }
        public bool Key10Visible
        {
            get { return false; }
        }
        public string Key10Text
        {
            get { return "User Key 10"; }
        }

        /// <summary>
        /// Removes depth-first: the files, then each subfolder recursively, then the now-empty
        /// folder. This order is needed because TryDeleteFolder uses the non-recursive
        /// Directory.Delete, which fails on a folder that still has content. Every failure is
        /// swallowed, so a locked file leaves its folders behind without an error.
        /// </summary>
        private static void DeleteFolder(string folder)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    foreach (var file in Directory.GetFiles(folder))
                    {
                        TryDelete(file);
                    }

                    foreach (var dir in Directory.GetDirectories(folder))
                    {
                        DeleteFolder(dir);
                    }

                    TryDeleteFolder(folder);
                }
            }
            catch (Exception)
            {
                // Nothing to do.  Let's just keep going.
            }

        }

        /// <summary>
        /// Directory.Delete without the recursive flag only removes an empty folder; the exception
        /// it raises otherwise is caught here.
        /// </summary>
        private static void TryDeleteFolder(string folder)
        {
            try
            {

                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder);
                }

            }
            catch (Exception)
            {
                // Nothing to do.  Let's just keep going.
            }
        }

        /// <summary>
        /// A missing file is skipped and any delete error is swallowed. The console message is
        /// written whether or not a file was actually there.
        /// </summary>
        private static void TryDelete(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                Console.Write("Deleted file `" + file + "`");

            }
            catch (Exception)
            {
                // Nothing to do.  Let's just keep going.
            }
        }

        /// <summary>
        /// Activator.CreateInstance requires T to have a public parameterless constructor. The
        /// instance only supplies its runtime type to XmlSerializer and is then replaced. A missing
        /// file raises an exception naming the path rather than returning a default.
        /// </summary>
        public T DeSeralizedFile<T>(string file)
        {
            if (File.Exists(file))
            {
                T container = Activator.CreateInstance<T>();

                using (StreamReader reader = new StreamReader(file))
                {
                    XmlSerializer serializer = new XmlSerializer(container.GetType());
                    container = (T)serializer.Deserialize(reader);
                }

                return container;
            }
            else
            {
                throw new Exception("Unable to construct file `" + file + "`");
            }

        }

        /// <summary>
        /// Each catalog getter returns the list reference read in the constructor, without
        /// reopening the zip.
        /// </summary>
        public List<SeedItem> GetSeedList()
        {
            return _Seeds;
        }

        public List<OnlineModule> GetModuleList()
        {
            return _Modules;
        }
        public List<OnlinePackageRepositoryItem> GetPackageList()
        {
            return _PackageList;
        }
        public List<OnlineHelpItem> GetHelpList()
        {
            return _Help;
        }
        public List<OnlineImageItem> GetImageList()
        {
            return _Images;
        }
        public List<ShellRepositoryItem> GetShellList()
        {
            return _Shells;
        }
        public List<OnlineCoreLibraryItem> GetCoreLibraryList()
        {
            return _CoreLibraries;
        }
        public List<EulaItem> GetEULAList()
        {
            return _Eulas;
        }
        /// <summary>
        /// Builds a new list on each call. It holds the same module objects that have CoreModule
        /// set, so changes to those objects show in the cached catalog.
        /// </summary>
        public List<OnlineModule> GetCoreModules()
        {
            return GetModuleList().Where(k => k.CoreModule).ToList();
        }

        /// <summary>
        /// Extracts each package of the group from Modules/FolderName/FileName into a temp zip
        /// under Path, named with the current time and a new GUID, and pairs that file with its
        /// item. A failing package does not stop the loop; its message is collected instead. After
        /// every package has been tried, any collected messages are thrown as one exception, and
        /// the caller then receives no list, even for packages that were extracted.
        /// </summary>
        public List<DownloadItem> Download(OnlinePackageGroup p, string Path)
        {
            var downloadedItems = new List<DownloadItem>();

            var _errors = "";

            foreach (OnlinePackageRepositoryItem item in p.Packages)
            {
                try
                {
                    var downloadedItem = new DownloadItem();
                    downloadedItem.Item = item;


                    // Extract it to a file and store it for later.
                    var tempLocal = Path + "\\temp" + DateTime.Now.ToString("MMddyyyy_hhmmssfffff") + "_" + Guid.NewGuid().ToString("N") + ".zip";
                    var tempZip = "Modules/" + item.FolderName + "/" + item.FileName;
                    DownloadFile(tempZip, tempLocal);
                    downloadedItem.file = tempLocal;
                    downloadedItems.Add(downloadedItem);
                }
                catch (Exception e)
                {
                    // Nothing to do but log it for later.
                    _errors += "Error downloading: " + item + ", " + e.Message + "\n";
                }
            }

            // Let's know this is a problem.
            if (_errors.Length > 0)
                throw new Exception(_errors);

            return downloadedItems;
        }
        /// <summary>
        /// Does the same extraction as the package overload for one help item taken from
        /// Help/FileName. Any failure is rethrown with the item's HelpFileUniqueID in the message.
        /// </summary>
        public DownloadItem Download(OnlineHelpItem p, string Path)
        {
            var downloadedItem = new DownloadItem();
            string _errors = "";

            try
            {
                downloadedItem.HelpFile = p;

                // Extract it to a file and store it for later.
                var tempLocal = Path + "\\temp" + DateTime.Now.ToString("MMddyyyy_hhmmssfffff") + "_" + Guid.NewGuid().ToString("N") + ".zip";
                var tempZip = "Help/" + p.FileName;
                DownloadFile(tempZip, tempLocal);
                downloadedItem.file = tempLocal;
            }
            catch (Exception e)
            {
                // Nothing to do but log it for later.
                _errors += "Error downloading: " + p.HelpFileUniqueID + ", " + e.Message + "\n";
            }

            // Let's know this is a problem.
            if (_errors.Length > 0)
                throw new Exception(_errors);

            return downloadedItem;
        }
        /// <summary>
        /// Does the same extraction for one seed taken from SEEDS/FileName. Any failure is rethrown
        /// with the seed's SeedID in the message.
        /// </summary>
        public DownloadItem Download(SeedItem p, string Path)
        {
            var downloadedItem = new DownloadItem();
            string _errors = "";


            try
            {
                downloadedItem.Seed = p;

                // Extract it to a file and store it for later.
                var tempLocal = Path + "\\temp" + DateTime.Now.ToString("MMddyyyy_hhmmssfffff") + "_" + Guid.NewGuid().ToString("N") + ".zip";
                var tempZip = "SEEDS/" + p.FileName;
                DownloadFile(tempZip, tempLocal);
                downloadedItem.file = tempLocal;
            }
            catch (Exception e)
            {
                // Nothing to do but log it for later.
                _errors += "Error downloading: " + p.SeedID + ", " + e.Message + "\n";
            }

            // Let's know this is a problem.
            if (_errors.Length > 0)
                throw new Exception(_errors);

            return downloadedItem;
        }
        /// <summary>
        /// Unlike the other overloads, this extracts through GetEntry to a system temp file first.
        /// It then copies that file into Path\Images\ under the item's bare file name, replacing
        /// any earlier copy, adjusts its permissions and deletes the temp file. If the temp file is
        /// absent, the item is returned without a file and no error is raised.
        /// </summary>
        public DownloadItem Download(OnlineImageItem p, string Path)
        {
            var downloadedItem = new DownloadItem();
            string _errors = "";


            try
            {
                downloadedItem.ImageItem = p;

                // Extract it to a file and store it for later.
                var imageFolder = Path + "\\Images\\";
                // File.Copy does not create missing folders, so the Images folder must exist
                // before the copy.
                if(!Directory.Exists(imageFolder))
                {
                    Directory.CreateDirectory(imageFolder);
                }
                var tempZip = "Images/Images/" + p.FileName;

                var tempLocal = GetEntry(tempZip);

                // need to know the file name
                var imageFile = imageFolder + System.IO.Path.GetFileName(p.FileName);
                if (File.Exists(imageFolder + imageFile))
                {
                    File.Delete(imageFolder + imageFile);
                }
                if (File.Exists(tempLocal))
                {
                    // File.Copy without the overwrite flag throws if the target exists, hence the
                    // delete first.
                    if (File.Exists(imageFile))
                    {
                        File.Delete(imageFile);
                    }
                    File.Copy(tempLocal, imageFile);

                    FileIOSecurity.AdjustReadWriteFile(imageFile);
                    File.Delete(tempLocal);
                    downloadedItem.file = imageFile;
                }
            }
            catch (Exception e)
            {
                // Nothing to do but log it for later.
                _errors += "Error downloading: " + p.ImageGUID + ", " + e.Message + "\n";
            }

            // Let's know this is a problem.
            if (_errors.Length > 0)
                throw new Exception(_errors);

            return downloadedItem;
        }

        public void CancelAsyncDownload()
        {
            // Do nothing, there's no more long download.
        }

        /// <summary>
        /// Finishes all its work before returning. It marks the file Pending, maps its FileType to
        /// a top-level bundle folder, appends FileName, and extracts the entry to
        /// file.DownloadPath; for example, a Seed named s.zip is read from SEEDS/s.zip. An
        /// exception during extraction propagates and leaves the status at Pending.
        /// </summary>
        public void AsyncDownload(DownloadFile file)
        {
            file.Status = DownloadStatus.Pending;

            string folder = "";


            switch (file.FileType)
            {
                case DownloadItemType.CoreLibrary:
                    folder += "CoreLibrary/";
                    break;
                case DownloadItemType.DatabaseInstaller:
                    folder += "DatabaseInstallers/";
                    break;
                case DownloadItemType.HelpFile:
                    folder += "Help/";
                    break;
                case DownloadItemType.Image:
                    folder += "Images/Images/";   // Extra Images folder
                    break;
                case DownloadItemType.Module:
                    folder += "Modules/";
                    break;
                case DownloadItemType.Seed:
                    folder += "SEEDS/";
                    break;
                case DownloadItemType.Eula:
                    folder += "EULA/";
                    break;
                case DownloadItemType.Shell:
                    folder += "Shells/";
                    break;
            }

            // A FileType outside the switch leaves folder empty, so FileName is looked up at the
            // root of the bundle.
            folder += file.FileName;
            DownloadFile(folder, file);
        }

        /// <summary>
        /// The status becomes Downloaded only after the extraction has returned without throwing.
        /// </summary>
        private void DownloadFile(string url, DownloadFile file)
        {
            DownloadFile(url, file.DownloadPath);
            file.Status = DownloadStatus.Downloaded;
        }

        /// <summary>
        /// Deletes any existing target first, because GetEntry's ExtractToFile will not overwrite,
        /// then grants read-write access on the new file. Any error, including an entry that is not
        /// in the bundle, is rethrown with the entry path and with the original exception as the
        /// inner exception.
        /// </summary>
        private void DownloadFile(string url, string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
                GetEntry(url, path);
                FileIOSecurity.AdjustReadWriteFile(path);
            }
            catch (Exception e)
            {
                throw new Exception("Error downloading the file `" + url + "` from the online repository.  Please try again later.\n" + e.Message, e);
            }
        }

        public void SetRepositorySettings(ModuleRepositorySettingItem s)
        {
            // A null settings object is ignored, so the current ID stays in place.
            if (s == null) { return; }

            this.RepositoryID = s.UniqueID;
        }
    }
}
