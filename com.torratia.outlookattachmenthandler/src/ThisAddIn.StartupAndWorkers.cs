using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Outlook = Microsoft.Office.Interop.Outlook;
using com.torratia.common.controls.data;
using com.torratia.emaillibrary;
using com.torratia.emaillistener;
using com.torratia.filetransfer;
using com.torratia.filetransfer.custom;
using com.torratia.filetransfer.custom.requestobjects;
using com.torratia.ftp;
using com.torratia.google;
using com.torratia.logginghandler;
using OutlookAttachmentHandler.Properties;

namespace com.torratia.outlookattachmenthandler
{
    /// <summary>
    /// The add-in's startup and the members its other files use without declaring them.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        /// <summary>Attachment types that most mail servers block.</summary>
        private static readonly string[] BlockedFileTypes = { ".bat", ".cmd", ".com", ".cpl", ".exe", ".hta", ".js", ".lnk", ".msi", ".pif", ".reg", ".scr", ".vbs", ".wsf" };

        private string ftpServersFilePath;
        private string defaultEncryptionKey;
        private long googlePartSize;
        private long maximumEmailSize;
        private BackgroundWorker ftpDownloadWorker;
        private bool bAddInCanbeDisplayed;

        /// <summary>Whether a transfer is under way for the status display.</summary>
        internal bool ShowStatusPane { get; set; }

        #region VSTO generated code

        /// <summary>
        /// ItemSend is hooked first so every send from here on passes through Application_ItemSend.
        /// ClassLoaded is set before the update check runs.
        /// </summary>
        private void InternalStartup()
        {
            this.Application.ItemSend += new Outlook.ApplicationEvents_11_ItemSendEventHandler(Application_ItemSend);
            ClassLoaded = true;
            CheckForUpdates();
        }

        private void InitializeControls()
        {
            this.FormRegionFactories.Add(new AttachmentRegion.AttachmentRegionFactory());
            this.FormRegionFactories.Add(new DownloadPartsRegion.DownloadPartsRegionFactory());
        }

        /// <summary>
        /// Each send mode has its own worker: Google Docs, FTP and e-mail parts.
        /// </summary>
        private void InitializeComponents()
        {
            _sendWorker = SendWorker();
            _uploadWorker = UploadWorker();
            _partWorker = AuxiliaryWorker();
        }

        private void InitializeData()
        {
            // UploadWorker_DoWork uses Namespace to find the Deleted Items folder, so this must
            // run before any FTP send.
            Namespace = this.Application.GetNamespace("MAPI");
        }

        private void BindToData()
        {
        }

        #endregion

        /// <summary>Mail passes unchanged when composing through the add-in is switched off.</summary>
        private bool IsExcludedMailItem(Outlook.MailItem mail)
        {
            // The mail argument is not read, so every item is treated the same while composing is
            // switched off.
            return !Settings.Default.EnableComposing;
        }

        /// <summary>
        /// The sum runs over every attachment, even after a blocked one is found, so totalSize is
        /// always the full total. For example, 1,000 and 2,500 bytes give 3,500.
        /// </summary>
        private bool HasBlockedFileTypes(Outlook.Attachments attachments, out long totalSize)
        {
            totalSize = 0;
            bool blocked = false;
            foreach (Outlook.Attachment attachment in attachments)
            {
                totalSize += attachment.Size;
                // Only the last extension counts, and case is ignored. "a.PDF.EXE" gives ".exe"
                // and is blocked, while "a.exe.txt" is not. A name with no extension never
                // matches.
                if (Array.IndexOf(BlockedFileTypes, Path.GetExtension(attachment.FileName).ToLower()) >= 0)
                {
                    blocked = true;
                }
            }
            return blocked;
        }

        /// <summary>
        /// Connects to the FTP server chosen in the compose region; message is empty on success.
        /// </summary>
        internal FTPWrapper CreateFTPUploadWrapper(out string message)
        {
            // When no server row matches the stored ID, ConnectFTP reports it in message and
            // returns an unconnected wrapper.
            return ConnectFTP(GetServerById(Settings.Default.LastFTPServerSelectedID), out message);
        }

