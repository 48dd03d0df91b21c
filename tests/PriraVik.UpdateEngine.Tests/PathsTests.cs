/*
 * Tests the settings paths and install-wizard state files kept by Paths and the two
 * InstallerStatus classes, all under the per-test root from SettingsFolderTest. The first test
 * saves each wizard's status, loads it into a new object, and checks that the flags come back
 * while the file does not hold them as readable text. It also checks how the two completion flags
 * respond. The second test checks that derived paths sit under the root, that the catalog backup
 * copies the file, and that a new settings path is written as a batch file.
 */
using System.IO;
using System.Linq;
using PriraVik.Client.Infrastructure;
using Xunit;
using PelvavioStatus = PriraVik.Client.Infrastructure.Installer.PELVAVIO.InstallerStatus;
using WizardStatus = PriraVik.Client.Infrastructure.Installer.InstallerStatus;

namespace PriraVik.UpdateEngine.Tests
{
    /// <summary>
    /// Each test starts from a new, empty settings root made by the base constructor, so no state
    /// file exists yet.
    /// </summary>
    public class PathsTests : SettingsFolderTest
    {
        [Fact]
        public void WizardStateRoundTripsEncrypted()
        {
            // Both completion flags start false because the new root holds no wizard state.
            Assert.False(Paths.NewInstallComplete);
            Assert.False(Paths.NewInstallCompletePELVAVIO);

            // The status is saved from one instance and loaded into another, so the checks prove a
            // real round trip through InstallState.cfg.
            new WizardStatus { Welcome = true, EULA = true, ProductCodes = true, Updates = true, Databases = true, Accounts = true, Printers = true }.Save();
            var wizard = new WizardStatus();
            wizard.Load();
            Assert.True(wizard.Welcome && wizard.EULA && wizard.ProductCodes && wizard.Updates && wizard.Databases && wizard.Accounts && wizard.Printers);
            // The property name must not appear in the file, which shows the state was not stored
            // as plain text.
            Assert.DoesNotContain("Welcome", File.ReadAllText(Settings("NewInstallSettings/InstallState.cfg")));
            // For the ordinary wizard, saving a fully set status is enough to make
            // NewInstallComplete true.
            Assert.True(Paths.NewInstallComplete);

            new PelvavioStatus
            {
                Welcome = true, EULA = true, ProductCodes = true, Updates = true, Databases = true, Printers = true, ShippingEngine = "engine",
                AdvancedFeatures = true, MIBEVIOMigration = true, MIBEVIOMigrationExecuted = true, Configuration = true,
                CreateConNote = true, ImportPELVAVIOSettings = true, CreatePELVAVIOSenders = true
            }.Save();
            var status = new PelvavioStatus();
            status.Load();
            Assert.True(status.Welcome && status.EULA && status.ProductCodes && status.Updates && status.Databases && status.Printers
                && status.AdvancedFeatures && status.MIBEVIOMigration && status.MIBEVIOMigrationExecuted && status.Configuration
                && status.CreateConNote && status.ImportPELVAVIOSettings && status.CreatePELVAVIOSenders);
            Assert.Equal("engine", status.ShippingEngine);
            // Accounts is never set on this status, so it must still be false after loading.
            Assert.False(status.Accounts);
            Assert.DoesNotContain("engine", File.ReadAllText(Settings("NewInstallSettings/PELVAVIOInstallState.cfg")));
            // Saving a complete status does not set this flag; only writing
            // Paths.WizardInstallComplete into the config file does, as the next two lines show.
            Assert.False(Paths.NewInstallCompletePELVAVIO);
            File.WriteAllText(Paths.NewInstallConfigFilePELVAVIO, Paths.WizardInstallComplete);
            Assert.True(Paths.NewInstallCompletePELVAVIO);

            // Load must not throw on a file it cannot read back; the new status keeps its
            // defaults, so Accounts stays false.
            File.WriteAllText(Settings("NewInstallSettings/InstallState.cfg"), "damaged");
            wizard = new WizardStatus();
            wizard.Load();
            Assert.False(wizard.Accounts);
        }

        [Fact]
        public void PathsFollowSettingsPathConfig()
        {
            // Root is the path the base class wrote to SettingsPath.cfg, so ApplicationDataPath
            // must equal it exactly.
            Assert.Equal(Root, Paths.ApplicationDataPath);
            Assert.StartsWith(Root, Paths.ModulePath);
            // The store path is formed by plain concatenation, so SettingsPath must end with a
            // separator.
            Assert.Equal(Paths.SettingsPath + "TransactionStoreSettings.XML", Paths.TransactionStorePath);
            Assert.True(Directory.Exists(Settings("Modules")));

            File.WriteAllText(Paths.ModuleCatalogPath, "<catalog />");
            Paths.ModuleCatalogBackup();
            Assert.Equal("<catalog />", File.ReadAllText(Directory.GetFiles(Settings("ModuleCatalogBackups")).Single()));

            var launcher = Path.Combine(Root, "launcher") + "/";
            // Batch files from earlier runs may already be in the temp folder, so the files seen
            // before the call are subtracted to find this call's file.
            var before = Directory.GetFiles(Path.GetTempPath(), "toolboxPath_*.bat");
            // The path contains a space and a percent sign to test quoting and escaping.
            Paths.WriteNewSettingsPath("/data/new 100% settings", launcher);
            var batch = Directory.GetFiles(Path.GetTempPath(), "toolboxPath_*.bat").Except(before).Single();
            var text = File.ReadAllText(batch);
            File.Delete(batch);
            Assert.Contains("mkdir \"" + launcher + "\"", text);
            // In a batch file a single % starts a variable, so "100%" must be written as "100%%"
            // for echo to print it literally.
            Assert.Contains("@echo /data/new 100%% settings > \"" + launcher + "SettingsPath.cfg\"", text);
        }
    }
}
