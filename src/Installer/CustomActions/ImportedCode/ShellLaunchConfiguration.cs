/*
 * Applies a pending shell installation and keeps the shell config's assembly probing path in step
 * with the folders under the core library path. Shell state is kept in the ShellInstallStatus XML
 * file in the settings folder: every property getter loads it fresh, and every setter loads it,
 * changes one value and saves it, so no values are held in memory between calls. ConfigureShell
 * rewrites the probing path first; then, if a new shell is pending in an existing folder, it
 * deletes the files recorded for the current shell, copies the new shell into the core library
 * path and clears the pending flag and path. Problems are written to ShellLaunchInstall.log or
 * shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace PriraVik.Installer.CustomActions.ImportedCode
{
    /// <summary>
    /// Work with shells as they are installed.
    /// </summary>
    public class ShellLaunchConfiguration
    {
        /// <summary>
        /// Log deletes this file once its creation time is more than 8 hours old, so the file only
        /// holds recent entries.
        /// </summary>
        private string _shellLaunchLog = Client.Infrastructure.Paths.LoggingPath + "ShellLaunchInstall.log";

        /// <summary>
        /// Check what is saved in ShellInstallStatus.XML in the settings folder and run just
        /// the necessary steps that are listed as true
        /// </summary>
        public void ConfigureShell()
        {
            try
            {
                // Runs whatever the stored flags say; a failure here, including a config without
                // privatePath, is only shown in a message box, and configuration continues.
                AdjustProbePath();
            }
            catch (Exception ex)
            {
                var s = ""; FormatException(ex, ref s);
                MessageBox.Show(s);
            }

            var shellInstallStatus = LoadStatus();

            // The status must carry the flag, a path, and a folder that exists at that path;
            // otherwise no shell is copied.
            if (shellInstallStatus.InstallNewShell && shellInstallStatus.InstallNewShellPath != null && Directory.Exists(shellInstallStatus.InstallNewShellPath))
            {
                try
                {
                    // The files recorded for the old shell are deleted before copying, and
                    // CopyShell then records the new shell's files in their place.
                    UninstallCurrentShell();
                    CopyShell(shellInstallStatus.InstallNewShellPath);
                    // Each of these setters saves the status file on its own, and they are reached
                    // only after the copy has succeeded.
                    NewInstall = false;
                    NewInstallShellPath = "";
                }
                catch (Exception ex)
                {
                    // The new shell stays pending, so the next start installs it again.
                    var s = ""; FormatException(ex, ref s);
                    Log("Shell install error: " + s);
                }
            }

            // This second pass picks up folders the new shell may have added; unlike the first
            // call, an exception here is not caught in this method.
            if (shellInstallStatus.AdjustFileProbes)
                AdjustProbePath();
        }

        /// <summary>
        /// Sets every probing privatePath in the shell's .exe.config to all existing folders under
        /// the core library path, with SQLCompact placed first. For example, a core path C:\Core\
        /// with a single subfolder SQLCompact gives
        /// "C:\Core\SQLCompact\;C:\Core\;C:\Core\SQLCompact;".
        /// </summary>
        private void AdjustProbePath()
        {
            List<string> folders = new List<string>();
            var mainPath = Client.Infrastructure.Paths.CoreLibraryPath;
            // getFolders adds mainPath itself as well as every subfolder at any depth.
            getFolders(mainPath, ref folders);
            var path = "";
            var sqlPath = mainPath + "SQLCompact\\";
            if (Directory.Exists(sqlPath))
                path = sqlPath + ";" + path;

            foreach (var folder in folders)
            {
                if (folder != null && Directory.Exists(folder))
                {
                    path += folder + ';';
                }
            }

            var filename = "PriraVik.Desktop.Client.exe.config";
            var f = mainPath + filename;

            // When the config file doesn't exist, nothing is changed and no error is raised.
            if (File.Exists(f))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(f);
                var success = false;

                //get assembly binding section
                XmlNodeList nodes = doc.SelectNodes("configuration/runtime");
                // Walks configuration/runtime, then assemblyBinding, then probing, comparing node
                // names, and overwrites every privatePath attribute it finds.
                if (nodes.Count > 0)
                {                        
                    for (int index = 0; index < nodes.Count; index++)
                    {
                        XmlNode node = nodes.Item(index);
                        if (node.HasChildNodes)
                        {
                            XmlNodeList cNodes = node.ChildNodes;
                            for (var index2 = 0; index2 < cNodes.Count; index2++)
                            {
                                XmlNode cNode = cNodes.Item(index2);
                                if (cNode.Name == "assemblyBinding" && cNode.HasChildNodes)
                                {
                                    XmlNodeList cNodes2 = cNode.ChildNodes;
                                    for (var index3 = 0; index3 < cNodes2.Count; index3++)
                                    {
                                        if (cNodes2.Item(index3).Name == "probing")
                                        {
                                            XmlNode probingNode = cNodes2.Item(index3);
                                            XmlAttributeCollection probingNodeAttibutes = probingNode.Attributes;

                                            for (var index4 = 0; index4 < probingNodeAttibutes.Count; index4++)
                                            {
                                                XmlNode attributeNode = probingNode.Attributes.Item(index4);
                                                if (attributeNode.Name == "privatePath")
                                                {
                                                    attributeNode.Value = path;
                                                    success = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }//node has children
                    }
                }

                //missing privatePath attribute
                if (success)
                {
                    // The file is saved, and its permissions adjusted, only when at least one
                    // privatePath was set.
                    doc.Save(f);
                    Client.Infrastructure.FileIOSecurity.AdjustReadWriteFile(f);
                }
                else
                    throw new Exception(f + " does not contain the probing privatePath in the shell config file which is required.");
            }
        }

        /// <summary>
        /// Depth-first: each folder is added before its subfolders, and the Contains check skips a
        /// path string that is already in the list.
        /// </summary>
        private void getFolders(string folder, ref List<string> folders)
        {
            if (folders == null)
                folders = new List<string>();
            if (Directory.Exists(folder) )
            {
                if (!folders.Contains(folder))
                {
                    folders.Add(folder);
                }
                var dirs = Directory.GetDirectories(folder);
                foreach (var s in dirs)
                    getFolders(s, ref folders);
            }
        }

        /// <summary>
        /// Returns a freshly constructed status when the file is missing or cannot be deserialized,
        /// so callers always get an object; a load error is both logged and shown in a message box.
        /// </summary>
        private Client.Infrastructure.ShellInstallStatus LoadStatus()
        {
            Client.Infrastructure.ShellInstallStatus shellInstallStatus= new Client.Infrastructure.ShellInstallStatus();
            var f = Client.Infrastructure.Paths.SettingsPath + Client.Infrastructure.ShellInstallStatus.FileName;
            try
            {
                if (File.Exists(f))
                {
                    using (var sr = new StreamReader(f))
                    {
                        var xmlSerializer = new XmlSerializer(typeof(Client.Infrastructure.ShellInstallStatus));
                        shellInstallStatus = (Client.Infrastructure.ShellInstallStatus)xmlSerializer.Deserialize(sr);
                    }
                }
            }
            catch (Exception ex)
            {
                var s = ""; FormatException(ex, ref s);
                Log("Shell status load error: " + s);
                System.Windows.Forms.MessageBox.Show("Error loading shell launch configuration file:" + f + "\n" + s, "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return shellInstallStatus;
        }

        /// <summary>
        /// Up to 7 delete attempts are made while the file still exists, with a 200 ms pause after
        /// every attempt but the first, so the longest wait is 6 pauses, 1.2 seconds; the
        /// StreamWriter then creates or replaces the file in any case.
        /// </summary>
        private void SaveStatus(Client.Infrastructure.ShellInstallStatus s)
        {
            var f = Client.Infrastructure.Paths.SettingsPath + Client.Infrastructure.ShellInstallStatus.FileName;

            for (int x = 0; File.Exists(f) && x < 7; x++)
            {
                TryDelete(f);
                if (x > 0)
                    Thread.Sleep(200); //make sure file isn't locked
            }
            
            try
            {
                using (var sw = new StreamWriter(f))
                {
                    var xmlSerializer = new XmlSerializer(typeof(Client.Infrastructure.ShellInstallStatus));
                    xmlSerializer.Serialize(sw, s);
                }
                Client.Infrastructure.FileIOSecurity.AdjustReadWriteFile(f);

                Log("Saved Shell Install Status");
            }
            catch (Exception ex)
            {
                var message = ""; FormatException(ex, ref message);
                MessageBox.Show("Error saving shell launch configuration file:" + f + "\n" + message, "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// This setter saves even when the value is unchanged; the setters below return early and
        /// skip the file rewrite.
        /// </summary>
        public int ApplicationLauncherVersion
        {
            get
            {
                var s = LoadStatus();
                return s.ApplicationLauncherVersion;
            }
            set
            {
                var s = LoadStatus();
                s.ApplicationLauncherVersion = value;
                SaveStatus(s);
            }
        }

        public bool FirstInstall
        {
            get
            {
                var s = LoadStatus();
                return s.FirstTimeInstall;
            }
            set
            {
                var s = LoadStatus();
                if (s.FirstTimeInstall == value)
                    return;
                s.FirstTimeInstall = value;
                SaveStatus(s);
            }
        }

        public bool NewInstall
        {
            get
            {
                var s = LoadStatus();
                return s.InstallNewShell;
            }
            set
            {
                var s = LoadStatus();
                if (s.InstallNewShell == value)
                    return;
                s.InstallNewShell = value;
                SaveStatus(s);
            }
        }

        public bool UpdateProbePath
        {
            get
            {
                var s = LoadStatus();
                return s.AdjustFileProbes;
            }
            set
            {
                var s = LoadStatus();
                if (s.AdjustFileProbes == value)
                    return;
                s.AdjustFileProbes = value;
                SaveStatus(s);
            }
        }
        /// <summary>
        /// A fresh empty list is returned when none is stored; changes to a returned list are not
        /// saved unless it is assigned back to this property.
        /// </summary>
        public List<string> CurrentShellFiles
        {
            get
            {
                var s = LoadStatus();
                if (s.ShellFilesInstalled != null)
                    return s.ShellFilesInstalled;
                return new List<string>();
            }
            set
            {
                var s = LoadStatus();
                if (value == null)
                    s.ShellFilesInstalled = new List<string>();
                else
                    s.ShellFilesInstalled = value;
                SaveStatus(s);
            }
        }

        /// <summary>
        /// The getter reports a path only when ConfigureShell would act on it, and returns ""
        /// otherwise; the setter compares against the raw stored value.
        /// </summary>
        public string NewInstallShellPath
        {
            get
            {
                var s = LoadStatus();
                if (s.InstallNewShell && s.InstallNewShellPath != null && Directory.Exists(s.InstallNewShellPath))
                    return s.InstallNewShellPath;
                else
                    return "";
            }
            set
            {
                var s = LoadStatus();
                if (s.InstallNewShellPath == value)
                    return;
                s.InstallNewShellPath = value;
                SaveStatus(s);
            }
        }

        /// <summary>
        /// Copies every file under path, in all subdirectories, to the same relative place under
        /// the core library path; e.g. path "D:\New" and file "D:\New\lib\a.dll" give core path +
        /// "lib\a.dll".
        /// </summary>
        private void CopyShell(string path)
        {

            if (Directory.Exists(path))
            {
                Log("Installing new shell from: " + path);
                List<string> list = new List<string>();
                foreach (var n in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    var file = n.Substring(path.Length).TrimStart('\\', '/');
                    var target = Client.Infrastructure.Paths.CoreLibraryPath + file;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // File.Copy without overwrite throws when the target exists, so the file is
                    // deleted first; if that deletion fails, the copy throws and ConfigureShell
                    // leaves the shell pending.
                    if (File.Exists(target))
                        TryDelete(target);
                    
                    File.Copy(n, target);
                    Client.Infrastructure.FileIOSecurity.AdjustReadWriteFile(target);
                    list.Add(target);
                }

                // The list of copied targets becomes the record that UninstallCurrentShell deletes
                // on the next install.
                CurrentShellFiles = list;

                try
                {
                    // The source folder is removed once the copy is done; a failure to remove it
                    // is ignored.
                    Directory.Delete(path, true);
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// The foreach walks the list read once at its start, so resetting the stored list inside
        /// the loop doesn't end the iteration; when no files are recorded, the stored list is left
        /// as it is.
        /// </summary>
        private void UninstallCurrentShell()
        {
            foreach (var n in CurrentShellFiles)
            {
                if (File.Exists(n))
                    TryDelete(n);
                CurrentShellFiles = new List<string>();
            }
        }

        /// <summary>
        /// The message is trimmed and the timestamp is added after it; any error while logging is
        /// ignored.
        /// </summary>
        private void Log(string s)
        {
            try
            {
                if (File.Exists(_shellLaunchLog))
                {
                    if (File.GetCreationTime(_shellLaunchLog) < DateTime.Now.AddHours(-8))
                        File.Delete(_shellLaunchLog);
                }

                using (StreamWriter sw = new StreamWriter(_shellLaunchLog, true))
                {
                    s = s.Trim() + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + "   ";
                    sw.WriteLine(s);
                }

                Client.Infrastructure.FileIOSecurity.AdjustReadWriteFile(_shellLaunchLog);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Returns true when the file is absent afterwards, including when it never existed, and
        /// returns false only when File.Delete throws.
        /// </summary>
        private bool TryDelete(string file)
        {
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                    Log("Deleted: " + file);
                    return true;
                }
                catch (Exception ex)
                {
                    var s = "";
                    FormatException(ex, ref s);
                    s = "Error deleting file: " + file + s;
                    Log(s);
                    return false;
                }

            }
            else
            {
                Log("Deleted failed: " + file + " file does not exist.");
                return true;
            }
        }

        /// <summary>
        /// Appends the message of each exception in the inner chain to s, one per line; e.g. an
        /// outer "A" with an inner "B" gives "A\nB".
        /// </summary>
        private void FormatException(Exception e, ref string s)
        {            
            if (s == null)
                s = "";
            s += e.Message;
            if (e.InnerException != null)
            {
                s += "\n";
                FormatException(e.InnerException, ref s);
            }
        }
    }
}
