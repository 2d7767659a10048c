/*
 * Runs the OUTLOOK mail plug-in end to end through ProcessEmail, with a folder-based mail store in
 * the temp path in place of a live profile. Each test builds its own store, points the
 * OUTLOOK_STORE environment variable at it and initializes ProcessEmail against a plug-in folder
 * shared by all tests. An in-memory Persist dataset holds one OUTLOOK account, and tests give it
 * filters with Filter. Drop writes .eml files into the Inbox, Poll runs CheckEmail, and WaitFor
 * polls the file system until background sends land in the Sent folder. Dispose restores the
 * variable and deletes the test's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using com.torratia.emaillibrary;
using com.torratia.emaillistener;
using MimeKit;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The OUTLOOK mail plug-in (010 over 012) as the service joins it: loaded from a plug-in
    /// folder, chosen by an account's server type, on an Outlook stand-in store in a temp folder.
    /// </summary>
    public class OutlookEmailTests : IDisposable
    {
        /// <summary>
        /// Static and lazy, so the plug-in DLL is copied only once per test run, into a folder with
        /// a unique name that holds just that one DLL; every test instance then passes this folder
        /// to Initialize.
        /// </summary>
        static readonly Lazy<string> PlugIns = new Lazy<string>(() =>
        {
            string folder = Path.Combine(Path.GetTempPath(), "OutlookEmailTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Copies from the test assembly's base directory, so the plug-in DLL must be deployed
            // beside the tests; File.Copy throws if it is missing.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "com.torratia.outlook.email.dll"), Path.Combine(folder, "com.torratia.outlook.email.dll"));
            return folder;
        });

        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own GUID-named
        /// folder and store.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "OutlookEmailTests", Guid.NewGuid().ToString("N"));
        readonly string _inbox;
        readonly string _sent;
        readonly ProcessEmail _processEmail = new ProcessEmail(false);
        /// <summary>
        /// Not readonly because CheckEmail takes the dataset by ref.
        /// </summary>
        Persist _data = new Persist();
        readonly int _accountID;
        /// <summary>
        /// Read when the field is initialized, before the constructor overwrites the variable, so
        /// Dispose can put the caller's value back, including null.
        /// </summary>
        readonly string _previousStore = Environment.GetEnvironmentVariable("OUTLOOK_STORE");

        public OutlookEmailTests()
        {
            string store = Path.Combine(_dir, "store");
            _inbox = Path.Combine(store, "Inbox");
            // Only the Inbox is created here; tests check Directory.Exists on Sent before they
            // list its files.
            _sent = Path.Combine(store, "Sent");
            Directory.CreateDirectory(_inbox);
            // Two profile accounts, one per line as a display name with an address in angle
            // brackets; the last test expects both addresses back in this order.
            File.WriteAllText(Path.Combine(store, "accounts.txt"), "Me <me@example.com>\nSales <sales@example.com>\n");
            Environment.SetEnvironmentVariable("OUTLOOK_STORE", store);
            // The name is made unique per instance, and the queue tests find the queue folder by
            // passing ApplicationName to ZipHelper.GetTempPath.
            _processEmail.Initialize("OutlookEmailTests" + Guid.NewGuid().ToString("N"), PlugIns.Value);

            Persist.EmailAccountsRow account = (Persist.EmailAccountsRow)_data.EmailAccounts.NewRow();
            account.EmailAddress = "me@example.com";
            account.EmailServerType = "OUTLOOK";
            account.EmailReadStatus = "UnRead";
            _data.EmailAccounts.Rows.Add(account);
            // The ID is read only after the row has been added to its table, and every filter row
            // links to it.
            _accountID = account.ID;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("OUTLOOK_STORE", _previousStore);
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        void Filter(string subjectContains, ActionValues.ActionListEnum action, string target, string value)
        {
            // Each call adds one filter with one rule, Subject contains subjectContains, and one
            // action with the given target and value. The child rows copy filter.ID, so the filter
            // row is added first. For example, Filter("Order", Listener, ...) matches the subject
            // "Order 42".
            Persist.FiltersRow filter = (Persist.FiltersRow)_data.Filters.NewRow();
            filter.EmailAccountID = _accountID;
            filter.FilterName = subjectContains;
            _data.Filters.Rows.Add(filter);
            Persist.FilterMatchChoicesRow match = (Persist.FilterMatchChoicesRow)_data.FilterMatchChoices.NewRow();
            match.FilterID = filter.ID;
            match.FilterObjectID = (int)FilterListEnum.Subject;
            match.FilterObjectOperatorID = (int)ComparisonEnum.contains;
            match.Value = subjectContains;
            _data.FilterMatchChoices.Rows.Add(match);
            Persist.ActionMatchChoicesRow act = (Persist.ActionMatchChoicesRow)_data.ActionMatchChoices.NewRow();
            act.FilterID = filter.ID;
            act.FilterActionID = (int)action;
            act.FilterActionTarget = target;
            act.FilterActionValue = value;
            _data.ActionMatchChoices.Rows.Add(act);
        }

        /// <summary>Drops a message into the stand-in's Inbox, as a user copies an .eml file there.</summary>
        string Drop(string subject, string headers = "To: me@example.com\r\n")
        {
            // A fresh GUID as the file name keeps dropped files from colliding and lets a test
            // check later whether that exact file is still there.
            string name = Guid.NewGuid().ToString("N");
            // The message is multipart/mixed, with a plain-text body and a text attachment named
            // invoice.txt. The default headers give one To line, and passing "" drops the To
            // header entirely.
            File.WriteAllText(Path.Combine(_inbox, name + ".eml"),
                "From: Client <client@example.net>\r\n" + headers + "Subject: " + subject + "\r\nDate: Mon, 1 Jun 2026 10:00:00 +0000\r\n" +
                "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=b1\r\n\r\n--b1\r\nContent-Type: text/plain\r\n\r\nHello there\r\n" +
                "--b1\r\nContent-Type: text/plain; name=invoice.txt\r\nContent-Disposition: attachment; filename=invoice.txt\r\n\r\nINVOICE 42\r\n--b1--\r\n");
            // Returns the name without the .eml extension.
            return name;
        }

        int Poll()
        {
            int read;
            string error;
            // CheckEmail must return true and leave error empty; the error text doubles as the
            // assertion message, and the number of messages read is returned.
            Assert.True(_processEmail.CheckEmail(ref _data, _accountID, false, false, out read, out error), error);
            Assert.Equal("", error);
            return read;
        }

        static void WaitFor(Func<bool> condition)
        {
            // Checks up to 100 times, 100 ms apart (about ten seconds), then asserts one last
            // check, so a timeout fails the test instead of passing silently.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        [Fact]
        public void Poll_ReadsTheUnreadInboxMail_OnceEach_AndMatchesTheAccountsFilters()
        {
            // Only "Order 42" contains "Order", so the second message matches no filter.
            Filter("Order", ActionValues.ActionListEnum.Listener, FilterValues.NoActionTargetID, "");
            // Two To addresses, one Cc and X-Priority 1, which the asserts below expect to read
            // back as MailPriority.High.
            Drop("Order 42", "To: me@example.com, other@example.org\r\nCc: copy@example.net\r\nX-Priority: 1\r\n");
            Drop("No recipients", "");
            List<EmailHandlingArgs> handled = new List<EmailHandlingArgs>();
            List<ActionValues.ActionListEnum> actions = new List<ActionValues.ActionListEnum>();
            _processEmail.HandlingEmailNotification += (s, e) => handled.Add(e);
            _processEmail.FilterActionNotification += (s, e) => actions.Add(e.ActionItemType);

            // Both unread messages count as read, though only one matches a filter.
            Assert.Equal(2, Poll());

            // Single fails unless exactly one handling notice reports a match.
            TorraTiaMailMessage order = handled.Single(h => h.MatchFound).Message;
            Assert.Equal("Order 42", order.Subject);
            Assert.Equal("client@example.net", order.From);
            Assert.Equal(new[] { "me@example.com", "other@example.org" }, Enumerable.Range(0, order.NumTo).Select(order.GetTo));
            Assert.Equal("copy@example.net", order.GetCC(0));
            Assert.Contains("Hello there", order.Body);
            // The Date header carries +0000 and is compared after ToUniversalTime, so the
            // machine's time zone does not affect the result.
            Assert.Equal(new DateTime(2026, 6, 1, 10, 0, 0, DateTimeKind.Utc), order.EmailDate.ToUniversalTime());
            Assert.Equal(MailPriority.High, order.Priority);
            Assert.Equal("invoice.txt", order.GetAttachmentFilename(0));
            Assert.Equal("INVOICE 42", System.Text.Encoding.ASCII.GetString(order.GetAttachmentData(0)));
            // The matched filter raised exactly one action notice, of type Listener.
            Assert.Equal(ActionValues.ActionListEnum.Listener, actions.Single());

            // The message without a To line is read all the same and matches no filter.
            TorraTiaMailMessage bare = handled.Single(h => !h.MatchFound).Message;
            Assert.Equal("No recipients", bare.Subject);
            Assert.Equal(0, bare.NumTo);
            Assert.Contains("Hello there", bare.Body);

            // A poll with no new unread mail reads nothing.
            Assert.Equal(0, Poll());
        }

        [Fact]
        public void FilterActions_DeleteSaveForwardPrintAndTemplate_RunOnOutlookMail()
        {
            string saveFolder = Path.Combine(_dir, "saved");
            // Each filter keys on one word, and each dropped subject contains exactly one of them,
            // so every message triggers one action.
            Filter("Delete", ActionValues.ActionListEnum.Delete, FilterValues.NoActionTargetID, "");
            Filter("Save", ActionValues.ActionListEnum.Save, FilterValues.NoActionTargetID, saveFolder);
            Filter("Forward", ActionValues.ActionListEnum.Forward, FilterValues.NoActionTargetID, "boss@example.org");
            Filter("Print", ActionValues.ActionListEnum.Print, FilterValues.NoActionTargetID, "");
            // The target names a template that does not exist, which produces the second notice
            // expected below.
            Filter("Template", ActionValues.ActionListEnum.Template, "NoSuchTemplate", "");
            string deleted = Drop("Delete me");
            string kept = Drop("Save me");
            Drop("Forward me");
            Drop("Print me");
            Drop("Template me");
            List<string> notices = new List<string>();
            // Both events feed one list, so the assert below checks the messages and their order
            // together.
            _processEmail.NoActionExtensionSubscribed += (s, e) => notices.Add(e.Message);
            _processEmail.EmailMessageException += (s, e) => notices.Add(e.Error.Message);

            Assert.Equal(5, Poll());

            // Delete removes the message file from the Inbox, while Save keeps it and writes the
            // attachment into saveFolder under its own file name.
            Assert.False(File.Exists(Path.Combine(_inbox, deleted + ".eml")));
            Assert.True(File.Exists(Path.Combine(_inbox, kept + ".eml")));
            Assert.Equal("INVOICE 42", File.ReadAllText(Path.Combine(saveFolder, "invoice.txt")));
            Assert.Equal(new[] { "No Action Extension Subscribed", "Reply Template 'NoSuchTemplate' not found." }, notices);

            // The forward is queued on disk and sent through the plug-in from the account.
            WaitFor(() => Directory.Exists(_sent) && Directory.GetFiles(_sent, "*.eml").Length == 1);
            // The forward is sent in the background, hence the wait; From is the account's
            // address, not the original sender's.
            MimeMessage forward = MimeMessage.Load(Directory.GetFiles(_sent, "*.eml")[0]);
            Assert.Equal("me@example.com", forward.From.Mailboxes.Single().Address);
            Assert.Equal("boss@example.org", forward.To.Mailboxes.Single().Address);
            Assert.Contains("Forward me", forward.Subject);
            Assert.Equal("invoice.txt", forward.Attachments.OfType<MimePart>().Single().FileName);
        }

        [Fact]
        public void SavedMail_IsSentFromTheAccountItNames_AndItsQueueFilesAreRemoved()
        {
            // The queue folder comes from the application name given at Initialize.
            string queue = ZipHelper.GetTempPath(_processEmail.ApplicationName);
            TorraTiaMailMessage message = new TorraTiaMailMessage();
            message.Subject = "Queued";
            message.AddTo("me@example.com", "me@example.com");
            message.Body = "queued body";
            message.AddDataAttachment("report.txt", new byte[] { 65, 66 });
            // Registers ProcessEmail for the OUTLOOK server type with EmailDirector before
            // anything is queued.
            EmailDirector.Subscribe(new ServerType("OUTLOOK", "OUTLOOK"), _processEmail, false);

            string error;
            // Queued from the second profile account, not the polled one, to show the sender
            // address picks the sending account.
            _processEmail.SaveEmailToDisk("sales@example.com", "", 0, false, "", "", message, out error);
            Assert.Equal("", error);

            // Waits until the mail is in Sent and the queue folder is empty, so leftover queue
            // files fail the test.
            WaitFor(() => Directory.Exists(_sent) && Directory.GetFiles(_sent, "*.eml").Length == 1 && Directory.GetFiles(queue).Length == 0);
            MimeMessage sent = MimeMessage.Load(Directory.GetFiles(_sent, "*.eml")[0]);
            Assert.Equal("sales@example.com", sent.From.Mailboxes.Single().Address);
            Assert.Equal("report.txt", sent.Attachments.OfType<MimePart>().Single().FileName);
            // Addressed to the profile's own account, it comes back in the Inbox.
            Assert.Equal("Queued", MimeMessage.Load(Directory.GetFiles(_inbox, "*.eml").Single()).Subject);
        }

        [Fact]
        public void SavedMail_FromAnAddressNoOutlookAccountHas_IsReported_AndKeepsItsQueueFiles()
        {
            string queue = ZipHelper.GetTempPath(_processEmail.ApplicationName);
            List<string> errors = new List<string>();
            // The handler locks the list because log entries can arrive from the background send
            // while WaitFor reads it.
            com.torratia.logginghandler.Logger.LoggerWriteEventHandler logged = entry => { lock (errors) { errors.Add(entry.Message); } };
            com.torratia.logginghandler.Logger.LoggerWriteEvent += logged;
            try
            {
                TorraTiaMailMessage message = new TorraTiaMailMessage();
                message.Subject = "Queued";
                message.AddTo("me@example.com", "me@example.com");
                message.AddDataAttachment("report.txt", new byte[] { 65, 66 });
                EmailDirector.Subscribe(new ServerType("OUTLOOK", "OUTLOOK"), _processEmail, false);

                string error;
                // This address is not listed in accounts.txt.
                _processEmail.SaveEmailToDisk("nobody@example.org", "", 0, false, "", "", message, out error);
                Assert.Equal("", error);

                // The failure comes back only as a log entry that names the address.
                WaitFor(() => { lock (errors) { return errors.Any(m => m.Contains("nobody@example.org")); } });
                Assert.Empty(Directory.GetFiles(_sent, "*.eml"));
                // The mail stays queued with its attachment file, for a later send.
                SavedEmail saved = new SavedEmail(Directory.GetFiles(queue, "*.info").Single());
                Assert.True(File.Exists(saved.MessagePath));
                Assert.True(File.Exists(saved.EmailMessage.AttachmentFilePathList.Single().FilePath));
            }
            finally
            {
                // Unsubscribing in finally keeps this handler off the static event in later tests,
                // even when an assert fails.
                com.torratia.logginghandler.Logger.LoggerWriteEvent -= logged;
            }
        }

        [Fact]
        public void Outlook_ThatCannotBeOpened_IsReported_AndOpenedOnALaterCheck()
        {
            string blocked = Path.Combine(_dir, "blocked");
            // blocked is a plain file, so a store path beneath it cannot exist or be created.
            File.WriteAllText(blocked, "");
            // Kept so the working store can be restored within the test.
            string store = Environment.GetEnvironmentVariable("OUTLOOK_STORE");
            // A profile whose store cannot be opened: the check reports why, and a mail queued then waits.
            Environment.SetEnvironmentVariable("OUTLOOK_STORE", Path.Combine(blocked, "store"));
            int read;
            string error;
            _processEmail.CheckEmail(ref _data, _accountID, false, false, out read, out error);
            Assert.NotEqual("", error);
            // The error must give a reason, not a NullReferenceException leaking through.
            Assert.DoesNotContain("NullReferenceException", error);
            TorraTiaMailMessage message = new TorraTiaMailMessage();
            message.Subject = "Queued";
            message.AddTo("me@example.com", "me@example.com");
            // Queuing still succeeds while the store cannot be opened.
            _processEmail.SaveEmailToDisk("me@example.com", "", 0, false, "", "", message, out error);
            Assert.Equal("", error);

            Environment.SetEnvironmentVariable("OUTLOOK_STORE", store);
            Drop("After");
            // Once the variable points back at the working store, the next check opens it and
            // reads the new message.
            Assert.Equal(1, Poll());
            // The mail queued meanwhile goes out on the next send of the queue.
            _processEmail.SendEmailsFromDiskAsync();
            // SendEmailsFromDiskAsync returns before the send completes, so the test waits for the
            // message in Sent.
            WaitFor(() => Directory.Exists(_sent) && Directory.GetFiles(_sent, "*.eml").Length == 1);
        }

        [Fact]
        public void TestMail_IsSentAndReceivedThroughTheOutlookPlugIn_AndTheProfileAccountsAreListed()
        {
            TestEmailEventArgs send = new TestEmailEventArgs();
            send.Emailsettings.EmailAddress = "me@example.com";
            send.Emailsettings.EmailServerType = new ServerType("OUTLOOK", "OUTLOOK");
            send.Message.Subject = "Test mail";
            send.Message.AddTo("me@example.com", "me@example.com");
            _processEmail.SendTestEmailAsync(send);
            // Passed must be true, with the server error as the failure message.
            Assert.True(send.Passed, send.EmailServerErrorMessage);

            TestEmailEventArgs receive = new TestEmailEventArgs();
            receive.Emailsettings.EmailAddress = "me@example.com";
            _processEmail.ReceiveTestEmailAsync(receive);
            Assert.True(receive.Passed);

            // As the account wizard asks the OUTLOOK plug-in for the profile's accounts.
            Type plugIn = EmailServerAssemblyTypes.GetAssembly(new ServerType("OUTLOOK", "OUTLOOK")).GetTypes().Single(t => t.BaseType == typeof(EmailExtensionBase));
            // Finds the single plug-in type derived from EmailExtensionBase, creates it with its
            // parameterless constructor, then calls the parameterless GetProfileAccountNames by
            // reflection.
            object names = plugIn.GetMethod("GetProfileAccountNames", new Type[] { }).Invoke(Activator.CreateInstance(plugIn), null);
            // The account addresses come back in the same order as in accounts.txt.
            Assert.Equal(new[] { "me@example.com", "sales@example.com" }, (List<string>)names);
        }
    }
}
