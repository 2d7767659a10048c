/*
 * Tests the encryption helper, the attachment and reply handling of plug-ins 004 and 005 as a
 * ProcessEmail host loads them, the splitting of oversize attachments into part mails, and the
 * file-transfer permissions window with the permission files it saves. Host copies the built
 * encryption and file-transfer assemblies from the service's plug-in folder into a per-test
 * folder, can compile a mail plug-in beside them, and then sets the static plug-in path and
 * initializes a host under a per-instance application name. Replies are queued to disk in
 * ZipHelper.GetTempPath of that name rather than sent, and Queued reads them back. Permission
 * tests use reflection to point each loaded copy of Permissions at files in the test folder. The
 * assembly attribute makes test classes run one at a time, because they share static state.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using com.torratia.emaillibrary;
using com.torratia.emaillistener;
using com.torratia.extension.encryption.attachment;
using com.torratia.filetransfer;
using com.torratia.filetransfer.custom.windows;
using Xunit;

// Parts share static state (the plug-in folder, the reply-template list), so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    public class FileTransferTests
    {
        /// <summary>
        /// The attachment test expects the plug-in's output to equal EncryptionHelper.Encrypt(data,
        /// Key, true), so this value must match the key that plug-in uses. Its 16 ASCII characters
        /// are 16 bytes, which also suits the unhashed string round trip.
        /// </summary>
        const string Key = "ENCRYPTION_KEY16";
        // The service's plug-in folder, where 004 and 005 put themselves when built.
        static readonly string ServicePlugIns = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "com.torratia.emaillistener", "bin", "Debug", "PlugIns"));
        readonly string _dir = Path.Combine(Path.GetTempPath(), "FileTransferTests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A per-instance application name gives each test its own reply queue folder, because
        /// Queued reads ZipHelper.GetTempPath(_app).
        /// </summary>
        readonly string _app = "FileTransferTests" + Guid.NewGuid().ToString("N");

        public FileTransferTests()
        {
            Directory.CreateDirectory(_dir);
        }

        /// <summary>A host with plug-ins 004 and 005 loaded from the service's plug-in folder and, if given, a mail plug-in for server type mailType.</summary>
        ProcessEmail Host(string mailType = null)
        {
            string plugIns = Path.Combine(_dir, "PlugIns");
            Directory.CreateDirectory(plugIns);
            // Only files whose names start with com.torratia. and contain "encryption" or
            // "filetransfer" are copied.
            foreach (string file in Directory.GetFiles(ServicePlugIns, "com.torratia.*").Where(f => f.Contains("encryption") || f.Contains("filetransfer")))
                File.Copy(file, Path.Combine(plugIns, Path.GetFileName(file)));
            if (mailType != null)
                CompileMailPlugIn(Path.Combine(plugIns, "test.email.dll"), mailType);
            // The static path must point at this folder before the host is constructed; the
            // emailService built later in the queue test also loads from it.
            ExtensionHandlerBase.PlugInFolderPath = plugIns;
            ProcessEmail host = new ProcessEmail(false);
            host.Initialize(_app, plugIns);
            return host;
        }

        /// <summary>A mail plug-in for server type "type" whose mailbox holds one request from bob@example.com.</summary>
        static void CompileMailPlugIn(string path, string type)
        {
            // The GetEmails lambda spells out its parameter types because it has an out parameter.
            // Replace is case-sensitive, so "TEST" changes but the class name TestMail stays. The
            // message from the requester has the subject "Send files", which the template filters
            // in the queue test match.
            string source = @"using System.Collections.Generic; using com.torratia.emaillistener; using com.torratia.emaillibrary;
[PlugIn(Name = ""TEST"", Type = ""TEST"")]
public class TestMail : EmailExtensionBase {
  public override void Subscribe(object host) {
    ProcessEmail pe = (ProcessEmail)host;
    pe.GetEmails += (object s, EmailReadStatusType status, out string err) => {
      err = """";
      TorraTiaMailMessage m = new TorraTiaMailMessage(""bob@example.com"", ""me@example.com"", ""Send files"", ""please"", """");
      m.EmailFullyRetrieved = true;
      return new List<TorraTiaMailMessage> { m };
    };
    pe.CloseCurrentConnection += (s, a) => { };
  }
}".Replace("TEST", type);
            // The compiler writes directly to the given path, so no copy step follows.
            CompilerParameters parameters = new CompilerParameters(new[] { "System.dll", typeof(ProcessEmail).Assembly.Location, typeof(TorraTiaMailMessage).Assembly.Location, typeof(Chilkat.Email).Assembly.Location }, path);
            CompilerResults results = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(parameters, source);
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
        }

        string NewFile(string name, int length)
        {
            byte[] data = new byte[length];
            // Seeding Random with the length makes the content repeat for a given size, so files
            // of different sizes hold different bytes.
            new Random(length).NextBytes(data);
            string path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        SavedEmail[] Queued(ProcessEmail host)
        {
            return host.LoadEmailsFromDisk(ZipHelper.GetTempPath(_app));
        }

        [Fact]
        public void Encryption_RoundTripsFilesBytesAndStrings()
        {
            string plain = NewFile("plain.bin", 50000);
            string encrypted = Path.Combine(_dir, "plain.enc");
            string decrypted = Path.Combine(_dir, "plain.dec");
            List<int> progress = new List<int>();
            // The progress event is static, so the handler is removed in the finally block and
            // does not reach later tests.
            EncryptionHelper.EncryptDecryptProgressEventHandler onProgress = (mode, percent) => progress.Add(percent);
            EncryptionHelper.EncryptDecryptProgressEvent += onProgress;
            string error;
            try
            {
                Assert.True(EncryptionHelper.EncryptFile(plain, encrypted, "secret", out error), error);
                Assert.True(EncryptionHelper.DecryptFile(encrypted, decrypted, "secret", out error), error);
            }
            finally
            {
                EncryptionHelper.EncryptDecryptProgressEvent -= onProgress;
            }
            Assert.NotEqual(File.ReadAllBytes(plain), File.ReadAllBytes(encrypted));
            Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(decrypted));
            // Only the last report is checked, and it must be 100 when the file is done.
            Assert.Equal(100, progress.Last());

            byte[] bytes = Encoding.UTF8.GetBytes("some bytes");
            // With hashing on, any passphrase such as "secret" works as the key.
            Assert.Equal(bytes, EncryptionHelper.Decrypt(EncryptionHelper.Encrypt(bytes, "secret", true), "secret", true));
            // Without hashing the key itself must be a TripleDES key (16 or 24 bytes).
            Assert.Equal("grüße", EncryptionHelper.Decrypt(EncryptionHelper.Encrypt("grüße", Key, false), Key, false));
        }

        [Fact]
        public void Encryption_DecryptFileWithAnotherKeyFails()
        {
            string plain = NewFile("plain.bin", 1000);
            string encrypted = Path.Combine(_dir, "plain.enc");
            string error;
            Assert.True(EncryptionHelper.EncryptFile(plain, encrypted, "secret", out error), error);
            // Decrypting with another key returns false with a non-empty error rather than
            // throwing.
            Assert.False(EncryptionHelper.DecryptFile(encrypted, Path.Combine(_dir, "plain.dec"), "other", out error));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void HandleAttachment_EncryptsAndDecryptsFileAndStreamItems_ThroughTheLoadedPlugIn()
        {
            ProcessEmail host = Host();
            Assert.True(host.HasAttachmentHandler);
            string file = NewFile("report.pdf", 3000);
            byte[] original = File.ReadAllBytes(file);
            AttachmentItem fileItem = new AttachmentItem("report.pdf", file);
            // This item has no file path; its content is a MemoryStream, which the plug-in
            // replaces in place.
            AttachmentItem streamItem = new AttachmentItem("notes.txt", null) { ContentStream = new MemoryStream(original) };

            AttachmentEventArgs encrypt = new AttachmentEventArgs(AttachmentEventArgs.AttachmentAction.Encrypt);
            encrypt.AttachmentItems.AddRange(new[] { fileItem, streamItem });
            host.HandleAttachment(encrypt);
            Assert.True(fileItem.IsEncrypted && streamItem.IsEncrypted);
            // The encrypted file goes to a new location, and the item's location is updated to it.
            Assert.NotEqual(file, fileItem.AttachmentFileLocation);
            // The expected bytes come from a second Encrypt call on the same data and key, so the
            // plug-in's output is the same for the same input.
            Assert.Equal(EncryptionHelper.Encrypt(original, Key, true), File.ReadAllBytes(fileItem.AttachmentFileLocation));
            Assert.Equal(EncryptionHelper.Encrypt(original, Key, true), ((MemoryStream)streamItem.ContentStream).ToArray());

            AttachmentEventArgs decrypt = new AttachmentEventArgs(AttachmentEventArgs.AttachmentAction.Decrypt);
            decrypt.AttachmentItems.AddRange(new[] { fileItem, streamItem });
            host.HandleAttachment(decrypt);
            Assert.False(fileItem.IsEncrypted || streamItem.IsEncrypted);
            Assert.Equal(original, File.ReadAllBytes(fileItem.AttachmentFileLocation));
            // After decryption the stream item holds the original bytes again, and the file
            // location points at a file with the original content.
            Assert.Equal(original, ((MemoryStream)streamItem.ContentStream).ToArray());
        }

        [Fact]
        public void HandleAttachment_ReportsAMissingFileOnTheItem()
        {
            ProcessEmail host = Host();
            AttachmentItem missing = new AttachmentItem("gone.pdf", Path.Combine(_dir, "gone.pdf"));
            AttachmentEventArgs encrypt = new AttachmentEventArgs(AttachmentEventArgs.AttachmentAction.Encrypt);
            encrypt.AttachmentItems.Add(missing);
            host.HandleAttachment(encrypt);
            // A missing file is reported on the item itself through HasException, and
            // HandleAttachment does not throw.
            Assert.True(missing.HasException);
            Assert.False(missing.IsEncrypted);
        }

        [Fact]
        public void Service_SendsTheTemplateRepliesLeftInItsQueue_ThroughTheOutlookPlugIn()
        {
            // "Email Service" is the application name the service's queue folder is derived from,
            // and the host below is given the same name so that its replies land there.
            string store = Path.Combine(_dir, "store"), sent = Path.Combine(store, "Sent"), queue = ZipHelper.GetTempPath("Email Service");
            Directory.CreateDirectory(Path.Combine(store, "Inbox"));
            File.WriteAllText(Path.Combine(store, "accounts.txt"), "me@example.com\n");
            // Earlier runs may have left mails in this shared queue, so it is emptied for the
            // count of two to hold.
            foreach (string left in Directory.GetFiles(queue))
                File.Delete(left);
            // The store folder given here is where the test later looks for sent .eml files under
            // Sent.
            Environment.SetEnvironmentVariable("OUTLOOK_STORE", store);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(_dir, "events"));
            // A mail plug-in that sends nothing leaves the replies of both templates in the service's queue.
            string mailType = "T" + Guid.NewGuid().ToString("N");
            ProcessEmail host = Host(mailType);
            host.ApplicationName = "Email Service";
            Persist persist = new Persist();
            Persist.EmailAccountsRow account = (Persist.EmailAccountsRow)persist.EmailAccounts.NewRow();
            account.EmailAddress = "me@example.com";
            account.EmailServerType = mailType;
            account.EmailReadStatus = "UnRead";
            persist.EmailAccounts.Rows.Add(account);
            // Both filters match the subject "Send files", and each has a Template action that
            // names its own reply template.
            foreach (string template in new[] { "FileTransfer Reply", "FileTransfer Web Reply" })
            {
                Persist.FiltersRow filter = (Persist.FiltersRow)persist.Filters.Rows.Add(null, account.ID, template, true, 0, 0);
                persist.FilterMatchChoices.Rows.Add(null, filter.ID, (int)FilterListEnum.Subject, (int)ComparisonEnum.contains, "Send files");
                persist.ActionMatchChoices.Rows.Add(null, filter.ID, (int)ActionValues.ActionListEnum.Template, template, "");
            }
            int read;
            string error;
            // The compiled mail plug-in returns one request. Both filters match it, so two replies
            // are queued and none are sent.
            Assert.True(host.CheckEmail(ref persist, account.ID, false, false, out read, out error), error);
            SavedEmail[] replies = host.LoadEmailsFromDisk(queue);
            Assert.Equal(2, replies.Length);
            Assert.All(replies, reply =>
            {
                Assert.Equal("me@example.com", reply.FromEmailAddress);
                // Each reply is queued with high priority, is sent from the account's address and
                // is addressed to the requester.
                Assert.Equal(System.Net.Mail.MailPriority.High, reply.EmailMessage.Priority);
                Assert.Contains("file transfer request", reply.EmailMessage.GetHtmlBody());
                Assert.Contains("bob@example.com", reply.EmailMessage.GetTo(0));
            });

            // The service's poll, on a pool thread as its timer raises it, sends them through the OUTLOOK plug-in.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "com.torratia.outlook.email.dll"), Path.Combine(_dir, "PlugIns", "com.torratia.outlook.email.dll"));
            account.EmailServerType = "OUTLOOK";
            // The service takes its accounts from this static data set, now with the account
            // switched to the OUTLOOK server type.
            Program.ManagerDataSet = persist;
            emailService service = new emailService();
            MethodInfo tick = typeof(emailService).GetMethod("Timer_Tick", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(object), typeof(System.Timers.ElapsedEventArgs) }, null);
            // Task.Run runs the tick on a pool thread, and Wait blocks until the tick itself
            // returns.
            System.Threading.Tasks.Task.Run(() => tick.Invoke(service, new object[] { null, null })).Wait();
            // Subjects are read from the sent files with MimeKit and sorted, so the order of the
            // comparison does not depend on the order in which the files were written.
            Func<string[]> subjects = () => Directory.Exists(sent) ? Directory.GetFiles(sent, "*.eml").Select(f => MimeKit.MimeMessage.Load(f).Subject).OrderBy(s => s).ToArray() : new string[0];
            // The loop waits up to 100 × 100 ms = 10 seconds for two sent mails and an empty
            // queue.
            for (int i = 0; i < 100 && (subjects().Length < 2 || Directory.GetFiles(queue, "*.msg").Length > 0); i++)
                System.Threading.Thread.Sleep(100);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            Assert.Equal(new[] { Constants.FileTransferReplySubject, Constants.FileTransferWebReplySubject }, subjects());
            Assert.Empty(Directory.GetFiles(queue, "*.msg"));
        }

        ReplyArgs ReplyWithAttachments(string template, long maximumAttachmentSize, params string[] files)
        {
            // The request is turned into a reply with CreateReply, and its addresses come from
            // that request.
            TorraTiaMailMessage message = new TorraTiaMailMessage(new TorraTiaMailMessage("bob@example.com", "me@example.com", "Send files", "", "").CreateReply());
            foreach (string file in files)
                message.AttachmentFilePathList.Add(new AttachmentFilePathObject(file, Path.GetFileName(file)));
            ReplyArgs args = new ReplyArgs(message, template);
            args.Emailsettings.EmailAddress = "me@example.com";
            args.Emailsettings.ServerOutgoingAddress = "localhost";
            // A size of 0 means no limit, as the web reply test relies on.
            args.MaximumAttachmentSize = maximumAttachmentSize;
            // A fresh MultiPartID names the part mails and the info file for this reply alone.
            args.MultiPartID = Guid.NewGuid().ToString();
            args.EncryptionKey = "secret";
            return args;
        }

        [Fact]
        public void Reply_SplitsOversizeAttachmentsIntoPartMailsThatJoinBack()
        {
            ProcessEmail host = Host();
            // Together the files hold 150000 + 120000 = 270000 bytes. At 100000 per part that
            // needs 3 parts, so the parts cut across the file boundary.
            string a = NewFile("a.bin", 150000), b = NewFile("b.bin", 120000);
            ReplyArgs args = ReplyWithAttachments("FileTransfer Reply", 100000, a, b);
            host.HandleReply(args);

            SavedEmail[] queued = Queued(host);
            SavedEmail main = queued.Single(m => m.EmailMessage.Subject == Constants.FileTransferReplySubject);
            // Parts are ordered by subject, and the check on part 1 below relies on that order.
            SavedEmail[] parts = queued.Where(m => m != main).OrderBy(m => m.EmailMessage.Subject).ToArray();
            Assert.Equal(3, parts.Length);
            // Each part's HTML body carries a marker of the form
            // FileTransferSubject:MultiPart:id_Part_n_total.
            Assert.Contains(string.Format("content=\"{0}:MultiPart:{1}_Part_1_3\"", Constants.FileTransferSubject, args.MultiPartID), parts[0].EmailMessage.GetHtmlBody());
            Assert.Contains("bob@example.com", parts[0].EmailMessage.GetTo(0));

            // The part files, in order, are the two attachments one after the other (no key for e-mail requests).
            byte[] joined = parts.SelectMany(p => File.ReadAllBytes(p.EmailMessage.AttachmentFilePathList.Single().FilePath)).ToArray();
            // No part file exceeds the 100000 byte limit.
            Assert.All(parts, p => Assert.True(new FileInfo(p.EmailMessage.AttachmentFilePathList.Single().FilePath).Length <= 100000));
            Assert.Equal(File.ReadAllBytes(a).Concat(File.ReadAllBytes(b)).ToArray(), joined);
            AttachmentFilePathObject info = main.EmailMessage.AttachmentFilePathList.Single();
            Assert.Equal(args.MultiPartID + "_AttachmentInfo.txt", info.FileName);
            // The info attachment is Base64 text of an XML list of the original files and the part
            // archive names.
            string xml = Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(info.FilePath)));
            Assert.Contains("name=\"a.bin\" contentlength=\"150000\"", xml);
            Assert.Contains("name=\"" + args.MultiPartID + "_Part_3_3.zip\"", xml);
        }

        [Fact]
        public void Reply_KeepsAttachmentsWithinTheLimitOnTheReply()
        {
            List<TorraTiaMailMessage> parts;
            TorraTiaMailMessage message = new TorraTiaMailMessage();
            message.AttachmentFilePathList.Add(new AttachmentFilePathObject(NewFile("small.bin", 1000), "small.bin"));
            // At 1000 bytes the attachment is under the 100000 limit, so no part mails are made
            // and the message keeps its attachment.
            FileTransfer.SplitOversizeAttachments(RequestSourceType.Email, "", message, Constants.FileTransferSubject, 100000, out parts, "id");
            Assert.Empty(parts);
            Assert.Equal("small.bin", message.AttachmentFilePathList.Single().FileName);
        }

        [Fact]
        public void WebReply_WithNoSizeLimitZipsAllAttachmentsWithTheKey()
        {
            ProcessEmail host = Host();
            string a = NewFile("a.bin", 2000), b = NewFile("b.bin", 3000);
            ReplyArgs args = ReplyWithAttachments("FileTransfer Web Reply", 0, a, b);
            // The recipients given here become the reply's addressees in place of the requester.
            args.EmailRecipients = new[] { "carol@example.com" };
            host.HandleReply(args);

            SavedEmail reply = Queued(host).Single();
            Assert.Equal(Constants.FileTransferWebReplySubject, reply.EmailMessage.Subject);
            Assert.Contains("carol@example.com", reply.EmailMessage.GetTo(0));
            string zip = reply.EmailMessage.AttachmentFilePathList.Single().FilePath;
            using (Ionic.Zip.ZipFile archive = Ionic.Zip.ZipFile.Read(zip))
            {
                Assert.Equal(new[] { "a.bin", "b.bin" }, archive.Entries.Select(e => e.FileName).OrderBy(n => n));
                // The archive entries are password protected: a wrong password throws
                // BadPasswordException, and the args' EncryptionKey extracts the content.
                Assert.Throws<Ionic.Zip.BadPasswordException>(() => archive["a.bin"].ExtractWithPassword(new MemoryStream(), "wrong"));
                MemoryStream content = new MemoryStream();
                archive["a.bin"].ExtractWithPassword(content, "secret");
                Assert.Equal(File.ReadAllBytes(a), content.ToArray());
            }
        }

        [Fact]
        public void Parts_AreCheckedByNameAndDeletedById()
        {
            string id = Guid.NewGuid().ToString();
            // Part files are looked up by name in this shared temp folder, which has no
            // application name.
            string temp = ZipHelper.GetTempPath();
            File.WriteAllText(Path.Combine(temp, id + "_Part_1_3.txt"), "1");
            File.WriteAllText(Path.Combine(temp, id + "_Part_3_3.txt"), "3");
            string[] missing;
            Assert.False(FileTransfer.AreAllPartsPresent(id, out missing, false));
            // Parts 1 and 3 of 3 are present, so the one missing name is reported without an
            // extension.
            Assert.Equal(new[] { id + "_Part_2_3" }, missing);
            File.WriteAllText(Path.Combine(temp, id + "_Part_2_3.txt"), "2");
            Assert.True(FileTransfer.AreAllPartsPresent(id, out missing, false));
            // With the third argument true, the same complete set is reported as not present.
            Assert.False(FileTransfer.AreAllPartsPresent(id, out missing, true));

            FileTransfer.DeleteAttachmentParts(id);
            // The delete removes every file whose name starts with the ID.
            Assert.Empty(Directory.GetFiles(temp, id + "*"));
        }

        /// <summary>Points the permission files of this copy of 005 at the test folder and reloads them.</summary>
        void UsePermissionFiles(Assembly fileTransfer)
        {
            // Each loaded copy of the assembly has its own statics, so the three path fields and
            // LoadData are reached through that copy's own type.
            Type permissions = fileTransfer.GetType("com.torratia.filetransfer.Permissions");
            foreach (string field in new[] { "PermissionOptions", "FileTransferPermissions", "FileTransferSettings" })
                permissions.GetField(field).SetValue(null, Path.Combine(_dir, "settings", field + ".dat"));
            permissions.GetMethod("LoadData").Invoke(null, null);
        }

        /// <summary>The permissions window as the service's action handler loads it, its files in the test folder, and accounts of the given names.</summary>
        PropertiesWindowBase PermissionsWindow(out Persist accounts, params string[] names)
        {
            // Single asserts that exactly one properties window is loaded from the copied
            // plug-ins.
            PropertiesWindowBase window = Host().PropertiesWindows.Single();
            // The window's assembly, as the host loaded it, and the assembly the test references
            // are both redirected, so that either one reads and writes the same test files.
            UsePermissionFiles(window.GetType().Assembly);
            UsePermissionFiles(typeof(Permissions).Assembly);
            accounts = new Persist();
            foreach (string name in names)
            {
                Persist.EmailAccountsRow account = (Persist.EmailAccountsRow)accounts.EmailAccounts.NewRow();
                account.EmailAccountName = name;
                accounts.EmailAccounts.Rows.Add(account);
            }
            return window;
        }

        /// <summary>The permissions window for one account, with a sender row added.</summary>
        PropertiesWindowBase PermissionsWindow(out int accountID, out Control sender)
        {
            Persist accounts;
            PropertiesWindowBase window = PermissionsWindow(out accounts, "Office");
            accountID = ((Persist.EmailAccountsRow)accounts.EmailAccounts.Rows[0]).ID;
            // The window's accounts are set before Show, which loads them into the form.
            window.EmailData = accounts;
            window.Show();
            Find<Button>(window, "cmdAddEmailAddress").PerformClick();
            // The new sender row is the first control of the address panel.
            sender = Find<Panel>(window, "panelEmailAddresses").Controls[0];
            return window;
        }

        static T Find<T>(Control parent, string name) where T : Control
        {
            // Find searches nested controls too, and the first match is taken; with no match,
            // indexing the empty result throws.
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void PermissionsWindow_SavesTheThreeFiles_ThatPermissionsAnswerFrom()
        {
            int accountID;
            Control sender;
            PropertiesWindowBase window = PermissionsWindow(out accountID, out sender);
            Find<Button>(sender, "cmdSelect").PerformClick();
            Find<TextBox>(sender, "txtEmailAddress").Text = "alice@example.com";
            Find<Button>(window, "cmdAddDirectory").PerformClick();
            string share = Directory.CreateDirectory(Path.Combine(_dir, "share")).FullName;
            Find<TextBox>(Find<Panel>(window, "panelDirectories").Controls[0], "txtDirectory").Text = share;
            Find<CheckedListBox>(window, "checkedListFiles").SetItemChecked(0, true);
            Find<Button>(window, "cmdGenerateKey").PerformClick();
            string key = Find<TextBox>(window, "txtEncryptionKey").Text;
            // Saving with a sender, a directory, a file permission and a key writes all three
            // permission files.
            Find<Button>(window, "cmdSave").PerformClick();

            Assert.Equal(DialogResult.OK, window.DialogResult);
            Assert.Equal(3, Directory.GetFiles(Path.Combine(_dir, "settings")).Length);
            // This reloads the test's own copy of Permissions from the files the window just
            // wrote.
            Permissions.LoadData();
            // The generated key is 32 characters long and is saved as the encryption key.
            Assert.Equal(32, key.Length);
            Assert.Equal(key, Permissions.EncryptionKey);
            // The configured sender gets the chosen share as home directory, and an unknown sender
            // gets an empty string.
            Assert.Equal(share, Permissions.GetHomeDirectory("alice@example.com", accountID));
            Assert.Equal("", Permissions.GetHomeDirectory("eve@example.com", accountID));
            // No licence is issued here, so every request is refused.
            Licensing licensing = FileTransfer.ValidateLicense(window.Text, SecurityProperties.ID);
            Assert.False(Permissions.HavePermission("get", FileDirectoryType.File, "alice@example.com", accountID, share, licensing.LicenseState));
        }

        [Fact]
        public void PermissionsWindow_AllDirectoriesOfEachAccountsSenders_LoadBackWithTheirTicks()
        {
            Persist accounts;
            PropertiesWindowBase window = PermissionsWindow(out accounts, "Office", "Home");
            BindingFlags any = BindingFlags.NonPublic | BindingFlags.Instance;
            // Pass 0 enters the settings and saves them. Pass 1 opens a new window of the same
            // type and checks that they load back.
            for (int pass = 0; pass < 2; pass++)
            {
                window.EmailData = accounts;
                // The second time the account chosen last is gone: the window opens on the first one.
                window.SelectedEmailAccountID = pass == 0 ? -1 : 99;
                window.Show();
                Assert.Equal(0, Find<ComboBox>(window, "cboAccounts").SelectedIndex);
                for (int account = 0; account < 2; account++)
                {
                    ComboBox accountList = Find<ComboBox>(window, "cboAccounts");
                    accountList.SelectedIndex = account;
                    // Setting SelectedIndex from code does not raise SelectionChangeCommitted in
                    // WinForms, so the handler is invoked directly.
                    window.GetType().GetMethod("_cboAccounts_SelectionChangeCommitted", any).Invoke(window, new object[] { accountList, EventArgs.Empty });
                    CheckedListBox files = Find<CheckedListBox>(window, "checkedListFiles"), directories = Find<CheckedListBox>(window, "checkedListDirectories");
                    if (pass == 0)
                    {
                        // Office has two new senders first. "All senders", then "All Directories", clicked as a user does;
                        // then two file permissions, one taken back, and one directory permission.
                        for (int sender = 0; sender < (account == 0 ? 2 : 0); sender++)
                            Find<Button>(window, "cmdAddEmailAddress").PerformClick();
                        foreach (string box in new[] { "cbAllowAllEmails", "cbAllDirectories" })
                            typeof(Control).GetMethod("OnClick", any).Invoke(Find<CheckBox>(window, box), new object[] { EventArgs.Empty });
                        files.SetItemChecked(0, true);
                        files.SetItemChecked(1, true);
                        files.SetItemChecked(1, false);
                        // Checking item 1 and then clearing it leaves only item 0 checked among
                        // the files.
                        directories.SetItemChecked(0, true);
                    }
                    else
                    {
                        Assert.True(Find<CheckBox>(window, "cbAllowAllEmails").Checked);
                        Assert.Empty(Find<Panel>(window, "panelEmailAddresses").Controls);
                        Assert.True(Find<CheckBox>(window, "cbAllDirectories").Checked);
                        // After reload only index 0 is ticked in each list, which matches what
                        // pass 0 left.
                        Assert.Equal(new[] { 0 }, files.CheckedIndices.Cast<int>());
                        Assert.Equal(new[] { 0 }, directories.CheckedIndices.Cast<int>());
                    }
                }
                // Each account is left with its "ALL" sender only.
                Assert.Equal(2, ((System.Data.DataSet)window.GetType().GetField("_PropertyData", any).GetValue(window)).Tables["EmailAddress"].Rows.Count);
                Find<Button>(window, "cmdSave").PerformClick();
                Assert.Equal(DialogResult.OK, window.DialogResult);
                // A new instance of the same type makes the second pass load from the saved files
                // rather than from the first window's state.
                window = (PropertiesWindowBase)Activator.CreateInstance(window.GetType());
            }
        }

        [Fact]
        public void Permissions_DeleteEmailAddresses_DeletesThatAccountsSendersOnly()
        {
            UsePermissionFiles(typeof(Permissions).Assembly);
            object key;
            string error;
            foreach (Tuple<int, string> sender in new[] { Tuple.Create(1, "alice@example.com"), Tuple.Create(1, "bob@example.com"), Tuple.Create(2, "carol@example.com") })
                Assert.True(Permissions.CreateDefaultPermissions(sender.Item1, sender.Item2, out key, out error), error);
            // The delete method is private and static, so it is invoked through reflection with
            // account ID 1.
            typeof(Permissions).GetMethod("DeleteEmailAddresses", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { 1 });
            Permissions.LoadData();
            Assert.Equal("", Permissions.GetHomeDirectory("alice@example.com", 1));
            Assert.Equal("", Permissions.GetHomeDirectory("bob@example.com", 1));
            // The sender of account 2 keeps the default home directory, the user's Personal
            // folder.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Permissions.GetHomeDirectory("carol@example.com", 2));
        }

        [Fact]
        public void PermissionsWindow_RefusesToSaveASenderWithoutDirectory()
        {
            int accountID;
            Control sender;
            PropertiesWindowBase window = PermissionsWindow(out accountID, out sender);
            // The sender has an address but no directory, which is what the save refuses.
            Find<TextBox>(sender, "txtEmailAddress").Text = "alice@example.com";
            Find<Button>(window, "cmdSave").PerformClick();

            // DialogResult stays None, so the window does not close as saved.
            Assert.Equal(DialogResult.None, window.DialogResult);
            // No permissions file is written when the save is refused.
            Assert.False(File.Exists(Permissions.FileTransferPermissions));
            // The error is read from the sender row's private ErrorProvider field, set on the
            // address text box.
            ErrorProvider error = (ErrorProvider)sender.GetType().GetField("ErrorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sender);
            Assert.Equal("Please select the directory and set permissions", error.GetError(Find<TextBox>(sender, "txtEmailAddress")));
            window.Close();
        }
    }
}
