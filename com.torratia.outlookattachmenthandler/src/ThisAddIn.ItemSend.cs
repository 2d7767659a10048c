/*
 * Intercepts each outgoing Outlook mail and, when there are files to move, cancels the send and
 * passes a rewritten HTML copy plus a file list to a background worker. Application_ItemSend
 * gathers files from the mail's own attachments (after a size or blocked-type prompt) and from
 * paths chosen in the AttachmentRegion form region. It then checks credentials for the region's
 * mode: a Google login for Download, an FTP check for Upload. Next it queues one put request per
 * file on _requestBuilder and starts the worker that matches _fileOperation. The remaining helpers
 * read FTP server rows from an XML file, zip an XML request into a temp file, and find an
 * account's Inbox or Outbox folder by name.
 */
namespace com.torratia.outlookattachmenthandler
{
    using System;
    using System.Xml;
    using System.IO;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.Collections.Generic;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using com.torratia.google;
    using com.torratia.ftp;
    using com.torratia.emaillibrary;
    using com.torratia.logginghandler;
    using com.torratia.emaillistener;
    using com.torratia.common.controls;
    using com.torratia.common.controls.data;
    using Google.GData.Client;
    using Chilkat;
    using Microsoft.Office.Tools.Outlook;
    using com.torratia.filetransfer;
    using com.torratia.filetransfer.requestobjects;
    using System.ComponentModel;
    using com.torratia.fileuploaddownload;
    using OutlookAttachmentHandler.Properties;

    public sealed partial class ThisAddIn : OutlookAddIn, global::Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint
    {
        #region Event Handlers

