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
    /// The Outlook add-in (011) started once per run, as the example host starts it, in a stand-in
    /// Outlook whose store and Google Docs folder are temp folders.
    /// </summary>
    public static class AddinHost
    {
        public static readonly string Store = Path.Combine(Path.GetTempPath(), "OutlookAddinTests", Guid.NewGuid().ToString("N"));
        public static readonly Outlook.ApplicationClass Outlook;
        public static readonly ThisAddIn AddIn;
        public static readonly ApplicationSettingsBase Settings;

        static AddinHost()
        {
            Directory.CreateDirectory(Store);
            File.WriteAllText(Path.Combine(Store, "accounts.txt"), "Me <me@example.test>");
            Environment.SetEnvironmentVariable("OUTLOOK_STORE", Path.Combine(Store, "store"));
            Environment.SetEnvironmentVariable("GDATA_STORE", Path.Combine(Store, "gdata"));
            Directory.CreateDirectory(Path.Combine(Store, "store"));
            File.Copy(Path.Combine(Store, "accounts.txt"), Path.Combine(Store, "store", "accounts.txt"));
            Outlook = new Outlook.ApplicationClass();
            AddIn = new ThisAddIn();
            AddIn.InternalInitialize(Outlook);
            Settings = (ApplicationSettingsBase)typeof(ThisAddIn).Assembly.GetType("OutlookAttachmentHandler.Properties.Settings").GetProperty("Default").GetValue(null);
        }
    }

    public class OutlookAddinTests : IClassFixture<FtpServerFixture>
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        readonly FtpServerFixture server;

        public OutlookAddinTests(FtpServerFixture server)
        {
            this.server = server;
            AddinHost.Settings["EnableComposing"] = true;
            AddinHost.Settings["FileOperationMode"] = "";
            AddinHost.Settings["GoogleEmailAddress"] = "";
            AddinHost.Settings["GooglePassword"] = "";
            AddinHost.Settings["MaximumAttachmentSize"] = 2000000L;
        }

        static object Field(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }
        static object Call(object o, string name, params object[] args) { return o.GetType().GetMethod(name, Any).Invoke(o, args); }
        static object CallStatic(string type, string name, params object[] args) { return typeof(ThisAddIn).Assembly.GetType(type).GetMethod(name, Any).Invoke(null, args); }
        static string Text(object o, string label) { return ((Control)Field(o, label)).Text; }

        /// <summary>Opens the item's window as the host does, shown so that the regions load.</summary>
        static List<IFormRegion> Open(Outlook.MailItem mail, Outlook.OlFormRegionMode mode, out Form window)
        {
            Outlook.Inspector inspector = mail.GetInspector;
            List<IFormRegion> regions = AddinHost.AddIn.OpenFormRegions(inspector, mail, mode).ToList();
            window = new Form();
            foreach (IFormRegion region in regions)
                window.Controls.Add((Control)region);
            window.Show();
            Application.DoEvents();
            window.FormClosed += delegate { AddinHost.AddIn.CloseFormRegions(inspector); };
            return regions;
        }

        /// <summary>Runs the action, closing each message box it shows; returns their texts.</summary>
        static List<string> AnswerMessageBoxes(Action action)
        {
            List<string> texts = new List<string>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                {
                    texts.Add(String.Join("|", form.GetType().GetFields(Any).Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(form))));
                    form.Close();
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); }
            return texts;
        }

        static string NewFile(long size)
        {
            string path = Path.Combine(AddinHost.Store, Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(path, new byte[size]);
            return path;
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
                string file = NewFile(1500000);
                Call(region, "AddFile", file);
                Call(region, "AddFile", file);
                ComboBox maxSize = (ComboBox)Field(region, "cboMaxSize");
                maxSize.SelectedItem = "500,000";
                Assert.Equal("1", Text(region, "lblNumberOfAttachments"));
                Assert.Equal("4", Text(region, "lblNumberOfEmails"));
                Assert.Equal(new[] { new FileInfo(file).FullName }, (string[])Call(region, "GetFilePaths"));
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
            AddinHost.Settings["EnableComposing"] = false;
            Assert.Empty(Open((Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem), Outlook.OlFormRegionMode.olFormRegionCompose, out window));
            window.Close();
            AddinHost.Settings["EnableComposing"] = true;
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

        [Fact]
        public void GoogleSettingsTestLogsInThroughGoogleDocsAndRefusesMissingData()
        {
            object[] args = { "me@gmail.example", "pw", null };
            Assert.True((bool)CallStatic("com.torratia.outlookattachmenthandler.GoogleSettings", "TestSettings", args), (string)args[2]);
            args = new object[] { "me@gmail.example", "", null };
            Assert.False((bool)CallStatic("com.torratia.outlookattachmenthandler.GoogleSettings", "TestSettings", args));
            Assert.Equal("Missing Google Login Data", args[2]);
        }

        [Fact]
        public void FtpServerTestConnectsWithTheRowsAccountAndRefusesAWrongPassword()
        {
            FTPServers.ServerRow row = new FTPServers().Server.NewServerRow();
            row.Host = "127.0.0.1";
            row.Port = server.Port;
            row.ServerType = "FTP";
            row.LogonType = "Normal";
            row.UserID = "tester";
            row.Password = com.torratia.filetransfer.FileTransfer.Encrypt("secret");
            row.Account = "";
            row.RootDirectory = "/";
            object[] args = { row, null };
            ((IDisposable)CallStatic("com.torratia.outlookattachmenthandler.ThisAddIn", "ConnectFTP", args)).Dispose();
            Assert.Equal("", args[1]);
            row.Password = com.torratia.filetransfer.FileTransfer.Encrypt("wrong");
            args = new object[] { row, null };
            ((IDisposable)CallStatic("com.torratia.outlookattachmenthandler.ThisAddIn", "ConnectFTP", args)).Dispose();
            Assert.Equal("Unable to connect to FTP Server", args[1]);
        }

        [Fact]
        public void ReadRegionShowsTheTorraTiaAttachmentOfAReceivedMail()
        {
            TorraTiaAttachment attachment = new TorraTiaAttachment("id1", "", 0, "me@gmail.example", "pw", new[] { NewFile(1024), NewFile(2048) });
            attachment.FileOperationType = FileOperationEnum.GoogleDocs;
            attachment.FilePartNames = new[] { "p1", "p2", "p3" };
            string error;
            string path = attachment.ToXMLFilePath(out error);
            Outlook.MailItem mail = (Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem);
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
            Assert.Empty(Open((Outlook.MailItem)AddinHost.Outlook.CreateItem(Outlook.OlItemType.olMailItem), Outlook.OlFormRegionMode.olFormRegionRead, out none));
            none.Close();
        }
    }
}
