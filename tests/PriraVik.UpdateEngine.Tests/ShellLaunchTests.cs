using System;
using System.Collections.Generic;
using System.IO;
using PriraVik.Client.Infrastructure;
using Xunit;

namespace PriraVik.UpdateEngine.Tests
{
    public class ShellLaunchTests : SettingsFolderTest
    {
        private const string Config = "PriraVik.Desktop.Client.exe.config";

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ConfigureShellInstallsPendingShellAndSetsProbingPath(bool installerCopy)
        {
            Directory.CreateDirectory(Settings("CoreLibrary/Plugins/Deep"));
            File.WriteAllText(Settings("CoreLibrary/" + Config),
                "<configuration><runtime><assemblyBinding><probing privatePath=\"\" /></assemblyBinding></runtime></configuration>");
            // The shell runs in its own folder: this copy looks for its config there first.
            File.Copy(Settings("CoreLibrary/" + Config), Config, true);
            File.WriteAllText(Settings("CoreLibrary/Old.exe"), "old");
            Directory.CreateDirectory(Settings("Shells/New"));
            File.WriteAllText(Settings("Shells/New/New.exe"), "new");

            var status = new ShellLaunchConfiguration();
            status.CurrentShellFiles = new List<string> { Settings("CoreLibrary/Old.exe") };
            status.NewInstallShellPath = Settings("Shells/New");
            status.NewInstall = true;
            Assert.Equal(Settings("Shells/New"), status.NewInstallShellPath);

            if (installerCopy)
                new PriraVik.Installer.CustomActions.ImportedCode.ShellLaunchConfiguration().ConfigureShell();
            else
                new ShellLaunchConfiguration().ConfigureShell();
            File.Delete(Config);

            Assert.False(File.Exists(Settings("CoreLibrary/Old.exe")));
            Assert.Equal("new", File.ReadAllText(Settings("CoreLibrary/New.exe")));
            Assert.False(status.NewInstall);
            Assert.Equal("", status.NewInstallShellPath);
            Assert.EndsWith("New.exe", Assert.Single(status.CurrentShellFiles));
            var probing = File.ReadAllText(Settings("CoreLibrary/" + Config));
            Assert.Contains("Plugins", probing);
            Assert.Contains("Deep;", probing);
        }
    }
}