        /// <summary>
        /// Processes the attachments of a mail item that is being sent.
        /// </summary>
        /// <param name="item">The mail item being sent.</param>
        /// <param name="cancel">Set to true to cancel the original send.</param>
        private void Application_ItemSend(object item, ref bool cancel)
        {
            // Every exception here is logged and swallowed, so cancel keeps whatever value it had
            // when the exception was thrown. Before the copy step that means the original mail
            // goes out as it is.
            try
            {
                // Holds every file to transfer: the saved attachments and the region's chosen
                // paths. The same list becomes the worker's AttachmentFilePathList.
                List<AttachmentFilePathObject> attachmentsList = new List<AttachmentFilePathObject>();
                // Set when the body can't be parsed or already carries the marker tag. Either case
                // skips all processing and leaves cancel false, so the mail is sent unchanged.
                bool existingAttachmentRequest = false;
                // This is the default key. It is replaced below by the region's key for the chosen
                // mode, but only when that key is non-empty.
                string decryptionKey = Permissions.EncryptionKey;

                // A non-mail item fails this cast with InvalidCastException. The catch logs it and
                // the item is sent untouched.
                Outlook.MailItem mail = (Outlook.MailItem)item;
               
                // Excluded items return before anything is changed, with cancel still false.
                if (IsExcludedMailItem(mail))
                {
                    return;
                }

                string errorMessage = "";
                EmailBodyHelper emailBodyHelper = new EmailBodyHelper();
                errorMessage = "";
                // A non-empty errorMessage means the body could not be parsed. It is logged and
                // the mail is treated like one that was already processed, so it is sent as is.
                emailBodyHelper.Dissassemble(mail.HTMLBody, out errorMessage);
                if (errorMessage.Length > 0)
                {
                    Logger.Write(errorMessage, TraceEventType.Error);
                    existingAttachmentRequest = true;
                }

                // The "TorraTia" meta tag marks a body this handler has already rewritten. Without
                // this check, the copy sent further down would be processed again when it passes
                // through here.
                if (emailBodyHelper.HasMetaTag("TorraTia"))
                {
                    existingAttachmentRequest = true;
                    
                    // The null check skips the call when no handler is attached to
                    // AbortFTPProcessingEvent.
                    if (this.AbortFTPProcessingEvent != null)
                    {
                        this.AbortFTPProcessingEvent(this);
                    }
                }


                if (!existingAttachmentRequest)
                {
                    if (mail.Attachments.Count > 0)
                    {
                        long attachmentSize = 0;
                        // attachmentSize is filled by this call and compared with
                        // MaximumAttachmentSize next. hasBlocked only matters when the size test
                        // fails.
                        bool hasBlocked = this.HasBlockedFileTypes(mail.Attachments, out attachmentSize);

                        // The size prompt takes priority because the comparison is >=. For
                        // example, with a 10 MB limit and exactly 10 MB of attachments, only this
                        // prompt shows, even if a blocked type is present.
                        if (attachmentSize >= Settings.Default.MaximumAttachmentSize)
                        {
                            // Answering No leaves attachmentsList empty and the attachments on the
                            // mail. In that case the mail is sent normally unless the region also
                            // has files.
                            if (MessageBox.Show(string.Format("The total size of the selected attachments ({0}) exceeds your selected 'Maximum Attachment Size' of {1}.\rWould you like to allow the 'TorraTia Attachment Handler' to process these attachments?", com.torratia.emaillistener.Common.FormatSize(attachmentSize), com.torratia.emaillistener.Common.FormatSize(Settings.Default.MaximumAttachmentSize)), "Total Attachment Size Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                            {
                                foreach(Outlook.Attachment attach in mail.Attachments)
                                {
                                    // FileName is a bare name, not a file on disk: each attachment
                                    // is saved as a temp file, which is queued for transfer before
                                    // the loop below removes every attachment from the mail.
                                    string attachPath = SaveAttachmentFile(attach);
                                    if(System.IO.File.Exists(attachPath))
                                    {
                                        FileInfo f = new FileInfo(attachPath);
                                        attachmentsList.Add(new AttachmentFilePathObject(f.FullName, f.Name));
                                    }
                                }

                                // Removal is always at index 1 because the Outlook collection is
                                // 1-based and shrinks after each Remove. The loop runs until Count
                                // reaches 0, which avoids changing the collection inside the
                                // foreach above.
                                while (mail.Attachments.Count > 0)
                                {
                                    mail.Attachments.Remove(1);
                                }
                            }
                        }
                        else if (hasBlocked)
                        {
                            // This branch is reached only when the total is under the size limit.
                            // A No answer likewise leaves the attachments in place.
                            if (MessageBox.Show("An attachment was detected that is normally blocked by most email servers.\rWould you like to allow the 'TorraTia Attachment Handler' to process these attachments?", "Suspected Blocked Attachment Type",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                            {
                                foreach (Outlook.Attachment attach in mail.Attachments)
                                {
                                    string attachPath = SaveAttachmentFile(attach);
                                    if (System.IO.File.Exists(attachPath))
                                    {
                                        FileInfo f = new FileInfo(attachPath);
                                        attachmentsList.Add(new AttachmentFilePathObject(f.FullName, f.Name));
                                    }
                                }

                                while (mail.Attachments.Count > 0)
                                {
                                    mail.Attachments.Remove(1);
                                }
                            }
                        }
                        
                    }
                                        
                    // Takes the first AttachmentRegion found among all open form regions. When
                    // none is found, only attachments saved by the prompts above go forward.
                    AttachmentRegion attachmentRegion = null;
                    foreach (Microsoft.Office.Tools.Outlook.IFormRegion obj in Globals.FormRegions)
                    {
                        if (obj is AttachmentRegion)
                        {
                            attachmentRegion = (AttachmentRegion)obj;
                            break;
                        }
                    }

                    if (attachmentRegion != null)
                    {
                        // The credential checks run when either source holds files, so prompted
                        // attachments alone also require a login for the region's mode.
                        if (attachmentRegion.GetFilePaths().Length > 0 || attachmentsList.Count > 0)
                        {
                            if (this.ResetUploadProgressBars != null)
                            {
                                this.ResetUploadProgressBars(this, new System.EventArgs());
                            }

                            // The mode is stored in the field, not a local, and decides below
                            // which worker runs. When this block is skipped, the value from an
                            // earlier send stays in effect.
                            _fileOperation = attachmentRegion.GetFileOperationMode();

                            if (attachmentRegion.GetFileOperationMode() == FileOperationEnum.Download)
                            {
                                string errorResult = "";
                                // This tests the saved setting, not the region's field. An address
                                // typed only in the region, with no saved address, cancels the
                                // send here.
                                if (Settings.Default.GoogleEmailAddress.Length == 0)
                                {
                                    MessageBox.Show("Please enter the Google Document account information to use.", "Google Docs Authentication",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    cancel = true;
                                    return;
                                }

                                // A different address in the region replaces and persists the
                                // saved default before logging in.
                                if (attachmentRegion.GetGoogleEmailAddress() != Settings.Default.GoogleEmailAddress)
                                {
                                    Settings.Default.GoogleEmailAddress = attachmentRegion.GetGoogleEmailAddress();
                                    Settings.Default.Save();
                                }

                                // The stored password is kept encrypted; an empty one stays empty for Login's check.
                                string googlePassword = Settings.Default.GooglePassword.Length > 0 ? FileTransfer.Decrypt(Settings.Default.GooglePassword) : "";
                                // A failed login cancels the send and shows the reason. Nothing is
                                // removed from the mail beyond any attachments already taken off
                                // above.
                                if (!Login(attachmentRegion.GetGoogleEmailAddress(), googlePassword, out errorResult))
                                {
                                    MessageBox.Show(errorResult, "Google Docs Authentication",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    cancel = true;
                                    return;
                                }

                                // Only a non-empty region key overrides the default from
                                // Permissions.
                                if (attachmentRegion.GetEncryptionKey().Length > 0)
                                {
                                    decryptionKey = attachmentRegion.GetEncryptionKey();
                                }
                            }
                            else if (attachmentRegion.GetFileOperationMode() == FileOperationEnum.Upload)
                            {
                                if (attachmentRegion.GetFTPEncryptionKey().Length > 0)
                                {
                                    decryptionKey = attachmentRegion.GetFTPEncryptionKey();
                                }

                                string errorResult = "";
                                // -1 in LastFTPServerSelectedID means no server has been chosen
                                // yet.
                                if (Settings.Default.LastFTPServerSelectedID == -1)
                                {
                                    MessageBox.Show("Please select the FTP Server to use.", "FTP Server Authentication",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    cancel = true;
                                    return;
                                }

                                // Any error text from the FTP check is shown to the user and the
                                // send is cancelled.
                                if (!CheckFTPLogin(Settings.Default.LastFTPServerSelectedID, out errorResult))
                                {
                                    MessageBox.Show(errorResult, "FTP Server Authentication",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    cancel = true;
                                    return;
                                }


                            }
                        }



                        // Once files are chosen in the region, every existing attachment is
                        // added as well, saved as a temp file. All attachments are then removed, so
                        // nothing large travels with the mail itself.
                        if (attachmentRegion.GetFilePaths().Length > 0)
                        {
                            // ComposeWindowOnly chooses between the separate processing screen and
                            // the add-in's status pane.
                            if (ComposeWindowOnly)
                            {
                                ProcessingAndSending.ShowProcessingScreen(this);
                            }
                            else
                            {
                                this.ShowStatusPane = true;
                            }

                            // Paths that no longer exist on disk are skipped silently, with no
                            // message.
                            foreach (string filePath in attachmentRegion.GetFilePaths())
                            {
                                if (System.IO.File.Exists(filePath))
                                {
                                    FileInfo f = new FileInfo(filePath);
                                    attachmentsList.Add(new AttachmentFilePathObject(filePath, f.Name));
                                }
                            }

                            // If a prompt branch above already saved and removed the attachments,
                            // the collection is empty here and nothing is added twice. If the user
                            // answered No, the attachments are still present and are picked up
                            // here.
                            foreach (Outlook.Attachment attach in mail.Attachments)
                            {
                                string attachPath = SaveAttachmentFile(attach);
                                if (System.IO.File.Exists(attachPath))
                                {
                                    FileInfo f = new FileInfo(attachPath);
                                    attachmentsList.Add(new AttachmentFilePathObject(f.FullName, f.Name));
                                }
                            }

                            while (mail.Attachments.Count > 0)
                            {
                                mail.Attachments.Remove(1);
                            }
                        }
                    }


                    // With an empty list the method ends with cancel still false, so Outlook sends
                    // the original mail.
                    if (attachmentsList.Count > 0)
                    {
                        // Create Requests
                        foreach (AttachmentFilePathObject attach in attachmentsList)
                        {                            
                            // Each request is keyed by the file's display name and uses fixed
                            // options: pipe-delimited listing, no size, no overwrite, and the
                            // attachment size limit from settings.
                            FilePutRequest putRequest = new FilePutRequest(attach.FileName);
                            putRequest.EmailAttachmentSizeInBytes = Settings.Default.MaximumAttachmentSize;
                            putRequest.TransferType = FileDirectoryType.PipeDelimited;
                            putRequest.IncludeSize = false;
                            putRequest.OverWrite = false;
                            _requestBuilder.AddFilePutRequest(putRequest);
                        }

                        // The copy is taken after the attachments were removed, so it carries
                        // none. Assigning HTMLBody after switching the format keeps the body as
                        // HTML.
                        Outlook.MailItem copyMail = (Outlook.MailItem)(mail.Copy());
                        copyMail.BodyFormat = Outlook.OlBodyFormat.olFormatHTML;
                        copyMail.HTMLBody = mail.HTMLBody;

                        // From here the original send is cancelled for good. The copy, handed to a
                        // worker, is what carries the message on.
                        cancel = true;
                        emailBodyHelper = new EmailBodyHelper();
                        errorMessage = "";
                        // The copy's body is parsed again, but here a parse error throws. It lands
                        // in the outer catch with cancel already true, so neither mail is sent.
                        emailBodyHelper.Dissassemble(copyMail.HTMLBody, out errorMessage);
                        if (errorMessage.Length > 0)
                        {
                            throw new System.Exception(errorMessage);
                        }

                        // The notice from resources is inserted as body part 0, ahead of the
                        // user's own content, before the body is rebuilt with ToString.
                        emailBodyHelper.InsertBodyPart(0, "notice", Resources.BodyContent);

                        copyMail.HTMLBody = emailBodyHelper.ToString();

                        SendEmailEventArgs eventArgs = new SendEmailEventArgs();
                        eventArgs.EmailMessage = copyMail;
                        eventArgs.AttachmentFilePathList = attachmentsList;
                        eventArgs.EncryptionKey = decryptionKey;

                        // Download uses _sendWorker and Upload uses _uploadWorker. Any other value
                        // of _fileOperation, including one left from an earlier send, uses
                        // _partWorker.
                        if (_fileOperation == FileOperationEnum.Download)
                        {
                            // RunWorkerAsync throws InvalidOperationException on a busy
                            // BackgroundWorker. A busy worker is therefore replaced by a new one
                            // from the factory, and the old one continues its current job.
                            if (_sendWorker.IsBusy)
                            {
                                _sendWorker = this.SendWorker();
                            }
                            _sendWorker.RunWorkerAsync(eventArgs);
                        }
                        else if (_fileOperation == FileOperationEnum.Upload)
                        {
                            if (_uploadWorker.IsBusy)
                            {
                                _uploadWorker = this.UploadWorker();
                            }
                            _uploadWorker.RunWorkerAsync(eventArgs);
                        }
                        else
                        {
                            if (_partWorker.IsBusy)
                            {
                                _partWorker = this.AuxiliaryWorker();
                            }
                            _partWorker.RunWorkerAsync(eventArgs);
                        }

                        // Outside compose-only mode, the active inspector is closed and its
                        // changes discarded, since the copy is what goes on.
                        if (!ComposeWindowOnly)
                        {
                            this.Application.ActiveInspector().Close(Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard);
                        }

                    }
                }
             }
            catch(System.Exception ex)
            {
                Logger.Write(ex.ToString(), TraceEventType.Error);
            }
         }

        #endregion

        #region Main Methods

        /// <summary>
        /// Gets the server item using the aforementioned key identifier.
        /// </summary>
        /// <param name="serverId">Identifier of which server to lookup.</param>
        /// <returns>FTP Support object containing all information for a given server.</returns>
        private FTPServers.ServerRow GetServerById(int serverId)
        {
            try
            {
                // The whole server file is read on every lookup. FindByID returns null for an
                // unknown ID, and read errors are logged and also give null.
                FTPServers servers = new FTPServers();
                servers.ReadXml(ftpServersFilePath);
                return servers.Server.FindByID(serverId);
            }
            catch (System.Exception ex)
            {
                Logger.Write(ex.ToString(), TraceEventType.Error);
                return null;
            }
        }

        private bool CheckFTPLogin(int serverId, out string message)
        {
            message = "";
            try
            {
                // The result depends only on whether CreateFTPUploadWrapper leaves message empty.
                // The wrapper is disposed at once and nothing is transferred here.
                FTPWrapper ftp = CreateFTPUploadWrapper(out message);
                ftp.Dispose();

                return ((message.Length == 0) ? true : false);
            }
            catch (System.Exception ex)
            {
                Logger.Write(ex.ToString(), TraceEventType.Error);
                return false;
            }
        }

        private bool Login(string username, string password, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                // _googleWrapper is replaced before the empty-data test, so it changes even when
                // login is refused. GetGoogleWrapper's errorMessage is then overwritten by the
                // missing-data text or by the out value of _googleWrapper.Login.
                _googleWrapper = GetGoogleWrapper(out errorMessage);
                if (username.Length == 0 || password.Length == 0)
                {
                    errorMessage = "Missing Google Login Data";
                    return false;
                }

                if (!_googleWrapper.Login(username, password, out errorMessage))
                {
                    return false;
                }

                return true;
            }
            catch (AuthenticationException aEx)
            {
                errorMessage = aEx.Message;
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Saves an attachment of the mail under its own name in a new temp folder, from where it
        /// is transferred.
        /// </summary>
        private string SaveAttachmentFile(Outlook.Attachment attach)
        {
            // A new GUID per attachment, in "N" format with 32 hex digits, is passed to
            // GetTempPath. This keeps two attachments with the same file name from overwriting
            // each other.
            string attachPath = Path.Combine(ZipHelper.GetTempPath(Guid.NewGuid().ToString("N")), attach.FileName);
            attach.SaveAsFile(attachPath);
            return attachPath;
        }

        private AttachmentFilePathObject CreateAttachmentObject(XmlDocument xmlRequestObject)
        {
            // Returns null when zipping fails, a filled object on success, and an empty object on
            // an exception.
            AttachmentFilePathObject attachFilePath = new AttachmentFilePathObject();
            try
            {
                MemoryStream memStream = new MemoryStream();
                xmlRequestObject.Save(memStream);
                memStream.Position = 0;

                string message = "";
                // The XML goes into the zip as an entry named request.xml, and message receives
                // any zip error.
                Stream zipStream = ZipHelper.Zip(memStream, ZipHelper.DefaultZipFileName, "request.xml", false, out message);
                if (zipStream == null)
                    return null;

                string path = ZipHelper.GetTempFileName("Outlook", Guid.NewGuid().ToString("N"), ".attach");
                // The whole zip is buffered in memory, and its Length is cast to int for the read.
                byte[] buffer = new byte[zipStream.Length];
                zipStream.Read(buffer, 0, (int)zipStream.Length);
                FileStream fs = new FileStream(path, FileMode.Create);
                fs.Write(buffer, 0, buffer.Length);
                fs.Flush();
                fs.Close();
                // The temp file ends in .attach, but the object carries the display name
                // request.zip.
                attachFilePath.FileName = "request.zip";
                attachFilePath.FilePath = path;
                return attachFilePath;
            }
            catch (System.Exception ex)
            {
                Logger.Write(ex.ToString(), TraceEventType.Error);
                return attachFilePath;
            }

        }

        private Outlook.MAPIFolder GetInboxFolderByAccount(Outlook.Account account)
        {
            Outlook.MAPIFolder mapiFolder = null;
            try
            {
                // The default Inbox is the fallback when no account's folder matches.
                mapiFolder = Namespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
                 
                // loopBreaker stops the outer loops after the first matching folder. Without it,
                // only the innermost loop would end.
                bool loopBreaker = false;
                //Searching through all accounts for the account of interest.
                foreach (Outlook.Account acc in Namespace.Accounts)
                {
                    if(loopBreaker)
                        break;

                    // Accounts are matched with == against the passed Account object.
                    if (acc == account)
                    {
                        //Search session all folders for the account name that match to the default inbox folder o the account.
                        foreach (Outlook.Folder rootFolder in acc.Session.Folders)
                        {
                            if(loopBreaker)
                                break;

                            // The root folder must equal the account's display name, compared
                            // case-insensitively. Its child must then be literally named Inbox, so
                            // a folder with another name is not found and the default is returned.
                            if (string.Compare(rootFolder.Name, acc.DisplayName, true) == 0)
                            {
                                foreach (Outlook.Folder folder in rootFolder.Folders)
                                {
                                    if (string.Compare(folder.Name, "Inbox", true) == 0)
                                    {
                                        mapiFolder = folder;
                                        loopBreaker = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Write(ex.ToString(), TraceEventType.Error);
            }

            return mapiFolder;
        }

        private Outlook.MAPIFolder GetInboxFolderBySmtpAddress(string SmtpAddress)
        {
            Outlook.MAPIFolder mapiFolder = null;
            try
            {
                mapiFolder = Namespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);

                // An empty address skips the search and returns the default Inbox.
                if (SmtpAddress.Length > 0)
                {
                    bool loopBreaker = false;
                    //Searching through all accounts for the account of interest.
                    foreach (Outlook.Account acc in Namespace.Accounts)
                    {
                        if (loopBreaker)
                            break;

                        // SMTP addresses are compared case-insensitively, so USER@X and user@x
                        // both match.
                        if (string.Compare(acc.SmtpAddress, SmtpAddress, true) == 0)
                        {
                            //Search session all folders for the account name that match to the default inbox folder o the account.
                            foreach (Outlook.Folder rootFolder in acc.Session.Folders)
                            {
                                if (loopBreaker)
                                    break;

                                if (string.Compare(rootFolder.Name, acc.DisplayName, true) == 0)
                                {
                                    foreach (Outlook.Folder folder in rootFolder.Folders)
                                    {
                                        if (string.Compare(folder.Name, "Inbox", true) == 0)
                                        {
                                            mapiFolder = folder;
                                            loopBreaker = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                Logger.Write(ex.ToString(), TraceEventType.Error);
            }

            return mapiFolder;
        }

        private Outlook.MAPIFolder GetOutboxFolderBySmtpAddress(string SmtpAddress)
        {
            Outlook.MAPIFolder mapiFolder = null;
            try
            {
                // Follows the same search as the Inbox lookup, but falls back to and looks for a
                // folder named Outbox.
                mapiFolder = Namespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderOutbox);

                // An empty address returns the default Outbox without searching the accounts.
                if (SmtpAddress.Length > 0)
                {
                    bool loopBreaker = false;
                    //Searching through all accounts for the account of interest.
                    foreach (Outlook.Account acc in Namespace.Accounts)
                    {
                        if (loopBreaker)
                            break;

                        if (string.Compare(acc.SmtpAddress, SmtpAddress, true) == 0)
                        {
                            //Search session all folders for the account name that match to the default outbox folder o the account.
                            foreach (Outlook.Folder rootFolder in acc.Session.Folders)
                            {
                                if (loopBreaker)
                                    break;

                                if (string.Compare(rootFolder.Name, acc.DisplayName, true) == 0)
                                {
                                    foreach (Outlook.Folder folder in rootFolder.Folders)
                                    {
                                        if (string.Compare(folder.Name, "Outbox", true) == 0)
                                        {
                                            mapiFolder = folder;
                                            loopBreaker = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                Logger.Write(ex.ToString(), TraceEventType.Error);
            }

            return mapiFolder;
        }

        #endregion
    }



}
