/*
 * Tests ConfigureShell in both the client copy and the installer's imported copy. It installs a
 * pending shell into CoreLibrary and rewrites the probing path in the client config. The test sets
 * up an old shell file, a pending shell with a satellite subfolder, and a nested plugin folder,
 * then runs ConfigureShell and checks the files, status and config. It then forces the next
 * install to fail and checks that the shell stays pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PriraVik.Client.Infrastructure;
using Xunit;

namespace PriraVik.UpdateEngine.Tests
{
    public class ShellLaunchTests : SettingsFolderTest
    {
        /// <summary>
        /// The client config whose probing element ConfigureShell rewrites.
        /// </summary>
        private const string Config = "PriraVik.Desktop.Client.exe.config";

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ConfigureShellInstallsPendingShellAndSetsProbingPath(bool installerCopy)
        {
            // The nested folder checks that the probing list includes subfolders, not only the top
            // level.
            Directory.CreateDirectory(Settings("CoreLibrary/Plugins/Deep"));
            File.WriteAllText(Settings("CoreLibrary/" + Config),
                "<configuration><runtime><assemblyBinding><probing privatePath=\"\" /></assemblyBinding></runtime></configuration>");
            File.WriteAllText(Settings("CoreLibrary/Old.exe"), "old");
            Directory.CreateDirectory(Settings("Shells/New/de"));
            File.WriteAllText(Settings("Shells/New/New.exe"), "new");
            File.WriteAllText(Settings("Shells/New/de/New.resources.dll"), "de");

            var status = new ShellLaunchConfiguration();
            // status is a different instance from the one that runs ConfigureShell, so these
            // settings and the later asserts connect only through stored state that both instances
            // read.
            status.CurrentShellFiles = new List<string> { Settings("CoreLibrary/Old.exe") };
            status.NewInstallShellPath = Settings("Shells/New");
            status.NewInstall = true;
            Assert.Equal(Settings("Shells/New"), status.NewInstallShellPath);

            // The cast is needed because the branches are method groups of different classes, and
            // the conditional operator needs a single type.
            Action configure = installerCopy
                ? (Action)new PriraVik.Installer.CustomActions.ImportedCode.ShellLaunchConfiguration().ConfigureShell
                : new ShellLaunchConfiguration().ConfigureShell;
            configure();

            // The old file listed in CurrentShellFiles is removed, and the new files, including
            // the de subfolder, are copied into CoreLibrary.
            Assert.False(File.Exists(Settings("CoreLibrary/Old.exe")));
            Assert.Equal("new", File.ReadAllText(Settings("CoreLibrary/New.exe")));
            Assert.Equal("de", File.ReadAllText(Settings("CoreLibrary/de/New.resources.dll")));
            Assert.False(status.NewInstall);
            Assert.Equal("", status.NewInstallShellPath);
            // Two files were installed, New.exe and de/New.resources.dll, so two entries are
            // recorded.
            Assert.Equal(2, status.CurrentShellFiles.Count);
            var probing = File.ReadAllText(Settings("CoreLibrary/" + Config));
            Assert.Contains("Plugins", probing);
            // "Deep;" shows the nested folder added to the probing list with a semicolon after it.
            Assert.Contains("Deep;", probing);

            // A file that cannot be put in place stops the install, not the start, and the shell stays pending.
            Directory.CreateDirectory(Settings("Shells/Next/Tools"));
            File.WriteAllText(Settings("Shells/Next/Tools/Next.dll"), "next");
            // A plain file named Tools blocks creating the Tools folder that Next.dll must go
            // into.
            File.WriteAllText(Settings("CoreLibrary/Tools"), "a file where the shell needs a folder");
            status.NewInstallShellPath = Settings("Shells/Next");
            status.NewInstall = true;
            configure();
            // After the failed install NewInstall stays true and the path is unchanged, so a later
            // start can try again.
            Assert.True(status.NewInstall);
            Assert.Equal(Settings("Shells/Next"), status.NewInstallShellPath);
        }
    }
}