        /// <summary>
        /// An FTP wrapper set up for the server row (logon type, SSL mode, proxy from the settings)
        /// and connected; message is empty on success.
        /// </summary>
        internal static FTPWrapper ConnectFTP(FTPServers.ServerRow server, out string message)
        {
            // Callers must test message, not the result, because a wrapper is returned on every
            // path.
            message = "";
            FTPWrapper ftp = new FTPWrapper();
            if (server == null)
            {
                message = "Unable to determine FTP Server Setting to use";
                return ftp;
            }
            // The comparison ignores case. Any logon type other than Anonymous uses the stored
            // user and decrypted password, and "Account" also sets the account.
            if (String.Compare(server.LogonType, "Anonymous", true) == 0)
            {
                ftp.Username = "Anonymous";
                ftp.Password = "anonymous@server.com";
            }
            else
            {
                ftp.Username = server.UserID;
                ftp.Password = FileTransfer.Decrypt(server.Password);
                if (String.Compare(server.LogonType, "Account", true) == 0)
                {
                    ftp.Account = server.Account;
                }
            }
            ftp.Hostname = server.Host;
            ftp.Port = server.Port;
            ftp.ServerRootDirectory = server.RootDirectory;
            // FTPES sets explicit TLS, and SFTP or FTPS sets Ssl. Any other type, such as "FTP",
            // leaves both false.
            string serverType = server.ServerType.ToUpper();
            ftp.AuthTls = serverType == "FTPES";
            ftp.Ssl = serverType == "SFTP" || serverType == "FTPS";
            // The proxy is set only when a host name is configured.
            if (Settings.Default.ProxyHostName.Length > 0)
            {
                ftp.ProxyHostname = Settings.Default.ProxyHostName;
                ftp.ProxyPort = Settings.Default.ProxyPort;
                ftp.ProxyUsername = Settings.Default.ProxyUserName;
                ftp.ProxyPassword = Settings.Default.ProxyPassword;
            }
            // On failure the error is logged and message is set, but the wrapper is still
            // returned.
            if (!ftp.Connect())
            {
                Logger.Write(ftp.LastErrorText, TraceEventType.Error);
                message = "Unable to connect to FTP Server";
            }
            return ftp;
        }

        /// <summary>
        /// The event is raised again with the add-in as sender. Nothing happens when there is no
        /// subscriber.
        /// </summary>
        private void ObjGoogle_UploadFileExceptionEvent(object sender, string fileName, Exception exception)
        {
            if (UploadFileExceptionEvent != null)
            {
                UploadFileExceptionEvent(this, fileName, exception);
            }
        }

        private void ObjGoogle_UploadFileTotalPartsCountEvent(object sender, int totalParts)
        {
            if (UploadFileTotalPartsCountEvent != null)
            {
                UploadFileTotalPartsCountEvent(this, totalParts);
            }
        }

        #region Workers

