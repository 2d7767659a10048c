/*
 * Hosts a compose-only form region where the user collects files and chooses how they are sent:
 * split across email messages, uploaded to Google Docs, or uploaded to an FTP server. Files picked
 * in a dialog are first probed for read access. They are then added to a grid whose hidden column
 * holds raw byte sizes, and each change recounts totals and the email estimate. The chosen mode,
 * maximum size, FTP server and Google account live in user settings. Load reads them back, and
 * selecting combo items raises handlers that show the matching panel and raise
 * FileOperationModeChanged. One BackgroundWorker runs connection tests off the UI thread, and the
 * buttons stay disabled until it completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using com.torratia.emaillistener;
using com.torratia.common.controls;
using com.torratia.common.controls.windows;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using System.Windows.Forms;
using com.torratia.logginghandler;
using Chilkat;
using com.torratia.common.controls.data;

namespace com.torratia.outlookattachmenthandler
{
    [System.ComponentModel.ToolboxItem(false)]
    internal partial class AttachmentRegion: FormRegionControl
    {
        /// <summary>
        /// The email count above which the user is warned that sending will take a long time.
        /// </summary>
        private const int MAXEMAILSFORATTACHMENTSWARNING = 25;
        /// <summary>
        /// The total byte size above which Google or FTP uploads get the long-upload warning.
        /// </summary>
        private const long MAXSIZEFORGOOGLEWARNING = 1000000000L;

        /// <summary>
        /// Subscribers receive the new mode each time cboUploadTarget_SelectedIndexChanged switches
        /// panels, including the selection made during load.
        /// </summary>
        public delegate void FileOperationModeEventHandler(object sender, FileOperationEnum fileOperationMode);
        /// <summary>
        /// Raised only from cboUploadTarget_SelectedIndexChanged and only when a handler is
        /// attached, so a listener attached after load can read the current mode through
        /// GetFileOperationMode.
        /// </summary>
        public event FileOperationModeEventHandler FileOperationModeChanged;
        /// <summary>
        /// The current sending mode. UpdateTotalSize uses it to choose between the email-count
        /// warning and the byte-size warning.
        /// </summary>
        FileOperationEnum _fileOperationMode;
        /// <summary>
        /// Created in AttachmentRegion_Load, so the test buttons rely on load having run before
        /// they are clicked.
        /// </summary>
        private BackgroundWorker _testWorker;
        /// <summary>
        /// Lets SetButtonEnableDisableCallbackMethod re-invoke itself on the UI thread through
        /// Control.Invoke.
        /// </summary>
        private delegate void SetButtonEnableDisableCallback(bool bFlag);

        /// <summary>
        /// Set by the factory when the add-in had to be initialised from the form region itself.
        /// </summary>
        private static bool _bLoadedFromFormRegion;
        /// <summary>
        /// Typed data set filled from the FTP settings file, whose Server table feeds
        /// cboFTPServers. The same instance is reused and cleared before each reload.
        /// </summary>
        private FTPServers _ftpServerData;
        /// <summary>
        /// Full path of the FTP server XML file, computed once in the constructor and read on every
        /// list rebuild.
        /// </summary>
        private string _strFTPServerSettings;
        /// <summary>
        /// True only while SetupFTPServerInformation rebuilds the server list.
        /// </summary>
        private bool _bFTPComboUpdating = false;
        /// <summary>
        /// True while a multi-file selection is being added, so UpdateTotalSize returns early until
        /// BrowseForFiles recounts once at the end.
        /// </summary>
        private bool _bAddingFiles = false;
        
        #region constructor

        /// <summary>
        /// The constructor only sets defaults and builds the controls. Saved settings are applied
        /// later, in AttachmentRegion_Load.
        /// </summary>
        public AttachmentRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion): base(formRegion)
        {
            // This is a placeholder until AttachmentRegion_Load reads the saved mode.
            _fileOperationMode = FileOperationEnum.GOOGLE;
            // FTP server definitions live in a per-user XML file under the roaming application
            // data folder.
            _strFTPServerSettings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorraTia.com\\FTPServers.xml");
            _ftpServerData = new FTPServers();
            // Controls and their event handlers are wired here, after the fields above are set, so
            // no handler sees an unset path or data set.
            this.InitializeComponent();
        }


        #endregion

        #region public

        /// <summary>
        /// Releases the designer container when disposing and one exists, then lets the base class
        /// dispose the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #endregion

        #region private
        #region FormRegionEvents


        /// <summary>
        /// Builds the grid with five columns, the three mode panels, the shared password panel and
        /// the upload target combo, and hooks every handler used below. The column order set here
        /// fixes the cell indexes read elsewhere.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.gridFiles = new System.Windows.Forms.DataGridView();
            this.colRemove = new System.Windows.Forms.DataGridViewButtonColumn();
            this.colFileName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSizeDisplay = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colFilePath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSizeRaw = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.paneEmailParts = new System.Windows.Forms.Panel();
            this.lblNumberOfAttachments = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lblNumberOfEmails = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.cboMaxSize = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lblTotalSize = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cmdBrowse = new System.Windows.Forms.Button();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.panelGoogleParts = new System.Windows.Forms.Panel();
            this.cmdGoogleEdit = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.txtGoogleEncryptionKey = new System.Windows.Forms.TextBox();
            this.cmdTestGoogle = new System.Windows.Forms.Button();
            this.txtGoogleUserID = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.lblNumberOfAttachmentsGoogle = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.lblTotalSizeGoogle = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.cmdBrowseGoogle = new System.Windows.Forms.Button();
            this.panelOptions = new System.Windows.Forms.Panel();
            this.cboUploadTarget = new System.Windows.Forms.ComboBox();
            this.cmdBrowseFTP = new System.Windows.Forms.Button();
            this.label16 = new System.Windows.Forms.Label();
            this.lblTotalSizeFTP = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.lblNumberOfAttachmentsFTP = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.cmdFTPEdit = new System.Windows.Forms.Button();
            this.panelFTP = new System.Windows.Forms.Panel();
            this.cmdTestFTP = new System.Windows.Forms.Button();
            this.lblEncryptionKey = new System.Windows.Forms.Label();
            this.txtFTPEncryptionKey = new System.Windows.Forms.TextBox();
            this.cboFTPServers = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.gridFiles)).BeginInit();
            this.paneEmailParts.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.panelGoogleParts.SuspendLayout();
            this.panelOptions.SuspendLayout();
            this.panelFTP.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridFiles
            // 
            this.gridFiles.AllowUserToAddRows = false;
            this.gridFiles.AllowUserToDeleteRows = false;
            this.gridFiles.AllowUserToResizeRows = false;
            this.gridFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridFiles.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.gridFiles.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gridFiles.CausesValidation = false;
            this.gridFiles.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridFiles.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colRemove,
            this.colFileName,
            this.colSizeDisplay,
            this.colFilePath,
            this.colSizeRaw});
            this.gridFiles.Location = new System.Drawing.Point(3, 84);
            this.gridFiles.MultiSelect = false;
            this.gridFiles.Name = "gridFiles";
            this.gridFiles.ReadOnly = true;
            this.gridFiles.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridFiles.ShowCellErrors = false;
            this.gridFiles.ShowCellToolTips = false;
            this.gridFiles.ShowEditingIcon = false;
            this.gridFiles.ShowRowErrors = false;
            this.gridFiles.Size = new System.Drawing.Size(772, 116);
            this.gridFiles.TabIndex = 20;
            this.gridFiles.SortCompare += new System.Windows.Forms.DataGridViewSortCompareEventHandler(this.gridFiles_SortCompare);
            this.gridFiles.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridFiles_CellContentClick);
            // 
            // colRemove
            // 
            this.colRemove.HeaderText = "";
            this.colRemove.Name = "colRemove";
            this.colRemove.ReadOnly = true;
            this.colRemove.Width = 5;
            // 
            // colFileName
            // 
            this.colFileName.HeaderText = "File Name";
            this.colFileName.Name = "colFileName";
            this.colFileName.ReadOnly = true;
            this.colFileName.Width = 79;
            // 
            // colSizeDisplay
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.colSizeDisplay.DefaultCellStyle = dataGridViewCellStyle2;
            this.colSizeDisplay.HeaderText = "Size";
            this.colSizeDisplay.Name = "colSizeDisplay";
            this.colSizeDisplay.ReadOnly = true;
            this.colSizeDisplay.Width = 52;
            // 
            // colFilePath
            // 
            this.colFilePath.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colFilePath.FillWeight = 200F;
            this.colFilePath.HeaderText = "Path";
            this.colFilePath.Name = "colFilePath";
            this.colFilePath.ReadOnly = true;
            this.colFilePath.Width = 700;
            // 
            // colSizeRaw
            // 
            this.colSizeRaw.HeaderText = "";
            this.colSizeRaw.Name = "colSizeRaw";
            this.colSizeRaw.ReadOnly = true;
            this.colSizeRaw.Visible = false;
            this.colSizeRaw.Width = 19;
            // 
            // paneEmailParts
            // 
            this.paneEmailParts.Controls.Add(this.lblNumberOfAttachments);
            this.paneEmailParts.Controls.Add(this.label5);
            this.paneEmailParts.Controls.Add(this.lblNumberOfEmails);
            this.paneEmailParts.Controls.Add(this.label4);
            this.paneEmailParts.Controls.Add(this.cboMaxSize);
            this.paneEmailParts.Controls.Add(this.label2);
            this.paneEmailParts.Controls.Add(this.lblTotalSize);
            this.paneEmailParts.Controls.Add(this.label1);
            this.paneEmailParts.Controls.Add(this.cmdBrowse);
            this.paneEmailParts.Location = new System.Drawing.Point(3, 29);
            this.paneEmailParts.Name = "paneEmailParts";
            this.paneEmailParts.Size = new System.Drawing.Size(511, 52);
            this.paneEmailParts.TabIndex = 32;
            this.paneEmailParts.Visible = false;
            // 
            // lblNumberOfAttachments
            // 
            this.lblNumberOfAttachments.AutoSize = true;
            this.lblNumberOfAttachments.Location = new System.Drawing.Point(264, 32);
            this.lblNumberOfAttachments.Name = "lblNumberOfAttachments";
            this.lblNumberOfAttachments.Size = new System.Drawing.Size(13, 13);
            this.lblNumberOfAttachments.TabIndex = 24;
            this.lblNumberOfAttachments.Text = "0";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.ForeColor = System.Drawing.Color.Navy;
            this.label5.Location = new System.Drawing.Point(150, 32);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(108, 13);
            this.label5.TabIndex = 23;
            this.label5.Text = "# of Attachments:";
            // 
            // lblNumberOfEmails
            // 
            this.lblNumberOfEmails.AutoSize = true;
            this.lblNumberOfEmails.Location = new System.Drawing.Point(494, 32);
            this.lblNumberOfEmails.Name = "lblNumberOfEmails";
            this.lblNumberOfEmails.Size = new System.Drawing.Size(13, 13);
            this.lblNumberOfEmails.TabIndex = 22;
            this.lblNumberOfEmails.Text = "0";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = System.Drawing.Color.Navy;
            this.label4.Location = new System.Drawing.Point(306, 32);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(182, 13);
            this.label4.TabIndex = 21;
            this.label4.Text = "Approximate Number of Emails:";
            // 
            // cboMaxSize
            // 
            this.cboMaxSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboMaxSize.FormattingEnabled = true;
            this.cboMaxSize.Items.AddRange(new object[] {
            "250,000",
            "500,000",
            "1,000,000",
            "2,000,000",
            "5,000,000",
            "10,000,000"});
            this.cboMaxSize.Location = new System.Drawing.Point(307, 5);
            this.cboMaxSize.Name = "cboMaxSize";
            this.cboMaxSize.Size = new System.Drawing.Size(199, 21);
            this.cboMaxSize.TabIndex = 20;
            this.cboMaxSize.SelectedIndexChanged += new System.EventHandler(this.cboMaxSize_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.Navy;
            this.label2.Location = new System.Drawing.Point(177, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(124, 13);
            this.label2.TabIndex = 19;
            this.label2.Text = "Maximum Email Size:";
            // 
            // lblTotalSize
            // 
            this.lblTotalSize.AutoSize = true;
            this.lblTotalSize.Location = new System.Drawing.Point(79, 32);
            this.lblTotalSize.Name = "lblTotalSize";
            this.lblTotalSize.Size = new System.Drawing.Size(13, 13);
            this.lblTotalSize.TabIndex = 18;
            this.lblTotalSize.Text = "0";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Navy;
            this.label1.Location = new System.Drawing.Point(5, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 17;
            this.label1.Text = "Total Size:";
            // 
            // cmdBrowse
            // 
            this.cmdBrowse.Location = new System.Drawing.Point(3, 3);
            this.cmdBrowse.Name = "cmdBrowse";
            this.cmdBrowse.Size = new System.Drawing.Size(128, 23);
            this.cmdBrowse.TabIndex = 16;
            this.cmdBrowse.Text = "Add Attachments";
            this.cmdBrowse.UseVisualStyleBackColor = true;
            this.cmdBrowse.Click += new System.EventHandler(this.cmdBrowse_Click);
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.label6);
            this.panelBottom.Controls.Add(this.txtPassword);
            this.panelBottom.Controls.Add(this.label3);
            this.panelBottom.Location = new System.Drawing.Point(11, 206);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(452, 49);
            this.panelBottom.TabIndex = 33;
            this.panelBottom.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(4, 29);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(446, 13);
            this.label6.TabIndex = 21;
            this.label6.Text = "Using a password requires the recipient to use the same password when receiving " +
                "the emails.";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(162, 6);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(183, 20);
            this.txtPassword.TabIndex = 20;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(91, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 13);
            this.label3.TabIndex = 19;
            this.label3.Text = "Password:";
            // 
            // panelGoogleParts
            // 
            this.panelGoogleParts.Controls.Add(this.cmdGoogleEdit);
            this.panelGoogleParts.Controls.Add(this.label7);
            this.panelGoogleParts.Controls.Add(this.txtGoogleEncryptionKey);
            this.panelGoogleParts.Controls.Add(this.cmdTestGoogle);
            this.panelGoogleParts.Controls.Add(this.txtGoogleUserID);
            this.panelGoogleParts.Controls.Add(this.label9);
            this.panelGoogleParts.Controls.Add(this.lblNumberOfAttachmentsGoogle);
            this.panelGoogleParts.Controls.Add(this.label8);
            this.panelGoogleParts.Controls.Add(this.lblTotalSizeGoogle);
            this.panelGoogleParts.Controls.Add(this.label13);
            this.panelGoogleParts.Controls.Add(this.cmdBrowseGoogle);
            this.panelGoogleParts.Location = new System.Drawing.Point(18, 107);
            this.panelGoogleParts.Name = "panelGoogleParts";
            this.panelGoogleParts.Size = new System.Drawing.Size(634, 52);
            this.panelGoogleParts.TabIndex = 34;
            // 
            // cmdGoogleEdit
            // 
            this.cmdGoogleEdit.Location = new System.Drawing.Point(562, 5);
            this.cmdGoogleEdit.Name = "cmdGoogleEdit";
            this.cmdGoogleEdit.Size = new System.Drawing.Size(57, 20);
            this.cmdGoogleEdit.TabIndex = 37;
            this.cmdGoogleEdit.Text = "Edit";
            this.cmdGoogleEdit.UseVisualStyleBackColor = true;
            this.cmdGoogleEdit.Click += new System.EventHandler(this.cmdGoogleEdit_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.ForeColor = System.Drawing.Color.Navy;
            this.label7.Location = new System.Drawing.Point(270, 32);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(96, 13);
            this.label7.TabIndex = 36;
            this.label7.Text = "Encryption Key:";
            // 
            // txtGoogleEncryptionKey
            // 
            this.txtGoogleEncryptionKey.Location = new System.Drawing.Point(375, 29);
            this.txtGoogleEncryptionKey.Name = "txtGoogleEncryptionKey";
            this.txtGoogleEncryptionKey.Size = new System.Drawing.Size(180, 20);
            this.txtGoogleEncryptionKey.TabIndex = 35;
            this.txtGoogleEncryptionKey.Leave += new System.EventHandler(this.txtGoogleEncryptionKey_Leave);
            // 
            // cmdTestGoogle
            // 
            this.cmdTestGoogle.Location = new System.Drawing.Point(562, 28);
            this.cmdTestGoogle.Name = "cmdTestGoogle";
            this.cmdTestGoogle.Size = new System.Drawing.Size(57, 20);
            this.cmdTestGoogle.TabIndex = 30;
            this.cmdTestGoogle.Text = "Test";
            this.cmdTestGoogle.UseVisualStyleBackColor = true;
            this.cmdTestGoogle.Click += new System.EventHandler(this.cmdTestGoogle_Click);
            // 
            // txtGoogleUserID
            // 
            this.txtGoogleUserID.Location = new System.Drawing.Point(375, 5);
            this.txtGoogleUserID.Name = "txtGoogleUserID";
            this.txtGoogleUserID.ReadOnly = true;
            this.txtGoogleUserID.Size = new System.Drawing.Size(180, 20);
            this.txtGoogleUserID.TabIndex = 28;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.ForeColor = System.Drawing.Color.Navy;
            this.label9.Location = new System.Drawing.Point(281, 8);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(84, 13);
            this.label9.TabIndex = 26;
            this.label9.Text = "Google Docs:";
            // 
            // lblNumberOfAttachmentsGoogle
            // 
            this.lblNumberOfAttachmentsGoogle.AutoSize = true;
            this.lblNumberOfAttachmentsGoogle.Location = new System.Drawing.Point(222, 32);
            this.lblNumberOfAttachmentsGoogle.Name = "lblNumberOfAttachmentsGoogle";
            this.lblNumberOfAttachmentsGoogle.Size = new System.Drawing.Size(13, 13);
            this.lblNumberOfAttachmentsGoogle.TabIndex = 24;
            this.lblNumberOfAttachmentsGoogle.Text = "0";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.ForeColor = System.Drawing.Color.Navy;
            this.label8.Location = new System.Drawing.Point(150, 32);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(64, 13);
            this.label8.TabIndex = 23;
            this.label8.Text = "# of Files:";
            // 
            // lblTotalSizeGoogle
            // 
            this.lblTotalSizeGoogle.AutoSize = true;
            this.lblTotalSizeGoogle.Location = new System.Drawing.Point(79, 32);
            this.lblTotalSizeGoogle.Name = "lblTotalSizeGoogle";
            this.lblTotalSizeGoogle.Size = new System.Drawing.Size(13, 13);
            this.lblTotalSizeGoogle.TabIndex = 18;
            this.lblTotalSizeGoogle.Text = "0";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.ForeColor = System.Drawing.Color.Navy;
            this.label13.Location = new System.Drawing.Point(5, 32);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(68, 13);
            this.label13.TabIndex = 17;
            this.label13.Text = "Total Size:";
            // 
            // cmdBrowseGoogle
            // 
            this.cmdBrowseGoogle.Location = new System.Drawing.Point(3, 3);
            this.cmdBrowseGoogle.Name = "cmdBrowseGoogle";
            this.cmdBrowseGoogle.Size = new System.Drawing.Size(128, 23);
            this.cmdBrowseGoogle.TabIndex = 16;
            this.cmdBrowseGoogle.Text = "Add Attachments";
            this.cmdBrowseGoogle.UseVisualStyleBackColor = true;
            this.cmdBrowseGoogle.Click += new System.EventHandler(this.cmdBrowseGoogle_Click);
            // 
            // panelOptions
            // 
            this.panelOptions.Controls.Add(this.cboUploadTarget);
            this.panelOptions.Location = new System.Drawing.Point(183, 1);
            this.panelOptions.Name = "panelOptions";
            this.panelOptions.Size = new System.Drawing.Size(454, 22);
            this.panelOptions.TabIndex = 37;
            // 
            // cboUploadTarget
            // 
            this.cboUploadTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUploadTarget.FormattingEnabled = true;
            this.cboUploadTarget.Location = new System.Drawing.Point(99, 1);
            this.cboUploadTarget.Name = "cboUploadTarget";
            this.cboUploadTarget.Size = new System.Drawing.Size(256, 21);
            this.cboUploadTarget.TabIndex = 37;
            this.cboUploadTarget.SelectedIndexChanged += new System.EventHandler(this.cboUploadTarget_SelectedIndexChanged);
            // 
            // cmdBrowseFTP
            // 
            this.cmdBrowseFTP.Location = new System.Drawing.Point(3, 3);
            this.cmdBrowseFTP.Name = "cmdBrowseFTP";
            this.cmdBrowseFTP.Size = new System.Drawing.Size(128, 23);
            this.cmdBrowseFTP.TabIndex = 16;
            this.cmdBrowseFTP.Text = "Add Attachments";
            this.cmdBrowseFTP.UseVisualStyleBackColor = true;
            this.cmdBrowseFTP.Click += new System.EventHandler(this.cmdBrowseFTP_Click);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label16.ForeColor = System.Drawing.Color.Navy;
            this.label16.Location = new System.Drawing.Point(5, 32);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(68, 13);
            this.label16.TabIndex = 17;
            this.label16.Text = "Total Size:";
            // 
            // lblTotalSizeFTP
            // 
            this.lblTotalSizeFTP.AutoSize = true;
            this.lblTotalSizeFTP.Location = new System.Drawing.Point(79, 32);
            this.lblTotalSizeFTP.Name = "lblTotalSizeFTP";
            this.lblTotalSizeFTP.Size = new System.Drawing.Size(13, 13);
            this.lblTotalSizeFTP.TabIndex = 18;
            this.lblTotalSizeFTP.Text = "0";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label14.ForeColor = System.Drawing.Color.Navy;
            this.label14.Location = new System.Drawing.Point(150, 32);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(64, 13);
            this.label14.TabIndex = 23;
            this.label14.Text = "# of Files:";
            // 
            // lblNumberOfAttachmentsFTP
            // 
            this.lblNumberOfAttachmentsFTP.AutoSize = true;
            this.lblNumberOfAttachmentsFTP.Location = new System.Drawing.Point(222, 32);
            this.lblNumberOfAttachmentsFTP.Name = "lblNumberOfAttachmentsFTP";
            this.lblNumberOfAttachmentsFTP.Size = new System.Drawing.Size(13, 13);
            this.lblNumberOfAttachmentsFTP.TabIndex = 24;
            this.lblNumberOfAttachmentsFTP.Text = "0";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.ForeColor = System.Drawing.Color.Navy;
            this.label11.Location = new System.Drawing.Point(265, 8);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(75, 13);
            this.label11.TabIndex = 26;
            this.label11.Text = "FTP Server:";
            // 
            // cmdFTPEdit
            // 
            this.cmdFTPEdit.Location = new System.Drawing.Point(530, 4);
            this.cmdFTPEdit.Name = "cmdFTPEdit";
            this.cmdFTPEdit.Size = new System.Drawing.Size(57, 20);
            this.cmdFTPEdit.TabIndex = 30;
            this.cmdFTPEdit.Text = "Edit";
            this.cmdFTPEdit.UseVisualStyleBackColor = true;
            this.cmdFTPEdit.Click += new System.EventHandler(this.cmdFTPEdit_Click);
            // 
            // panelFTP
            // 
            this.panelFTP.Controls.Add(this.cmdTestFTP);
            this.panelFTP.Controls.Add(this.lblEncryptionKey);
            this.panelFTP.Controls.Add(this.txtFTPEncryptionKey);
            this.panelFTP.Controls.Add(this.cboFTPServers);
            this.panelFTP.Controls.Add(this.cmdFTPEdit);
            this.panelFTP.Controls.Add(this.label11);
            this.panelFTP.Controls.Add(this.lblNumberOfAttachmentsFTP);
            this.panelFTP.Controls.Add(this.label14);
            this.panelFTP.Controls.Add(this.lblTotalSizeFTP);
            this.panelFTP.Controls.Add(this.label16);
            this.panelFTP.Controls.Add(this.cmdBrowseFTP);
            this.panelFTP.Location = new System.Drawing.Point(171, 22);
            this.panelFTP.Name = "panelFTP";
            this.panelFTP.Size = new System.Drawing.Size(634, 52);
            this.panelFTP.TabIndex = 38;
            // 
            // cmdTestFTP
            // 
            this.cmdTestFTP.Location = new System.Drawing.Point(530, 28);
            this.cmdTestFTP.Name = "cmdTestFTP";
            this.cmdTestFTP.Size = new System.Drawing.Size(57, 20);
            this.cmdTestFTP.TabIndex = 35;
            this.cmdTestFTP.Text = "Test";
            this.cmdTestFTP.UseVisualStyleBackColor = true;
            this.cmdTestFTP.Click += new System.EventHandler(this.cmdTestFTP_Click);
            // 
            // lblEncryptionKey
            // 
            this.lblEncryptionKey.AutoSize = true;
            this.lblEncryptionKey.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEncryptionKey.ForeColor = System.Drawing.Color.Navy;
            this.lblEncryptionKey.Location = new System.Drawing.Point(244, 32);
            this.lblEncryptionKey.Name = "lblEncryptionKey";
            this.lblEncryptionKey.Size = new System.Drawing.Size(96, 13);
            this.lblEncryptionKey.TabIndex = 34;
            this.lblEncryptionKey.Text = "Encryption Key:";
            // 
            // txtFTPEncryptionKey
            // 
            this.txtFTPEncryptionKey.Location = new System.Drawing.Point(344, 29);
            this.txtFTPEncryptionKey.Name = "txtFTPEncryptionKey";
            this.txtFTPEncryptionKey.Size = new System.Drawing.Size(180, 20);
            this.txtFTPEncryptionKey.TabIndex = 33;
            this.txtFTPEncryptionKey.Leave += new System.EventHandler(this.txtFTPEncryptionKey_Leave);
            // 
            // cboFTPServers
            // 
            this.cboFTPServers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFTPServers.FormattingEnabled = true;
            this.cboFTPServers.Location = new System.Drawing.Point(346, 3);
            this.cboFTPServers.Name = "cboFTPServers";
            this.cboFTPServers.Size = new System.Drawing.Size(178, 21);
            this.cboFTPServers.TabIndex = 32;
            this.cboFTPServers.SelectedIndexChanged += new System.EventHandler(this.cboFTPServers_SelectedIndexChanged);
            // 
            // AttachmentRegion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelFTP);
            this.Controls.Add(this.panelOptions);
            this.Controls.Add(this.panelGoogleParts);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(this.paneEmailParts);
            this.Controls.Add(this.gridFiles);
            this.Name = "AttachmentRegion";
            this.Size = new System.Drawing.Size(778, 203);
            this.Load += new System.EventHandler(this.AttachmentRegion_Load);
            this.FormRegionClosed += new System.EventHandler(this.AttachmentRegion_FormRegionClosed);
            this.FormRegionShowing += new System.EventHandler(this.AttachmentRegion_FormRegionShowing);
            this.Resize += new System.EventHandler(this.AttachmentRegion_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.gridFiles)).EndInit();
            this.paneEmailParts.ResumeLayout(false);
            this.paneEmailParts.PerformLayout();
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            this.panelGoogleParts.ResumeLayout(false);
            this.panelGoogleParts.PerformLayout();
            this.panelOptions.ResumeLayout(false);
            this.panelFTP.ResumeLayout(false);
            this.panelFTP.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// An adjoining region shown only while composing. It is hidden in read inspectors and the
        /// reading pane.
        /// </summary>
        private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest) {
            // These manifest fields give the host a contact, a description and the name shown for
            // the region.
            manifest.Contact = "support@torratia.com";
            manifest.Description = "TorraTia Attachment Handler";
            manifest.FormRegionName = "TorraTia Sending Attachment Handler";
            // An adjoining region is appended to the item's standard page instead of replacing it.
            manifest.FormRegionType = Microsoft.Office.Tools.Outlook.FormRegionType.Adjoining;
            manifest.ShowInspectorRead = false;
            manifest.ShowReadingPane = false;
        }

        /// <summary>
        /// Runs each time the host is about to show the region.
        /// </summary>
        private void AttachmentRegion_FormRegionShowing(object sender, System.EventArgs e)
        {
            Microsoft.Office.Interop.Outlook.FormRegion formRegion = this.OutlookFormRegion;
            // Lets the host lay out the region's controls.
            formRegion.EnableAutoLayout = true;
        }

        private void AttachmentRegion_FormRegionClosed(object sender, System.EventArgs e)
        {
            // Settings changed without an immediate save, such as the upload mode, are persisted
            // when the region closes.
            OutlookAttachmentHandler.Properties.Settings.Default.Save();
        }
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The rows of this grid are the only store of the attachment list, read by GetFilePaths
        /// and by the size totals.
        /// </summary>
        private System.Windows.Forms.DataGridView gridFiles;
        /// <summary>
        /// Button column at index 0. A click on one of its cells removes that row after
        /// confirmation.
        /// </summary>
        private System.Windows.Forms.DataGridViewButtonColumn colRemove;
        private System.Windows.Forms.DataGridViewTextBoxColumn colFileName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSizeDisplay;
        /// <summary>
        /// Full path column at index 3, used for duplicate checks and by GetFilePaths.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn colFilePath;
        /// <summary>
        /// Hidden raw byte count at index 4, used for totals and for sorting the display size
        /// column.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn colSizeRaw;
        /// <summary>
        /// Panel shown only in email mode.
        /// </summary>
        private System.Windows.Forms.Panel paneEmailParts;
        private System.Windows.Forms.Label lblNumberOfAttachments;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lblNumberOfEmails;
        private System.Windows.Forms.Label label4;
        /// <summary>
        /// Entries are byte counts written with thousands separators. The code strips the commas
        /// before parsing.
        /// </summary>
        private System.Windows.Forms.ComboBox cboMaxSize;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblTotalSize;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button cmdBrowse;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Label label6;
        /// <summary>
        /// Shared password box on the bottom panel, returned as typed by GetPassword.
        /// </summary>
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Panel shown only in Google mode.
        /// </summary>
        private System.Windows.Forms.Panel panelGoogleParts;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtGoogleEncryptionKey;
        private System.Windows.Forms.Button cmdTestGoogle;
        /// <summary>
        /// Read-only. It is filled from settings or from the Edit dialog, and the Google test
        /// refuses to run while it is empty.
        /// </summary>
        private System.Windows.Forms.TextBox txtGoogleUserID;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label lblNumberOfAttachmentsGoogle;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label lblTotalSizeGoogle;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Button cmdBrowseGoogle;
        private System.Windows.Forms.Panel panelOptions;
        private System.Windows.Forms.Button cmdBrowseFTP;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label lblTotalSizeFTP;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label lblNumberOfAttachmentsFTP;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Button cmdGoogleEdit;
        private System.Windows.Forms.Button cmdFTPEdit;
        /// <summary>
        /// Panel shown only in FTP mode.
        /// </summary>
        private System.Windows.Forms.Panel panelFTP;
        private System.Windows.Forms.Label lblEncryptionKey;
        private System.Windows.Forms.TextBox txtFTPEncryptionKey;
        /// <summary>
        /// After any rebuild, the first entry is the new-server item with value -1.
        /// </summary>
        private System.Windows.Forms.ComboBox cboFTPServers;
        private System.Windows.Forms.Button cmdTestFTP;
        /// <summary>
        /// Items carry EMAIL, GOOGLE or FTP as values, and selecting one switches the visible
        /// panel.
        /// </summary>
        private System.Windows.Forms.ComboBox cboUploadTarget;
        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// Reflects the last selection in cboUploadTarget, or the constructor's default before
        /// load.
        /// </summary>
        public FileOperationEnum GetFileOperationMode()
        {
            return _fileOperationMode;
        }
        /// <summary>
        /// Returns the ID of the server selected in cboFTPServers.
        /// </summary>
        public int GetFTPServerSelectedID()
        {
            // Assumes an item is selected. The "new server" entry yields -1.
            ComboBoxItem item = (ComboBoxItem)cboFTPServers.SelectedItem;

            // SetupFTPServerInformation stores each ID as a string, so it is parsed back to an int
            // here.
            return Int32.Parse(item.ItemValue.ToString());
        }
        /// <summary>
        /// Returns the displayed address, which matches the saved setting after load or after a
        /// confirmed Edit.
        /// </summary>
        public string GetGoogleEmailAddress()
        {
            return txtGoogleUserID.Text;
        }
        /// <summary>
        /// Returns only the key typed in the Google panel. The FTP panel's key is read through
        /// GetFTPEncryptionKey.
        /// </summary>
        public string GetEncryptionKey()
        {
            return txtGoogleEncryptionKey.Text;
        }
        /// <summary>
        /// An empty result means no password was typed.
        /// </summary>
        public string GetPassword()
        {
            return txtPassword.Text;
        }
        /// <summary>
        /// Paths come back in the grid's current row order, which follows any sort the user
        /// applied.
        /// </summary>
        public string[] GetFilePaths()
        {
            List<string> paths = new List<string>();

            // The grid disallows user-added rows, so every row comes from AddFile and has a path
            // value.
            foreach (DataGridViewRow row in gridFiles.Rows) {
                // Cell 3 holds the full path stored by AddFile.
                paths.Add(row.Cells[3].Value.ToString());
            }

            return paths.ToArray();
        }
        /// <summary>
        /// Recomputes the byte total, the file counts on all three panels and the email estimate
        /// from the grid, then shows any long-send warning for the current mode.
        /// </summary>
        private void UpdateTotalSize()
        {
            long lTotalSize = 0;

            // Files chosen together are counted once after the last one is added, so each
            // message box below shows once, not once per file.
            if (_bAddingFiles)
                return;

            // Only email mode needs a maximum size. The user is prompted, but the totals below are
            // still refreshed.
            if (_fileOperationMode == FileOperationEnum.EMAIL && cboMaxSize.SelectedIndex == -1)
                MessageBox.Show("Please select the 'Maximum Attachment Size'.");

            foreach (DataGridViewRow row in gridFiles.Rows) {
                // Column 4 is the hidden raw byte size, so the total uses exact lengths rather
                // than the formatted display text.
                lTotalSize += Int64.Parse(row.Cells[4].Value.ToString());
            }

            // The three mode panels show the same total and count, so each copies the email
            // panel's label.
            lblTotalSize.Text = Common.FormatSize(lTotalSize);
            lblTotalSizeGoogle.Text = lblTotalSize.Text;
            lblTotalSizeFTP.Text = lblTotalSize.Text;
            lblNumberOfAttachments.Text = gridFiles.Rows.Count.ToString();
            lblNumberOfAttachmentsGoogle.Text = lblNumberOfAttachments.Text;
            lblNumberOfAttachmentsFTP.Text = lblNumberOfAttachments.Text;
            int iEmailCount = 0;

            // With no maximum size chosen the count stays 0, so the label never divides by an
            // unparsed value.
            if (cboMaxSize.SelectedIndex != -1) {
                // The count is the total size over the chosen maximum email size, rounded up, plus
                // one. For example, 2,600,000 bytes with a 1,000,000 limit gives 2.6, which rounds
                // up to 3, for 4 emails. An empty list with a size chosen still shows 1. The combo
                // text has its thousands separators stripped so that decimal.Parse accepts it.
                decimal decEmailCount = decimal.Parse(lTotalSize.ToString()) / decimal.Parse(cboMaxSize.Items[cboMaxSize.SelectedIndex].ToString().Replace(",", ""));
                // When the total is an exact multiple, nothing is rounded: 2,000,000 bytes with a
                // 1,000,000 limit gives 2.0, which stays 2, for 3 emails.
                iEmailCount = (int)Math.Ceiling(decEmailCount) + 1;
            }

            lblNumberOfEmails.Text = iEmailCount.ToString();

            // Email mode warns on the number of emails. Google and FTP modes warn on total bytes
            // instead, using the 1,000,000,000 byte threshold.
            if (_fileOperationMode == FileOperationEnum.EMAIL) {
                // With the 250,000 limit, the count passes 25 once the total exceeds 6,000,000
                // bytes, because ceiling(total / 250,000) must reach 25.
                if (iEmailCount > MAXEMAILSFORATTACHMENTSWARNING) {
                    MessageBox.Show(this, String.Format("Warning, this may take some time, it will take approximately '{0}' emails to process these attachment(s).", iEmailCount), "Number of Emails Warning", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            else if (lTotalSize > MAXSIZEFORGOOGLEWARNING) {
                MessageBox.Show(this, String.Format("Warning, this may take some time, total bytes to upload: '{0}'.", Common.FormatSize(lTotalSize)), "Number of Files Uploading Warning", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

        }
        /// <summary>
        /// Linear scan of the grid that returns true when a row's full path equals the given name.
        /// </summary>
        private bool FileInSelectedList(string fileName)
        {
            foreach (DataGridViewRow row in gridFiles.Rows) {
                // The comparison ignores case, so the same file picked with different casing is
                // not added twice.
                if (String.Compare(fileName, row.Cells[3].Value.ToString(), true) == 0) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds one row for a file that exists and is not yet listed, then recounts totals.
        /// BrowseForFiles defers that recount by setting _bAddingFiles.
        /// </summary>
        private void AddFile(string fileName)
        {
            // FileInfo supplies the length and full name stored in the new row.
            FileInfo fi = new FileInfo(fileName);

            // The file may have been removed after the dialog returned. In that case it is
            // reported and not added.
            if (!fi.Exists) {
                MessageBox.Show(this, "Could not locate the file.", "File not found", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // A duplicate path is skipped silently, without recounting totals.
            if (!FileInSelectedList(fileName)) {
                // The values follow the column order set in InitializeComponent: remove button,
                // name, display size, full path, raw size. GetFilePaths, FileInSelectedList and
                // the size code read cells 3 and 4 by index, so reordering columns breaks them.
                gridFiles.Rows.Add("Remove", fi.Name, Common.FormatSize(fi.Length), fi.FullName, fi.Length);
                // Returns immediately while _bAddingFiles is set.
                UpdateTotalSize();
            }
        }
        /// <summary>
        /// True for clicks on data cells of the button column. Header clicks have row index -1 and
        /// are excluded.
        /// </summary>
        private bool IsCellButtonSelected(DataGridViewCellEventArgs e)
        {
            if (gridFiles.Columns[e.ColumnIndex] is DataGridViewButtonColumn && e.RowIndex != -1)
                return true;

            return false;
        }
        /// <summary>
        /// Applies the same test to link columns, again excluding the header row.
        /// </summary>
        private bool IsCellLinkSelected(DataGridViewCellEventArgs e)
        {
            if (gridFiles.Columns[e.ColumnIndex] is DataGridViewLinkColumn && e.RowIndex != -1)
                return true;

            return false;
        }
        /// <summary>
        /// Integer division rounds down, so a region 778 wide and a panel 511 wide give a left of
        /// 133, not 133.5.
        /// </summary>
        private void AttachmentRegion_Resize(object sender, EventArgs e)
        {
            // Each panel is re-centred horizontally whenever the region is resized.
            paneEmailParts.Left = (this.Width - paneEmailParts.Width) / 2;
            panelBottom.Left = (this.Width - panelBottom.Width) / 2;
            panelGoogleParts.Left = (this.Width - panelGoogleParts.Width) / 2;
            panelFTP.Left = (this.Width - panelFTP.Width) / 2;
            panelOptions.Left = (this.Width - panelOptions.Width) / 2;
        }
        /// <summary>
        /// Opens a multi-select file dialog in the user's documents folder, probes each chosen file
        /// for read access, adds the readable ones, and lists the rest in one message.
        /// </summary>
        private void BrowseForFiles()
        {
            OpenFileDialog oFD = new OpenFileDialog();

            oFD.Title = "Select Attachment";
            // The dialog itself rejects names that do not exist before any file reaches AddFile.
            oFD.CheckFileExists = true;
            oFD.CheckPathExists = true;
            oFD.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            oFD.Multiselect = true;
            oFD.Filter = "All Files|*.*";
            if (oFD.ShowDialog() == DialogResult.OK) {
                List<string> invalidFiles = new List<string>();
                // The row count is taken before adding, so totals are recounted only if at least
                // one row was actually added.
                int iRowsBefore = gridFiles.Rows.Count;

                _bAddingFiles = true;
                foreach (string fileName in oFD.FileNames) {
                    if (!IsFileOpenForRead(fileName)) {
                        invalidFiles.Add(fileName);
                    }
                    else {
                        AddFile(fileName);
                    }
                }
                // The flag must be cleared before the recount, otherwise UpdateTotalSize would
                // return early.
                _bAddingFiles = false;
                // When every chosen file was a duplicate or unreadable, no recount runs and no
                // warning is shown.
                if (gridFiles.Rows.Count != iRowsBefore)
                    UpdateTotalSize();
                if (invalidFiles.Count > 0) {
                    // Each name is followed by a carriage return, so the names stack one per line
                    // in the message.
                    string strMessage = "These files could not be added due to security permissions:\r";

                    foreach (string f in invalidFiles) {
                        strMessage += f + "\r";
                    }
                    // Drops the trailing "\r" added after the last file name.
                    strMessage = strMessage.Remove(strMessage.Length - 1, 1);
                    MessageBox.Show(strMessage, "Access Denied", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }
        /// <summary>
        /// Returns true only when the file exists and can be opened and read. Any exception is
        /// logged and treated as unreadable.
        /// </summary>
        public bool IsFileOpenForRead(string FileName)
        {
            if (!File.Exists(FileName)) return false;
            // Opening the file and reading up to 255 bytes confirms read permission. File.Exists
            // alone does not.
            try {
                // This FileStream constructor shares the file for reading only, so a file another
                // program holds open for writing fails here and is listed under Access Denied.
                using (FileStream fs = new FileStream(FileName, FileMode.Open, System.IO.FileAccess.Read)) {
                    byte[] data = new byte[255];
                    fs.Read(data, 0, data.Length);
                    fs.Close();
                }
                return true;
            }
            catch (System.Exception ex) {
                Logger.Write(ex.ToString(), TraceEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// The email panel's Add Attachments button. All three panels add to the same grid.
        /// </summary>
        private void cmdBrowse_Click(object sender, EventArgs e)
        {
            BrowseForFiles();
        }
        /// <summary>
        /// Applies saved settings: it picks the matching maximum size, fills and selects the upload
        /// target, aligns the panels, restores the Google address and FTP server list, and creates
        /// the test worker.
        /// </summary>
        private void AttachmentRegion_Load(object sender, EventArgs e)
        {
            // The region height is fixed at load time.
            this.Height = 203;
            // During this loop the mode is still the constructor's GOOGLE value and the grid is
            // empty, so the recount triggered by a match shows no prompt or warning. If no entry
            // matches, nothing is selected.
            for (int iLoop = 0; iLoop < cboMaxSize.Items.Count; iLoop++) {
                long lMaxSizeForSettings = 0;

                if (long.TryParse(cboMaxSize.Items[iLoop].ToString().Replace(",", ""), out lMaxSizeForSettings)) {
                    // Selects the entry that matches the saved maximum size. Setting SelectedIndex
                    // raises cboMaxSize_SelectedIndexChanged, which recomputes totals and saves
                    // the size again.
                    if (lMaxSizeForSettings == OutlookAttachmentHandler.Properties.Settings.Default.MaximumAttachmentSize)
                        cboMaxSize.SelectedIndex = iLoop;
                }
            }
            // These values are matched by ControlHelper.SelectComboBoxItem and by the upper-cased
            // switch in cboUploadTarget_SelectedIndexChanged.
            cboUploadTarget.Items.Add(new ComboBoxItem("Email Parts Directly", "EMAIL"));
            cboUploadTarget.Items.Add(new ComboBoxItem("Use Google Docs", "GOOGLE"));
            cboUploadTarget.Items.Add(new ComboBoxItem("Use FTP Server", "FTP"));

            // The stored mode must be an exact FileOperationEnum name. Otherwise Enum.Parse throws
            // during load.
            if (OutlookAttachmentHandler.Properties.Settings.Default.FileOperationMode.Length > 0) {
                _fileOperationMode = (FileOperationEnum)Enum.Parse(typeof(FileOperationEnum), OutlookAttachmentHandler.Properties.Settings.Default.FileOperationMode);
                switch (_fileOperationMode) {
                    case FileOperationEnum.GOOGLE:
                        // Selecting the combo item raises cboUploadTarget_SelectedIndexChanged,
                        // which sets the visible panel and stores the mode.
                        ControlHelper.SelectComboBoxItem(cboUploadTarget, "GOOGLE");
                        break;
                    case FileOperationEnum.FTP:
                        ControlHelper.SelectComboBoxItem(cboUploadTarget, "FTP");
                        break;
                    // Any other parsed value, including EMAIL, selects the email panel.
                    default:
                        ControlHelper.SelectComboBoxItem(cboUploadTarget, "EMAIL");
                        break;
                }
            }
            else {
                // With no stored mode, sending as email parts is the default.
                _fileOperationMode = FileOperationEnum.EMAIL;
                ControlHelper.SelectComboBoxItem(cboUploadTarget, "EMAIL");
            }

            // The three mode panels share one position and only one is visible at a time.
            panelGoogleParts.Top = paneEmailParts.Top;
            panelFTP.Top = paneEmailParts.Top;

            // An empty saved address leaves the box empty, which makes cmdTestGoogle_Click refuse
            // to start a test.
            if (OutlookAttachmentHandler.Properties.Settings.Default.GoogleEmailAddress.Length > 0) {
                txtGoogleUserID.Text = OutlookAttachmentHandler.Properties.Settings.Default.GoogleEmailAddress;
            }
            // LastFTPServerSelectedID is written by cboFTPServers_SelectedIndexChanged whenever
            // the user changes the server.
            SetupFTPServerInformation(OutlookAttachmentHandler.Properties.Settings.Default.LastFTPServerSelectedID);
            // One worker serves both the Google and FTP tests. The test buttons are disabled while
            // it runs, so RunWorkerAsync is not called twice at once.
            _testWorker = new BackgroundWorker();
            // DoWork runs on a thread-pool thread. RunWorkerCompleted runs back on the UI thread
            // because the worker is started from it.
            _testWorker.DoWork += new DoWorkEventHandler(TestWorker_DoWork);
            _testWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TestWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Rebuilds cboFTPServers from the settings file and selects selectedId, falling back as
        /// below. While it runs, the selection is not saved and no dialog opens.
        /// </summary>
        private void SetupFTPServerInformation(int selectedId)
        {
            // The flag stops cboFTPServers_SelectedIndexChanged from opening the settings dialog
            // or saving the selection while the list is rebuilt.
            _bFTPComboUpdating = true;
            cboFTPServers.Items.Clear();

            if (File.Exists(_strFTPServerSettings)) {
                _ftpServerData.Clear();
                // Clear first so a reload replaces the servers instead of appending to them.
                _ftpServerData.ReadXml(_strFTPServerSettings);
                foreach (FTPServers.ServerRow row in _ftpServerData.Server.Rows) {
                    // Each item shows DisplayName and carries ID as its string value, which is
                    // parsed back with Int32.Parse wherever it is read.
                    cboFTPServers.Items.Add(new ComboBoxItem(row["DisplayName"].ToString(), row["ID"].ToString()));
                }

                // Index 0 is always the "new server" entry with ID -1. Real servers start at index
                // 1, which cmdTestFTP_Click and cboFTPServers_SelectedIndexChanged depend on.
                cboFTPServers.Items.Insert(0, new ComboBoxItem("<< New FTP Server >>", "-1"));

                ComboBoxItem currentItem = null;
                bool bSelected = false;

                // The loop includes index 0, so a selectedId of -1 reselects the new-server entry.
                for (int iLoop = 0; iLoop < cboFTPServers.Items.Count; iLoop++) {
                    currentItem = (ComboBoxItem)cboFTPServers.Items[iLoop];
                    if (selectedId == Int32.Parse(currentItem.ItemValue.ToString())) {
                        // This raises SelectedIndexChanged, which returns early because the
                        // updating flag is set.
                        cboFTPServers.SelectedIndex = iLoop;
                        bSelected = true;
                        break;
                    }
                }

                // If the saved ID no longer exists, the first real server is chosen. Index 0 is
                // used only when no server is listed.
                if (!bSelected) {
                    // For example, with two servers in the file and a deleted saved ID, the list
                    // holds 3 items and index 1 is chosen.
                    if (cboFTPServers.Items.Count > 1) {
                        cboFTPServers.SelectedIndex = 1;
                    }
                    else {
                        // Reached when the file exists but lists no servers.
                        cboFTPServers.SelectedIndex = 0;
                    }
                }
            }
            else {
                // With no settings file, only the "new server" entry exists and nothing is
                // selected.
                cboFTPServers.Items.Insert(0, new ComboBoxItem("<< New FTP Server >>", "-1"));
            }

            // Later selections, made by the user, run the full handler again.
            _bFTPComboUpdating = false;
        }

        /// <summary>
        /// Returns the key typed in the FTP panel.
        /// </summary>
        public string GetFTPEncryptionKey()
        {
            return txtFTPEncryptionKey.Text;
        }
        /// <summary>
        /// Handles clicks on grid cells. Only the remove button column acts on them.
        /// </summary>
        private void gridFiles_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (IsCellLinkSelected(e))
                return;

            if (IsCellButtonSelected(e)) {
                // Guards against a cell with no value before casting it to a button cell.
                object oCell = gridFiles.Rows[e.RowIndex].Cells[e.ColumnIndex];

                if (oCell is DBNull)
                    return;

                DataGridViewButtonCell cell = (DataGridViewButtonCell)oCell;

                // Cell 1 holds the file name shown in the confirmation.
                if (MessageBox.Show(this, string.Format("Do you want to remove the '{0}'?", gridFiles.Rows[e.RowIndex].Cells[1].Value), "Remove Attachment", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                    // Removing a row recounts all totals, including the email estimate.
                    gridFiles.Rows.Remove(gridFiles.Rows[e.RowIndex]);
                    UpdateTotalSize();
                }
            }
        }

        /// <summary>
        /// Recounts totals with the new size and saves it. The handler indexes Items with
        /// SelectedIndex, so it needs a selection to exist.
        /// </summary>
        private void cboMaxSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateTotalSize();
            long lMaxSize = OutlookAttachmentHandler.Properties.Settings.Default.MaximumAttachmentSize;

            // The saved value is overwritten only when the combo text parses as a number.
            if (long.TryParse(cboMaxSize.Items[cboMaxSize.SelectedIndex].ToString().Replace(",", ""), out lMaxSize)) {
                OutlookAttachmentHandler.Properties.Settings.Default.MaximumAttachmentSize = lMaxSize;
                // Saved right away, unlike the upload mode, which waits for the region to close.
                OutlookAttachmentHandler.Properties.Settings.Default.Save();
            }
        }
        private void gridFiles_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            if (e.Column.Name == "colSizeDisplay") {
                // Size columns sort on the hidden raw byte count. Sorting the formatted text would
                // order sizes as strings.
                decimal decSizeSetPrev = decimal.Parse(gridFiles.Rows[e.RowIndex1].Cells[4].Value.ToString());
                // For example, raw sizes 900 and 1,200 give -1, so the 900-byte row comes first in
                // ascending order.
                decimal decSizeSetNext = decimal.Parse(gridFiles.Rows[e.RowIndex2].Cells[4].Value.ToString());

                if (decSizeSetPrev < decSizeSetNext)
                    e.SortResult = -1;
                else if (decSizeSetPrev == decSizeSetNext)
                    e.SortResult = 0;
                else
                    e.SortResult = 1;

                // Setting Handled makes the grid use this result instead of its default text
                // comparison. Other columns keep the default.
                e.Handled = true;
            }
        }
        /// <summary>
        /// Enables or disables both test buttons, both edit buttons and the target combo together.
        /// </summary>
        private void SetButtonEnableDisableCallbackMethod(bool bFlag)
        {
            // The same method is called from the UI thread and possibly from other threads.
            // Control changes are marshalled onto the thread that owns cmdTestFTP.
            if (this.cmdTestFTP.InvokeRequired) {
                SetButtonEnableDisableCallback d = new SetButtonEnableDisableCallback(SetButtonEnableDisableCallbackMethod);
                // Invoke blocks until the UI thread has run the call, so the new state is applied
                // before the caller continues.
                this.Invoke(d, new object[] { bFlag });
            }
            else {
                cmdTestFTP.Enabled = bFlag;
                cmdTestGoogle.Enabled = bFlag;
                cmdFTPEdit.Enabled = bFlag;
                cmdGoogleEdit.Enabled = bFlag;
                // The target combo is locked too, so the mode cannot change while a test is
                // running.
                cboUploadTarget.Enabled = bFlag;
            }
        }
        /// <summary>
        /// Starts an asynchronous Google login test against the saved account.
        /// </summary>
        private void cmdTestGoogle_Click(object sender, EventArgs e)
        {
            // The Google test needs a saved account, which only the Edit dialog fills in.
            if (txtGoogleUserID.Text.Length == 0) {
                MessageBox.Show("Please enter the Google Docs account information to use.");
                return;
            }

            // TestWorker_RunWorkerCompleted restores the default cursor.
            Cursor.Current = Cursors.WaitCursor;
            SetButtonEnableDisableCallbackMethod(false);
            // The argument selects the branch in TestWorker_DoWork and comes back as e.Result.
            _testWorker.RunWorkerAsync(FileOperationEnum.GOOGLE);
        }
        /// <summary>
        /// Runs after either test finishes and reports the error message or a success message for
        /// the tested mode.
        /// </summary>
        private void TestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Buttons are re-enabled before any message is shown. This happens on both the success
            // and the error path.
            Cursor.Current = Cursors.Default;
            SetButtonEnableDisableCallbackMethod(true);
            // An exception thrown in DoWork arrives here as e.Error, and its message becomes the
            // failure text.
            if (e.Error != null) {
                Globals.ThisAddIn.MessageBoxInternal(e.Error.Message, "Connection Test");
                return;
            }

            // Result is read only after the error check, because reading it when Error is set
            // rethrows the worker's exception.
            FileOperationEnum oResult = (FileOperationEnum)e.Result;
            switch (oResult)
            {
                case FileOperationEnum.GOOGLE: 
                    Globals.ThisAddIn.MessageBoxInternal("Login Successful", "Google Docs Login Test");
                    break;
                case FileOperationEnum.FTP:
                    Globals.ThisAddIn.MessageBoxInternal("Login Successful", "FTP Login Test");
                    break;
            }
        }

        /// <summary>
        /// DebuggerNonUserCode marks the method as non-user code, so with Just My Code the
        /// exceptions thrown here to report failures do not break into the debugger.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private void TestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            FileOperationEnum oResult = (FileOperationEnum)e.Argument;
            // The argument is echoed as the result so the completed handler can tell a Google test
            // from an FTP test.
            e.Result = e.Argument;
            string strError = "";

            switch (oResult)
            {
                // A false return carries the reason in strError, which becomes the exception
                // message shown by the completed handler.
                case FileOperationEnum.GOOGLE:
                    // The test uses the saved settings, not the text box, so it checks what was
                    // last stored through the Edit dialog.
                    if (!GoogleSettings.TestSettings(OutlookAttachmentHandler.Properties.Settings.Default.GoogleEmailAddress, com.torratia.filetransfer.FileTransfer.Decrypt(OutlookAttachmentHandler.Properties.Settings.Default.GooglePassword), out strError))
                        throw new System.Exception(strError);
                    break;
                case FileOperationEnum.FTP:
                    // Any connection error text comes back through strError. A non-empty value is
                    // treated as a failure.
                    com.torratia.ftp.FTPWrapper ftp = Globals.ThisAddIn.CreateFTPUploadWrapper(out strError);

                    // The wrapper is released before the error is checked, so a failed connection
                    // does not leave it open.
                    ftp.Dispose();
                    if (strError.Length > 0)
                        throw new System.Exception(strError);
                    break;
            }
        }
        /// <summary>
        /// Switches the visible panel for the chosen target, records the mode in memory and in
        /// settings, and raises FileOperationModeChanged.
        /// </summary>
        private void cboUploadTarget_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Also raised during load through SelectComboBoxItem, which is when the panels first
            // take their per-mode visibility.
            ComboBoxItem objItem = (ComboBoxItem)cboUploadTarget.SelectedItem;

            // Upper-casing keeps the match working if the item values change case.
            switch (objItem.ItemValue.ToString().ToUpper())
            {
                case "EMAIL":
                    _fileOperationMode = FileOperationEnum.EMAIL;
                    this.paneEmailParts.Visible = true;
                    this.panelFTP.Visible = false;
                    this.panelGoogleParts.Visible = false;
                    // Only the in-memory setting is changed here. It is written to disk when the
                    // region closes.
                    OutlookAttachmentHandler.Properties.Settings.Default.FileOperationMode = _fileOperationMode.ToString();

                    if (FileOperationModeChanged != null)
                        FileOperationModeChanged(this, _fileOperationMode);

                    break;
                case "GOOGLE":
                    _fileOperationMode = FileOperationEnum.GOOGLE;
                    this.paneEmailParts.Visible = false;
                    this.panelFTP.Visible = false;
                    this.panelGoogleParts.Visible = true;
                    OutlookAttachmentHandler.Properties.Settings.Default.FileOperationMode = _fileOperationMode.ToString();

                    if (FileOperationModeChanged != null)
                        FileOperationModeChanged(this, _fileOperationMode);

                    break;
                case "FTP":
                    _fileOperationMode = FileOperationEnum.FTP;
                    this.paneEmailParts.Visible = false;
                    this.panelGoogleParts.Visible = false;
                    this.panelFTP.Visible = true;
                    OutlookAttachmentHandler.Properties.Settings.Default.FileOperationMode = _fileOperationMode.ToString();

                    if (FileOperationModeChanged != null)
                        FileOperationModeChanged(this, _fileOperationMode);

                    // If only the "new server" entry exists, selecting it leads the user straight
                    // into the FTP settings dialog.
                    if (cboFTPServers.Items.Count == 1)
                        cboFTPServers.SelectedIndex = 0;
                    break;
            }
        }

        private void cmdFTPEdit_Click(object sender, EventArgs e)
        {
            ShowFTPSettings();
        }

        /// <summary>
        /// Opens the FTP settings dialog for the selected server and, on OK, reloads the list from
        /// disk.
        /// </summary>
        private void ShowFTPSettings()
        {
            using (FTPSettings f = new FTPSettings())
            {
                ComboBoxItem objItem = (ComboBoxItem)cboFTPServers.SelectedItem;

                // The dialog opens on the current server ID, which is -1 for a new server, as it is
                // when nothing is selected (no server settings file yet).
                f.SelectedFTPServerID = objItem == null ? -1 : Int32.Parse(objItem.ItemValue.ToString());
                // Cancelling leaves the list and selection unchanged, so a cancelled new-server
                // dialog leaves the new-server entry selected.
                if (f.ShowDialog(this) == DialogResult.OK) {
                    // The list is rebuilt from the file the dialog saved, selecting the ID it
                    // returns.
                    SetupFTPServerInformation(f.SelectedFTPServerID);
                }
            }
        }
        /// <summary>
        /// Saves the chosen server ID. When the new-server entry is picked, it first opens the
        /// settings dialog.
        /// </summary>
        private void cboFTPServers_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bFTPComboUpdating)
                return;

            // Choosing the "new server" entry opens the settings dialog. On OK, the list is
            // rebuilt and the new selection is saved below.
            if (cboFTPServers.SelectedIndex == 0)
            {
                // A rebuild inside ShowFTPSettings sets _bFTPComboUpdating, so its own selection
                // changes do not re-enter this handler.
                ShowFTPSettings();
            }

            // SelectedItem is read after the dialog, so the saved ID is the one selected after any
            // rebuild.
            if (cboFTPServers.SelectedItem != null)
            {
                ComboBoxItem currentItem = (ComboBoxItem)cboFTPServers.SelectedItem;
                // The ID is saved whenever it changes, so the next panel load can reselect it. The
                // "new server" entry is stored as -1.
                OutlookAttachmentHandler.Properties.Settings.Default.LastFTPServerSelectedID = Int32.Parse(currentItem.ItemValue.ToString());
                OutlookAttachmentHandler.Properties.Settings.Default.Save();
            }

        }

        /// <summary>
        /// Edits the Google account in a dialog prefilled with the current address and decrypted
        /// password, and saves both on OK.
        /// </summary>
        private void cmdGoogleEdit_Click(object sender, EventArgs e)
        {
            using (GoogleSettings f = new GoogleSettings())
            {
                f.GoogleEmailAddress = txtGoogleUserID.Text;
                // Decryption runs only if a password is stored, so an empty setting is never
                // passed to Decrypt.
                if (OutlookAttachmentHandler.Properties.Settings.Default.GooglePassword.Length > 0)
                    f.GooglePassword = com.torratia.filetransfer.FileTransfer.Decrypt(OutlookAttachmentHandler.Properties.Settings.Default.GooglePassword);
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    // The displayed address and the saved setting are updated together, so
                    // GetGoogleEmailAddress and the test worker agree.
                    txtGoogleUserID.Text = f.GoogleEmailAddress;
                    OutlookAttachmentHandler.Properties.Settings.Default.GoogleEmailAddress = f.GoogleEmailAddress;
                    // The password is stored encrypted. The test worker decrypts it before use.
                    OutlookAttachmentHandler.Properties.Settings.Default.GooglePassword = com.torratia.filetransfer.FileTransfer.Encrypt(f.GooglePassword);
                    OutlookAttachmentHandler.Properties.Settings.Default.Save();
                }
            }
        }
        /// <summary>
        /// Starts an asynchronous FTP login test through the same worker the Google test uses.
        /// </summary>
        private void cmdTestFTP_Click(object sender, EventArgs e)
        {
            // Index 0 is the "new server" entry and -1 means nothing is selected, so neither can
            // be tested.
            if (cboFTPServers.SelectedIndex < 1) {
                MessageBox.Show("Please select an FTP account to test from the list");
                return;
            }

            Cursor.Current = Cursors.WaitCursor;
            SetButtonEnableDisableCallbackMethod(false);
            _testWorker.RunWorkerAsync(FileOperationEnum.FTP);

        }

        /// <summary>
        /// The Google panel's Add Attachments button. Files stay listed when the mode changes
        /// because every panel shares the grid.
        /// </summary>
        private void cmdBrowseGoogle_Click(object sender, EventArgs e)
        {
            BrowseForFiles();
        }

        /// <summary>
        /// The FTP panel's Add Attachments button, which uses the same dialog and grid.
        /// </summary>
        private void cmdBrowseFTP_Click(object sender, EventArgs e)
        {
            BrowseForFiles();
        }
        /// <summary>
        /// Asks the user to confirm adding an extra encryption key on top of the existing file
        /// encryption.
        /// </summary>
        private void ShowExtraEncryptionWarningIfNeeded()
        {

            // The warning is shown until the user once answers Yes; the flag is then saved, so it
            // is not repeated. No clears the key.
            if (!OutlookAttachmentHandler.Properties.Settings.Default.UserPasswordPrompt) {
                // A carriage return separates the lines of the message box text.
                string strMessage = "Files are already encrypted, you are adding extra encryption that will require the recipient(s) to have this encryption key\r";

                // The message tells the sender that the extra key must also be given to every
                // recipient.
                strMessage += String.Format("You will need to send this key to all the recipients.\r", txtPassword.Text);
                strMessage += "\rDid you want to continue?";
                if (MessageBox.Show(strMessage, "Extra Encryption", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                    // Once this is true, later calls skip the prompt entirely.
                    OutlookAttachmentHandler.Properties.Settings.Default.UserPasswordPrompt = true;
                    OutlookAttachmentHandler.Properties.Settings.Default.Save();
                }
                else {
                    // Both keys are cleared, whichever box triggered the prompt.
                    txtGoogleEncryptionKey.Text = "";
                    txtFTPEncryptionKey.Text = "";
                }
            }

        }
        /// <summary>
        /// Leave fires when focus moves off the Google key box.
        /// </summary>
        private void txtGoogleEncryptionKey_Leave(object sender, EventArgs e)
        {
            // The check runs only when a key was typed, so leaving an empty box does not set the
            // one-time flag.
            if (txtGoogleEncryptionKey.Text.Length > 0)
                ShowExtraEncryptionWarningIfNeeded();
        }

        /// <summary>
        /// Applies the same rule to the FTP key box: only a non-empty key triggers the check.
        /// </summary>
        private void txtFTPEncryptionKey_Leave(object sender, EventArgs e)
        {
            if (txtFTPEncryptionKey.Text.Length > 0)
                ShowExtraEncryptionWarningIfNeeded();

        }
        #endregion
    }
}
