/*
 * Tests the mail listener service and its ProcessEmail host against plug-in assemblies that are
 * compiled at run time into a per-test temp folder. The constructor makes that folder with a
 * PlugIns subfolder and points the static ExtensionHandlerBase.PlugInFolderPath at it, so every
 * host created afterwards loads from there. Dispose clears the environment variables the tests set
 * and deletes the folder. CompileMailPlugIn fills a source template by text replacement, and
 * UniqueType gives each plug-in a fresh server type so that static registries such as
 * EmailServerTypes.SupportedServerTypes see no clashes between tests. Private and Call reach the
 * service's non-public fields and lifecycle methods through reflection.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using com.torratia.emaillibrary;
using com.torratia.emaillistener;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so each test gets its
    /// own folder and environment.
    /// </summary>
    public class EmailListenerTests : IDisposable
    {
        /// <summary>
        /// The "N" Guid format gives 32 hex digits without hyphens, so every instance gets a
        /// separate folder under the shared EmailListenerTests temp folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "EmailListenerTests", Guid.NewGuid().ToString("N"));
        readonly string _plugIns;

        public EmailListenerTests()
        {
            _plugIns = Path.Combine(_dir, "PlugIns");
            Directory.CreateDirectory(_plugIns);
            // This is a static setting, so it must be set before any host or service is created in
            // a test; the value is that of the instance constructed last.
            ExtensionHandlerBase.PlugInFolderPath = _plugIns;
        }

        public void Dispose()
        {
            // Setting a variable to null removes it from the process environment, so later tests
            // do not inherit the network host, update list or event log redirection.
            Environment.SetEnvironmentVariable("TORRATIA_NETWORK_TEST_HOST", null);
            Environment.SetEnvironmentVariable("TORRATIA_UPDATE_LIST", null);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            // Only IOException is ignored here; any other exception from the recursive delete
            // still surfaces from Dispose.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Compiles a mail plug-in for server type "type" (class and [PlugIn] named after it) that
        /// answers tests, takes saved mails and returns one "Your invoice" message with an
        /// attachment; "close" is the body of its connection-close handler.
        /// </summary>
        static string CompileMailPlugIn(string folder, string fileName, string type, string version = "1.0.0.0", string close = "")
        {
            // TYPE is replaced first, then VERSION, then CLOSE, so a close body that contains the
            // text TYPE keeps it as written. For a type such as "T1A2B3C4D" the class becomes
            // T1A2B3C4DMail and the plug-in ID becomes "T1A2B3C4D-ID", which is the ID the update
            // list test uses. The single message has the subject "Your invoice" and the two-byte
            // attachment {65, 66}, which the filter and save tests check.
            Compile(folder, fileName, @"using System.Collections.Generic; using com.torratia.emaillistener; using com.torratia.emaillibrary;
[assembly: System.Reflection.AssemblyVersion(""VERSION"")]
[PlugIn(Name = ""TYPE"", Type = ""TYPE"", ID = ""TYPE-ID"")]
public class TYPEMail : EmailExtensionBase {
  public override void Subscribe(object host) {
    ProcessEmail pe = (ProcessEmail)host;
    pe.SendTestEmail += (s, a) => { a.Passed = true; a.EmailServerErrorMessage = ""sent by TYPE""; };
    pe.ReceiveTestEmail += (s, a) => { a.Passed = true; a.EmailServerErrorMessage = ""received by TYPE""; };
    pe.SendSavedEmails += (s, saved) => { foreach (SavedEmail m in saved) m.SendState = SavedEmail.SendStateType.Success; };
    pe.GetEmails += GetMail;
    pe.CloseCurrentConnection += (s, a) => { CLOSE };
  }
  List<TorraTiaMailMessage> GetMail(object s, EmailReadStatusType status, out string err) {
    err = """";
    TorraTiaMailMessage m = new TorraTiaMailMessage();
    m.Subject = ""Your invoice"";
    m.AddDataAttachment(""invoice.txt"", new byte[] { 65, 66 });
    m.EmailFullyRetrieved = true;
    return new List<TorraTiaMailMessage> { m };
  }
}".Replace("TYPE", type).Replace("VERSION", version).Replace("CLOSE", close));
            // The type string is returned because callers use it as the server type, the plug-in
            // name and the extension name alike.
            return type;
        }

        static void Compile(string folder, string fileName, string source)
        {
            // The compiler writes into the parent of the target folder under a random name, so the
            // target folder receives the assembly only through the File.Copy below, under the file
            // name the caller chose.
            string output = Path.Combine(Path.GetDirectoryName(folder), Guid.NewGuid().ToString("N") + ".dll");
            // The listener, mail library and Chilkat assemblies are referenced by their loaded
            // locations, so the plug-in binds to the same builds the test process uses.
            CompilerParameters parameters = new CompilerParameters(new[] { "System.dll", "System.Windows.Forms.dll", typeof(ProcessEmail).Assembly.Location, typeof(TorraTiaMailMessage).Assembly.Location, typeof(Chilkat.Email).Assembly.Location }, output);
            CompilerResults results = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(parameters, source);
            // On failure the assertion message joins all compiler errors, which shows where the
            // template source went wrong.
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
            File.Copy(output, Path.Combine(folder, fileName));
        }

        static string UniqueType()
        {
            // An example result is "T3F9A0C12": "T" plus the first 8 hex digits in upper case. The
            // leading letter keeps the value a valid C# identifier when the templates use it as a
            // class name.
            return "T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        }

        static ProcessEmail Initialized()
        {
            // Only Initialize loads plug-ins in these tests. Tests that need no plug-in use a host
            // that is only constructed.
            ProcessEmail processEmail = new ProcessEmail(false);
            processEmail.Initialize("EmailListenerTests");
            return processEmail;
        }

        static Persist.EmailAccountsRow AddAccount(Persist persist, string serverType)
        {
            // The row is typed, so it must come from NewRow. Its ID is set by the table once the
            // row is added, and tests pass that ID to CheckEmail.
            Persist.EmailAccountsRow account = (Persist.EmailAccountsRow)persist.EmailAccounts.NewRow();
            account.EmailAddress = "me@example.com";
            account.EmailServerType = serverType;
            account.EmailReadStatus = "UnRead";
            persist.EmailAccounts.Rows.Add(account);
            return account;
        }

        static T Private<T>(object target, string name)
        {
            // GetField with Instance | NonPublic finds only fields declared on the runtime type
            // itself. A wrong name makes GetField return null, and the GetValue call then throws.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        static void Call(object target, string method, params object[] args)
        {
            // The method is looked up by name alone, so an overloaded name throws
            // AmbiguousMatchException. This is why Timer_Tick is resolved below with explicit
            // parameter types.
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        [Fact]
        public void Service_LoadsItsAccountsAndLogsStart_AndPollsUntilPausedOrStopped()
        {
            string eventLog = Path.Combine(_dir, "events");
            // The "local:" prefix makes Mono's EventLog write entries as files under the given
            // folder; those files are read back further down.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventLog);
            string dataFile = Path.Combine(_dir, "ManagerData.xml");
            // One EmailAccounts row of type POP, so the start-up log should count exactly one
            // account.
            File.WriteAllText(dataFile, "<Persist><EmailAccounts><ID>0</ID><EmailAddress>me@example.com</EmailAddress><EmailServerType>POP</EmailServerType><EmailReadStatus>UnRead</EmailReadStatus></EmailAccounts></Persist>");
            // The service reads its accounts from this static data set, so it must be set before
            // the service is constructed.
            Program.ManagerDataSet = Program.LoadManagerDataSet(dataFile);

            emailService service = new emailService();
            // The timer is fetched once before OnStart. The assertions below then watch the same
            // timer object being enabled and disabled.
            System.Timers.Timer poll = Private<System.Timers.Timer>(service, "CheckEmailLockTimer");
            // OnStart takes the service's start arguments, so an empty string array is passed as
            // the single argument.
            Call(service, "OnStart", new object[] { new string[0] });
            Assert.True(poll.Enabled);
            Call(service, "OnPause");
            Assert.False(poll.Enabled);
            Call(service, "OnContinue");
            Assert.True(poll.Enabled);
            Call(service, "OnStop");
            Assert.False(poll.Enabled);

            // Entries may be spread over several .log files in subfolders, so all of them are
            // joined before searching.
            string entries = string.Join("\n", Directory.GetFiles(eventLog, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
            Assert.Contains("Starting EmailListener", entries);
            Assert.Contains("Email Accounts:1", entries);
            Assert.Contains("Stopping emaillistener", entries);

            // Without a data file the service starts with no accounts and does not poll.
            Program.ManagerDataSet = Program.LoadManagerDataSet(Path.Combine(_dir, "missing.xml"));
            // A new service is built so that it picks up the empty data set loaded just above.
            service = new emailService();
            Call(service, "OnStart", new object[] { new string[0] });
            Assert.False(Private<System.Timers.Timer>(service, "CheckEmailLockTimer").Enabled);
        }

        [Fact]
        public void Service_ChecksMailAgainOnTheNextTick_AfterACheckThatThrew()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(_dir, "events"));
            // The close handler of this plug-in throws IOException, so every mail check ends with
            // an exception from the plug-in.
            string type = CompileMailPlugIn(_plugIns, "lostemail.dll", UniqueType(), close: "throw new System.IO.IOException(\"Connection reset by server\");");
            string dataFile = Path.Combine(_dir, "ManagerData.xml");
            // The account's server type is the compiled plug-in's type, so the service's check
            // goes through that plug-in.
            File.WriteAllText(dataFile, "<Persist><EmailAccounts><ID>0</ID><EmailAddress>me@example.com</EmailAddress><EmailServerType>" + type + "</EmailServerType><EmailReadStatus>UnRead</EmailReadStatus></EmailAccounts></Persist>");
            Program.ManagerDataSet = Program.LoadManagerDataSet(dataFile);

            emailService service = new emailService();
            int checks = 0;
            // Only the Started status is counted, so each tick that begins a check adds exactly
            // one.
            Private<ProcessEmail>(service, "CommonProcessEmail").CheckingEmailStatus += (s, a) => { if (a.EmailStatus == EmailCheckingStatusType.Started) checks++; };
            // The exact parameter types pick the (object, ElapsedEventArgs) overload. Null sender
            // and arguments are passed because the test raises the tick by hand rather than
            // through the timer.
            MethodInfo tick = typeof(emailService).GetMethod("Timer_Tick", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(object), typeof(System.Timers.ElapsedEventArgs) }, null);
            tick.Invoke(service, new object[] { null, null });
            tick.Invoke(service, new object[] { null, null });
            // Two started checks show that the exception thrown during the first check did not
            // stop the second tick from checking again.
            Assert.Equal(2, checks);
        }

        [Fact]
        public void Service_LoadsPlugInsFromThePlugInFolder_AtStartAndWhenDroppedIn()
        {
            string first = CompileMailPlugIn(_plugIns, "firstemail.dll", UniqueType());
            string security = CompileMailPlugIn(_plugIns, "firstsecurity.dll", UniqueType());
            string attachment = UniqueType();
            // The attachment plug-in calls Initialize with its own name in its constructor and
            // hooks AttachmentHandling, which is what HasAttachmentHandler reports below.
            Compile(_plugIns, "firstattachment.dll", @"using com.torratia.emaillistener;
[PlugIn(Name = ""NAME"")]
public class NAME : AttachmentExtensionBase {
  public NAME() { Initialize(""NAME""); }
  public override void Subscribe(object host) { ((ProcessEmail)host).AttachmentHandling += (s, a) => { }; }
}".Replace("NAME", attachment));
            // No Initialize call is made here: constructing the service alone loads the plug-ins
            // already in the folder.
            emailService service = new emailService();
            ProcessEmail processEmail = Private<ProcessEmail>(service, "CommonProcessEmail");
            Assert.True(processEmail.ExtensionNameFound(attachment));
            Assert.True(processEmail.HasAttachmentHandler);
            Assert.True(processEmail.ExtensionNameFound(security));

            // Each loaded entry records the plug-in name, the assembly's file name as copied and
            // the version from its AssemblyVersion attribute.
            Assert.Contains(processEmail.ExtensionsLoaded, p => p.Name == first && p.Assembly == "firstemail.dll" && p.Version == "1.0.0.0");
            // A loaded mail plug-in registers ServerType(type, type) in the static
            // SupportedServerTypes list.
            Assert.Contains(new ServerType(first, first), EmailServerTypes.SupportedServerTypes);
            // The lookup is given a lower-cased ID and an empty second value and still succeeds,
            // so PlugInInstalled matches the ID without regard to case.
            Assert.True(EmailDirector.PlugInInstalled(new ServerType(first.ToLowerInvariant(), "")));

            string later = CompileMailPlugIn(_plugIns, "lateremail.dll", UniqueType());
            // The loop waits up to 300 × 100 ms = 30 seconds for the folder watcher to load the
            // file dropped into the running service's folder.
            for (int i = 0; i < 300 && !processEmail.ExtensionNameFound(later); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(processEmail.ExtensionNameFound(later));
            // A file that does not fit a handler's mask is not loaded.
            string ignored = CompileMailPlugIn(_plugIns, "ignored.dll", UniqueType());
            // A fresh host scans the folder from scratch, so the result does not depend on whether
            // the watcher has seen the file yet.
            Assert.False(Initialized().ExtensionNameFound(ignored));
        }

        [Fact]
        public void ActionPlugIn_CopiedIntoTheFolderOfARunningHost_IsSubscribedOnce()
        {
            // The host is initialized before the file exists, so only the folder watcher can load
            // this plug-in.
            ProcessEmail processEmail = Initialized();
            string name = UniqueType();
            // The copy raises Created and Changed at once, on two threads.
            Compile(_plugIns, "printaction.dll", @"using System.Collections.Generic; using com.torratia.emaillistener;
[PlugIn(Name = ""NAME"")]
public class NAME : ActionExtensionBase {
  public override bool Subscribe(object host, ref string message) { return true; }
  public override List<string> SupportedMIMETypes() { return new List<string>(); }
}".Replace("NAME", name));
            // The loop waits up to 30 seconds for the first load to appear.
            for (int i = 0; i < 300 && !processEmail.ExtensionNameFound(name); i++)
            {
                Thread.Sleep(100);
            }
            // The extra two seconds give a second, later file event time to be handled before the
            // entries are counted.
            Thread.Sleep(2000);
            // Single fails on zero or on more than one entry, so a second subscription of the same
            // plug-in would fail the test.
            Assert.Single(processEmail.ExtensionsLoaded, p => p.Name == name);
        }

        [Fact]
        public void PlugIns_CarryingOtherAttributesOrASubscribeOverload_AreEachLoaded()
        {
            // names[0] to names[2] go into one action assembly, names[3] into a mail assembly and
            // names[4] into an attachment assembly.
            string[] names = { UniqueType(), UniqueType(), UniqueType(), UniqueType(), UniqueType() };
            // Every class carries a Description attribute next to PlugIn. NAME0 refuses by
            // returning false and setting the message, and NAME2 is a properties window with a
            // second Subscribe(object[]) overload beside Subscribe(object). NAME0 is replaced
            // before NAME1 and NAME2, each on its own, so every class gets a distinct name.
            Compile(_plugIns, "extraaction.dll", @"using System.Collections.Generic; using System.ComponentModel; using com.torratia.emaillistener;
[PlugIn(Name = ""NAME0""), Description(""refuses"")]
public class NAME0 : ActionExtensionBase {
  public override bool Subscribe(object host, ref string message) { message = ""not now""; return false; }
  public override List<string> SupportedMIMETypes() { return new List<string>(); }
}
[PlugIn(Name = ""NAME1""), Description(""prints"")]
public class NAME1 : ActionExtensionBase {
  public override bool Subscribe(object host, ref string message) { return true; }
  public override List<string> SupportedMIMETypes() { return new List<string>(); }
}
[PlugIn(Name = ""NAME2""), Description(""settings"")]
public class NAME2 : PropertiesWindowBase {
  public bool Subscribe(object host) { ((ProcessEmail)host).PropertiesWindows.Add(this); return true; }
  public bool Subscribe(object[] hosts) { return false; }
}".Replace("NAME0", names[0]).Replace("NAME1", names[1]).Replace("NAME2", names[2]));
            Compile(_plugIns, "extraemail.dll", @"using System.ComponentModel; using com.torratia.emaillistener;
[PlugIn(Name = ""NAME"", Type = ""NAME""), Description(""mail"")]
public class NAME : EmailExtensionBase {
  public override void Subscribe(object host) { }
  public void Subscribe(object[] hosts) { }
}".Replace("NAME", names[3]));
            Compile(_plugIns, "extraattachment.dll", @"using System.ComponentModel; using com.torratia.emaillistener;
[PlugIn(Name = ""NAME""), Description(""encrypts"")]
public class NAME : AttachmentExtensionBase {
  public NAME() { Initialize(""NAME""); }
  public override void Subscribe(object host) { ((ProcessEmail)host).AttachmentHandling += (s, a) => { }; }
  public void Subscribe(object[] hosts) { }
}".Replace("NAME", names[4]));
            string security = CompileMailPlugIn(_plugIns, "extrasecurity.dll", UniqueType());

            // The handler is attached between construction and Initialize, so refusals raised
            // while the plug-ins load are recorded.
            ProcessEmail processEmail = new ProcessEmail(false);
            List<PlugInAttribute> refused = new List<PlugInAttribute>();
            processEmail.ExtensionLoaded += (s, p) => { if (p.PlugInRequirements == PluginRequirementsType.Failed) refused.Add(p); };
            processEmail.Initialize("EmailListenerTests");
            // The message the plug-in set through its ref parameter comes back as
            // SubscribeReturnMessage on the failed entry.
            Assert.Equal("not now", refused.Single(p => p.Name == names[0]).SubscribeReturnMessage);
            Assert.Contains(processEmail.ExtensionsLoaded, p => p.Name == names[1] && p.PlugInRequirements == PluginRequirementsType.Succeeded);
            // The only properties window is NAME2's own instance, which its Subscribe(object)
            // added, so the overload taking object[] did not stop it from loading.
            Assert.Equal(names[2], processEmail.PropertiesWindows.Single().GetType().Name);
            Assert.True(processEmail.ExtensionNameFound(names[2]));
            Assert.Contains(new ServerType(names[3], names[3]), EmailServerTypes.SupportedServerTypes);
            Assert.True(processEmail.ExtensionNameFound(names[3]));
            Assert.True(processEmail.HasAttachmentHandler);
            Assert.True(processEmail.ExtensionNameFound(names[4]));
            Assert.True(processEmail.ExtensionNameFound(security));
        }

        [Fact]
        public void OutgoingQueue_SavesLoadsSendsAndDeletesAMessage()
        {
            string type = CompileMailPlugIn(_plugIns, "queueemail.dll", UniqueType());
            ProcessEmail processEmail = Initialized();
            // This attaches the compiled plug-in's handlers to the host, including the
            // SendSavedEmails handler that marks every saved mail as Success.
            Assert.True(EmailDirector.Subscribe(new ServerType(type, type), processEmail, false));

            TorraTiaMailMessage message = new TorraTiaMailMessage("me@example.com", "you@example.com", "Queued", "text", "<p>html</p>");
            message.AddDataAttachment("report.pdf", new byte[] { 1, 2, 3 });
            string error;
            // The server, port 465, SSL flag, user name and password are saved with the message so
            // that a later send can use them.
            processEmail.SaveEmailToDisk("me@example.com", "smtp.example.com", 465, true, "me", "secret", message, _dir, out error);
            Assert.Equal("", error);
            string info = File.ReadAllText(Directory.GetFiles(_dir, "*.info").Single());
            // The .info file must not hold the password as plain text, yet LoadEmailsFromDisk
            // returns it below, so the password is stored in a form that loading reverses.
            Assert.DoesNotContain("secret", info);

            SavedEmail saved = processEmail.LoadEmailsFromDisk(_dir).Single();
            Assert.Equal("secret", saved.Password);
            Assert.Equal("smtp.example.com", saved.ServerAddress);
            Assert.Equal(465, saved.ServerPort);
            Assert.True(saved.UseSSL);
            Assert.Equal("Queued", saved.EmailMessage.Subject);
            // The attachment is written to its own file on save, and its path is returned with the
            // loaded message. The byte check below reads that file.
            AttachmentFilePathObject attachment = saved.EmailMessage.AttachmentFilePathList.Single();
            Assert.Equal("report.pdf", attachment.FileName);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(attachment.FilePath));

            SavedEmail[] handedOn = null;
            // This handler is added after the plug-in's handler on the same event, so it receives
            // the array the plug-in has already marked.
            processEmail.SendSavedEmails += (s, emails) => handedOn = emails;
            Assert.True(processEmail.SendEmailsFromDisk(_dir, out error));
            Assert.Equal(SavedEmail.SendStateType.Success, handedOn.Single().SendState);

            Assert.True(processEmail.DeleteEmailFromDisk(saved, out error));
            // After the delete, loading the folder returns an empty array.
            Assert.Empty(processEmail.LoadEmailsFromDisk(_dir));
        }

        [Fact]
        public void CheckEmail_SavesTheAttachmentsOfAMatchingMessage_ThroughTheAccountsPlugIn()
        {
            string type = CompileMailPlugIn(_plugIns, "checkemail.dll", UniqueType());
            ProcessEmail processEmail = Initialized();
            Persist persist = new Persist();
            Persist.EmailAccountsRow account = AddAccount(persist, type);
            string saveFolder = Path.Combine(_dir, "saved");
            // Null in the first column leaves the key to the table. The remaining values are the
            // account ID, the filter name "Invoices", true, 0 and 0.
            Persist.FiltersRow filter = (Persist.FiltersRow)persist.Filters.Rows.Add(null, account.ID, "Invoices", true, 0, 0);
            // The plug-in's subject "Your invoice" contains "invoice", so its single message
            // matches this filter.
            persist.FilterMatchChoices.Rows.Add(null, filter.ID, (int)FilterListEnum.Subject, (int)ComparisonEnum.contains, "invoice");
            // The Save action has no action target, and its parameter is the folder the attachment
            // is written to.
            persist.ActionMatchChoices.Rows.Add(null, filter.ID, (int)ActionValues.ActionListEnum.Save, FilterValues.NoActionTargetID, saveFolder);

            int read;
            string error;
            // The error text is the assertion message, so a failed check shows why it failed.
            Assert.True(processEmail.CheckEmail(ref persist, account.ID, false, false, out read, out error), error);
            Assert.Equal(1, read);
            // The bytes 65 and 66 are exactly the attachment the compiled plug-in returns.
            Assert.Equal(new byte[] { 65, 66 }, File.ReadAllBytes(Path.Combine(saveFolder, "invoice.txt")));

            // A second check saves beside the first file instead of overwriting it.
            Assert.True(processEmail.CheckEmail(ref persist, account.ID, false, false, out read, out error), error);
            // The second save of "invoice.txt" gets the suffix "_1" before the extension.
            Assert.True(File.Exists(Path.Combine(saveFolder, "invoice_1.txt")));
        }

        [Fact]
        public void CheckEmail_FailsWhenNoPlugInServesTheAccountsServerType()
        {
            ProcessEmail processEmail = Initialized();
            Persist persist = new Persist();
            Persist.EmailAccountsRow account = AddAccount(persist, "NOSUCHTYPE");
            int read;
            string error;
            Assert.False(processEmail.CheckEmail(ref persist, account.ID, false, false, out read, out error));
            // No plug-in serves "NOSUCHTYPE", so CheckEmail returns false and names the type in
            // the error.
            Assert.Equal("Could not load plug-in for NOSUCHTYPE", error);

            // An account the data does not hold leaves no mail handler and no connection to close.
            Assert.False(processEmail.CheckEmail(ref persist, account.ID + 1, false, false, out read, out error));
            Assert.Equal("No Email Handler Found", error);
        }

        [Fact]
        public void Settings_ValidateAddressesAndFilters()
        {
            Assert.True(ProcessEmail.IsValidEmailAddress("first.last@mail.example.org"));
            // A domain without a dot is rejected, and a null address returns false without an
            // exception.
            Assert.False(ProcessEmail.IsValidEmailAddress("someone@example"));
            Assert.False(ProcessEmail.IsValidEmailAddress(null));

            ProcessEmail processEmail = new ProcessEmail(false);
            Persist persist = new Persist();
            Persist.EmailAccountsRow account = AddAccount(persist, "POP");
            Hashtable problems;
            // An account with no filters is invalid, and the reason is stored under the key "No
            // Filters".
            Assert.False(processEmail.ValidFilters(persist, account.ID, out problems));
            Assert.True(problems.ContainsKey("No Filters"));

            Persist.FiltersRow filter = (Persist.FiltersRow)persist.Filters.Rows.Add(null, account.ID, "Print PDFs", true, 0, 0);
            // The host here is not initialized, so no print extension exists for the
            // "application/pdf" target.
            persist.ActionMatchChoices.Rows.Add(null, filter.ID, (int)ActionValues.ActionListEnum.Print, "application/pdf", "");
            Assert.False(processEmail.ValidFilters(persist, account.ID, out problems));
            // The problem is keyed by the filter's name.
            Assert.Equal("There is no Print Extension installed to support application/pdf.", problems["Print PDFs"]);

            persist.ActionMatchChoices.Clear();
            persist.ActionMatchChoices.Rows.Add(null, filter.ID, (int)ActionValues.ActionListEnum.Print, FilterValues.NoActionTargetID, "");
            // Once the only action names NoActionTargetID as its target, no extension is required
            // and the filters pass.
            Assert.True(processEmail.ValidFilters(persist, account.ID, out problems));
        }

        [Fact]
        public void Settings_TestNetworkConnectsToTheConfiguredHost()
        {
            ProcessEmail processEmail = new ProcessEmail(false);
            // Port 0 lets the system choose a free port; the actual port is then read from the
            // listener's endpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The host and port given in this variable are what the network test connects to.
            Environment.SetEnvironmentVariable("TORRATIA_NETWORK_TEST_HOST", "localhost:" + port);
            TestNetworkEventArgs result = new TestNetworkEventArgs();
            // The result is read right after the call, so the test relies on TestNetworkAsync
            // filling it in before it returns.
            processEmail.TestNetworkAsync(result);
            Assert.True(result.Passed);

            listener.Stop();
            result = new TestNetworkEventArgs();
            processEmail.TestNetworkAsync(result);
            // Once the listener is stopped, the connection is refused and the test reports
            // failure.
            Assert.False(result.Passed);
        }

        [Fact]
        public void Settings_SearchFindsTheProvidersOfTheAddressDomain()
        {
            ProcessEmail processEmail = new ProcessEmail(false);
            // The domain is written in mixed case and is still found, so the search ignores case.
            EmailSettingsEventArgs settings = new EmailSettingsEventArgs { EmailAddress = "someone@GMAIL.com" };
            processEmail.SearchEmailSettingsAsync(settings);
            Assert.True(settings.Found);
            // The domain has two provider options. The chosen settings are IMAP incoming on port
            // 993.
            Assert.Equal(2, settings.EmailSettingOptions.Rows.Count);
            Assert.Equal("imap.gmail.com", settings.ServerIncomingAddress);
            Assert.Equal(993, settings.ServerIncomingPort);
            Assert.Equal("IMAP", settings.EmailServerType.ServerID);

            settings = new EmailSettingsEventArgs { EmailAddress = "someone@unknown.example" };
            processEmail.SearchEmailSettingsAsync(settings);
            Assert.False(settings.Found);
            // An unknown domain leaves Found false and no option rows.
            Assert.Equal(0, settings.EmailSettingOptions.Rows.Count);
        }

        [Fact]
        public void Settings_TestMailsReachThePlugInOfTheTestedServerType()
        {
            string first = CompileMailPlugIn(_plugIns, "aemail.dll", UniqueType());
            string second = CompileMailPlugIn(_plugIns, "bemail.dll", UniqueType());
            ProcessEmail processEmail = Initialized();

            TestEmailEventArgs test = new TestEmailEventArgs();
            // Two plug-ins are loaded, and the second is named explicitly, so the event must reach
            // that plug-in rather than the first.
            test.Emailsettings.EmailServerType = new ServerType(second, second);
            processEmail.SendTestEmailAsync(test);
            Assert.True(test.Passed);
            Assert.Equal("sent by " + second, test.EmailServerErrorMessage);
            processEmail.ReceiveTestEmailAsync(test);
            // The same arguments object is reused, so the receive handler overwrites the send
            // message.
            Assert.Equal("received by " + second, test.EmailServerErrorMessage);

            // With provider options the first type that has a plug-in is tested.
            test = new TestEmailEventArgs();
            // The first option names a type without a plug-in and is skipped. The second names the
            // first compiled plug-in, whose type is then written back to the settings.
            test.Emailsettings.EmailSettingOptions.Rows.Add("x.example", 1, "NOSUCHTYPE", "in", 1, "out", 2, true, true, true);
            test.Emailsettings.EmailSettingOptions.Rows.Add("x.example", 2, first, "in", 1, "out", 2, true, true, true);
            processEmail.SendTestEmailAsync(test);
            Assert.Equal("sent by " + first, test.EmailServerErrorMessage);
            Assert.Equal(first, test.Emailsettings.EmailServerType.ServerID);
        }

        [Fact]
        public void CheckForPluginUpdates_ReportsPlugInsWithANewerListedVersion()
        {
            // The version strings become the AssemblyVersion attribute of each plug-in.
            string outdated = CompileMailPlugIn(_plugIns, "oldemail.dll", UniqueType(), "1.2.0.0");
            string current = CompileMailPlugIn(_plugIns, "currentemail.dll", UniqueType(), "2.0.0.0");
            string list = Path.Combine(_dir, "versions.txt");
            File.WriteAllText(list, "# id version path\n" + outdated + "-ID 1.10 http://updates.local/old.zip\n" + current + "-ID 2.0\n");
            Environment.SetEnvironmentVariable("TORRATIA_UPDATE_LIST", list);

            // Single over these two names asserts that exactly one of the two is reported.
            PlugInAttribute update = Initialized().CheckForPluginUpdates().Single(p => p.Name == outdated || p.Name == current);
            Assert.Equal(outdated, update.Name);
            // NewVersion keeps the listed text "1.10" as written, and UpdatePath takes the third
            // column.
            Assert.Equal("1.10", update.NewVersion);
            Assert.Equal("http://updates.local/old.zip", update.UpdatePath);
        }
    }
}
