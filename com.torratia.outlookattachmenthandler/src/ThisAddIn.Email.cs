using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Xml.Serialization;

using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Common;
using OutlookProvider;
using OutlookAttachmentHandler;
using com.torratia.common.controls;
using com.torratia.emaillibrary;
using com.torratia.emaillistener;
using com.torratia.filetransfer;
using com.torratia.filetransfer.custom;
using com.torratia.filetransfer.custom.requestobjects;
using com.torratia.logginghandler;
using static com.torratia.common.controls.data.FTPServers;
using com.torratia.outlook.email;
using System.Net.Mail;
using Chilkat;
using com.torratia.google;
using Google.GData.Client;
using com.torratia.filetransfer.requestobjects;



namespace com.torratia.outlookattachmenthandler
{
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddIn
    {
        #region Email Methods

        //
        // MAPS THE OUTLOOK VARIABLES TO THE EMAIL OBJECT
        //
        public TorraTiaMailMessage MapEmailMessage(OutlookEmailWrapper outlookEmailWrapper, out string errorMessage)
        {
            errorMessage = "";

            Outlook.MailItem outlookEmailObject = outlookEmailWrapper.OutlookEmailItem;
            TorraTiaMailMessage torraTiaMailMessage = new TorraTiaMailMessage();

            try
            {
                torraTiaMailMessage.Subject = outlookEmailObject.Subject;

                string tempAddress;

                // Set From
                try
                {
                    if (ProcessEmail.IsValidEmailAddress(outlookEmailObject.SenderEmailAddress))
                    {
                        torraTiaMailMessage.From = outlookEmailObject.SenderEmailAddress;
                    }
                    else
                    {
                        tempAddress = outlookEmailWrapper.FromEmailAddress;
                        if (tempAddress.Length > 0)
                        {
                            torraTiaMailMessage.From = tempAddress;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // ignore
                }
                
                // we won't throw an error if the From address cannot be found

                // Set To
                if (outlookEmailObject.To != null && outlookEmailObject.To.Length > 0)
                {
                    string[] toList = outlookEmailObject.To.Split(';');
                    foreach (string email in toList)
                    {
                        try
                        {
                            if (email.Trim().Length > 0)
                            {
                                torraTiaMailMessage.AddTo(email, email);
                            }
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }

                // Set CC
                if (outlookEmailObject.CC != null)
                {
                    try
                    {
                        string[] ccList = outlookEmailObject.CC.Split(';');
                        foreach (string email in ccList)
                        {
                            if (email.Trim().Length > 0)
                            {
                                torraTiaMailMessage.AddCC(email, email);
                            }
                        }
                    }
                    catch { }
                }

                // Set BCC
                if (outlookEmailObject.BCC != null)
                {
                    try
                    {
                        string[] bccList = outlookEmailObject.BCC.Split(';');
                        foreach (string email in bccList)
                        {
                            if (email.Trim().Length > 0)
                            {
                                torraTiaMailMessage.AddBcc(email, email);
                            }
                        }
                    }
                    catch { }
                }

                //
                // BODY
                //
                bool HTMLSet = false;
                if (outlookEmailObject.HTMLBody != null && outlookEmailObject.HTMLBody.Length > 0)
                {
                    HTMLSet = true;
                    torraTiaMailMessage.BodyToProperties(outlookEmailObject.HTMLBody, out errorMessage);
                    if (errorMessage.Length > 0)
                    {
                        throw new Exception(errorMessage);
                    }

                    torraTiaMailMessage.SetHtmlBody(outlookEmailObject.HTMLBody);
                }

                if (!HTMLSet && outlookEmailObject.Body != null)
                {
                    torraTiaMailMessage.BodyToProperties(outlookEmailObject.Body, out errorMessage);
                    if (errorMessage.Length > 0)
                    {
                        throw new Exception(errorMessage);
                    }

                    torraTiaMailMessage.Body = outlookEmailObject.Body;
                }

                try
                {
                    // Set Date
                    torraTiaMailMessage.EmailDate = outlookEmailObject.ReceivedTime;
                }
                catch { }

                try
                {
                    torraTiaMailMessage.MessageId = outlookEmailWrapper.ID;
                }
                catch (System.Exception ex)
                {
                    // ignore
                }

                try
                {
                    Outlook.Recipients replyRecipients = outlookEmailObject.ReplyRecipients;
                    if (replyRecipients.Count > 0)
                    {
                        torraTiaMailMessage.ReplyTo = replyRecipients[1].Address;
                    }
                }
                catch (System.Exception ex)
                {
                    // ignore
                }

                // Set Priority
                switch (outlookEmailObject.Importance)
                {
                    case Outlook.OlImportance.olImportanceHigh:
                        torraTiaMailMessage.Priority = MailPriority.High;
                        break;
                    case Outlook.OlImportance.olImportanceNormal:
                        torraTiaMailMessage.Priority = MailPriority.Normal;
                        break;
                    case Outlook.OlImportance.olImportanceLow:
                    default:
                        torraTiaMailMessage.Priority = MailPriority.Low;
                        break;
                }

                foreach (Outlook.Attachment outlookAttachment in outlookEmailObject.Attachments)
                {
                    // Get a temp file for the attachment
                    string filePath = System.IO.Path.GetTempFileName();
                    // Make sure it does not already exist
                    if (System.IO.File.Exists(filePath))
                    {
                        try
                        {
                            System.IO.File.Delete(filePath);
                        }
                        catch { }
                    }

                    // Save the file locally
                    outlookAttachment.SaveAsFile(filePath);
                    // Get the file length
                    FileStream fileStream = new FileStream(filePath, FileMode.Open);
                    byte[] lstrContent = new byte[fileStream.Length];
                    fileStream.Read(lstrContent, 0, (int)fileStream.Length);
                    fileStream.Close();

                    torraTiaMailMessage.AddDataAttachment(outlookAttachment.FileName, lstrContent);

                    // Delete the temp file
                    try
                    {
                        System.IO.File.Delete(filePath);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex.ToString(), System.Diagnostics.TraceEventType.Error);

                errorMessage = ex.Message;
            }

            return torraTiaMailMessage;
        }
        #endregion



        #region Methods

        private Outlook.Account GetOutlookAccountFromEmail(string emailAddress)
        {
            // Get a list of Outlook profiles (Account objects).
            try
            {
                foreach (Outlook.Account account in Namespace.Accounts)
                {
                    if (string.Compare(account.SmtpAddress, emailAddress, true) == 0)
                        return account;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex.ToString(), System.Diagnostics.TraceEventType.Error);
            }
            return null;
        }

        private void AttachCacheFiles(Outlook.MailItem outlookMailItem, List<AttachmentFilePathObject> otherAttachments, string encryptionKey)
        {
            // Login to Google
            string GoogleEmailAddress = OutlookAttachmentHandler.Properties.Settings.Default.GoogleEmailAddress;
            string GooglePassword = FileTransfer.Decrypt(OutlookAttachmentHandler.Properties.Settings.Default.GooglePassword);
            string errMsg = "";
            if (!_googleWrapper.Login(GoogleEmailAddress, GooglePassword, out errMsg))
            {
                throw new Exception(errMsg);
            }

            if (otherAttachments != null)
            {
                List<string> allAttachments = new List<string>();
                foreach (AttachmentFilePathObject attachment in otherAttachments)
                {
                    allAttachments.Add(attachment.FilePath);
                }

                // upload the parts
                string[] errorMessages = null;
                string UID = "";
                string[] FilePartNames = null;
                if (!_googleWrapper.SaveFileParts(allAttachments.ToArray(), Common.UploadGoogleCacheDirectory, googlePartSize, ref UID, encryptionKey, out FilePartNames, out errorMessages))
                {
                    errMsg = "";
                    foreach (string curErrorMsg in errorMessages)
                    {
                        if (errMsg.Length != 0)
                        {
                            errMsg += System.Environment.NewLine;
                        }
                        errMsg += curErrorMsg;
                    }
                    throw new Exception(errMsg);
                }

                string attachementString = "";
                if (allAttachments.Count > 0)
                {
                    attachementString = "<ul>";
                    foreach (string atch in allAttachments)
                    {
                        attachementString += "<li>" + new FileInfo(atch).Name + "</li>";
                    }
                    attachementString += "</ul>";
                }

                EmailBodyHelper emailBodyHelper = new EmailBodyHelper();
                // Get the original body HTML
                emailBodyHelper.Dissassemble(outlookMailItem.HTMLBody, out errMsg);
                if (errMsg.Length == 0)
                {
                    emailBodyHelper.AddBodyPart("uploadedparts", string.Format(OutlookAttachmentHandler.Properties.Resources.UploadedParts, attachementString));

                    outlookMailItem.HTMLBody = emailBodyHelper.ToString();
                }

                // Cache the message
                string emlFilePath = System.IO.Path.Combine(Common.EmailCacheDirectory, UID + ".eml");
                TorraTiaAttachment torraTiaAttachment = new TorraTiaAttachment(UID,
                                                                                        "",
                                                                                        0,
                                                                                        _googleWrapper.Username,
                                                                                        _googleWrapper.Password,
                                                                                        allAttachments.ToArray());
                torraTiaAttachment.FilePartNames = FilePartNames;
                torraTiaAttachment.FileOperationType = FileOperationEnum.GoogleDocs;
                if (encryptionKey != Permissions.EncryptionKey)
                    torraTiaAttachment.EncryptionKey = encryptionKey;

                // Attach XML to email
                string torraTiaAttachmentXMLFile = torraTiaAttachment.ToXMLFilePath(out errMsg);
                if (errMsg.Length == 0)
                {
                    outlookMailItem.Attachments.Add(torraTiaAttachmentXMLFile, Outlook.OlAttachmentType.olByValue, 0, "torratia.attach");
                }

                outlookMailItem.SaveAs(emlFilePath, Outlook.OlSaveAsType.olMSG);
                outlookMailItem.Move(Namespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems));

                // close the window without the user needing to first cancel any changes
                Outlook.Inspector mailInspector = outlookMailItem.GetInspector;
                mailInspector.Close(Outlook.OlInspectorClose.olDiscard);
            }
        }

        private void SendEmail(Outlook.MailItem outlookMailItem, AttachmentFilePathObject instructionAttachment, List<AttachmentFilePathObject> otherAttachments, RequestObjectTypeEnum requestTypes)
        {
            try
            {
                EmailOutlook emailOutlook = new EmailOutlook();
                TorraTiaMailMessage torraTiaMailMessage = new TorraTiaMailMessage();

                // Get the To Address
                string emailAddress = outlookMailItem.To;


                torraTiaMailMessage.Priority = MailPriority.High;

                
                // ADD THE ATTACHMENT FILE PATH
                torraTiaMailMessage.AddFileAttachment(instructionAttachment.FilePath);
                torraTiaMailMessage.SetAttachmentFilename(torraTiaMailMessage.NumAttachments - 1, instructionAttachment.FileName);

                // delete the cache file
                try
                {
                    System.IO.File.Delete(instructionAttachment.FilePath);
                }
                catch { }


                torraTiaMailMessage.Subject = outlookMailItem.Subject + " - ";
                
                torraTiaMailMessage.ClientID = ID;

                // 
                // BODY
                // 
                torraTiaMailMessage.SetHtmlBody(outlookMailItem.HTMLBody);
                torraTiaMailMessage.HeaderData = Constants.OutlookFileTransferSubject;
                torraTiaMailMessage.WriteBodyToBase();

                outlookMailItem.BodyFormat = Outlook.OlBodyFormat.olFormatHTML;

                bool chunkingError = false;
                string error = "";

                AttachmentEventArgs attachmentEventArgs = null;
                if (otherAttachments != null)
                {
                    // ENCRYPT THE ATTACHMENTS FIRST
                    attachmentEventArgs = new AttachmentEventArgs(AttachmentEventArgs.AttachmentAction.Encrypt);
                    foreach (AttachmentFilePathObject attachmentFilePath in otherAttachments)
                    {
                        // process the file
                        string encryptedFilePath = ZipHelper.GetTempFileName(".enc");
                        string encryptionError = "";
                        if (!com.torratia.extension.encryption.attachment.EncryptionHelper.EncryptFile(attachmentFilePath.FilePath, encryptedFilePath, Permissions.EncryptionKey, out encryptionError))
                        {
                            chunkingError = true;
                            error = encryptionError;
                            Logger.Write(encryptionError, System.Diagnostics.TraceEventType.Error);
                            break;
                        }
                        attachmentEventArgs.AttachmentItems.Add(new AttachmentItem(attachmentFilePath.FileName, encryptedFilePath));

                    }

                    foreach (AttachmentItem attachmentItem in attachmentEventArgs.AttachmentItems)
                    {
                        if (attachmentItem.HasException)
                        {
                            error = attachmentItem.AttachmentException.Message;
                            chunkingError = true;
                            break;
                        }
                        // attach the file as a file attachment
                        torraTiaMailMessage.AttachmentFilePathList.Add(new AttachmentFilePathObject(attachmentItem.AttachmentFileLocation, attachmentItem.Name));
                    }

                    if (chunkingError)
                    {
                        foreach (FilePutRequest filePutRequest in _requestBuilder.FilePutRequests)
                        {
                            filePutRequest.Result = ResultType.Failed;
                            filePutRequest.Response = error;
                        }
                        
                        _requestBuilder.Clear();
                        return;
                    }
                                            

                    List<TorraTiaMailMessage> torraTiaEmails = new List<TorraTiaMailMessage>();
                    string HeaderCID=System.Guid.NewGuid().ToString();
                    FileTransfer.SplitOversizeAttachments(RequestSourceType.OutlookEmailHandler, "", torraTiaMailMessage, Constants.OutlookFileTransferSubject, OutlookAttachmentHandler.Properties.Settings.Default.MaximumAttachmentSize, out torraTiaEmails, HeaderCID, true);

                    if (TotalEmailsEvent != null)
                        TotalEmailsEvent(this, torraTiaEmails.Count);


                    torraTiaMailMessage.WriteBodyToBase();

                    // Update subject
                    outlookMailItem.Subject += " - Instruction";
                    outlookMailItem.HTMLBody = torraTiaMailMessage.GetHtmlBody();
                    outlookMailItem.BodyFormat = Outlook.OlBodyFormat.olFormatHTML;

                    foreach (TorraTiaMailMessage torraTiaMailMessageObject in torraTiaEmails)
                    {
                        // Add recipients
                        torraTiaMailMessageObject.AddTo(emailAddress, emailAddress);

                        string body = torraTiaMailMessageObject.Body;

                        torraTiaMailMessageObject.WriteBodyToBase();
                        
                        OutlookEmailWrapper outlookEmailWrapper = emailOutlook.MapEmailMessage(torraTiaMailMessageObject);
                        string outlookBody = outlookEmailWrapper.OutlookEmailItem.Body;

                        outlookEmailWrapper.OutlookEmailItem.SendUsingAccount = outlookMailItem.SendUsingAccount;

                        try
                        {
                            if (outlookMailItem.Recipients.ResolveAll())
                            {
                                while (outlookEmailWrapper.OutlookEmailItem.Recipients.Count > 0)
                                {
                                    outlookEmailWrapper.OutlookEmailItem.Recipients.Remove(1);
                                }
                                foreach (Outlook.Recipient mRecipient in outlookMailItem.Recipients)
                                {
                                    if (!ProcessEmail.IsValidEmailAddress(mRecipient.Address))
                                    {
                                        // Get the email from the exchange user
                                        Outlook.ExchangeUser mExchangeUser = mRecipient.AddressEntry.GetExchangeUser();
                                        if (mExchangeUser != null)
                                            outlookEmailWrapper.OutlookEmailItem.Recipients.Add(mExchangeUser.PrimarySmtpAddress);
                                        else
                                            outlookEmailWrapper.OutlookEmailItem.Recipients.Add(mRecipient.Address);
                                    }
                                    else
                                        outlookEmailWrapper.OutlookEmailItem.Recipients.Add(mRecipient.Address);
                                }
                            }
                        
                            outlookEmailWrapper.OutlookEmailItem.Send();
                        }
                        catch (Exception ex)
                        {
                            Logger.Write(ex.ToString(), System.Diagnostics.TraceEventType.Error);
                            // A part that did not go out leaves the set incomplete: no further part
                            // and no instruction mail is sent, and the worker reports the failure.
                            _requestBuilder.Clear();
                            throw;
                        }
                    }
                }

                // there are no attachments to chunk
                if (otherAttachments == null)
                {
                    torraTiaMailMessage.Subject = outlookMailItem.Subject;

                    torraTiaMailMessage.HeaderData = Constants.FileTransferSubject;
                }
                

                torraTiaMailMessage.AddTo(emailAddress, emailAddress);

                try
                {
                    // CREATE AN ATTACHMENT ITEM
                    for (int index = 0; index < torraTiaMailMessage.NumAttachments; index++)
                    {
                        string tempFilePath = System.IO.Path.Combine(ZipHelper.GetTempPath(),torraTiaMailMessage.GetAttachmentFilename(index));
                        // Make sure it is removed
                        if (System.IO.File.Exists(tempFilePath))
                        {
                            try
                            {
                                System.IO.File.Delete(tempFilePath);
                            }
                            catch { }
                        }
                        FileStream fs = new FileStream(tempFilePath, FileMode.Create);

                        byte[] attachmentData = torraTiaMailMessage.GetAttachmentData(index);
                        fs.Write(attachmentData, 0, attachmentData.Length);
                        fs.Flush();
                        fs.Close();

                        // Attach the file to the message
                        outlookMailItem.Attachments.Add(tempFilePath, Outlook.OlAttachmentType.olByValue, 0, torraTiaMailMessage.GetAttachmentFilename(index));

                        // Delete the temp file - Outlook already has the file stored
                        try
                        {
                            File.Delete(tempFilePath);
                        }
                        catch { }
                    }

                    //
                    // ADD THE REST OF THE ATTACHMENTS PATHS AS FILES BECAUSE WE DID NOT WRITE THEM TO THE BASE64
                    //
                    foreach (AttachmentFilePathObject attachmentFilePathObject in torraTiaMailMessage.AttachmentFilePathList)
                    {
                        string attachmentPath = "";
                        try
                        {
                            if (File.Exists(attachmentFilePathObject.FilePath))
                            {
                                attachmentPath = ZipHelper.GetTempFileName(attachmentFilePathObject.FileName);
                                File.Copy(attachmentFilePathObject.FilePath, attachmentPath);

                                // Attach the file to the message
                                outlookMailItem.Attachments.Add(attachmentPath, Outlook.OlAttachmentType.olByValue, 0, attachmentFilePathObject.FileName);

                                // Delete the temp file - Outlook already has the file stored
                                try
                                {
                                    File.Delete(attachmentPath);
                                }
                                catch { }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            throw new Exception("Error attaching Instruction Attachments to First Email",ex);
                        }
                    }

                    outlookMailItem.Send();
                }
                catch (Exception ex)
                {
                    throw new Exception("Error attaching Instruction Attachments to First Email", ex);
                }

                // The encrypted temp copies of the attachments are no longer needed once the
                // parts and the instruction mail are sent.
                if (attachmentEventArgs != null)
                {
                    foreach (AttachmentItem attachmentItem in attachmentEventArgs.AttachmentItems)
                    {
                        try
                        {
                            File.Delete(attachmentItem.AttachmentFileLocation);
                        }
                        catch { }
                    }
                }

                _requestBuilder.Clear();
            }
            catch (Exception ex)
            {
                throw new Exception("Error in SendEmail", ex);
            }
        }
        #endregion



        #region Cloud Download Methods

        public void ProcessCloudDownload(TorraTiaAttachment torraTiaAttachment, string downloadDirectory)
        {
            this.ShowStatusPane=true;
            _downloadWorker = this.GetGoogleDownloadWorker();

            DownloadWorkerEventArgs mDownloadWorkerEventArgs = new DownloadWorkerEventArgs();
            mDownloadWorkerEventArgs.TorraTiaAttachmentDetails = torraTiaAttachment;
            mDownloadWorkerEventArgs.DownloadDirectory = downloadDirectory;

            _downloadWorker.RunWorkerAsync(mDownloadWorkerEventArgs);
        }

        public void ProcessFTPDownload(ServerRow ftpServerRow, TorraTiaAttachment torraTiaAttachment, string downloadDirectory)
        {
            this.ShowStatusPane = true;
            ftpDownloadWorker = this.GetDownloadWorker();

            DownloadWorkerEventArgs mDownloadWorkerEventArgs = new DownloadWorkerEventArgs();
            mDownloadWorkerEventArgs.FTPServerRow = ftpServerRow;
            mDownloadWorkerEventArgs.TorraTiaAttachmentDetails = torraTiaAttachment;
            mDownloadWorkerEventArgs.DownloadDirectory = downloadDirectory;

            ftpDownloadWorker.RunWorkerAsync(mDownloadWorkerEventArgs);
        }
        
        #endregion



        #region Message Helpers

        private void MessageBoxError(string message)
        {
            MessageBoxInternal(message, "");
        }

        public void MessageBoxInternal(string message, string caption)
        {
            if (caption.Length == 0)
            {
                caption = GetAssemblyTitle();
            }
            // MB_OK | MB_ICONINFORMATION | MB_SYSTEMMODAL | MB_TOPMOST
            Win32Helper.MessageBoxEx(IntPtr.Zero, message, caption, 0x00041040u, 0);
        }
        #endregion



        #region VSTO generated code

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public ThisAddIn() : base("AddIn", "ThisAddIn")
        {
            _fileOperation = FileOperationEnum.Upload;
            ftpServersFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "TorraTia.com\\FTPServers.xml");
            defaultEncryptionKey = Permissions.EncryptionKey;
            _requestBuilder = new RequestBuilder();
            ID = "YOUR_CLIENT_ID";
            _uploadWorkers = new List<BackgroundWorker>();
            _uploadTimer = new System.Windows.Forms.Timer();
            _downloadTimer = new System.Windows.Forms.Timer();
            _statusTimer = new System.Windows.Forms.Timer();
            _downloadWorkers = new List<BackgroundWorker>();
            googlePartSize = 500000L;
            maximumEmailSize = 2000000L;
            AddinLicense = new Licensing();
            missing = System.Type.Missing;
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Outlook.Application>(typeof(Outlook.Application), "Application");
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        private void InitializeCachedData()
        {
            if (this.DataHost == null)
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        #endregion
    }
}
