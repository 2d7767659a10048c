/*
 * Shows an adjoining Outlook panel on received mail (message class IPM.Note) that lists files an
 * attachment describes as stored outside the email, and lets the user download them. Before
 * display, the factory's initializing handler saves the first attachment whose name contains the
 * marker extension to a temp file and parses it. It hides the region when no such attachment is
 * found, parsing fails, or the files travel as email parts. The region created next receives that
 * parsed description. On Load it fills the file list, picks the single FTP server from embedded
 * XML, shows the key strip when a key exists and fills the summary labels. The download button
 * checks the key, asks for a folder and hands off to the add-in's FTP or cloud download routine.
 */
namespace com.torratia.outlookattachmenthandler
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Microsoft.Office.Interop.Outlook;
    using Office = Microsoft.Office.Core;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools.Outlook;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using System.ComponentModel;
    using System.Drawing;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using com.torratia.emaillibrary;
    using com.torratia.filetransfer.custom;
    using com.torratia.google;
    using com.torratia.emaillistener;
    using com.torratia.logginghandler;
    using com.torratia.common.controls;
    using com.torratia.fileuploaddownload.common;

    /// <summary>
    /// Region control whose torraTiaAttachment field is set by the factory right after
    /// construction, before Load and the button handlers read it.
    /// </summary>
    [ToolboxItem(false)]
    internal class DownloadPartsRegion : Microsoft.Office.Tools.Outlook.FormRegionControl
    {
        private IContainer components;
        #region Windows Form Designer generated code
 
        public DownloadPartsRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            : base(formRegion)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The components container is released only on an explicit dispose and only if it was
        /// created; base.Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// panelPartInfo holds a 27-pixel key strip docked at the top and a bottom panel that fills
        /// the rest. The bottom panel is split into the list and buttons, docked left, and the
        /// parts summary, docked right. The summary value labels start with no text and grow
        /// through AutoSize once PopulateInfo fills them.
        /// </summary>
        private void InitializeComponent()
        {
            this.listFileNames = new System.Windows.Forms.ListBox();
            this.cmdDownload = new System.Windows.Forms.Button();
            this.panelPartInfo = new System.Windows.Forms.Panel();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.panelNumbesOfParts = new System.Windows.Forms.Panel();
            this.lblTotalSize = new System.Windows.Forms.Label();
            this.lblNumberOfParts = new System.Windows.Forms.Label();
            this.lblStorageType = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panelDownload = new System.Windows.Forms.Panel();
            this.cmdInfo = new System.Windows.Forms.Button();
            this.panelEncryption = new System.Windows.Forms.Panel();
            this.lblEncryptionKey = new System.Windows.Forms.Label();
            this.txtEncryptionKey = new System.Windows.Forms.TextBox();
            this.panelPartInfo.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.panelNumbesOfParts.SuspendLayout();
            this.panelDownload.SuspendLayout();
            this.panelEncryption.SuspendLayout();
            this.SuspendLayout();
            // 
            // listFileNames
            // 
            this.listFileNames.FormattingEnabled = true;
            this.listFileNames.Location = new System.Drawing.Point(103, 3);
            this.listFileNames.Name = "listFileNames";
            this.listFileNames.Size = new System.Drawing.Size(176, 69);
            this.listFileNames.TabIndex = 0;
            // 
            // cmdDownload
            // 
            this.cmdDownload.Location = new System.Drawing.Point(14, 16);
            this.cmdDownload.Name = "cmdDownload";
            this.cmdDownload.Size = new System.Drawing.Size(75, 37);
            this.cmdDownload.TabIndex = 1;
            this.cmdDownload.Text = "Download Files";
            this.cmdDownload.UseVisualStyleBackColor = true;
            this.cmdDownload.Click += new System.EventHandler(this.cmdDownload_Click);
            // 
            // panelPartInfo
            // 
            this.panelPartInfo.Controls.Add(this.panelBottom);
            this.panelPartInfo.Controls.Add(this.panelEncryption);
            this.panelPartInfo.Location = new System.Drawing.Point(34, 3);
            this.panelPartInfo.Name = "panelPartInfo";
            this.panelPartInfo.Size = new System.Drawing.Size(522, 103);
            this.panelPartInfo.TabIndex = 2;
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.panelNumbesOfParts);
            this.panelBottom.Controls.Add(this.panelDownload);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBottom.Location = new System.Drawing.Point(0, 27);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(522, 76);
            this.panelBottom.TabIndex = 28;
            // 
            // panelNumbesOfParts
            // 
            this.panelNumbesOfParts.Controls.Add(this.lblTotalSize);
            this.panelNumbesOfParts.Controls.Add(this.lblNumberOfParts);
            this.panelNumbesOfParts.Controls.Add(this.lblStorageType);
            this.panelNumbesOfParts.Controls.Add(this.label3);
            this.panelNumbesOfParts.Controls.Add(this.label2);
            this.panelNumbesOfParts.Controls.Add(this.label1);
            this.panelNumbesOfParts.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelNumbesOfParts.Location = new System.Drawing.Point(285, 0);
            this.panelNumbesOfParts.Name = "panel1";
            this.panelNumbesOfParts.Size = new System.Drawing.Size(237, 76);
            this.panelNumbesOfParts.TabIndex = 3;
            // 
            // lblTotalSize
            // 
            this.lblTotalSize.AutoSize = true;
            this.lblTotalSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTotalSize.ForeColor = System.Drawing.Color.Navy;
            this.lblTotalSize.Location = new System.Drawing.Point(116, 46);
            this.lblTotalSize.Name = "lblTotalSize";
            this.lblTotalSize.Size = new System.Drawing.Size(0, 13);
            this.lblTotalSize.TabIndex = 31;
            // 
            // lblNumberOfParts
            // 
            this.lblNumberOfParts.AutoSize = true;
            this.lblNumberOfParts.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNumberOfParts.ForeColor = System.Drawing.Color.Navy;
            this.lblNumberOfParts.Location = new System.Drawing.Point(116, 26);
            this.lblNumberOfParts.Name = "lblNumberOfParts";
            this.lblNumberOfParts.Size = new System.Drawing.Size(0, 13);
            this.lblNumberOfParts.TabIndex = 30;
            // 
            // lblStorageType
            // 
            this.lblStorageType.AutoSize = true;
            this.lblStorageType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStorageType.ForeColor = System.Drawing.Color.Navy;
            this.lblStorageType.Location = new System.Drawing.Point(116, 5);
            this.lblStorageType.Name = "lblStorageType";
            this.lblStorageType.Size = new System.Drawing.Size(0, 13);
            this.lblStorageType.TabIndex = 29;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.Navy;
            this.label3.Location = new System.Drawing.Point(23, 5);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(87, 13);
            this.label3.TabIndex = 28;
            this.label3.Text = "Storage Type:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.Navy;
            this.label2.Location = new System.Drawing.Point(42, 47);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(68, 13);
            this.label2.TabIndex = 27;
            this.label2.Text = "Total Size:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Navy;
            this.label1.Location = new System.Drawing.Point(8, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(102, 13);
            this.label1.TabIndex = 26;
            this.label1.Text = "Number of Parts:";
            // 
            // panelDownload
            // 
            this.panelDownload.Controls.Add(this.cmdInfo);
            this.panelDownload.Controls.Add(this.cmdDownload);
            this.panelDownload.Controls.Add(this.listFileNames);
            this.panelDownload.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelDownload.Location = new System.Drawing.Point(0, 0);
            this.panelDownload.Name = "panelDownload";
            this.panelDownload.Size = new System.Drawing.Size(284, 76);
            this.panelDownload.TabIndex = 25;
            // 
            // cmdInfo
            // 
            this.cmdInfo.Location = new System.Drawing.Point(31, 42);
            this.cmdInfo.Name = "cmdInfo";
            this.cmdInfo.Size = new System.Drawing.Size(33, 21);
            this.cmdInfo.TabIndex = 3;
            this.cmdInfo.Text = "Info";
            this.cmdInfo.UseVisualStyleBackColor = true;
            this.cmdInfo.Visible = false;
            this.cmdInfo.Click += new System.EventHandler(this.cmdInfo_Click);
            // 
            // panelEncryption
            // 
            this.panelEncryption.Controls.Add(this.lblEncryptionKey);
            this.panelEncryption.Controls.Add(this.txtEncryptionKey);
            this.panelEncryption.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelEncryption.Location = new System.Drawing.Point(0, 0);
            this.panelEncryption.Name = "panelEncryption";
            this.panelEncryption.Size = new System.Drawing.Size(522, 27);
            this.panelEncryption.TabIndex = 26;
            // 
            // lblEncryptionKey
            // 
            this.lblEncryptionKey.AutoSize = true;
            this.lblEncryptionKey.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEncryptionKey.ForeColor = System.Drawing.Color.Navy;
            this.lblEncryptionKey.Location = new System.Drawing.Point(3, 7);
            this.lblEncryptionKey.Name = "lblEncryptionKey";
            this.lblEncryptionKey.Size = new System.Drawing.Size(96, 13);
            this.lblEncryptionKey.TabIndex = 24;
            this.lblEncryptionKey.Text = "Encryption Key:";
            // 
            // txtEncryptionKey
            // 
            this.txtEncryptionKey.Location = new System.Drawing.Point(105, 4);
            this.txtEncryptionKey.Name = "txtEncryptionKey";
            this.txtEncryptionKey.Size = new System.Drawing.Size(203, 20);
            this.txtEncryptionKey.TabIndex = 3;
            // 
            // DownloadPartsRegion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.Controls.Add(this.panelPartInfo);
            this.Name = "DownloadPartsRegion";
            this.Size = new System.Drawing.Size(591, 117);
            this.Load += new System.EventHandler(this.FormRegionControl1_Load);
            this.FormRegionClosed += new System.EventHandler(this.OutlookAddinFormRegionControl_FormRegionClosed);
            this.FormRegionShowing += new System.EventHandler(this.OutlookAddinFormRegionControl_FormRegionShowing);
            this.Resize += new System.EventHandler(this.FormRegionControl1_Resize);
            this.panelPartInfo.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.panelNumbesOfParts.ResumeLayout(false);
            this.panelNumbesOfParts.PerformLayout();
            this.panelDownload.ResumeLayout(false);
            this.panelEncryption.ResumeLayout(false);
            this.panelEncryption.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Called from the factory constructor. The region is adjoining, so it sits beside the
        /// item's normal content, and ShowInspectorCompose set to false keeps it out of windows for
        /// composing mail.
        /// </summary>
        private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest)
        {
            manifest.Contact = "support@vendor.example";
            manifest.Description = "TorraTia Receiving Attachment Handler";
            manifest.FormRegionName = "TorraTia Attachment Handler";
            manifest.FormRegionType = Microsoft.Office.Tools.Outlook.FormRegionType.Adjoining;
            manifest.ShowInspectorCompose = false;
            manifest.Title = "TorraTia Attachment Handler";
        }

        System.Windows.Forms.Button cmdDownload;
        System.Windows.Forms.Panel panelPartInfo;
        public System.Windows.Forms.ListBox listFileNames;
        private System.Windows.Forms.TextBox txtEncryptionKey;
        private System.Windows.Forms.Label lblEncryptionKey;
        private System.Windows.Forms.Panel panelEncryption;
        private System.Windows.Forms.Panel panelDownload;
        private System.Windows.Forms.Button cmdInfo;
        private System.Windows.Forms.Panel panelNumbesOfParts;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblTotalSize;
        private System.Windows.Forms.Label lblNumberOfParts;
        private System.Windows.Forms.Label lblStorageType;
        private System.Windows.Forms.Label label3;


        #endregion

        /// <summary>
        /// Parsed attachment description, copied in from the factory in CreateFormRegion.
        /// </summary>
        private TorraTiaAttachment torraTiaAttachment = null;

        /// <summary>
        /// Set in Load only when the embedded server XML yields exactly one row; otherwise it stays
        /// null and is passed as null to the FTP download.
        /// </summary>
        private com.torratia.common.controls.data.FTPServers.ServerRow SelectedServer = null;

        #region Form Region Factory
        /// <summary>
        /// The message class attribute makes Outlook consult this factory for mail items of class
        /// IPM.Note.
        /// </summary>
        [Microsoft.Office.Tools.Outlook.FormRegionMessageClassAttribute("IPM.Note")]
        [Microsoft.Office.Tools.Outlook.FormRegionNameAttribute("OutlookAttachmentHandler.DownloadPartsRegion")]
        public class DownloadPartsRegionFactory : Microsoft.Office.Tools.Outlook.IFormRegionFactory
        {
            public event System.EventHandler<Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs> FormRegionInitializing;

            private Microsoft.Office.Tools.Outlook.FormRegionManifest manifest;

            // The attachment read for the item being initialized, handed to the region made for it.
            private TorraTiaAttachment torraTiaAttachment = null;

            [System.Diagnostics.DebuggerNonUserCode()]
            public DownloadPartsRegionFactory()
            {
                this.manifest = new Microsoft.Office.Tools.Outlook.FormRegionManifest();
                DownloadPartsRegion.InitializeManifest(this.manifest);
                this.FormRegionInitializing += new System.EventHandler<Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs>(this.DownloadPartsRegionFactory_FormRegionInitializing);
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            public Microsoft.Office.Tools.Outlook.FormRegionManifest Manifest
            {
                get
                {
                    return this.manifest;
                }
            }

            /// <summary>
            /// Hands the new region whatever description the most recent FormRegionInitializing run
            /// stored on this factory.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode()]
            Microsoft.Office.Tools.Outlook.IFormRegion Microsoft.Office.Tools.Outlook.IFormRegionFactory.CreateFormRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            {
                DownloadPartsRegion form = new DownloadPartsRegion(formRegion);
                form.Factory = this;
                form.torraTiaAttachment = this.torraTiaAttachment;
                return form;
            }

            /// <summary>
            /// This factory supplies no stored region definition, and every call throws
            /// NotSupportedException.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode()]
            byte[] Microsoft.Office.Tools.Outlook.IFormRegionFactory.GetFormRegionStorage(object outlookItem, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                throw new System.NotSupportedException();
            }

            /// <summary>
            /// Raises FormRegionInitializing with Cancel starting false and shows the region unless
            /// a handler sets it. The constructor subscribes the handler below, so that handler
            /// normally makes the decision.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode()]
            bool Microsoft.Office.Tools.Outlook.IFormRegionFactory.IsDisplayedForItem(object outlookItem, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                if (this.FormRegionInitializing != null)
                {
                    Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs cancelArgs = new Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs(outlookItem, formRegionMode, formRegionSize, false);
                    this.FormRegionInitializing(this, cancelArgs);
                    return !cancelArgs.Cancel;
                }
                else
                {
                    return true;
                }
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            string Microsoft.Office.Tools.Outlook.IFormRegionFactory.Kind
            {
                get
                {
                    return "FormRegion.WindowsForms";
                }
            }

            /// <summary>
            /// Decides whether to show the region for an item and leaves the parsed description on
            /// the factory for CreateFormRegion.
            /// </summary>
            private void DownloadPartsRegionFactory_FormRegionInitializing(object sender, Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs e)
            {

                // Becomes true only when a marker attachment is found, and is reset to false if
                // parsing fails or anything throws.
                bool foundPart = false;

                MailItem email = null;

                try
                {
                    // If the item is not a MailItem, the cast throws; the outer catch logs it and
                    // the region is hidden.
                    email = (MailItem)e.OutlookItem;

                    // A fresh object per item, so a previous item's data is never reused by this
                    // run.
                    this.torraTiaAttachment = new TorraTiaAttachment();

                    foreach (Outlook.Attachment attachment in email.Attachments)
                    {
                        // Uses a substring test, so a name such as "a.torratia.bak" also matches.
                        // The break below means only the first match is read.
                        if (attachment.FileName.Contains(".torratia"))
                        {
                            foundPart = true;
                            //save file
                            string tempPath = ZipHelper.GetTempFileName(".torratia");
                            attachment.SaveAsFile(tempPath);
                            string error = "";
                            if (!this.torraTiaAttachment.ReadTorraTiaAttachment(tempPath, out error))
                            {
                                Logger.Write(error, System.Diagnostics.TraceEventType.Error);
                                // A parse failure hides the region, but execution continues so the
                                // temp file is still deleted.
                                foundPart = false;
                            }
                            try
                            {
                                // A failed delete is only logged and does not change whether the
                                // region is shown.
                                File.Delete(tempPath);
                            }
                            catch (System.Exception ex)
                            {
                                Logger.Write(ex.Message, System.Diagnostics.TraceEventType.Error);
                            }
                            break;
                        }
                    }

                }
                catch (System.Exception ex)
                {
                    Logger.Write(ex.ToString(), System.Diagnostics.TraceEventType.Error);
                    foundPart = false;
                }


                if (!foundPart)
                {
                    e.Cancel = true;
                    return;
                }

                // Descriptions of type EmailParts are hidden too, so the region appears only for
                // other storage types.
                if (this.torraTiaAttachment.FileOperationType == FileOperationEnum.EmailParts)
                {
                    e.Cancel = true;
                }
            }
        }
        #endregion

        private void OutlookAddinFormRegionControl_FormRegionShowing(object sender, System.EventArgs e)
        {
            // Enable the auto-layout manager for the form region.
            this.OutlookFormRegion.EnableAutoLayout = true;
        }

        private void OutlookAddinFormRegionControl_FormRegionClosed(object sender, System.EventArgs e)
        {
        }

        private void FormRegionControl1_Load(object sender, EventArgs e)
        {

            try
            {

                // Forces the control back to the designer height of 117 pixels.
                this.Height = 117;

                //get the ftp server
                com.torratia.common.controls.data.FTPServers ftpServers = new com.torratia.common.controls.data.FTPServers();
                // An empty XML string skips the lookup, leaving SelectedServer null.
                if (torraTiaAttachment.FTPServerXML.Length > 0)
                {
                    System.IO.StringReader stringReader = new System.IO.StringReader(torraTiaAttachment.FTPServerXML);
                    ftpServers.ReadXml(stringReader);
                    // Zero rows or several rows both leave SelectedServer null.
                    if (ftpServers.Server.Rows.Count == 1)
                    {
                        this.SelectedServer = (com.torratia.common.controls.data.FTPServers.ServerRow)ftpServers.Server.Rows[0];
                    }
                }

                // Files maps each file name to its size in bytes. Only the names are listed here;
                // the sizes are summed in PopulateInfo.
                foreach (KeyValuePair<string, long> kvp in torraTiaAttachment.Files)
                {
                    this.listFileNames.Items.Add(kvp.Key);
                }

                //encryption stuff
                if (this.isEncrypted)
                {
                    // The key strip is visible only when the description carries a non-empty key.
                    // cmdDownload_Click uses this visibility to decide whether to require the key.
                    this.panelEncryption.Visible = true;
                }
                else
                {
                    this.panelEncryption.Visible = false;
                }


                //populate the info
                this.PopulateInfo();
            }
            catch (System.Exception ex)
            {
                // Any failure is logged, and the region keeps whatever was filled in before the
                // exception.
                Logger.Write(ex.ToString(), TraceEventType.Error);
            }


        }

        private void PopulateInfo()
        {
            // An operation type not listed here leaves the storage label empty.
            switch (torraTiaAttachment.FileOperationType)
            {
                case FileOperationEnum.EmailParts:
                    this.lblStorageType.Text = "Email Parts";
                    break;
                case FileOperationEnum.FTP:
                    this.lblStorageType.Text = "FTP Server";
                    break;
                case FileOperationEnum.GoogleDocs:
                    this.lblStorageType.Text = "Google Docs";
                    break;
            }

            // Counts the stored parts, which can differ from the number of files in the list.
            this.lblNumberOfParts.Text = torraTiaAttachment.FilePartNames.Length.ToString();

            // Sizes are summed as long values. For example, 1,048,576 and 524,288 give 1,572,864
            // bytes, which is then formatted for display.
            long bytesSum = 0;
            foreach (KeyValuePair<string, long> kvp in torraTiaAttachment.Files)
            {
                bytesSum += kvp.Value;
            }

            this.lblTotalSize.Text = Common.FormatSize(bytesSum);
        }

        private void FormRegionControl1_Resize(object sender, EventArgs e)
        {
            // Centres the info panel horizontally. At the designer width of 591 and panel width
            // 522, this gives (591 − 522) / 2 = 34, the designer's original left position.
            this.panelPartInfo.Left = (this.Width - this.panelPartInfo.Width) / 2;
        }
        private void cmdDownload_Click(object sender, EventArgs e)
        {
            // Key checks run only when Load showed the key strip, that is, when the description
            // has a key.
            if (this.panelEncryption.Visible)
            {
                if (this.txtEncryptionKey.Text.Length == 0)
                {
                    MessageBox.Show("The sender of this email has encrypted the files, please enter the encryption key used by the sender.", "Encryption Key Needed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                else
                {
                    // An exact, case-sensitive string comparison against the key stored in the
                    // description.
                    if (this.txtEncryptionKey.Text != torraTiaAttachment.EncryptionKey)
                    {
                        MessageBox.Show("The encryption key entered does not match the key used by the sender.", "Encryption Key Incorrect", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }

            }

            FolderBrowserDialog folderSelectDialog = new FolderBrowserDialog();
            folderSelectDialog.Description = "Select the folder to save file(s).";
            // Browsing starts at the computer root, with the user's documents folder preselected.
            folderSelectDialog.RootFolder = Environment.SpecialFolder.MyComputer;

            folderSelectDialog.ShowNewFolderButton = true;
            folderSelectDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            DialogResult dr = folderSelectDialog.ShowDialog();
            // Cancelling the folder dialog ends the click with no download.
            if (dr == DialogResult.Cancel)
                return;
            string folderSelected = folderSelectDialog.SelectedPath;

            // Only FTP and GoogleDocs types dispatch a download; any other type does nothing after
            // the folder is chosen.
            if (torraTiaAttachment.FileOperationType == FileOperationEnum.FTP)
            {

                // SelectedServer may be null here when the embedded XML did not yield exactly one
                // server.
                Globals.ThisAddIn.ProcessFTPDownload(this.SelectedServer, torraTiaAttachment, folderSelected);            
            }
            else if (torraTiaAttachment.FileOperationType == FileOperationEnum.GoogleDocs)
            {
                Globals.ThisAddIn.ProcessCloudDownload(torraTiaAttachment, folderSelected);  
            }
        }

        /// <summary>
        /// Builds a summary of the storage type, plus one line per file giving its name and
        /// formatted size. The Info button starts hidden and nothing in this class shows it.
        /// </summary>
        private void cmdInfo_Click(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            if (torraTiaAttachment.FileOperationType == FileOperationEnum.FTP)
            {
                // Reads DisplayName from the server row chosen in Load.
                sb.Append("FTP Server: " + SelectedServer.DisplayName);
            }
            else if (torraTiaAttachment.FileOperationType == FileOperationEnum.GoogleDocs)
            {
                sb.Append("Google Docs");
            }

            sb.Append(Environment.NewLine);
            foreach (KeyValuePair<string, long> kvp in torraTiaAttachment.Files)
            {
                sb.Append("File Name: " + kvp.Key + " Size: " + Common.FormatSize(kvp.Value));
                sb.Append(Environment.NewLine);
            }

            MessageBox.Show(sb.ToString(), "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// False when no description was assigned; otherwise true exactly when the description's
        /// key is non-empty.
        /// </summary>
        private bool isEncrypted
        {
            get
            {
                if (torraTiaAttachment == null)
                {
                    return false;
                }

                if (torraTiaAttachment.EncryptionKey.Length > 0)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
