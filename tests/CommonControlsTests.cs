/*
 * Exercises plug-in packaging and the email account wizard. PlugInHelperTests builds zip packages
 * with Chilkat and points the static ExtensionHandlerBase.PlugInFolderPath at a fresh temp folder.
 * It then checks what PlugInHelper installs, replaces, defers and removes there. EmailWizardTests
 * prepares a mail store folder, a plug-in folder, a loopback listener and environment variables,
 * and registers a test server type in static tables. It then drives the wizard's private members
 * through reflection and pumps Windows messages until its background workers finish. Each
 * constructor sets shared process state that the matching Dispose puts back, so the two must run
 * as a pair.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.torratia.common.controls;
using com.torratia.emaillistener;
using Xunit;

namespace BackEnd.Tests
{
    public class PlugInHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own root; the zips go
        /// directly in it and the plug-in folder below it.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "PlugInHelperTests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A fresh client name per test, so the client check in an installer XML only matches
        /// packages made in this test.
        /// </summary>
        readonly string client = "Client" + Guid.NewGuid().ToString("N");

        public PlugInHelperTests()
        {
            // The path is static, so every PlugInHelper call made during the test reads and writes
            // this folder until the next test instance resets it.
            ExtensionHandlerBase.PlugInFolderPath = Path.Combine(root, "PlugIns");
            Directory.CreateDirectory(ExtensionHandlerBase.PlugInFolderPath);
        }

        public void Dispose()
        {
            // Errors are swallowed so that a leftover open handle cannot turn a passed test into a
            // failed one.
            try { Directory.Delete(root, true); } catch { }
        }

        // A plug-in package: a zip holding <name>.installer.xml and the files it lists.
        string Package(string name, string clients, string fileName, string version, string target, byte[] data, string entryName = null)
        {
            // The zip gets two entries: the installer XML, named after the package, listing one
            // File with the given version and TargetDirectory, and the data stored under
            // entryName, or fileName when entryName is null; clients goes into ClientName
            // unchanged, so several clients are passed separated by semicolons.
            string path = Path.Combine(root, name + ".zip");
            var zip = new Chilkat.Zip();
            zip.NewZip(path);
            zip.AppendString(name + ".installer.xml", string.Format(
                "<Installer><SupportedClient ClientName=\"{0}\"/><Files><File Name=\"{1}\" Version=\"{2}\" TargetDirectory=\"{3}\"/></Files></Installer>",
                clients, fileName, version, target));
            // A different entryName lets a test build a package whose listed file is absent.
            zip.AppendData(entryName ?? fileName, data);
            // Asserting the write here means any later failure comes from PlugInHelper, not from
            // building the zip.
            Assert.True(zip.WriteZipAndClose());
            return path;
        }

        /// <summary>
        /// Path of a file directly in the plug-in folder; a package with target "plugin" puts its
        /// files here.
        /// </summary>
        string PlugIn(string file) { return Path.Combine(ExtensionHandlerBase.PlugInFolderPath, file); }

        [Fact]
        public void Install_CopiesFilesAndInstallerIntoPlugInFolder_AndUnInstallRemovesThem()
        {
            bool pending; string error;
            // The client is second in "Other;client", so the check accepts a client anywhere in
            // the list.
            Assert.True(PlugInHelper.InstallPlugin(Package("one", "Other;" + client, "oneaction.dll", "", "plugin", new byte[] { 1, 2, 3 }), client, out pending, out error));
            // Success is reported with an empty error string, not null.
            Assert.Equal("", error);
            Assert.False(pending);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(PlugIn("oneaction.dll")));
            // NumberOfPlugs counts installed packages: one after this install.
            Assert.Equal(1, PlugInHelper.NumberOfPlugs);

            // Uninstall is given the installer XML as copied into the plug-in folder, not the zip.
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
            // Two packages installed for the same client give a count of two.
            Assert.Equal(2, PlugInHelper.NumberOfPlugs);

            Assert.True(PlugInHelper.UnInstallAllPlugins(client, out pending, out error));
            Assert.Equal(0, PlugInHelper.NumberOfPlugs);
            // The data files and the copied installer XMLs are all gone, leaving the folder with
            // no files.
            Assert.Empty(Directory.GetFiles(ExtensionHandlerBase.PlugInFolderPath));
        }

        [Fact]
        public void Install_RefusesUnsupportedClient()
        {
            bool pending; string error;
            // "Other" alone does not name this client, so the install returns false and nothing is
            // counted.
            Assert.False(PlugInHelper.InstallPlugin(Package("one", "Other", "oneaction.dll", "", "plugin", new byte[] { 1 }), client, out pending, out error));
            Assert.Equal("Client Not Supported", error);
            Assert.Equal(0, PlugInHelper.NumberOfPlugs);
        }

        [Fact]
        public void Install_ReportsAFailureWhenAFileOrTheInstallerXmlIsMissingFromThePackage()
        {
            bool pending; string error;
            // The installer lists a file the package does not hold, so it can be unpacked nowhere.
            Assert.False(PlugInHelper.InstallPlugin(Package("one", client, "oneaction.dll", "", "plugin", new byte[] { 1 }, "other.dll"), client, out pending, out error));
            // The error names the file the installer lists, not the entry actually in the zip.
            Assert.Contains("Unable to write 'oneaction.dll'", error);
            Assert.False(File.Exists(PlugIn("oneaction.dll")));

            // A zip holding only data, with no <name>.installer.xml entry.
            string noInstaller = Path.Combine(root, "none.zip");
            var zip = new Chilkat.Zip();
            zip.NewZip(noInstaller);
            zip.AppendData("twoaction.dll", new byte[] { 2 });
            Assert.True(zip.WriteZipAndClose());
            Assert.False(PlugInHelper.InstallPlugin(noInstaller, client, out pending, out error));
            Assert.Contains("Installer XML not found", error);
        }

        [Fact]
        public void Install_ReplacesAnInstalledFileOnlyWithANewerVersion()
        {
            // The installed file is a real assembly, so it has a file version (2.9.3).
            string installed = typeof(FactAttribute).Assembly.Location;
            string name = Path.GetFileName(installed);
            bool pending; string error;

            // A file with this name already sits in the plug-in folder before either package
            // arrives.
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
            // pending reports a file left for later rather than an install failure.
            Assert.True(pending);

            File.Delete(target);
            // Replacing the blocking file with a real folder lets the deferred copy succeed.
            Directory.CreateDirectory(target);
            // Returns true with an empty error when it carried out deferred work.
            Assert.True(PlugInHelper.PerformRestartActions(client, out error));
            Assert.Equal("", error);
            Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(Path.Combine(target, "oneaction.dll")));
            // The deferred copy is cleared once done, so a second call finds nothing and returns
            // false.
            Assert.False(PlugInHelper.PerformRestartActions(client, out error));
        }
    }

    /// <summary>
    /// A mail plug-in (registered by the wizard tests) whose test mail is sent but never received.
    /// </summary>
    [PlugIn(Name = "WIZARDTEST", Type = "WIZARDTEST", ID = "WIZARDTEST-ID")]
    public class WizardTestMail : EmailExtensionBase
    {
        /// <summary>
        /// Subscribe expects the ProcessEmail that loads the plug-in as host; the cast throws for
        /// any other object.
        /// </summary>
        public override void Subscribe(object host)
        {
            ProcessEmail processEmail = (ProcessEmail)host;
            // Sending always passes and receiving always fails with a fixed message, so the
            // receive step is the one the manual test sees fail.
            processEmail.SendTestEmail += (s, a) => { a.Passed = true; };
            processEmail.ReceiveTestEmail += (s, a) => { a.Passed = false; a.EmailServerErrorMessage = "No test mail in the Inbox"; };
        }
    }

    /// <summary>
    /// The account wizard over the OUTLOOK plug-in on an Outlook stand-in store and over
    /// WizardTestMail.
    /// </summary>
    public class EmailWizardTests : IDisposable
    {
        /// <summary>
        /// Static and shared by all instances: the constructor adds it to SupportedServerTypes and
        /// maps it to this test assembly so WizardTestMail is found for it, and Dispose removes
        /// both.
        /// </summary>
        static readonly ServerType TestType = new ServerType("WIZARDTEST", "WIZARDTEST");
        readonly string dir = Path.Combine(Path.GetTempPath(), "EmailWizardTests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read at field initialisation, before the constructor overwrites OUTLOOK_STORE, so
        /// Dispose can put back the earlier value, null if it was unset.
        /// </summary>
        readonly string previousStore = Environment.GetEnvironmentVariable("OUTLOOK_STORE");
        /// <summary>
        /// Port 0 makes the system choose a free loopback port; after Start, that port goes into
        /// TORRATIA_NETWORK_TEST_HOST as "localhost:port".
        /// </summary>
        readonly TcpListener networkHost = new TcpListener(IPAddress.Loopback, 0);
        readonly EmailWizard wizard;
        readonly SynchronizationContext previousContext;

        public EmailWizardTests()
        {
            string store = Path.Combine(dir, "store");
            Directory.CreateDirectory(Path.Combine(store, "Inbox"));
            File.WriteAllText(Path.Combine(store, "accounts.txt"), "Me <me@example.com>\n");
            Environment.SetEnvironmentVariable("OUTLOOK_STORE", store);
            string plugIns = Path.Combine(dir, "PlugIns");
            Directory.CreateDirectory(plugIns);
            // The OUTLOOK mail plug-in is copied from the test output folder, so the build must
            // place it there.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "com.torratia.outlook.email.dll"), Path.Combine(plugIns, "com.torratia.outlook.email.dll"));
            // ProcessEmail is initialised with a unique name over the new plug-in folder before
            // the wizard is created.
            new ProcessEmail(false).Initialize("EmailWizardTests" + Guid.NewGuid().ToString("N"), plugIns);
            EmailServerTypes.SupportedServerTypes.Add(TestType);
            EmailServerAssemblyTypes.EmailServerAssemblies[TestType] = typeof(WizardTestMail).Assembly;
            networkHost.Start();
            Environment.SetEnvironmentVariable("TORRATIA_NETWORK_TEST_HOST", "localhost:" + ((IPEndPoint)networkHost.LocalEndpoint).Port);

            wizard = new EmailWizard();
            // Showing the form and pumping once creates its window and controls before any test
            // touches them.
            wizard.Show();
            Application.DoEvents();
            // As in Application.Run, the workers report back on this (the wizard's) thread.
            previousContext = SynchronizationContext.Current;
            // BackgroundWorker captures the current context when it starts, so its completed
            // handler is posted here and runs inside Application.DoEvents.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        public void Dispose()
        {
            // The context is restored first, then the wizard is disposed and the static
            // registrations, listener and environment variables are undone.
            SynchronizationContext.SetSynchronizationContext(previousContext);
            wizard.Dispose();
            EmailServerTypes.SupportedServerTypes.Remove(TestType);
            EmailServerAssemblyTypes.EmailServerAssemblies.Remove(TestType);
            networkHost.Stop();
            Environment.SetEnvironmentVariable("TORRATIA_NETWORK_TEST_HOST", null);
            Environment.SetEnvironmentVariable("OUTLOOK_STORE", previousStore);
            // Only IOException is ignored; any other error from the delete still fails the test.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        T Field<T>(string name)
        {
            // Reads a private instance field by name; a wrong name makes GetField return null and
            // this line throw NullReferenceException.
            return (T)typeof(EmailWizard).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard);
        }

        void Call(string method, params object[] args)
        {
            // Invokes a private instance method; an exception thrown inside it arrives wrapped in
            // TargetInvocationException.
            typeof(EmailWizard).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, args);
        }

        // Pumps the wizard's messages until the worker has run and its completed handler is done.
        void RunWorker(string worker, Action start)
        {
            bool done = false;
            // Subscribed before start so a quick completion cannot be missed; each call adds
            // another handler, but an old one only sets its own flag.
            Field<BackgroundWorker>(worker).RunWorkerCompleted += (s, e) => done = true;
            start();
            // Waits up to 60 seconds in 10 ms steps; DoEvents runs the posted completion on this
            // thread.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!done && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done, worker + " did not complete");
        }

        [Fact]
        public void Workers_ListTheOutlookAccountsAndPassTheSendReceiveTest_ChangingControlsOnlyOnTheirThread()
        {
            // Where .NET checks cross-thread calls, a control changed on a worker's thread throws.
            Thread ui = Thread.CurrentThread;
            // Each change is ORed in, so one off-thread change anywhere keeps the flag true until
            // the final check.
            bool offThread = false;
            Field<Button>("cmdOutlookTestSettings").EnabledChanged += (s, e) => offThread |= Thread.CurrentThread != ui;
            Field<TextBox>("manual_OutgoingServer").TextChanged += (s, e) => offThread |= Thread.CurrentThread != ui;

            // Next on the Basic page with Outlook ticked lists the profile's accounts.
            Call("SetCurrentTab", WizardPageType.Basic);
            Field<TextBox>("basic_txtName").Text = "Mine";
            Field<CheckBox>("basic_chkUseOutlook").Checked = true;
            // Next on the Basic page starts backgroundWorker4, which lists the store's accounts.
            RunWorker("backgroundWorker4", () => Call("ShowNextTab"));
            // Items are ComboBoxItem objects whose ItemValue holds the address taken from
            // accounts.txt.
            Assert.Equal(new[] { "me@example.com" }, Field<ComboBox>("cboOutlookAccounts").Items.Cast<ComboBoxItem>().Select(i => i.ItemValue));
            Assert.True(Field<Button>("cmdOutlookTestSettings").Enabled);
            Assert.Equal("", Field<Label>("lblOutlookTestResult").Text);
            // Back and Next again: the worker disables the test button while it lists them anew.
            Call("SetCurrentTab", WizardPageType.Basic);
            RunWorker("backgroundWorker4", () => Call("ShowNextTab"));
            Assert.True(Field<Button>("cmdOutlookTestSettings").Enabled);

            // The send/receive test of found settings fills the Manual page and keeps them.
            Field<TextBox>("basic_txtEmailAddress").Text = "me@example.com";
            // The settings are built by hand with server type OUTLOOK rather than found by the
            // wizard.
            EmailSettingsEventArgs settings = new EmailSettingsEventArgs();
            settings.EmailAddress = "me@example.com";
            settings.EmailServerType = new ServerType("OUTLOOK", "OUTLOOK");
            settings.ServerOutgoingAddress = "smtp.example.com";
            RunWorker("backgroundWorker3", () => Call("StartSendReceiveTest", settings));
            // After a passing test the Next button reads Finish.
            Assert.Equal("Finish", Field<Button>("cmdNext").Text);
            Assert.Equal("smtp.example.com", Field<TextBox>("manual_OutgoingServer").Text);
            // Same rather than Equal: the wizard keeps the very settings object that was tested.
            Assert.Same(settings, wizard.EmailSettings);
            // Neither worker changed the watched controls off the UI thread.
            Assert.False(offThread);
        }

        [Fact]
        public void ManualTest_ShowsTheRetrievalError()
        {
            Field<TextBox>("manual_txtName").Text = "Mine";
            Field<TextBox>("manual_txtEmailAddress").Text = "me@example.com";
            Field<TextBox>("manual_UserName").Text = "me";
            Field<TextBox>("manual_Password").Text = "secret";
            Field<TextBox>("manual_txtIncomingServer").Text = "localhost";
            Field<TextBox>("manual_OutgoingServer").Text = "localhost";
            // Choosing WIZARDTEST routes the test to WizardTestMail, whose receive step fails.
            ControlHelper.SelectComboBoxItem(Field<ComboBox>("manual_cboAccountType"), "WIZARDTEST");
            // Called directly with a null sender and no message pump, so the assertions below
            // expect the result to be in place when the handler returns.
            Call("OnManualTestClick", null, EventArgs.Empty);
            Assert.Equal("Failed", Field<Label>("lblTestResult").Text);
            // The message box ends with the plug-in's error text.
            Assert.EndsWith("No test mail in the Inbox", Field<RichTextBox>("richManualMessage").Text);
        }
    }

    public class CommonControlsTests
    {
        [Fact]
        public void EmailWizard_BasicPageRefusesMissingNameBadAddressAndUnequalPasswords()
        {
            using (var wizard = new EmailWizard())
            {
                // Looks up a private control by its field name.
                Func<string, Control> control = name => (Control)typeof(EmailWizard).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard);
                MethodInfo validate = typeof(EmailWizard).GetMethod("ValidatePage", BindingFlags.NonPublic | BindingFlags.Instance);
                var errors = (ErrorProvider)typeof(EmailWizard).GetField("errorProvider1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard);

                control("basic_txtName").Text = "";
                control("basic_txtEmailAddress").Text = "not an address";
                control("basic_txtPasswordFirst").Text = "one";
                control("basic_txtPasswordSecond").Text = "two";
                // Three faults at once: an empty name, a malformed address, and passwords "one"
                // and "two".
                Assert.False((bool)validate.Invoke(wizard, new object[] { WizardPageType.Basic }));
                Assert.Equal("Please enter a name for this account", errors.GetError(control("basic_txtName")));
                Assert.Equal("Please enter a valid email address", errors.GetError(control("basic_txtEmailAddress")));
                // All three errors are set by the one call, so validation checks every field
                // instead of stopping at the first fault.
                Assert.Equal("Passwords do not match", errors.GetError(control("basic_txtPasswordSecond")));

                control("basic_txtName").Text = "Mine";
                control("basic_txtEmailAddress").Text = "me@example.com";
                control("basic_txtPasswordSecond").Text = "one";
                Assert.True((bool)validate.Invoke(wizard, new object[] { WizardPageType.Basic }));
                // GetError returns an empty string once a control's error is cleared.
                Assert.Equal("", errors.GetError(control("basic_txtName")));
            }
        }
    }
}
