using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;

using Microsoft.Office;
using Microsoft.Office.Tools;
using Microsoft.Office.Core;

using Microsoft.Win32;

using com.torratia.appupdaterclient;
using com.torratia.appupdaterclient.com.torratia.updateservice;
using com.torratia.emaillistener;
using com.torratia.emaillibrary;
using com.torratia.filetransfer;
using com.torratia.google;
using TorraTia.Licensing;
using com.torratia.fileuploaddownload.common;
using com.torratia.filetransfer.custom;
using com.torratia.ftp;
using com.torratia.extension.encryption.attachment;
using Google.GData.Client;
using System.Reflection;
using com.torratia.outlook.email;
using OutlookProvider;
using com.torratia.common.controls;

namespace com.torratia.outlookattachmenthandler {
	[Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObject(0)]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
	public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddIn, Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint, Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint {

        private const string LicenseParameters = "<AuthenticatedLicenseParameters>\r\n\t  <EncryptedLicenseParameters>\r\n\t    <ProductName>TorraTia Attachment Handler</ProductName>\r\n\t    <RSAKeyValue>\r\n\t      <Modulus>tnmPIzrJfZdOEZ7sNzT2TUcfrT7GaM1NuOUr8EcRBlUhgZGpf7z3qsCPONSiWxDC3CvYzkKFYS1txmVsNyIQsyhQVLOMEas/8NKttXu9lC1PXAGJv0uEeopx/CLZltwFdK5CRqn32m9R/s/9mIqjc42OPrNxPbg4YrBPmjrCz3s=</Modulus>\r\n\t      <Exponent>AQAB</Exponent>\r\n\t    </RSAKeyValue>\r\n\t    <DesignSignature>DAiqL4gIZwogEgbkoSxEtu77fdUvEjCwKBQq7firlfMCeSmHj/tgsYF30OinDy+GfPom3onSofMgTY+lPxEUcukfejxu234YeH06wUJ0ifWyzvcPBVW4gldWjBm+qjlqx4QR/4H42p+p080BuL1eC+cYpox4/CH7Lj5EZ2B0VNU=</DesignSignature>\r\n\t    <RuntimeSignature>JKUm0G2Sb1pNKF+sWJaQcT960G6hUiL2Ab5345s9uzqOT76aTREH2chKth93cb87K8XRqZPVghm3M2TjjQffMXF9AzIkAB4W0SDTbTzi544VgJxzAak834HU3VxvqfWdO4J6T9WXyFW/nkJpfHVzn7hTskZbL3mtrJCJKDkYIwk=</RuntimeSignature>\r\n\t    <KeyStrength>7</KeyStrength>\r\n\t  </EncryptedLicenseParameters>\r\n\t  <AuthenticationServerURL>http://license.example/authenticationservice.asmx</AuthenticationServerURL>\r\n\t  <ServerRSAKeyValue>\r\n\t    <Modulus>5wSu01gmq50bP9Z2GO33y+szSn2vIMNnppo5dQy+OVWBexD+dZErrcQM3VWEki7sjHzJDLr2D0OFeBukjE94c5xvdMerA/JkS8YjS3c4+Iy2dTxpIN1tP9XI0eFgB8WOpGgmiZlv0GN9Ie0IIbJEzdz5U8+WduNLBGIoITS+tx0=</Modulus>\r\n\t    <Exponent>AQAB</Exponent>\r\n\t  </ServerRSAKeyValue>\r\n\t</AuthenticatedLicenseParameters>";

        #region Events

        public event UploadFileEventHandler UploadFileEvent;
        public event UploadFileExceptionEventHandler UploadFileExceptionEvent;
        public event UploadFileTotalPartsCountEventHandler UploadFileTotalPartsCountEvent;
        public event UploadFileExceptionEventHandler FTPFileExceptionEvent;

        public event FileProgressEventHandler FTPProgressEvent;

        public event AbortFileProcessingEventHandler AbortFTPProcessingEvent;

        public event EventHandler ResetUploadProgressBars;
        public event EventHandler ResetDownloadProgressBars;

        public event EncryptionHelper.EncryptDecryptProgressEventHandler EncryptDecryptProgressEvent;
        public event ZipHelper.ZipUnZipProgressEventHandler ZipUnZipProgressEvent;

        public event EmailPartReceivedEventHandler EmailPartReceivedEvent;
        public event TotalEmailsEventHander TotalEmailsEvent;
        public event EmailSentEventHander EmailSentEvent;
        public event EmailSentExceptionEventHandler EmailSentExceptionEvent;

        public event com.torratia.emaillistener.EventDelegates.AttachmentHandlingEvent AttachmentHandling;

        #endregion

        #region Properties
        public static bool ClassLoaded = false;
        public static bool ComposeWindowOnly = false;
        #endregion

        #region Members
        private Outlook.Account emailAccount = null;

        private bool _cancelProcessing = false;

        private static OutlookAttachmentHandler.OutgoingStatus _outgoingStatus;
        private Microsoft.Office.Tools.CustomTaskPane _taskPane;
        private com.torratia.emaillistener.FileOperationEnum _fileOperation;
        private com.torratia.google.GoogleWrapper _googleWrapper;
        private com.torratia.ftp.FTPWrapper _ftpWrapper;
        private bool _isSending;
        private bool _isReceiving;
        private string _currentFileName;
        private int _currentPartCount;
        private string _currentFolderPath;

        public static string ID;

        private com.torratia.emaillistener.ProcessEmail _processEmail;
        private com.torratia.extension.encryption.attachment.AttachmentHandler _attachmentHandler;
        private com.torratia.filetransfer.RequestBuilder _requestBuilder;
        private string _requestUrl;
        private com.torratia.filetransfer.FileTransfer _fileTransfer;

        private List<BackgroundWorker> _uploadWorkers;
        private BackgroundWorker _uploadWorker;
        private BackgroundWorker _downloadWorker;
        private BackgroundWorker _encryptWorker;
        private BackgroundWorker _decryptWorker;
        private BackgroundWorker _zipWorker;
        private BackgroundWorker _unzipWorker;
        private BackgroundWorker _sendWorker;
        private System.Windows.Forms.Timer _uploadTimer;
        private System.Windows.Forms.Timer _downloadTimer;
        private System.Windows.Forms.Timer _statusTimer;
        private List<BackgroundWorker> _downloadWorkers;
        private BackgroundWorker _partWorker;
        private long _totalBytes;
        private long _transferredBytes;
        #endregion

        #region Member Methods
        //AssemblyTitle
        public string GetAssemblyTitle() {
			string title = "";
			
			try {
                System.Reflection.Assembly asmInfo = System.Reflection.Assembly.GetAssembly(typeof(ThisAddIn));

                object[] attributes = asmInfo.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), true);
			
			if (attributes.Length > 0) {
				title = ((System.Reflection.AssemblyTitleAttribute)attributes[0]).Title;
			}
			
			return title;
			
			} catch {
				return title;
			}
		}


		
		#region Validation
        protected static bool ValidLicense
        {
            get { 

   if (AuthenticatedLicense == null) {
    return false;
   }
   else {
    return true;
   }

  }
        }

		
		private void CheckForUpdates() {
		    try {
                _updateChecker = new UpdateCheckerClient();
                _updateChecker.NewVersionAvailableEvent += new NewVersionAvailableCompletedEventHandler(updateChecker_NewVersionAvailable);
                _updateChecker.NewVersionAvailableAsync(ID, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
				
			} catch (Exception e) {
                com.torratia.logginghandler.Logger.Write(e.ToString(), com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
			}
		}


        private void updateChecker_NewVersionAvailable(object sender, NewVersionAvailableCompletedEventArgs e) {
            try {
                Exception ex = e.Error;

                if (ex != null) {

                    if (_showVersionChecking == true) {
                        MessageBox.Show("Updated Version Check:" + ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                } else {
                    string newVersion = string.Format("An updated version is available: {1}, would you to install the update?\r\n\r\nYou are using version {0}.",
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), e.newVersion);


                    if (_showVersionChecking == true) {

                        if (e.Cancelled) {
                            MessageBox.Show("Update Version Check Canceled", "Update Check", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }

                        
                        if (e.Result) {
                            if (MessageBox.Show(newVersion, "Update Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                                this.DoUpdate(e.updatePath);
                            }
                        }
                        else {
                            MessageBox.Show("No update available at this time.", "Update Check", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                    } else {
                        if (!e.Cancelled && e.Result) {
                            if (MessageBox.Show(newVersion, "Update Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                                this.DoUpdate(e.updatePath);
                            }
                        }
                    }
                }
				
            } catch (Exception ex) {
				com.torratia.logginghandler.Logger.Write(ex.ToString(), com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
			}
		}
		
		private void DoUpdate(string downloadPath) {
			try {
				string tempFolder = com.torratia.emaillibrary.ZipHelper.GetTempPath();
				string path = System.IO.Path.Combine(tempFolder, "TorraTiaOutlook2007Plugin.exe");
				
				com.torratia.applicationdownloader.Downloader newDownload = new com.torratia.applicationdownloader.Downloader();
                newDownload.ProductName = "TorraTia Attachment Handler";
				newDownload.StartDownload(downloadPath, path);
				
				DialogResult downloadResult = newDownload.ShowDialog();
				
				switch(downloadResult) {
					case DialogResult.OK:
						Process.Start(path);
						break;
					case DialogResult.Abort:
						MessageBox.Show("Error in downloading update", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
						break;
				}
				
			} catch (Exception e) {
				com.torratia.logginghandler.Logger.Write(e.ToString(), com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
			}
		}
		
		
		#endregion
		
		#region Attachment Helper Methods

        /// <summary>
        /// Flags the current processing to be cancelled
        /// </summary>
		public void CancelProcessing() {
            _cancelProcessing = true;
		}
		#endregion

        #endregion

        #region Licensing
        private static TorraTia.Licensing.AuthenticatedLicense AuthenticatedLicense;


		public static com.torratia.emaillistener.Licensing ValidateLicense() {

            try {

                AddinLicense.ComponentID = "TorraTia Attachment Handler";
                AddinLicense.LicenseState = com.torratia.emaillistener.Licensing.LicenseStateEnum.Unlicensed;

                return AddinLicense;

            } catch (Exception ex) {
                com.torratia.logginghandler.Logger.Write(ex.ToString(), System.Diagnostics.TraceEventType.Error);
            }


            return AddinLicense;
		}

        private static string _InfoPath = "";
        private static com.torratia.emaillistener.Licensing AddinLicense;
        private static TorraTia.Licensing.EvaluationMonitor Evaluation;
        public static com.torratia.emaillistener.Licensing.LicenseStateEnum LicenseState;
        private com.torratia.emaillistener.Licensing _license = null;
        #endregion


		// General member properties
        private UpdateCheckerClient _updateChecker = null;
		private bool _showVersionChecking = false;
		
		private CommandBar PluginCommandBar;
		private CommandBarButton RefreshSettingsButton;
		private CommandBarButton ReloadDefaultsButton;
		private CommandBarButton HelpButton;

        private CommandBarPopup PluginToolBar;
        IncomingMultiParts incomingParts = null;

        Microsoft.Office.Interop.Outlook.NameSpace Namespace;

        #region VSTO Generated Code
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        private object missing;

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        internal Microsoft.Office.Interop.Outlook.Application Application;
        #endregion
	}
}
