using System;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Office.Tools.Outlook;
using System.ComponentModel;
using com.torratia.logginghandler;

namespace com.torratia.outlookattachmenthandler {
    
    
    /// <summary>
    ///   Application-level add-in host adapter
    /// </summary>
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddIn, Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint, Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint {

        private BackgroundWorker GetGoogleDownloadWorker() {
            if (_downloadWorker != null) {
                return _downloadWorker;
            }
            BackgroundWorker newWorker = new BackgroundWorker();
            newWorker.WorkerSupportsCancellation = true;
            newWorker.WorkerReportsProgress = true;
            newWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(GoogleDownloadWorker_DoWork);
            newWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(DownloadWorker_ProgressChanged);
            newWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(GoogleDownloadWorker_RunWorkerCompleted);
            return newWorker;
        }
        
        private void GoogleDownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            try {
                if (e.Error != null) {
                    if (String.Compare(e.Error.Message, "Aborted", true) == 0) {
                        if (UploadFileExceptionEvent != null) {
                            UploadFileExceptionEvent(this, "", new Exception("Aborted"));
                        }
                    }
                    else if (e.Error.GetType() == typeof(System.Runtime.InteropServices.COMException)) {
                    }
                    else {
                        Logger.Write(e.Error.ToString(), System.Diagnostics.TraceEventType.Error);
                        if (UploadFileExceptionEvent != null) {
                            UploadFileExceptionEvent(this, "", new Exception("Error Downloading Files"));
                        }
                        this.MessageBoxError("Error Downloading Files");
                        return;
                    }
                    return;
                }
                else {
                    if (e.Cancelled) {
                        this.MessageBoxError("Canceled");
                        return;
                    }
                }
                this.MessageBoxError("Download Complete");
            }
            catch (Exception ex) {
                Logger.Write(ex.ToString(), System.Diagnostics.TraceEventType.Error);
                this.MessageBoxError("Error Downloading Files");
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private void GoogleDownloadWorker_DoWork(object sender, DoWorkEventArgs e) {
            if (ResetDownloadProgressBars != null) {
                ResetDownloadProgressBars(this, new EventArgs());
            }
            OutlookAttachmentHandler.DownloadWorkerEventArgs oArgs = ((OutlookAttachmentHandler.DownloadWorkerEventArgs)(e.Argument));
            com.torratia.filetransfer.custom.TorraTiaAttachment objTorraTiaAttachmentDetails = oArgs.TorraTiaAttachmentDetails;
            string strDownLoadFolder = oArgs.DownloadDirectory;
            string msg = "";
            _googleWrapper = GetGoogleWrapper(out msg);
            _googleWrapper.CloudProgressEvent += new com.torratia.fileuploaddownload.common.FileProgressEventHandler(ObjFTP_FTPProgressEvent);
            if ((_googleWrapper.Login(oArgs.TorraTiaAttachmentDetails.UserName, oArgs.TorraTiaAttachmentDetails.Password, out msg) == false)) {
                Logger.Write(msg, System.Diagnostics.TraceEventType.Error);
                throw new System.SystemException("Unable to connect to Google Docs");
            }
            string strEncryptionKey;
            if ((objTorraTiaAttachmentDetails.EncryptionKey.Length == 0)) {
                strEncryptionKey = com.torratia.filetransfer.Permissions.EncryptionKey;
            }
            else {
                strEncryptionKey = objTorraTiaAttachmentDetails.EncryptionKey;
            }
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> PathFilesDict = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
            if ((_googleWrapper.RetrieveFiles("", objTorraTiaAttachmentDetails.MultiPartID, com.torratia.emaillistener.Common.DownloadCacheDirectory, strDownLoadFolder, "", true, out PathFilesDict, strEncryptionKey, out msg) == false)) {
                throw new System.SystemException(msg);
            }
        }
        
        private void ObjGoogle_UploadFileEvent(object sender, string SourceFileName) {
            if (UploadFileEvent != null) {
                UploadFileEvent(this, SourceFileName);
            }
        }

        private BackgroundWorker GetDownloadWorker() {
            if (ftpDownloadWorker != null) {
                return ftpDownloadWorker;
            }
            BackgroundWorker newWorker = new BackgroundWorker();
            newWorker.WorkerSupportsCancellation = true;
            newWorker.WorkerReportsProgress = true;
            newWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(DownloadWorker_DoWork);
            newWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(DownloadWorker_ProgressChanged);
            newWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(DownloadWorker_RunWorkerCompleted);
            return newWorker;
        }
        
        private void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            try {
                if (e.Error != null) {
                    if (String.Compare(e.Error.Message, "Aborted", true) == 0) {
                        if (UploadFileExceptionEvent != null) {
                            UploadFileExceptionEvent(this, "", new Exception("Aborted"));
                        }
                    }
                    else if (e.Error.GetType() == typeof(System.Runtime.InteropServices.COMException)) {
                    }
                    else {
                        Logger.Write(e.Error.ToString(), System.Diagnostics.TraceEventType.Error);
                        if (UploadFileExceptionEvent != null) {
                            UploadFileExceptionEvent(this, "", new Exception("Error Downloading Files"));
                        }
                        this.MessageBoxError("Error Downloading Files");
                        return;
                    }
                    return;
                }
                else {
                    if (e.Cancelled) {
                        this.MessageBoxError("Canceled");
                        return;
                    }
                }
                this.MessageBoxInternal("Download Complete", "");
            }
            catch (Exception ex) {
                Logger.Write(ex.ToString(), System.Diagnostics.TraceEventType.Error);
                this.MessageBoxInternal("Error Downloading Files", "");
            }
        }
        
        private void DownloadWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e) {
        }
        