        /// <summary>Google Docs send: the parts are cached and uploaded, then the mail is sent on completion.</summary>
        private void SendWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            SendEmailEventArgs args = (SendEmailEventArgs)e.Argument;
            string message;
            _googleWrapper = GetGoogleWrapper(out message);
            // The parts must be cached before the upload, because UploadCacheFolders reads the
            // folders that this step creates.
            AttachCacheFiles(args.EmailMessage, args.AttachmentFilePathList, args.EncryptionKey);
            e.Result = UploadCacheFolders(Common.UploadGoogleCacheDirectory, _googleWrapper.UploadDirectoryFileByFile);
        }

        /// <summary>FTP send: the parts go up to the chosen server and the mail carries their description.</summary>
        private void UploadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            SendEmailEventArgs args = (SendEmailEventArgs)e.Argument;
            string message;
            FTPServers.ServerRow server = GetServerById(Settings.Default.LastFTPServerSelectedID);
            _ftpWrapper = ConnectFTP(server, out message);
            // An exception thrown in DoWork ends the worker and reaches RunWorkerCompleted as
            // e.Error.
            if (message.Length > 0)
            {
                throw new SystemException(message);
            }
            List<string> files = new List<string>();
            foreach (AttachmentFilePathObject attachment in args.AttachmentFilePathList)
            {
                files.Add(attachment.FilePath);
            }
            // SaveFileParts fills UID. It also names the saved copy of the mail below.
            string UID = "";
            string[] filePartNames;
            string[] errorMessages;
            // Files are split into parts no larger than maximumEmailSize.
            if (!_ftpWrapper.SaveFileParts(files.ToArray(), Common.UploadFTPCacheDirectory, maximumEmailSize, ref UID, args.EncryptionKey, false, out filePartNames, out errorMessages))
            {
                throw new SystemException(String.Join(Environment.NewLine, errorMessages));
            }

            // Only the chosen server row is written to the XML that the mail carries.
            FTPServers serverData = new FTPServers();
            serverData.Server.ImportRow(server);
            StringWriter serverXml = new StringWriter();
            serverData.WriteXml(serverXml);
            TorraTiaAttachment torraTiaAttachment = new TorraTiaAttachment(UID, serverXml.ToString(), server.ID, _ftpWrapper.Username, _ftpWrapper.Password, files.ToArray());
            torraTiaAttachment.FilePartNames = filePartNames;
            torraTiaAttachment.FileOperationType = FileOperationEnum.FTP;
            // The key is recorded only when it differs from Permissions.EncryptionKey.
            if (args.EncryptionKey != Permissions.EncryptionKey)
                torraTiaAttachment.EncryptionKey = args.EncryptionKey;
            string torraTiaAttachmentXMLFile = torraTiaAttachment.ToXMLFilePath(out message);
            if (message.Length > 0)
            {
                throw new SystemException(message);
            }
            args.EmailMessage.Attachments.Add(torraTiaAttachmentXMLFile, Outlook.OlAttachmentType.olByValue, 0, "torratia.attach");
            // The copy is saved before the move and before the upload, so it exists even if the
            // upload throws.
            args.EmailMessage.SaveAs(Path.Combine(Common.EmailCacheDirectory, UID + ".eml"), Outlook.OlSaveAsType.olMSG);
            args.EmailMessage.Move(Namespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems));
            // The upload starts only after the mail has been moved out of the send path.
            e.Result = UploadCacheFolders(Common.UploadFTPCacheDirectory, _ftpWrapper.UploadDirectoryFileByFile);
        }

        /// <summary>E-mail parts send: the files go out as part mails after an instruction mail's request.</summary>
        private void AuxiliaryWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            SendEmailEventArgs args = (SendEmailEventArgs)e.Argument;
            AttachmentFilePathObject instructionAttachment = CreateAttachmentObject(_requestBuilder.ToXmlDocument());
            SendEmail(args.EmailMessage, instructionAttachment, args.AttachmentFilePathList, RequestObjectTypeEnum.FilePutRequest);
        }

        /// <summary>
        /// Subscribers get only a generic exception with an empty file name. The real error goes to
        /// the log.
        /// </summary>
        private void AuxiliaryWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Logger.Write(e.Error.ToString(), TraceEventType.Error);
                if (UploadFileExceptionEvent != null)
                {
                    UploadFileExceptionEvent(this, "", new Exception("Error Sending Email Parts"));
                }
            }
        }

        /// <summary>
        /// This matches the UploadDirectoryFileByFile method of both the FTP and the Google
        /// wrapper.
        /// </summary>
        private delegate bool UploadDirectory(string directory, out string errorMessage);

        /// <summary>Uploads each cached part folder; the folders come back for the completion handler.</summary>
        private string[] UploadCacheFolders(string cacheDirectory, UploadDirectory upload)
        {
            // Only top-level folders are read. Empty folders are skipped but are still returned.
            // The first failure stops the rest: with three folders and a failing second, the third
            // is not uploaded.
            string[] folders = Directory.GetDirectories(cacheDirectory);
            foreach (string folder in folders)
            {
                string message;
                if (Directory.GetFiles(folder).Length > 0 && !upload(folder, out message))
                {
                    throw new SystemException(message);
                }
            }
            return folders;
        }

        /// <summary>Stops the FTP and Google transfers under way.</summary>
        private void AbortWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Both wrappers are aborted whichever transfer is under way.
            FTPWrapper.AbortProcessing();
            GoogleWrapper.AbortProcessing();
        }

        private void AbortWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This event is raised for a Google abort too.
            if (AbortFTPProcessingEvent != null)
            {
                AbortFTPProcessingEvent(this);
            }
        }

        /// <summary>Waits until every upload worker has finished.</summary>
        private void ParentCompletedWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The check runs every 500 ms on the worker thread, so the caller's thread is not
            // held.
            while (_uploadWorkers.Exists(w => w.IsBusy))
            {
                System.Threading.Thread.Sleep(500);
            }
        }

        private void ParentCompletedWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only idle workers are dropped, so a worker started after the wait ended stays in the
            // list.
            _uploadWorkers.RemoveAll(w => !w.IsBusy);
        }

        private void SendWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void ParentCompletedWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void AbortWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void UploadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void AuxiliaryWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        #endregion
    }
}
