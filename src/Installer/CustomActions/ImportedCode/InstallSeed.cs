/*
 * Installs database seed packages and removes seed folders that nothing records any more.
 * InstallCompressedFile unzips a package into a new, timestamp-named subfolder of the seed path
 * and deletes the archive. It then loads each DLL in that folder and, for every type assignable to
 * ISeedDatabase, creates an instance, runs its Seed method and adds an entry to the local seed
 * list. CleanUpSeedFolder later deletes any seed-path subfolder that no list entry points into, so
 * a folder whose seeds were never recorded is removed. Errors during installation go to the seed
 * install log through LogModuleInstall rather than reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace PriraVik.Installer.CustomActions.ImportedCode
{
    public class InstallSeed
    {
        internal static void CleanUpSeedFolder()
        {
            // Only subfolders are listed; loose files in the seed path are never candidates for
            // deletion.
            var folders = Directory.GetDirectories(Client.Infrastructure.Paths.DatabaseSEEDPath);
            List<string> list = new List<string>();

            var items = Client.Infrastructure.ModuleRepository.LocalSeedList.Load("");
            foreach (var item in items)
            {
                //keep only the seed folders that still exist
                var path = Path.GetDirectoryName(item.Path);
                // Each entry stores the path of a seed DLL, so its containing folder is the one to
                // keep; folders that no longer exist are not added.
                if (Directory.Exists(path))
                    list.Add(Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar));
            }
            foreach (var s in folders)
            {
                //just examine seed path folders (not files)
                if (!list.Contains(Path.GetFullPath(s).TrimEnd(Path.DirectorySeparatorChar)))
                {
                    // A folder that cannot be deleted is left in place without any error.
                    TryDeleteFolder(s);
                }
            }
        }

        /// <summary>
        /// Builds a probing list from the core library's direct subfolders plus the core path
        /// itself, creates a separate AppDomain that uses it, loads one assembly's bytes into that
        /// domain and then unloads the domain.
        /// </summary>
        internal static void Test(string file)
        {
            file = @"C:\ProgramData\PriraVik Client\";
            var corePath = Client.Infrastructure.Paths.CoreLibraryPath;
            string path = "";

            var folders = Directory.GetDirectories(corePath);
            foreach (var folder in folders)
            {
                if (folder != null && Directory.Exists(folder))
                {
                    path += folder + ';';
                }
            }
            
            // With subfolders A and B, path ends up as "A;B;core;", and it is used for both
            // PrivateBinPath and PrivateBinPathProbe.
            path += corePath + ';';

            var domsetup = new AppDomainSetup();
            domsetup.ApplicationBase = corePath;
            domsetup.DisallowBindingRedirects = false;
            domsetup.DisallowCodeDownload = true;
            domsetup.PrivateBinPath = path;
            domsetup.PrivateBinPathProbe = path;
            
            file = corePath + "SeedBrazilState.dll";
            AppDomain newDomain = AppDomain.CreateDomain(
                    "AD #2",
                    null,
                    domsetup);

            // Now, load various things.
            byte[] ba = File.ReadAllBytes(file);

            newDomain.Load(ba);
            AppDomain.Unload(newDomain);
        }

        private static void Ad2_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
        }


        private static Assembly Ad2_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string name = args.Name;

            return null;
        }

        /// <summary>
        /// Extracts the compressed seed file, runs the seeds it contains and records them in the local seed list.
        /// </summary>
        public void InstallCompressedFile(string fileName, Client.Infrastructure.ModuleRepository.SeedItem item, string jobID = "")
        {
            // A substitute item lets the code below read Description and SeedID, including in the
            // error messages.
            if (item == null)
                item = new Client.Infrastructure.ModuleRepository.SeedItem();
            // Spaces are removed and a timestamp is appended so that each install gets its own
            // folder name, e.g. "Brazil States" becomes "BrazilStates_" followed by the current
            // time.
            var fn = item.Description.Replace(" ", "");
            fn += "_" + DateTime.Now.ToString("MMddyyyhhmmssfffff");
            string tempFolder = Client.Infrastructure.Paths.ModulePath + "GarbageTempModule_" + DateTime.Now.ToString("MMddyyyhhmmssfffff");
            // The extraction target is a subfolder of the seed path named after fn;
            // GetFileNameWithoutExtension drops any text after the last dot in that name.
            tempFolder = Client.Infrastructure.Paths.DatabaseSEEDPath + "\\" + Path.GetFileNameWithoutExtension(fn) + "\\";

            try
            {
                ZipFile.ExtractToDirectory(fileName, tempFolder);
                
                try
                {
                    // If the archive still cannot be deleted after the short pause, it is left
                    // behind and installation goes on.
                    Thread.Sleep(200); //make sure file isn't locked.
                    File.Delete(fileName);
                }
                catch (Exception e)
                {
                }
                var classes = "";

                // Only DLLs directly in the extracted folder are examined; subfolders are not
                // searched.
                foreach (var dll in Directory.GetFiles(tempFolder, "*.dll"))
                {
                    try
                    {
                        var dllPath = dll.Replace("\\\\", "\\");
                        // LoadFrom loads the DLL into the current AppDomain, where it stays for
                        // the life of the process.
                        var asm = Assembly.LoadFrom(dllPath);
                        // If GetTypes throws, the outer catch logs it and skips only this DLL.
                        foreach (Type type in asm.GetTypes())
                        {
                            try
                            {
                                // IsAssignableFrom is also true for the interface itself and for
                                // abstract implementations; CreateInstance then throws, and that
                                // type alone is logged and skipped.
                                if (typeof(Client.Infrastructure.DataProviders.ISeedDatabase).IsAssignableFrom(type))
                                {
                                    //create the seed, run it and record it in the local seed list.
                                    Client.Infrastructure.DataProviders.ISeedDatabase seed = (Client.Infrastructure.DataProviders.ISeedDatabase)Activator.CreateInstance(type);
                                    if (seed == null)
                                        seed = (Client.Infrastructure.DataProviders.ISeedDatabase)asm.CreateInstance(type.ToString());
                                    classes += seed.TableName + ';';
                                    // Seed runs before the entry is recorded, so a seed that
                                    // throws is not added to the list, and CleanUpSeedFolder can
                                    // remove its folder unless another seed from the same folder
                                    // was recorded.
                                    seed.Seed(jobID);
                                    Client.Infrastructure.ModuleRepository.LocalSeedList.Add(new Client.Infrastructure.ModuleRepository.SeedRepositoryItem()
                                    {
                                        ClassLibrary = false,
                                        DownloadDate = DateTime.Now,
                                        ID = seed.ID,
                                        Name = seed.SeedName,
                                        Path = dll,
                                        SeedDate = seed.SeedCreateDate,
                                        Description = seed.DescriptiveText
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs per type, so one failing seed doesn't stop the rest of the
                                // types in the same DLL.
                                LogModuleInstall("Error installing: " + type?.ToString() + " id: " + item.SeedID + "\n" + ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogModuleInstall("Error installing id: " + item.SeedID + "\n" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when extraction itself fails, for example when the archive is missing or
                // unreadable.
                LogModuleInstall("Error installing id: " + item.SeedID + "\n" + ex.Message);
            }            
        }

        /// <summary>
        /// Deletes the folder together with its contents; any failure is ignored.
        /// </summary>
        private static void TryDeleteFolder(string s)
        {
            try
            {
                Directory.Delete(s, true);
            }
            catch (Exception ex)
            {
            }
        }

        private static void TryDeleteFile(string s)
        {
            try
            {
                File.Delete(s);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Rewrites the log with the new entry first and then at most 2000 of the earlier lines, so
        /// the file holds at most 2001 lines, newest first; e.g. with 2500 old lines the oldest 500
        /// are dropped.
        /// </summary>
        public static void LogModuleInstall(string s)
        {
            var now = DateTime.Now.ToString("MM.dd.yyyy hh:mm:ss");
            string[] lines = new string[0];
            
            if (File.Exists(Client.Infrastructure.Paths.SeedInstallLog))
            {
                lines = File.ReadAllLines(Client.Infrastructure.Paths.SeedInstallLog);
                // The file is deleted after it has been read; if deletion fails, the StreamWriter
                // below still replaces its content.
                TryDeleteFile(Client.Infrastructure.Paths.SeedInstallLog);
            }
            
            try
            {
                using (StreamWriter sw = new StreamWriter(Client.Infrastructure.Paths.SeedInstallLog))
                {
                    sw.WriteLine(now + ":  " + s);
                    int count = lines.Length;
                    if (count > 2000)
                        count = 2000;
                    for (int x = 0; x < count; x++)
                    {
                        sw.WriteLine(lines[x]);
                    }
                }
                // Adjusts the log's file permissions after each write; any failure while writing
                // or adjusting is ignored.
                Client.Infrastructure.FileIOSecurity.AdjustReadWriteFile(Client.Infrastructure.Paths.SeedInstallLog);
            }
            catch (Exception ex) { }
        }
    }
}
