/*
 * Prepares the desktop shell at start-up. It rewrites the assembly probing privatePath in the
 * shell's .exe.config to list every folder under the core library, and it carries out a pending
 * shell replacement recorded in a status XML file under the settings folder. That status file is
 * the only state. Every property getter deserializes it afresh, and every setter loads it, changes
 * one field and writes it back, though four setters skip the write when the value is unchanged;
 * nothing is cached in memory. ConfigureShell runs the steps in this order: probe path, removal of
 * the files from the last shell install, copy of the new shell, clearing of the pending flags,
 * then a second probe-path pass when the status asks for it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;

namespace PriraVik.Client.Infrastructure
{
    public class ShellLaunchConfiguration
    {
        public const string SHELL_CONFIG = "PriraVik.Desktop.Client.exe.config"; 
        public const string SERVICE_CONFIG = "ToolboxService.exe.config";
        /// <summary>
        /// Built from Paths.LoggingPath when the object is constructed; Log appends to this file
        /// and deletes it once it is more than eight hours old.
        /// </summary>
        private string _shellLaunchLog = Paths.LoggingPath + "ShellLaunchInstall.log";

        public void ConfigureShell()
        {
            string e = "";
            try
            {
                AdjustProbePath(SHELL_CONFIG);
            }
            catch (Exception exc)
            {
                e = "";
                FormatException(exc, ref e);
                // A probe-path failure is only shown to the user and does not stop the shell
                // install that follows.
                MessageBox.Show(e);

            }
            ShellInstallStatus s = LoadStatus();
            if (s.InstallNewShell)
            {
                // The install runs only when the recorded folder still exists; a pending flag
                // whose folder is gone is left as it is.
                if (s.InstallNewShellPath != null && Directory.Exists(s.InstallNewShellPath))
                {
                    try
                    {
                        UninstallCurrentShell();
                        CopyShell(s.InstallNewShellPath);
                        // The flags are cleared only after both uninstall and copy succeed.
                        // NewInstall and NewInstallShellPath each reload and rewrite the status
                        // file, while the local s keeps its old values.
                        NewInstall = false;
                        NewInstallShellPath = "";
                    }
                    catch (Exception exc)
                    {
                        // The new shell stays pending, so the next start installs it again.
                        e = "";
                        FormatException(exc, ref e);
                        Log("Shell install error: " + e);
                    }
                }
            }
            // The AdjustFileProbes value used here is the one s held before the install. Running
            // this pass after CopyShell lets folders added by the new shell into the probing list.
            if (s.AdjustFileProbes)
            {
                AdjustProbePath(SHELL_CONFIG);
            }
        }
        #region application startup

        /// <summary>
        /// Rebuilds the privatePath value from the SQLCompact folder, when present, followed by
        /// each existing folder under Paths.CoreLibraryPath in depth-first order, including the
        /// root itself; each entry ends in ';'. For example, with no SQLCompact folder and one
        /// subfolder Modules under C:\App\, the value becomes "C:\App\;C:\App\Modules;", because
        /// GetDirectories returns subfolders without a trailing separator. Returns silently when
        /// the config file is absent.
        /// </summary>
        internal void AdjustProbePath(string appConfigFile)
        {
            if (!File.Exists(Paths.CoreLibraryPath + appConfigFile)) return;
            List<string> folders = new List<string>();
            getFolders(Paths.CoreLibraryPath, ref folders);
            string probingDirs = "";

            //add the sqlite folder first due to the way that the config resolves private probes, we must ordered it in this manner.
            string sqliteFolder = Paths.CoreLibraryPath + "SQLCompact\\";
            if (Directory.Exists(sqliteFolder)) probingDirs = sqliteFolder + ";" + probingDirs;

            //loop through the folders and add them to the probing directories array
            foreach (string f in folders)
            {
                if (f == null) continue;
                if (Directory.Exists(f))
                {
                    probingDirs = probingDirs + f + ";";
                }
            }
            string filePath = Paths.CoreLibraryPath + appConfigFile;
            if (File.Exists(filePath))
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(filePath);
                bool foundPPath = false;
                // Walks configuration/runtime, then assemblyBinding, then probing, and overwrites
                // each privatePath attribute it finds. Elements with other names, or without
                // children, are skipped.
                XmlNodeList xl = xDoc.SelectNodes("configuration/runtime");
                if (xl.Count > 0)
                {
                    for (int i = 0; i < xl.Count; i++)
                    {
                        XmlNode xn = xl.Item(i);
                        if (xn.HasChildNodes)
                        {
                            XmlNodeList childLine = xn.ChildNodes;
                            for (int a = 0; a < childLine.Count; a++)
                            {

                                XmlNode lineNode = childLine.Item(a);
                                if (lineNode.Name == "assemblyBinding" && lineNode.HasChildNodes)
                                {
                                    XmlNodeList childLines = lineNode.ChildNodes;
                                    for (int b = 0; b < childLines.Count; b++)
                                    {
                                        if (childLines.Item(b).Name == "probing")
                                        {
                                            XmlNode probingNode = childLines.Item(b);
                                            XmlAttributeCollection attributes = probingNode.Attributes;
                                            for (int x = 0; x < attributes.Count; x++)
                                            {
                                                XmlNode att = probingNode.Attributes.Item(x);
                                                if (att.Name == "privatePath")
                                                {
                                                    att.Value = probingDirs;
                                                    foundPPath = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The file is saved only when a privatePath was replaced. A config without one
                // raises an exception, so the missing probing element surfaces to the caller.
                if (foundPPath)
                {
                    xDoc.Save(filePath);
                    FileIOSecurity.AdjustReadWriteFile(filePath);
                }
                else
                {
                    throw new Exception(filePath + " does contian the probing directory in the app.config which is required.");
                }
            }
        }

        /// <summary>
        /// Adds folder and then, recursively, each of its subfolders, skipping paths already in the
        /// list and paths that do not exist. The ref parameter lets a null list be replaced by a
        /// new one.
        /// </summary>
        private void getFolders(string folder, ref List<string> folders)
        {
            if (folders == null) folders = new List<string>();
            if (Directory.Exists(folder))
            {
                if (!folders.Contains(folder)) folders.Add(folder);
                string[] sf = Directory.GetDirectories(folder);
                foreach (string s in sf)
                {
                    getFolders(s, ref folders);
                }
            }
            return;
        }

        #endregion application startup

        #region shell status settings for install

        /// <summary>
        /// Returns a default ShellInstallStatus when the file is absent. It does the same when the
        /// file cannot be read, after logging the error and showing it in a message box, so callers
        /// cannot tell a failed read from a missing file.
        /// </summary>
        private ShellInstallStatus LoadStatus()
        {
            ShellInstallStatus s = new ShellInstallStatus();
            string f = Paths.SettingsPath + ShellInstallStatus.FileName;
            try
            {
                if (File.Exists(f))
                {
                    using (StreamReader t = new StreamReader(f))
                    {
                        var serializer = new XmlSerializer(typeof(ShellInstallStatus));
                        s = (ShellInstallStatus)serializer.Deserialize(t);
                    }
                }
            }
            catch (Exception e)
            {
                string m = "";
                FormatException(e, ref m);

                Log("Shell status load error: " + m);
                MessageBox.Show("Error loading shell launch configuration file:" + f + "\n" + m, "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return s;
        }

        /// <summary>
        /// Deletes the old file first, with up to seven tries and a 200 ms pause from the second
        /// try on. TryDelete never throws, so a file that stays locked is left for the
        /// StreamWriter, which then fails into the catch. Write errors are shown in a message box
        /// and not rethrown, so the property setters carry on as if the value had been saved.
        /// </summary>
        private void SaveStatus(ShellInstallStatus s)
        {
            string f = Paths.SettingsPath + ShellInstallStatus.FileName;

            for (int i = 0; File.Exists(f) && i < 7; i++)
            {
                TryDelete(f);
                if (i > 0) System.Threading.Thread.Sleep(200);
            }

            try
            {
                using (StreamWriter t = new StreamWriter(f))
                {
                    var serializer = new XmlSerializer(typeof(ShellInstallStatus));
                    serializer.Serialize(t, s);
                }
                FileIOSecurity.AdjustReadWriteFile(f);
                Log("Saved Shell Install Status");
            }
            catch (Exception e)
            {
                string m = "";
                FormatException(e, ref m);
                MessageBox.Show("Error saving shell launch configuration file:" + f + "\n" + m, "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion shell status settings for install

        #region properties

        /// <summary>
        /// Applicaiton Launcher Version.  This is an internal version used to potentially identify an updated
        /// leanched application.
        /// </summary>
        public int ApplicationLauncherVersion
        {
            // Each read deserializes the status file again. The setter writes even when the value
            // is unchanged.
            get { return LoadStatus().ApplicationLauncherVersion; }
            set 
            {
                ShellInstallStatus s = LoadStatus();
                s.ApplicationLauncherVersion = value;
                SaveStatus(s);
            }
        }

        public bool FirstInstall
        {
            get { return LoadStatus().FirstTimeInstall; }
            set
            {
                ShellInstallStatus s = LoadStatus();
                // Returning early when the stored value already matches avoids a delete and
                // rewrite of the status file; NewInstall, UpdateProbePath and NewInstallShellPath
                // do the same.
                if (s.FirstTimeInstall == value) return;
                s.FirstTimeInstall = value;
                SaveStatus(s);
            }
        }

        public bool NewInstall
        {
            get { return LoadStatus().InstallNewShell; }
            set
            {
                ShellInstallStatus s = LoadStatus();
                if (s.InstallNewShell == value) return;
                s.InstallNewShell = value;
                SaveStatus(s);
            }
        }

        public bool UpdateProbePath
        {
            get { return LoadStatus().AdjustFileProbes; }
            set
            {
                ShellInstallStatus s = LoadStatus();
                if (s.AdjustFileProbes == value) return;
                s.AdjustFileProbes = value;
                SaveStatus(s);
            }
        }

        /// <summary>
        /// A null list in the file reads as an empty one, and assigning null stores an empty list,
        /// so callers always get a non-null list. The returned list is a freshly deserialized copy,
        /// so changes to it are saved only when it is assigned back.
        /// </summary>
        public List<string> CurrentShellFiles
        {
            get
            {
                ShellInstallStatus s = LoadStatus();
                if (s.ShellFilesInstalled != null) return s.ShellFilesInstalled;
                return new List<string>();
            }
            set
            {
                ShellInstallStatus s = LoadStatus();
                if (value == null) s.ShellFilesInstalled = new List<string>();
                else s.ShellFilesInstalled = value;
                SaveStatus(s);
            }
        }

        /// <summary>
        /// Returns "" unless a new shell is pending and its folder exists. The setter stores the
        /// raw value without that check.
        /// </summary>
        public string NewInstallShellPath
        {
            get
            {
                ShellInstallStatus s = LoadStatus();
                if (s.InstallNewShell && s.InstallNewShellPath != null && Directory.Exists(s.InstallNewShellPath))
                {
                    return s.InstallNewShellPath;
                }
                return "";
            }
            set
            {
                ShellInstallStatus s = LoadStatus();
                if (s.InstallNewShellPath == value) return;
                s.InstallNewShellPath = value;
                SaveStatus(s);
            }
        }

        #endregion properties

        #region Shell installation

        /// <summary>
        /// Copies each file under path into Paths.CoreLibraryPath, keeping its relative subfolder
        /// and creating folders as needed. For example, path D:\New and file D:\New\bin\a.dll give
        /// the relative name bin\a.dll, since TrimStart drops the separator left when path has no
        /// trailing one, and the target becomes CoreLibraryPath + bin\a.dll. A destination that
        /// cannot be deleted makes File.Copy throw, which ends the install before the file list is
        /// recorded.
        /// </summary>
        private void CopyShell(string path)
        {
            if (Directory.Exists(path))
            {
                Log("Installing new shell from: " + path);
                List<string> installedFiles = new List<string>();
                // copy out program files first, each subfolder into the same subfolder of the core library
                foreach (string f in Directory.GetFiles(path, "*", SearchOption.AllDirectories)) 
                {
                    string n = f.Substring(path.Length).TrimStart('\\', '/');
                    string d = Paths.CoreLibraryPath + n;
                    Directory.CreateDirectory(Path.GetDirectoryName(d));
                    if (File.Exists(d))
                    {
                        TryDelete(d);
                    }
                    File.Copy(f, d);
                    FileIOSecurity.AdjustReadWriteFile(d);
                    installedFiles.Add(d);
                }
                // The list of copied destinations is stored only after all copies succeed.
                // UninstallCurrentShell reads it on the next install to know which files to
                // remove.
                CurrentShellFiles = installedFiles;
                try
                {
                    Directory.Delete(path, true);
                }
                catch (Exception) 
                {
                    // This fails frequently, it is fine, this new shell folder will be installed but ignored.
                }
            }
        }

        /// <summary>
        /// Deletes each file recorded by the previous CopyShell. The loop runs over the list read
        /// once at its start, so resetting the stored list inside the loop does not end it early,
        /// and after one or more recorded files the stored list is empty. TryDelete only logs
        /// failures, so a file that could not be removed is still dropped from the record.
        /// </summary>
        private void UninstallCurrentShell()
        {
            // keep list of installed files and then remove those files
            foreach (string f in CurrentShellFiles)
            {

                if (File.Exists(f))
                {
                    TryDelete(f);
                }
                CurrentShellFiles = new List<string>();
            }
        }
        #endregion

        #region Log Utiltiies and Error handling

        /// <summary>
        /// Deletes the log when it was created more than eight hours ago, then appends one line:
        /// the trimmed message followed directly by a yyyy.MM.dd HH:mm:ss timestamp and three
        /// spaces. Every exception is swallowed, so logging never breaks the caller.
        /// </summary>
        private void Log(string s)
        {
            try
            {
                if (File.Exists(_shellLaunchLog))
                {
                    if (File.GetCreationTime(_shellLaunchLog) < DateTime.Now.AddHours(-8))
                    {
                        File.Delete(_shellLaunchLog);
                    }
                }
                using (StreamWriter t = new StreamWriter(_shellLaunchLog, append : true))
                {
                    s = s.Trim() + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + "   ";
                    t.WriteLine(s);
                }
                FileIOSecurity.AdjustReadWriteFile(_shellLaunchLog);
            }
            catch (Exception) 
            { 
                // nothing useful to do with error. toggling to prune log file sometimes errors stating file in use.
            }
        }

        /// <summary>
        /// Returns true when the file is gone afterwards, including when it never existed, and
        /// false when File.Delete throws. Each outcome is logged and none is thrown.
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
                    string message = "";
                    FormatException(ex, ref message);
                    message = "Error deleting file: " + file + message;
                    Log(message);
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
        /// Appends the message of e and of each inner exception to s, outermost first, separated by
        /// newlines; an exception A wrapping B wrapping C yields "A\nB\nC". A null s starts as
        /// empty.
        /// </summary>
        private void FormatException(Exception e, ref string s)
        {
            if (s == null) s = "";
            s = s + e.Message;
            if (e.InnerException != null)
            {
                s = s + "\n";
                FormatException(e.InnerException, ref s);
            }
        }

        #endregion Log Utiltiies and Error handling



    }
}
