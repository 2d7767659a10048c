using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using com.torratia.common.controls;
using com.torratia.emaillistener;
using Xunit;

namespace BackEnd.Tests
{
    public class PlugInHelperTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "PlugInHelperTests", Guid.NewGuid().ToString("N"));
        readonly string client = "Client" + Guid.NewGuid().ToString("N");

        public PlugInHelperTests()
        {
            ExtensionHandlerBase.PlugInFolderPath = Path.Combine(root, "PlugIns");
            Directory.CreateDirectory(ExtensionHandlerBase.PlugInFolderPath);
        }

        public void Dispose()
        {
            try { Directory.Delete(root, true); } catch { }
        }

        // A plug-in package: a zip holding <name>.installer.xml and the files it lists.
        string Package(string name, string clients, string fileName, string version, string target, byte[] data)
        {
            string path = Path.Combine(root, name + ".zip");
            var zip = new Chilkat.Zip();
            zip.NewZip(path);
            zip.AppendString(name + ".installer.xml", string.Format(
                "<Installer><SupportedClient ClientName=\"{0}\"/><Files><File Name=\"{1}\" Version=\"{2}\" TargetDirectory=\"{3}\"/></Files></Installer>",
                clients, fileName, version, target));
            zip.AppendData(fileName, data);
            Assert.True(zip.WriteZipAndClose());
            return path;
        }

        string PlugIn(string file) { return Path.Combine(ExtensionHandlerBase.PlugInFolderPath, file); }

        [Fact]
        public void Install_CopiesFilesAndInstallerIntoPlugInFolder_AndUnInstallRemovesThem()
        {
            bool pending; string error;
            Assert.True(PlugInHelper.InstallPlugin(Package("one", "Other;" + client, "oneaction.dll", "", "plugin", new byte[] { 1, 2, 3 }), client, out pending, out error));
            Assert.Equal("", error);
            Assert.False(pending);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(PlugIn("oneaction.dll")));
            Assert.Equal(1, PlugInHelper.NumberOfPlugs);

            Assert.True(PlugInHelper.UnInstallPlugin(PlugIn("one.installer.xml"), client, out pending, out error));
            Assert.False(File.Exists(PlugIn("oneaction.dll")));
            Assert.Equal(0, PlugInHelper.NumberOfPlugs);
        }

        [Fact]
        public void UnInstallAllPlugins_RemovesEveryPackage()
        {
            bool pending; string error;
            PlugInHelper.InstallPlugin(Package("one", client, "oneaction.dll", "", "plugin", new byte[] { 1 }), client, out pending, out error);
            PlugInHelper.InstallPlugin(Package("two", client, "twoemail.dll", "", "plugin", new byte[] { 2 }), client, out pending, out error);
            Assert.Equal(2, PlugInHelper.NumberOfPlugs);

            Assert.True(PlugInHelper.UnInstallAllPlugins(client, out pending, out error));
            Assert.Equal(0, PlugInHelper.NumberOfPlugs);
            Assert.Empty(Directory.GetFiles(ExtensionHandlerBase.PlugInFolderPath));
        }

        [Fact]
        public void Install_RefusesUnsupportedClient()
        {
            bool pending; string error;
            PlugInHelper.InstallPlugin(Package("one", "Other", "oneaction.dll", "", "plugin", new byte[] { 1 }), client, out pending, out error);
            Assert.Equal("Client Not Supported", error);
            Assert.Equal(0, PlugInHelper.NumberOfPlugs);
        }

        [Fact]
        public void Install_ReplacesAnInstalledFileOnlyWithANewerVersion()
        {
            // The installed file is a real assembly, so it has a file version (2.9.3).
            string installed = typeof(FactAttribute).Assembly.Location;
            string name = Path.GetFileName(installed);
            bool pending; string error;

            File.Copy(installed, PlugIn(name));
            PlugInHelper.InstallPlugin(Package("old", client, name, "1.0.0.0", "plugin", new byte[] { 1 }), client, out pending, out error);
            Assert.Equal(new FileInfo(installed).Length, new FileInfo(PlugIn(name)).Length);

            PlugInHelper.InstallPlugin(Package("new", client, name, "99.0.0.0", "plugin", new byte[] { 9 }), client, out pending, out error);
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(PlugIn(name)));
        }

        [Fact]
        public void Install_DefersAFileItCannotWrite_AndPerformRestartActionsCopiesItToItsTarget()
        {
            // The target folder's path is taken by a file, so the package file waits in the temp folder.
            string target = Path.Combine(root, "target");
            File.WriteAllText(target, "in the way");
            bool pending; string error;
            PlugInHelper.InstallPlugin(Package("one", client, "oneaction.dll", "", target, new byte[] { 7 }), client, out pending, out error);
            Assert.True(pending);

            File.Delete(target);
            Directory.CreateDirectory(target);
            Assert.True(PlugInHelper.PerformRestartActions(client, out error));
            Assert.Equal("", error);
            Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(Path.Combine(target, "oneaction.dll")));
            Assert.False(PlugInHelper.PerformRestartActions(client, out error));
        }
    }

    public class CommonControlsTests
    {
        [Fact]
        public void EmailWizard_BasicPageRefusesMissingNameBadAddressAndUnequalPasswords()
        {
            using (var wizard = new EmailWizard())
            {
                Func<string, Control> control = name => (Control)typeof(EmailWizard).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard);
                MethodInfo validate = typeof(EmailWizard).GetMethod("ValidatePage", BindingFlags.NonPublic | BindingFlags.Instance);
                var errors = (ErrorProvider)typeof(EmailWizard).GetField("errorProvider1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard);

                control("basic_txtName").Text = "";
                control("basic_txtEmailAddress").Text = "not an address";
                control("basic_txtPasswordFirst").Text = "one";
                control("basic_txtPasswordSecond").Text = "two";
                Assert.False((bool)validate.Invoke(wizard, new object[] { WizardPageType.Basic }));
                Assert.Equal("Please enter a name for this account", errors.GetError(control("basic_txtName")));
                Assert.Equal("Please enter a valid email address", errors.GetError(control("basic_txtEmailAddress")));
                Assert.Equal("Passwords do not match", errors.GetError(control("basic_txtPasswordSecond")));

                control("basic_txtName").Text = "Mine";
                control("basic_txtEmailAddress").Text = "me@example.com";
                control("basic_txtPasswordSecond").Text = "one";
                Assert.True((bool)validate.Invoke(wizard, new object[] { WizardPageType.Basic }));
                Assert.Equal("", errors.GetError(control("basic_txtName")));
            }
        }
    }
}
