/*
 * Drives the Outlook add-in through its form regions in one process-wide host. AddinHost's static
 * constructor prepares a temp profile with one account, points the Outlook and GData stores at
 * temp folders, starts the add-in once and reaches its settings by reflection. Tests open windows
 * with Open, pick files and a delivery with Compose, send with SendAndReceive and read the results
 * back from the Inbox. Meanwhile AnswerForms answers the add-in's dialogs from a WinForms timer so
 * that modal calls return. Private members are reached by name through Field and Call. Because
 * every test shares the same add-in and settings, the constructor resets the settings, and tests
 * that change files restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.torratia.common.controls.data;
using com.torratia.emaillistener;
using com.torratia.filetransfer.custom;
using com.torratia.outlookattachmenthandler;
using Microsoft.Office.Tools.Outlook;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace BackEnd.Tests
{
    /// <summary>
    /// The Outlook add-in started once per run, as the example host starts it, in a stand-in
    /// Outlook whose store and Google Docs folder are temp folders.
    /// </summary>
    public static class AddinHost
    {
        /// <summary>
        /// One folder per run; the static fields are filled when AddinHost is first touched, so
        /// every test shares this Store, Outlook instance and add-in.
        /// </summary>
        public static readonly string Store = Path.Combine(Path.GetTempPath(), "OutlookAddinTests", Guid.NewGuid().ToString("N"));
        public static readonly Outlook.ApplicationClass Outlook;
        public static readonly ThisAddIn AddIn;
        public static readonly ApplicationSettingsBase Settings;

        /// <summary>
        /// Order matters: the accounts file and both store variables must be in place before the
        /// Outlook application and the add-in are created at the end.
        /// </summary>
        static AddinHost()
        {
            Directory.CreateDirectory(Store);
            // This copy at the top of Store is the master; a test that empties the store's own
            // copy restores it from here.
            File.WriteAllText(Path.Combine(Store, "accounts.txt"), "Me <me@example.test>");
            Environment.SetEnvironmentVariable("OUTLOOK_STORE", Path.Combine(Store, "store"));
            Environment.SetEnvironmentVariable("GDATA_STORE", Path.Combine(Store, "gdata"));
            Directory.CreateDirectory(Path.Combine(Store, "store"));
            // The store reads its accounts from this copy, which is the one tests change.
            File.Copy(Path.Combine(Store, "accounts.txt"), Path.Combine(Store, "store", "accounts.txt"));
            // The add-in sends every part folder in its shared upload caches: leftovers of a broken run go first.
            foreach (string left in Directory.GetDirectories(Common.UploadGoogleCacheDirectory).Concat(Directory.GetDirectories(Common.UploadFTPCacheDirectory)))
                Directory.Delete(left, true);
            // The application class opens its store from OUTLOOK_STORE, set a few steps earlier.
            Outlook = new Outlook.ApplicationClass();
            AddIn = new ThisAddIn();
            // Hands the add-in its Outlook application as a host would at start-up.
            AddIn.InternalInitialize(Outlook);
            // The settings class lives inside the add-in's assembly, so it is found by its type
            // name and read through its static Default property; writing through the indexer
            // changes the add-in's own settings.
            Settings = (ApplicationSettingsBase)typeof(ThisAddIn).Assembly.GetType("OutlookAttachmentHandler.Properties.Settings").GetProperty("Default").GetValue(null);
        }
    }

    public class OutlookAddinTests : IClassFixture<FtpServerFixture>
    {
        /// <summary>
        /// Public and private, instance and static, so Field and Call can reach the add-in's
        /// private controls and handlers.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        readonly FtpServerFixture server;

        /// <summary>
        /// xUnit runs this before each test, so every test starts with composing on, no delivery
        /// mode, no Google account and a 2,000,000-byte size limit.
        /// </summary>
        public OutlookAddinTests(FtpServerFixture server)
        {
            this.server = server;
            // The settings are shared by every test, so values a previous test changed would
            // otherwise carry over.
            AddinHost.Settings["EnableComposing"] = true;
            AddinHost.Settings["FileOperationMode"] = "";
            AddinHost.Settings["GoogleEmailAddress"] = "";
            AddinHost.Settings["GooglePassword"] = "";
            AddinHost.Settings["MaximumAttachmentSize"] = 2000000L;
        }

        /// <summary>
        /// GetField and GetMethod return null for an unknown name, which then ends in a
        /// NullReferenceException; an overloaded method name makes GetMethod throw an ambiguity
        /// exception.
        /// </summary>
        static object Field(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }
        static object Call(object o, string name, params object[] args) { return o.GetType().GetMethod(name, Any).Invoke(o, args); }
        /// <summary>
        /// Reads the shown text of a control held in the named field.
        /// </summary>
        static string Text(object o, string label) { return ((Control)Field(o, label)).Text; }

        /// <summary>Opens the item's window as the host does, shown so that the regions load.</summary>
        static List<IFormRegion> Open(Outlook.MailItem mail, Outlook.OlFormRegionMode mode, out Form window)
        {
            Outlook.Inspector inspector = mail.GetInspector;
            // ToList makes the add-in build the regions now, before the window that hosts them
            // exists.
            List<IFormRegion> regions = AddinHost.AddIn.OpenFormRegions(inspector, mail, mode).ToList();
            window = new Form();
            foreach (IFormRegion region in regions)
                window.Controls.Add((Control)region);
            window.Show();
            Application.DoEvents();
            // Closing the window closes the inspector's regions, so a test releases its regions by
            // closing its window.
            window.FormClosed += delegate { AddinHost.AddIn.CloseFormRegions(inspector); };
            return regions;
        }

        /// <summary>
        /// Holds the texts of the current AnswerMessageBoxes run. Being static, it lets code inside
        /// that run's action wait for a box to appear, with answered.Count &gt; 0.
        /// </summary>
        static List<string> answered;

        /// <summary>Runs the action, answering each open form that fits with the answer, once it was handed to seen.</summary>
        static void AnswerForms(Func<Form, bool> fits, DialogResult answer, Action<Form> seen, Action action)
        {
            // A WinForms timer ticks on the UI thread, including inside the message loop of a
            // modal dialog the action opens, which is what lets forms shown during the action be
            // answered.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // The matching forms are copied first, since answering a modal form closes it and
                // changes OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(fits).ToList())
                {
                    seen(form);
                    // Setting DialogResult on a modal form closes it, and the blocked ShowDialog
                    // call returns with this answer.
                    form.DialogResult = answer;
                }
            };
            timer.Start();
            // The timer is stopped even when the action throws, so it cannot answer forms in later
            // tests.
            try { action(); }
            finally { timer.Stop(); }
        }

        /// <summary>Runs the action, answering each message box it shows (Cancel unless told); returns their texts.</summary>
        static List<string> AnswerMessageBoxes(Action action, DialogResult answer = DialogResult.Cancel)
        {
            // texts and answered are the same list, so waiting on answered inside the action sees
            // the boxes as they are answered.
            List<string> texts = answered = new List<string>();
            // Message boxes are recognised by a type name containing "MessageBox". The recorded
            // text joins all of the form's string fields with "|", and callers that want the first
            // field split on "|" and take index 0.
            AnswerForms(f => f.GetType().Name.Contains("MessageBox"), answer,
                form => texts.Add(String.Join("|", form.GetType().GetFields(Any).Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(form)))), action);
            return texts;
        }

        static string NewFile(long size)
        {
            // Zero-filled content under a unique name in the run folder; tests that need text
            // overwrite it.
            string path = Path.Combine(AddinHost.Store, Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        /// <summary>A new mail to the profile's own address, its compose region open with the file chosen and the delivery set.</summary>
        static object Compose(string subject, string file, string delivery, out Outlook.MailItem mail, out Form window)
        {
            mail = (Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem);
            mail.To = "me@example.test";
            mail.Subject = subject;
            mail.HTMLBody = "<html><head></head><body><p>hello</p></body></html>";
            object region = Open(mail, Outlook.OlFormRegionMode.olFormRegionCompose, out window).Single();
            // A null file leaves the region's list empty, for tests that attach directly to the
            // mail instead.
            if (file != null)
                Call(region, "AddFile", file);
            ComboBox target = (ComboBox)Field(region, "cboUploadTarget");
            // The delivery is chosen by item value, such as "EMAIL", "GOOGLE" or "FTP"; First
            // throws if no item has that value.
            target.SelectedItem = target.Items.Cast<ComboBoxItem>().First(i => (string)i.ItemValue == delivery);
            return region;
        }

        /// <summary>Pumps the window messages, through which the add-in's workers report back, until the condition holds (30 s at most).</summary>
        static void WaitFor(Func<bool> condition)
        {
            // Gives up quietly after 30 seconds instead of failing; callers assert after the wait.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
        }

        static Outlook.MailItem[] Inbox(string subject)
        {
            // Subjects are matched by prefix and sorted, so "<subject> - Instruction" comes before
            // "<subject> - Part 1" and the parts follow in order.
            return AddinHost.Outlook.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Items.Cast<Outlook.MailItem>().Where(m => m.Subject.StartsWith(subject)).OrderBy(m => m.Subject).ToArray();
        }

        /// <summary>Sends the mail as the example host does (its window closes once the add-in took it) and waits for count mails of the subject in the Inbox.</summary>
        static Outlook.MailItem[] SendAndReceive(Outlook.MailItem mail, Form window, int count, DialogResult answer = DialogResult.Cancel)
        {
            // Each message box shown while sending is answered, with Cancel unless told otherwise.
            AnswerMessageBoxes(mail.Send, answer);
            window.Close();
            // The part mails arrive through the add-in's workers, so messages are pumped until
            // count mails carry the subject.
            WaitFor(() => Inbox(mail.Subject).Length >= count);
            return Inbox(mail.Subject);
        }

        /// <summary>What the read region's Download does once the folder is chosen: the add-in's download into a new folder, whose files come back.</summary>
        static string[] Download(Outlook.MailItem received)
        {
            Form window;
            object read = Open(received, Outlook.OlFormRegionMode.olFormRegionRead, out window).Single();
            // The read region keeps the parsed attachment in a private field, and its storage type
            // selects the FTP or the cloud download.
            TorraTiaAttachment attachment = (TorraTiaAttachment)Field(read, "torraTiaAttachment");
            string folder = Path.Combine(AddinHost.Store, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The FTP route also needs the server the region chose, read from its SelectedServer
            // field.
            bool ftp = attachment.FileOperationType == FileOperationEnum.FTP;
            Assert.Contains("Download Complete", AnswerMessageBoxes(delegate
            {
                if (ftp)
                    AddinHost.AddIn.ProcessFTPDownload((FTPServers.ServerRow)Field(read, "SelectedServer"), attachment, folder);
                else
                    AddinHost.AddIn.ProcessCloudDownload(attachment, folder);
                // Both downloads report back with a message box; waiting inside the action keeps
                // the timer answering until that box has been seen.
                WaitFor(() => answered.Count > 0);
            }).Select(m => m.Split('|')[0]));
            window.Close();
            // The folder is new, so it holds only the downloaded files.
            return Directory.GetFiles(folder);
        }

        [Fact]
        public void StartedAddInShowsComposeRegionThatCountsFilesAndSavesItsSettings()
        {
            Form window;
            Outlook.MailItem mail = (Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem);
            List<IFormRegion> regions = Open(mail, Outlook.OlFormRegionMode.olFormRegionCompose, out window);
            try
            {
                object region = regions.Single();
                Assert.Equal("AttachmentRegion", region.GetType().Name);
                // A file of 1,500,000 bytes added twice still counts as one attachment.
                string file = NewFile(1500000);
                Call(region, "AddFile", file);
                Call(region, "AddFile", file);
                ComboBox maxSize = (ComboBox)Field(region, "cboMaxSize");
                // The size is chosen by its shown text, with thousands separators.
                maxSize.SelectedItem = "500,000";
                Assert.Equal("1", Text(region, "lblNumberOfAttachments"));
                Assert.Equal("4", Text(region, "lblNumberOfEmails"));
                Assert.Equal(new[] { new FileInfo(file).FullName }, (string[])Call(region, "GetFilePaths"));
                // Choosing a size in the combo box saves it to the settings at once. At this limit
                // the region shows four mails for the one file.
                Assert.Equal(500000L, AddinHost.Settings["MaximumAttachmentSize"]);

                ComboBox target = (ComboBox)Field(region, "cboUploadTarget");
                target.SelectedItem = target.Items.Cast<ComboBoxItem>().First(i => (string)i.ItemValue == "GOOGLE");
                Assert.Equal(FileOperationEnum.GoogleDocs, (FileOperationEnum)Call(region, "GetFileOperationMode"));
                Assert.Equal(FileOperationEnum.Download, Enum.Parse(typeof(FileOperationEnum), (string)AddinHost.Settings["FileOperationMode"]));
            }
            finally
            {
                window.Close();
            }
        }

        [Fact]
        public void ComposeRegionIsRefusedWhenComposingIsOffAndInReadMode()
        {
            Form window;
            // With composing off, no compose region opens.
            AddinHost.Settings["EnableComposing"] = false;
            Assert.Empty(Open((Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem), Outlook.OlFormRegionMode.olFormRegionCompose, out window));
            window.Close();
            AddinHost.Settings["EnableComposing"] = true;
            // With composing on, read mode on a mail without the add-in's attachment file opens no
            // region either.
            Assert.Empty(Open((Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem), Outlook.OlFormRegionMode.olFormRegionRead, out window));
            window.Close();
        }

        [Fact]
        public void SendWithGoogleChosenAndNoAccountIsRefusedWithItsMessage()
        {
            Form window;
            Outlook.MailItem mail = (Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem);
            mail.To = "someone@example.test";
            mail.HTMLBody = "<html><body><p>hello</p></body></html>";
            object region = Open(mail, Outlook.OlFormRegionMode.olFormRegionCompose, out window).Single();
            try
            {
                Call(region, "AddFile", NewFile(1000));
                ComboBox target = (ComboBox)Field(region, "cboUploadTarget");
                target.SelectedItem = target.Items.Cast<ComboBoxItem>().First(i => (string)i.ItemValue == "GOOGLE");
                // Counting the store's Sent files before and after shows that the mail was held
                // back.
                int sent = Directory.GetFiles(Path.Combine(AddinHost.Store, "store", "Sent")).Length;
                List<string> messages = AnswerMessageBoxes(mail.Send);
                Assert.Contains(messages, m => m.Contains("Please enter the Google Document account information to use."));
                Assert.Equal(sent, Directory.GetFiles(Path.Combine(AddinHost.Store, "store", "Sent")).Length);
            }
            finally
            {
                window.Close();
            }
        }

        // Sends and downloads that fail, attachments taken over, and the compose region's FTP Edit and file dialog.

        /// <summary>Runs the action, closing each open form of the type named with Cancel; returns the forms closed.</summary>
        static List<Form> CancelForms(string typeName, Action action)
        {
            // closed records each form it has handled.
            List<Form> closed = new List<Form>();
            // The Contains check keeps a form from being handed to closed again on later ticks, so
            // each dialog appears once in the result.
            AnswerForms(f => f.GetType().Name == typeName && !closed.Contains(f), DialogResult.Cancel, closed.Add, action);
            return closed;
        }

        [Fact]
        public void PartMailThatFailsToSendStopsTheInstructionMail()
        {
            // A 500,000-byte limit makes the 1,200,000-byte file go as several part mails plus an
            // instruction.
            AddinHost.Settings["MaximumAttachmentSize"] = 500000L;
            string subject = "Failed part " + Guid.NewGuid().ToString("N");
            Outlook.MailItem mail;
            Form window;
            Compose(subject, NewFile(1200000), "EMAIL", out mail, out window);
            bool failed = false;
            // The add-in raises this event when a part upload fails; the handler only records that
            // it happened.
            com.torratia.fileuploaddownload.common.UploadFileExceptionEventHandler onFailure = delegate { failed = true; };
            AddinHost.AddIn.UploadFileExceptionEvent += onFailure;
            // The part mails go out through a new Outlook session, which then finds no account to send from.
            string accounts = Path.Combine(AddinHost.Store, "store", "accounts.txt");
            // Emptying the store's accounts file leaves the new session no account to send from;
            // the finally block restores it from the master copy.
            File.WriteAllText(accounts, "");
            try
            {
                AnswerMessageBoxes(mail.Send);
                window.Close();
                // Waits until either the failure is reported or an instruction mail arrives, so
                // the assertions can tell which came first.
                WaitFor(() => failed || Inbox(subject).Any(m => m.Subject.EndsWith(" - Instruction")));
            }
            finally
            {
                File.Copy(Path.Combine(AddinHost.Store, "accounts.txt"), accounts, true);
                // The handler is removed so failures in later tests do not reach this local.
                AddinHost.AddIn.UploadFileExceptionEvent -= onFailure;
            }
            // The failure must be reported, and no instruction mail may follow it.
            Assert.True(failed);
            Assert.DoesNotContain(Inbox(subject), m => m.Subject.EndsWith(" - Instruction"));
        }

        [Fact]
        public void EmailPartsSendLeavesNoEncryptedCopyOfTheFile()
        {
            // Starting one second back lets copies written within the same second still count.
            DateTime start = DateTime.Now.AddSeconds(-1);
            // Encrypted in 8-byte blocks, the file's copy is 1,234,568 bytes long.
            string file = NewFile(1234567);
            Outlook.MailItem mail;
            Form window;
            Compose("Leftovers " + Guid.NewGuid().ToString("N"), file, "EMAIL", out mail, out window);
            Outlook.MailItem received = SendAndReceive(mail, window, 1).Single();
            Assert.Contains(received.Attachments.Cast<Outlook.Attachment>(), a => a.Size == 1234568);
            // Only .enc files of that exact length written since start count, so files from other
            // runs in the shared temp folder are ignored.
            Func<FileInfo[]> copies = () => new DirectoryInfo(com.torratia.emaillibrary.ZipHelper.GetTempPath()).GetFiles("*.enc").Where(f => f.Length == 1234568 && f.LastWriteTime >= start).ToArray();
            // Gives the add-in time to remove its copy after sending before the check.
            WaitFor(() => copies().Length == 0);
            Assert.Empty(copies());
        }

        [Fact]
        public void BlockedAttachmentTakenOverOnYesGoesWithTheInstructionMail()
        {
            Outlook.MailItem mail;
            Form window;
            Compose("Blocked yes " + Guid.NewGuid().ToString("N"), null, "EMAIL", out mail, out window);
            // An .exe attachment is of the blocked kind, and the Yes answer lets the add-in take
            // it over.
            string file = Path.Combine(AddinHost.Store, Guid.NewGuid().ToString("N") + ".exe");
            File.WriteAllBytes(file, new byte[1000]);
            mail.Attachments.Add(file, Outlook.OlAttachmentType.olByValue, 0, Path.GetFileName(file));
            // The single mail that arrives is the instruction mail, which carries the taken-over
            // file.
            Outlook.MailItem received = SendAndReceive(mail, window, 1, DialogResult.Yes).Single();
            Assert.EndsWith(" - Instruction", received.Subject);
            // The file goes encrypted (1,008 bytes), its name after that of its temp copy.
            Assert.Contains(received.Attachments.Cast<Outlook.Attachment>(), a => a.FileName.EndsWith(Path.GetFileName(file)) && a.Size == 1008);
        }

        [Fact]
        public void DownloadEndingAbortedOrWithAnOutlookErrorIsNotReportedComplete()
        {
            // Each completion handler is called directly with an aborted or a COM error result,
            // and neither may show the "Download Complete" box.
            foreach (string handler in new[] { "GoogleDownloadWorker_RunWorkerCompleted", "DownloadWorker_RunWorkerCompleted" })
                foreach (Exception error in new Exception[] { new SystemException("Aborted"), new System.Runtime.InteropServices.COMException("The operation failed.") })
                    Assert.DoesNotContain("Download Complete", AnswerMessageBoxes(() => Call(AddinHost.AddIn, handler, null, new System.ComponentModel.RunWorkerCompletedEventArgs(null, error, false))).Select(m => m.Split('|')[0]));
        }

        [Fact]
        public void FtpEditWithNoServerFileYetOpensTheNewServerDialog()
        {
            // This is the servers file the region reads. It is moved aside so the region finds
            // none, and it is put back in finally.
            string serversFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorraTia.com", "FTPServers.xml");
            string aside = serversFile + ".aside";
            if (File.Exists(serversFile))
                File.Move(serversFile, aside);
            AddinHost.Settings["FileOperationMode"] = "FTP";
            Form window;
            object region = Open((Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem), Outlook.OlFormRegionMode.olFormRegionCompose, out window).Single();
            try
            {
                // Cancel closes the dialog, and exactly one FTPSettings dialog must have opened.
                Form dialog = CancelForms("FTPSettings", () => Call(region, "cmdFTPEdit_Click", null, EventArgs.Empty)).Single();
                // A selected id of -1 shows the dialog opened for a new server, not an existing
                // one.
                Assert.Equal(-1, dialog.GetType().GetProperty("SelectedFTPServerID").GetValue(dialog));
            }
            finally
            {
                window.Close();
                if (File.Exists(aside))
                    File.Move(aside, serversFile);
            }
        }

        [Fact]
        public void FilesChosenTogetherWithNoMaximumSizeAskForItOnce()
        {
            // A size that is not in the region's list: none is selected.
            AddinHost.Settings["MaximumAttachmentSize"] = 1L;
            Form window;
            object region = Open((Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem), Outlook.OlFormRegionMode.olFormRegionCompose, out window).Single();
            string[] files = { NewFile(100), NewFile(200), NewFile(300) };
            // Answers the dialog titled "Select Attachment" by typing the three paths, each
            // quoted, into its editable name box and clicking Open; the timer stops at the first
            // dialog it finds.
            Timer choose = new Timer { Interval = 100 };
            choose.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Select Attachment").ToList())
                {
                    choose.Stop();
                    dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = String.Join(" ", files.Select(f => "\"" + f + "\""));
                    dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                }
            };
            choose.Start();
            try
            {
                // OK answers the size prompt. All three files are added, and the prompt must
                // appear only once for them.
                List<string> messages = AnswerMessageBoxes(() => Call(region, "cmdBrowse_Click", null, EventArgs.Empty), DialogResult.OK);
                Assert.Equal(3, ((string[])Call(region, "GetFilePaths")).Length);
                Assert.Single(messages, m => m.Contains("Please select the 'Maximum Attachment Size'."));
            }
            finally
            {
                choose.Stop();
                window.Close();
            }
        }

        [Fact]
        public void ReadRegionShowsTheTorraTiaAttachmentOfAReceivedMail()
        {
            // Files of 1,024 and 2,048 bytes give the 3,072-byte total the region must show.
            TorraTiaAttachment attachment = new TorraTiaAttachment("id1", "", 0, "me@gmail.example", "pw", new[] { NewFile(1024), NewFile(2048) });
            attachment.FileOperationType = FileOperationEnum.GoogleDocs;
            // Three part names give the part count of 3, separate from the two file names listed.
            attachment.FilePartNames = new[] { "p1", "p2", "p3" };
            string error;
            string path = attachment.ToXMLFilePath(out error);
            Outlook.MailItem mail = (Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem);
            // A mail carrying this file opens the read region, while the plain new mail at the end
            // opens none.
            mail.Attachments.Add(path, Outlook.OlAttachmentType.olByValue, 0, "torratia.attach");
            Form window;
            object region = Open(mail, Outlook.OlFormRegionMode.olFormRegionRead, out window).Single();
            try
            {
                Assert.Equal("DownloadPartsRegion", region.GetType().Name);
                Assert.Equal("Google Docs", Text(region, "lblStorageType"));
                Assert.Equal("3", Text(region, "lblNumberOfParts"));
                Assert.Equal(com.torratia.emaillistener.Common.FormatSize(3072), Text(region, "lblTotalSize"));
                Assert.Equal(2, ((ListBox)Field(region, "listFileNames")).Items.Count);
            }
            finally
            {
                window.Close();
            }
            Form none;
            // Without the attachment file, no read region opens.
            Assert.Empty(Open((Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem), Outlook.OlFormRegionMode.olFormRegionRead, out none));
            none.Close();
        }

        [Fact]
        public void SendAsEmailPartsSendsEncryptedPartMailsAndAnInstructionThatTheScanFindsComplete()
        {
            // At a 500,000-byte limit the 1,200,000-byte file goes as four part mails plus an
            // instruction, five mails in all.
            AddinHost.Settings["MaximumAttachmentSize"] = 500000L;
            string subject = "Parts " + Guid.NewGuid().ToString("N");
            Outlook.MailItem mail;
            Form window;
            Compose(subject, NewFile(1200000), "EMAIL", out mail, out window);
            Outlook.MailItem[] received = SendAndReceive(mail, window, 5);
            // The Inbox sort puts the instruction first and then parts 1 to 4.
            Assert.Equal(new[] { " - Instruction", " - Part 1", " - Part 2", " - Part 3", " - Part 4" }, received.Select(m => m.Subject.Substring(subject.Length)));
            Assert.Contains(received[0].Attachments.Cast<Outlook.Attachment>(), a => a.FileName == "request.zip");
            // A part's file name ends "_Part_1_4.txt", part one of four.
            Assert.EndsWith("_Part_1_4.txt", received[1].Attachments.Cast<Outlook.Attachment>().Single().FileName);

            IncomingMultiParts dialog = new IncomingMultiParts(AddinHost.AddIn);
            dialog.Show();
            // Runs one scan over the Inbox and waits for the completion event, then reads this
            // subject's row: column 1 holds the subject and column 3 the status.
            Func<string> scan = delegate
            {
                bool done = false;
                IncomingMultiParts.CheckForMultiPartsCompleteEvent onDone = delegate { done = true; };
                dialog.CheckForMultiPartsComplete += onDone;
                dialog.InitiateCheckingForMultiParts(AddinHost.Outlook.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Items, ProcessInitiatedTypeEnum.User);
                WaitFor(() => done);
                dialog.CheckForMultiPartsComplete -= onDone;
                // Single fails the test if the scan shows no row, or more than one, for the
                // subject.
                return (string)dialog.MultiPartsGrid().Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[1].Value == subject).Cells[3].Value;
            };
            Assert.Equal("Ready", scan());
            // received[3] is Part 3; deleting it leaves the group incomplete for the second scan.
            received[3].Delete();
            Assert.Equal("Not Ready", scan());
            dialog.Close();
        }

        [Fact]
        public void SendThroughGoogleDocsThenDownloadFromTheReceivedMailWithTheSendersKeyOnly()
        {
            AddinHost.Settings["GoogleEmailAddress"] = "me@gmail.example";
            // The password is stored as the add-in's Encrypt output, as its settings keep it.
            AddinHost.Settings["GooglePassword"] = com.torratia.filetransfer.FileTransfer.Encrypt("pw");
            string file = NewFile(0);
            // 700,000 characters of text, so the comparison after download is on text.
            File.WriteAllText(file, new string('g', 700000));
            Outlook.MailItem mail;
            Form window;
            object region = Compose("Google " + Guid.NewGuid().ToString("N"), file, "GOOGLE", out mail, out window);
            ((TextBox)Field(region, "txtGoogleEncryptionKey")).Text = "k3y";
            Outlook.MailItem received = SendAndReceive(mail, window, 1).Single();
            Assert.Contains("delivered by the TorraTia Attachment Handler", received.HTMLBody);
            Assert.Contains("<p>hello</p>", received.HTMLBody);

            object read = Open(received, Outlook.OlFormRegionMode.olFormRegionRead, out window).Single();
            ((TextBox)Field(read, "txtEncryptionKey")).Text = "wrong";
            // A wrong key is refused with a message naming the mismatch.
            Assert.Contains(AnswerMessageBoxes(() => Call(read, "cmdDownload_Click", null, EventArgs.Empty)), m => m.Contains("The encryption key entered does not match the key used by the sender."));
            window.Close();
            // The add-in's own download then gives back the original text under the original file
            // name.
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(Download(received).Single(f => Path.GetFileName(f) == Path.GetFileName(file))));
        }

        [Fact]
        public void SendThroughFtpThenDownloadFromTheReceivedMail()
        {
            FTPServers servers = new FTPServers();
            FTPServers.ServerRow row = servers.Server.NewServerRow();
            // ID 7 is the value the LastFTPServerSelectedID setting points at below; host and port
            // reach the fixture's local server.
            row.ID = 7;
            row.DisplayName = "Test FTP";
            row.Host = "127.0.0.1";
            row.Port = server.Port;
            row.ServerType = "FTP";
            row.LogonType = "Normal";
            row.UserID = "tester";
            row.Password = com.torratia.filetransfer.FileTransfer.Encrypt("secret");
            row.Account = "";
            row.RootDirectory = "/";
            servers.Server.AddServerRow(row);
            // Where the FTP Edit dialog saves it, and where the compose region and the add-in read it.
            string serversFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorraTia.com", "FTPServers.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(serversFile));
            servers.WriteXml(serversFile);
            // Makes the region pick the server written above.
            AddinHost.Settings["LastFTPServerSelectedID"] = 7;
            string file = NewFile(0);
            // 3,000,000 characters, above the 2,000,000-byte limit the constructor sets.
            File.WriteAllText(file, new string('f', 3000000));
            Outlook.MailItem mail;
            Form window;
            Compose("FTP " + Guid.NewGuid().ToString("N"), file, "FTP", out mail, out window);
            Outlook.MailItem received = SendAndReceive(mail, window, 1).Single();
            Assert.Contains("delivered by the TorraTia Attachment Handler", received.HTMLBody);
            // The server root must hold a first-part file, somewhere in its subfolders.
            Assert.NotEmpty(Directory.GetFiles(server.Root, "*_Part_1_*", SearchOption.AllDirectories));
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(Download(received).Single(f => Path.GetFileName(f) == Path.GetFileName(file))));
        }

        [Fact]
        public void UpdateCheckOffersTheNewerVersionTheUpdateServiceKnows()
        {
            string list = Path.Combine(AddinHost.Store, "updates.txt");
            // A list file offering version 99.0, which the add-in reads through
            // TORRATIA_UPDATE_LIST.
            File.WriteAllText(list, "YOUR_CLIENT_ID 99.0 http://localhost:9/TorraTiaOutlook2007Plugin.exe");
            Environment.SetEnvironmentVariable("TORRATIA_UPDATE_LIST", list);
            List<string> messages = AnswerMessageBoxes(delegate
            {
                Call(AddinHost.AddIn, "CheckForUpdates");
                // The check reports with a message box; the No answer declines the offer.
                WaitFor(() => answered.Count > 0);
            }, DialogResult.No);
            // Cleared again so that no later update check reads this list.
            Environment.SetEnvironmentVariable("TORRATIA_UPDATE_LIST", null);
            Assert.Contains(messages, m => m.StartsWith("An updated version is available: 99.0,"));
        }

        [Fact]
        public void OversizeAttachmentsGoAsEmailPartsWhenTheUserAgrees()
        {
            // A 100,000-byte limit with a 300,000-byte file attached directly to the mail; the Yes
            // answer lets the add-in send it as parts.
            AddinHost.Settings["MaximumAttachmentSize"] = 100000L;
            Outlook.MailItem mail;
            Form window;
            Compose("Oversize " + Guid.NewGuid().ToString("N"), null, "EMAIL", out mail, out window);
            string file = NewFile(300000);
            mail.Attachments.Add(file, Outlook.OlAttachmentType.olByValue, 0, Path.GetFileName(file));
            // Six mails must arrive, the instruction first and then the parts.
            Outlook.MailItem[] received = SendAndReceive(mail, window, 6, DialogResult.Yes);
            Assert.EndsWith(" - Instruction", received[0].Subject);
            Assert.Equal(6, received.Length);
            // None of the mails carries the file under its original name.
            Assert.DoesNotContain(received.SelectMany(m => m.Attachments.Cast<Outlook.Attachment>()), a => a.FileName == Path.GetFileName(file));
        }

        // The multipart scan window and the read region, each kept to its own run and mail.

        /// <summary>Files a mail in the Inbox as the scan reads it: its header data in the body's TorraTia tag.</summary>
        static Outlook.MailItem Deliver(string subject, string headerData)
        {
            Outlook.MailItem mail = (Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem);
            mail.To = "me@example.test";
            mail.Subject = subject;
            // The header data goes into a meta tag in the head, of the form
            // "<prefix>:MultiPart:<id>_Part_<n>_<total>" or
            // "<prefix>:MultiPart:<id>_AttachmentInfo".
            mail.HTMLBody = "<html><head><meta name=TorraTia content=\"" + headerData + "\"></head><body><p>part</p></body></html>";
            // Move files the mail straight into the Inbox without sending it.
            return (Outlook.MailItem)mail.Move(AddinHost.Outlook.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox));
        }

        /// <summary>Scans the Inbox in the window as the Multipart mail button does, running the action once the scan started; returns whether the run was reported cancelled.</summary>
        static bool Scan(IncomingMultiParts dialog, Action started = null)
        {
            // Stays null until the completion event fires; if the 30 seconds run out first,
            // reading Value throws.
            bool? cancelled = null;
            IncomingMultiParts.CheckForMultiPartsCompleteEvent onDone = delegate(object source, int found, bool runCancelled) { cancelled = runCancelled; };
            dialog.CheckForMultiPartsComplete += onDone;
            dialog.InitiateCheckingForMultiParts(AddinHost.Outlook.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Items, ProcessInitiatedTypeEnum.User);
            // started runs right after the scan begins, which is how a test cancels it midway.
            if (started != null)
                started();
            // The scan reports back through window messages, which WaitFor pumps.
            WaitFor(() => cancelled.HasValue);
            dialog.CheckForMultiPartsComplete -= onDone;
            return cancelled.Value;
        }

        /// <summary>Runs the checks in a new scan window, then closes it and takes the mails out of the Inbox.</summary>
        static void InScanWindow(List<Outlook.MailItem> mails, Action<IncomingMultiParts> checks)
        {
            IncomingMultiParts dialog = new IncomingMultiParts(AddinHost.AddIn);
            dialog.Show();
            try
            {
                checks(dialog);
            }
            finally
            {
                dialog.Close();
                // Deleting the mails keeps later scans from seeing this test's groups.
                mails.ForEach(m => m.Delete());
            }
        }

        /// <summary>The status the scan window shows for the group of the subject, null if it shows none.</summary>
        static string Status(IncomingMultiParts dialog, string subject)
        {
            // SingleOrDefault gives null when there is no row and throws if two rows share the
            // subject.
            return dialog.MultiPartsGrid().Rows.Cast<DataGridViewRow>().Where(r => (string)r.Cells[1].Value == subject).Select(r => (string)r.Cells[3].Value).SingleOrDefault();
        }

        [Fact]
        public void ScanShowsItsGroupsAndLogsTheErrorOfAMalformedPartMailAndCallsAGroupWithOnlyItsInstructionNotReady()
        {
            // The Scan group has its instruction and its only part, "_Part_1_1". The Broken mail
            // has "x" where its part number goes, and the Early group has only an instruction.
            string id = Guid.NewGuid().ToString("N"), subject = "Scan " + id, early = "Early " + id;
            List<Outlook.MailItem> mails = new List<Outlook.MailItem>
            {
                Deliver(subject + " - Instruction", "Scan:MultiPart:" + id + "_AttachmentInfo"),
                Deliver(subject + " - Part 1", "Scan:MultiPart:" + id + "_Part_1_1"),
                Deliver("Broken " + id + " - Part 1", "Broken:MultiPart:b" + id + "_Part_x_1"),
                Deliver(early + " - Instruction", "Early:MultiPart:e" + id + "_AttachmentInfo")
            };
            // The log's text before the scan is kept so that only newly written text is searched.
            string errorLog = com.torratia.logginghandler.Logger.ErrorLogPath;
            Func<string> errors = () => File.Exists(errorLog) ? File.ReadAllText(errorLog) : "";
            string logged = errors();
            InScanWindow(mails, delegate(IncomingMultiParts dialog)
            {
                Assert.False(Scan(dialog));
                // The scan completes without being cancelled, and the complete group shows Ready
                // even with the broken mail in the Inbox.
                Assert.Equal("Ready", Status(dialog, subject));
                Assert.False(((Control)Field(dialog, "panelLoading")).Visible);
                Assert.True(((Control)Field(dialog, "cmdProcess")).Enabled);
                // The bad part number is logged as a FormatException instead of stopping the scan.
                Assert.Contains("FormatException", errors().Substring(logged.Length));
                // A group that has only its instruction shows Not Ready.
                Assert.Equal("Not Ready", Status(dialog, early));
            });
        }

        [Fact]
        public void ScanStoppedByCancelProcessingIsReportedCancelledAndShowsNoGroups()
        {
            string id = Guid.NewGuid().ToString("N"), subject = "Cancel " + id;
            List<Outlook.MailItem> mails = new List<Outlook.MailItem> { Deliver(subject + " - Instruction", "Cancel:MultiPart:" + id + "_AttachmentInfo") };
            // Twenty part mails give the scan enough work that the cancel, issued right after it
            // starts, lands before the end.
            for (int part = 1; part <= 20; part++)
                mails.Add(Deliver(subject + " - Part " + part, "Cancel:MultiPart:" + id + "_Part_" + part + "_20"));
            InScanWindow(mails, delegate(IncomingMultiParts dialog)
            {
                // A cancelled scan is reported cancelled and shows no group.
                Assert.True(Scan(dialog, dialog.CancelProcessing));
                Assert.Null(Status(dialog, subject));
                // A second full scan shows the group Ready, so the cancel leaves nothing behind
                // that spoils the next run.
                Assert.False(Scan(dialog));
                Assert.Equal("Ready", Status(dialog, subject));
            });
        }

        [Fact]
        public void ReadRegionKeepsItsOwnMailsAttachmentWhenAnotherMailIsOpened()
        {
            string[] files = { NewFile(1024), NewFile(2048) };
            Form[] windows = new Form[2];
            object[] regions = new object[2];
            for (int i = 0; i < 2; i++)
            {
                // Each mail carries a different single file, so each region's info can be told
                // apart.
                TorraTiaAttachment attachment = new TorraTiaAttachment("id" + i, "", 0, "me@gmail.example", "pw", new[] { files[i] });
                attachment.FileOperationType = FileOperationEnum.GoogleDocs;
                string error;
                Outlook.MailItem mail = (Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem);
                mail.Attachments.Add(attachment.ToXMLFilePath(out error), Outlook.OlAttachmentType.olByValue, 0, "torratia.attach");
                regions[i] = Open(mail, Outlook.OlFormRegionMode.olFormRegionRead, out windows[i]).Single();
            }
            try
            {
                // The first region is asked for info after the second mail's region was opened,
                // and its text must name only its own file.
                string info = AnswerMessageBoxes(() => Call(regions[0], "cmdInfo_Click", null, EventArgs.Empty)).Single();
                Assert.Contains(Path.GetFileName(files[0]), info);
                Assert.DoesNotContain(Path.GetFileName(files[1]), info);
            }
            finally
            {
                windows[0].Close();
                windows[1].Close();
            }
        }

        [Fact]
        public void BlockedAttachmentTypeIsAskedAboutAndLeftOnTheMailWhenDeclined()
        {
            Outlook.MailItem mail;
            Form window;
            Compose("Blocked " + Guid.NewGuid().ToString("N"), null, "EMAIL", out mail, out window);
            // An .exe file of the blocked kind, attached under its own name.
            string file = Path.Combine(AddinHost.Store, "setup.exe");
            File.WriteAllBytes(file, new byte[1000]);
            mail.Attachments.Add(file, Outlook.OlAttachmentType.olByValue, 0, "setup.exe");
            // The No answer declines the take-over, so the mail goes out as it is.
            List<string> messages = AnswerMessageBoxes(mail.Send, DialogResult.No);
            window.Close();
            Assert.Contains(messages, m => m.Contains("An attachment was detected that is normally blocked by most email servers."));
            WaitFor(() => Inbox(mail.Subject).Length > 0);
            // The received mail still carries the file as its only attachment, under its own name.
            Assert.Equal("setup.exe", Inbox(mail.Subject).Single().Attachments.Cast<Outlook.Attachment>().Single().FileName);
        }
    }
}