        private void ObjFTP_FTPProgressEvent(com.torratia.fileuploaddownload.common.FileTransferModeType eEventType, int iCount) {
            if (FTPProgressEvent != null) {
                FTPProgressEvent(eEventType, iCount);
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private void DownloadWorker_DoWork(object sender, DoWorkEventArgs e) {
            if (ResetDownloadProgressBars != null) {
                ResetDownloadProgressBars(this, new EventArgs());
            }
            OutlookAttachmentHandler.DownloadWorkerEventArgs oArgs = ((OutlookAttachmentHandler.DownloadWorkerEventArgs)(e.Argument));
            com.torratia.filetransfer.custom.TorraTiaAttachment objTorraTiaAttachmentDetails = oArgs.TorraTiaAttachmentDetails;
            string strDownLoadFolder = oArgs.DownloadDirectory;
            string strErrorMessage = "";
            com.torratia.ftp.FTPWrapper objFTP = new com.torratia.ftp.FTPWrapper();
            objFTP.FTPProgressEvent += new com.torratia.fileuploaddownload.common.FileProgressEventHandler(ObjFTP_FTPProgressEvent);
            string msg = "";
            if ((oArgs.FTPServerRow == null)) {
                throw new System.SystemException("Unable to determine FTP Server Setting to use");
            }
            if ((String.Compare(oArgs.FTPServerRow.LogonType, "Anonymous", true) == 0)) {
                objFTP.Username = "Anonymous";
                objFTP.Password = "anonymous@server.com";
            }
            else {
                if ((String.Compare(oArgs.FTPServerRow.LogonType, "Account", true) == 0)) {
                    objFTP.Username = oArgs.FTPServerRow.UserID;
                    objFTP.Password = com.torratia.filetransfer.FileTransfer.Decrypt(oArgs.FTPServerRow.Password);
                    objFTP.Account = oArgs.FTPServerRow.Account;
                }
                else {
                    objFTP.Username = oArgs.FTPServerRow.UserID;
                    objFTP.Password = com.torratia.filetransfer.FileTransfer.Decrypt(oArgs.FTPServerRow.Password);
                }
            }
            objFTP.Hostname = oArgs.FTPServerRow.Host;
            objFTP.Port = oArgs.FTPServerRow.Port;
            objFTP.ServerRootDirectory = oArgs.FTPServerRow.RootDirectory;
            switch (oArgs.FTPServerRow.ServerType.ToUpper()) {
                case "SFTP":
                    objFTP.AuthTls = false;
                    objFTP.Ssl = true;
                    break;
                case "FTPS":
                    objFTP.AuthTls = false;
                    objFTP.Ssl = true;
                    break;
                case "FTPES":
                    objFTP.AuthTls = true;
                    objFTP.Ssl = false;
                    break;
                default:
                    objFTP.AuthTls = false;
                    objFTP.Ssl = false;
                    break;
            }
            if ((OutlookAttachmentHandler.Properties.Settings.Default.ProxyHostName.Length > 0)) {
                objFTP.ProxyHostname = OutlookAttachmentHandler.Properties.Settings.Default.ProxyHostName;
                objFTP.ProxyPort = OutlookAttachmentHandler.Properties.Settings.Default.ProxyPort;
                objFTP.ProxyUsername = OutlookAttachmentHandler.Properties.Settings.Default.ProxyUserName;
                objFTP.ProxyPassword = OutlookAttachmentHandler.Properties.Settings.Default.ProxyPassword;
            }
            if ((objFTP.Connect() == false)) {
                Logger.Write(objFTP.LastErrorText, System.Diagnostics.TraceEventType.Error);
                throw new System.SystemException("Unable to connect to FTP Server");
            }
            if ((objFTP.DownloadDirectoryFileByFile(objTorraTiaAttachmentDetails.MultiPartID, com.torratia.emaillistener.Common.DownloadCacheDirectory, out msg) == false)) {
                throw new System.SystemException(msg);
            }
            string strDownloaded = com.torratia.emaillistener.Common.DownloadCacheDirectory;
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> PathFilesDict = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
            string strEncryptionKey;
            if ((objTorraTiaAttachmentDetails.EncryptionKey.Length == 0)) {
                strEncryptionKey = com.torratia.filetransfer.Permissions.EncryptionKey;
            }
            else {
                strEncryptionKey = objTorraTiaAttachmentDetails.EncryptionKey;
            }
            if ((com.torratia.ftp.FTPWrapper.JoinFiles(strDownloaded, objTorraTiaAttachmentDetails.MultiPartID, true, out PathFilesDict, strEncryptionKey, out strErrorMessage) == false)) {
                throw new System.SystemException(strErrorMessage);
            }
            foreach (System.Collections.Generic.KeyValuePair<string, string> kvp in PathFilesDict) {
                string strToSave = System.IO.Path.Combine(strDownLoadFolder, kvp.Value);
                if (!IsWithinFolder(strDownLoadFolder, strToSave)) {
                    throw new System.SystemException("Invalid file name in downloaded attachment: " + kvp.Value);
                }
                System.IO.File.Copy(kvp.Key, strToSave, true);
            }
        }
        
        private static bool IsWithinFolder(string baseFolder, string path) {
            string baseFull = System.IO.Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) {
                baseFull = baseFull + System.IO.Path.DirectorySeparatorChar;
            }
            string pathFull = System.IO.Path.GetFullPath(path);
            return pathFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        
        private System.ComponentModel.BackgroundWorker SendWorker() {
            System.ComponentModel.BackgroundWorker newWorker = new System.ComponentModel.BackgroundWorker();
            newWorker.WorkerSupportsCancellation = true;
            newWorker.WorkerReportsProgress = true;
            newWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(SendWorker_DoWork);
            newWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(SendWorker_ProgressChanged);
            newWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(SendWorker_RunWorkerCompleted);
            _uploadWorkers.Add(newWorker);
            return newWorker;
        }
        
        private System.ComponentModel.BackgroundWorker CompletedWorker() {
            System.ComponentModel.BackgroundWorker newWorker = new System.ComponentModel.BackgroundWorker();
            newWorker.WorkerSupportsCancellation = true;
            newWorker.WorkerReportsProgress = true;
            newWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(ParentCompletedWorker_DoWork);
            newWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(ParentCompletedWorker_ProgressChanged);
            newWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ParentCompletedWorker_RunWorkerCompleted);
            return newWorker;
        }

        private System.ComponentModel.BackgroundWorker AbortWorker() {
            System.ComponentModel.BackgroundWorker newWorker = new System.ComponentModel.BackgroundWorker();
            newWorker.WorkerSupportsCancellation = true;
            newWorker.WorkerReportsProgress = true;
            newWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(AbortWorker_DoWork);
            newWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(AbortWorker_ProgressChanged);
            newWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(AbortWorker_RunWorkerCompleted);
            return newWorker;
        }

        private System.ComponentModel.BackgroundWorker UploadWorker() {
            System.ComponentModel.BackgroundWorker newWorker = new System.ComponentModel.BackgroundWorker();
            newWorker.WorkerSupportsCancellation = true;
            newWorker.WorkerReportsProgress = true;
            newWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(UploadWorker_DoWork);
            newWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(UploadWorker_ProgressChanged);
            newWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(SendWorker_RunWorkerCompleted);
            return newWorker;
        }

        private System.ComponentModel.BackgroundWorker AuxiliaryWorker() {
            System.ComponentModel.BackgroundWorker newWorker = new System.ComponentModel.BackgroundWorker();
            newWorker.WorkerSupportsCancellation = true;
            newWorker.WorkerReportsProgress = true;
            newWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(AuxiliaryWorker_DoWork);
            newWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(AuxiliaryWorker_ProgressChanged);
            newWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(AuxiliaryWorker_RunWorkerCompleted);
            return newWorker;
        }

        private void SendWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            try {
                if (e.Error != null) {
                    if (e.Error.GetType() == typeof(System.Runtime.InteropServices.COMException)) {
                    }
                    else {
                        if (String.Compare(e.Error.Message, "Aborted", true) == 0) {
                            if (UploadFileExceptionEvent != null) {
                                UploadFileExceptionEvent(this, "", e.Error);
                            }
                        }
                        else {
                            Logger.Write(e.Error.Message, System.Diagnostics.TraceEventType.Error);
                            if (UploadFileExceptionEvent != null) {
                                    UploadFileExceptionEvent(this, "", new Exception("Error Uploading Files"));
                            }
                        }
                    }
                    return;
                }
                if ((e.Result != null)) {
                    string[] paths = ((string[])(e.Result));
                    foreach (string path in paths) {
                        if (System.IO.Directory.GetFiles(path).Length == 0) {
                            System.IO.Directory.Delete(path, true);
                            string FolderName = new System.IO.DirectoryInfo(path).Name;
                            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(com.torratia.emaillistener.Common.UploadFTPCacheDirectory);
                            System.IO.FileInfo[] files = dir.GetFiles(("*" + (FolderName + "*")));
                            foreach (System.IO.FileInfo file in files) {
                                file.Delete();
                            }
                            string sTempFile = System.IO.Path.Combine(com.torratia.emaillistener.Common.EmailCacheDirectory, (FolderName + ".eml"));
                            Microsoft.Office.Interop.Outlook.MailItem objMailItem = ((Microsoft.Office.Interop.Outlook.MailItem)(this.Application.CreateItemFromTemplate(sTempFile, System.Reflection.Missing.Value)));
                            string sMessageID = objMailItem.EntryID;
                            objMailItem.Send();
                            System.IO.File.Delete(sTempFile);
                            if (ComposeWindowOnly) {
                                Microsoft.Office.Interop.Outlook.MAPIFolder objSentFolder = this.GetOutboxFolderBySmtpAddress(emailAccount.SmtpAddress);
                                while ((objSentFolder.Items.Count > 0)) {
                                    bool bLookForward = false;
                                    foreach (Microsoft.Office.Interop.Outlook.MailItem oFutureMail in objSentFolder.Items) {
                                        try {
                                            if ((sMessageID == oFutureMail.EntryID)) {
                                                bLookForward = true;
                                            }
                                        }
                                        catch {
                                        }
                                    }
                                    if ((bLookForward == false)) {
                                        break;
                                    }
                                    // The wait runs on the UI thread: messages are pumped meanwhile, so Outlook
                                    // stays responsive and the processing screen's Cancel can set the flag.
                                    for (int iWait = 0; iWait < 20 && !_cancelProcessing; iWait++) {
                                        System.Windows.Forms.Application.DoEvents();
                                        System.Threading.Thread.Sleep(50);
                                    }
                                    if ((_cancelProcessing == true)) {
                                        break;
                                    }
                                }
                                ProcessingAndSending.CloseForm();
                                this.Application.ActiveInspector().Close(Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard);
                                _ftpWrapper.Dispose();
                                _ftpWrapper = null;
                            }
                        }
                    }
                }
                if ((e.Cancelled == true)) {
                    if (UploadFileExceptionEvent != null) {
                        UploadFileExceptionEvent(this, "", new Exception("User Canceled"));
                    }
                }
            }
            catch (Exception ex) {
                Logger.Write(ex.ToString(), System.Diagnostics.TraceEventType.Error);
            }
            finally {
                this.bAddInCanbeDisplayed = false;
            }
        }
        
        private com.torratia.google.GoogleWrapper GetGoogleWrapper(out string msg) {
            msg = "";
            if ((_googleWrapper != null)) {
                return _googleWrapper;
            }
            _googleWrapper = new com.torratia.google.GoogleWrapper();
            try {
                string sGoogleEmailAddress = OutlookAttachmentHandler.Properties.Settings.Default.GoogleEmailAddress;
                string sGooglePassword = "";
                if ((OutlookAttachmentHandler.Properties.Settings.Default.GooglePassword.Length > 0)) {
                    sGooglePassword = com.torratia.filetransfer.FileTransfer.Decrypt(OutlookAttachmentHandler.Properties.Settings.Default.GooglePassword);
                }
                if ((sGoogleEmailAddress.Length > 0 && sGooglePassword.Length > 0)) {
                    _googleWrapper.Login(sGoogleEmailAddress, sGooglePassword, out msg);
                }
                _googleWrapper.UploadFileEvent += new com.torratia.fileuploaddownload.common.UploadFileEventHandler(ObjGoogle_UploadFileEvent);
                _googleWrapper.UploadFileExceptionEvent += new com.torratia.fileuploaddownload.common.UploadFileExceptionEventHandler(ObjGoogle_UploadFileExceptionEvent);
                _googleWrapper.UploadFileTotalPartsCountEvent += new com.torratia.fileuploaddownload.common.UploadFileTotalPartsCountEventHandler(ObjGoogle_UploadFileTotalPartsCountEvent);
                _googleWrapper.CloudProgressEvent += new com.torratia.fileuploaddownload.common.FileProgressEventHandler(ObjGoogle_ProgressEvent);
            }
            catch (Exception ex) {
                msg = ex.ToString();
            }
            return _googleWrapper;
        }
        
        private void ObjGoogle_ProgressEvent(com.torratia.fileuploaddownload.common.FileTransferModeType eEventType, int iCount) {
            if (FTPProgressEvent != null) {
                FTPProgressEvent(eEventType, iCount);
            }
        }
    }
}
