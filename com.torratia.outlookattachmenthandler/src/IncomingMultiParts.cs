/*
 * Scans a collection of Outlook items on a background worker, groups the mail whose header data
 * marks it as multipart by the first underscore-separated field of its header value, and lists
 * each group in a checkbox grid with its status. InitiateCheckingForMultiParts resets the form and
 * starts the worker with the items. DoWork runs CheckForMultiPartEmails, which fills the shared
 * EmailParts list and reports percentage progress. RunWorkerCompleted logs any returned errors,
 * adds one row per group and raises CheckForMultiPartsComplete. Once the dialog closes with OK,
 * MailItemsSelected returns the mail items of the groups whose rows are checked, matched by GUID
 * through the hidden grid column.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Office.Interop.Outlook;

namespace com.torratia.outlookattachmenthandler
{
    /////////////////////////////////////////////////////////////////////////
    //  IncomingMultiParts - Form displayed with list of Multipart emails  //
    /////////////////////////////////////////////////////////////////////////
    //
    //A form that displays MultiParts pending. 
    //
    public class IncomingMultiParts : Form
    {
        #region callbacks

        /// <summary>
        /// SetControlEnabled and SetControlVisible use these two delegates to post themselves to
        /// the UI thread when called from another thread.
        /// </summary>
        public delegate void SetControlEnabledCallback(Control control, bool enabled);
        public delegate void SetControlVisibleCallback(Control control, bool visible);
        /// <summary>
        /// numMultiPartsFound is EmailParts.Count when the run ends, so it counts groups, not
        /// individual emails.
        /// </summary>
        public delegate void CheckForMultiPartsCompleteEvent(object source, Int32 numMultiPartsFound, Boolean cancelled);
        /// <summary>
        /// The arguments are forwarded unchanged from the worker; their percentage comes from
        /// CheckForMultiPartEmails and runs from about 1 to 100.
        /// </summary>
        public delegate void CheckForMultiPartsProgressChangedEvent(object source, ProgressChangedEventArgs e);
        /// <summary>
        /// MultiPartsGrid uses this to re-enter itself on the UI thread.
        /// </summary>
        public delegate DataGridView MultiPartsGridCallBack();

        #endregion

        #region events

        /// <summary>
        /// Raised at the end of RunWorkerCompleted for both cancelled and finished runs.
        /// </summary>
        public event CheckForMultiPartsCompleteEvent CheckForMultiPartsComplete;
        /// <summary>
        /// Raised from the worker's ProgressChanged handler.
        /// </summary>
        public event CheckForMultiPartsProgressChangedEvent CheckForMultiPartsProgressChanged;


        #endregion

        #region fields

        /// <summary>
        /// Only the add-in constructor sets this; CheckForMultiPartEmails calls MapEmailMessage on
        /// it for every mail item.
        /// </summary>
        private ThisAddIn _addIn;

        /// <summary>
        /// Written by the scan on the worker thread and read on the UI thread by the completion
        /// handler and MailItemsSelected; InitiateCheckingForMultiParts and the Cancel button clear
        /// it.
        /// </summary>
        public MultiParts EmailParts;

        /// <summary>
        /// Only the add-in constructor creates this worker, so CancelProcessing,
        /// IsCheckForMultiPartsBackgroundWorkerBusy and InitiateCheckingForMultiParts need that
        /// constructor.
        /// </summary>
        private BackgroundWorker _bwCheckForMultiParts;

        /// <summary>
        /// With the value System, a run that finds zero groups sets DialogResult to Cancel; with
        /// any other value the form stays open and shows the no-email picture.
        /// </summary>
        public ProcessInitiatedTypeEnum ProcessInitiatedType;

        /// <summary>
        /// CancelProcessing sets this flag, the scan loop checks it before each item, DoWork copies
        /// it into e.Cancel, and RunWorkerCompleted resets it for the next run.
        /// </summary>
        private bool _cancelled;


        #endregion

        #region designer fields

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView gridMultiParts;
        private System.Windows.Forms.Button cmdProcess;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colCheckbox;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSubject;
        private System.Windows.Forms.DataGridViewTextBoxColumn colFrom;
        private System.Windows.Forms.DataGridViewTextBoxColumn colStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn colTotalParts;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPartsFound;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colInstructionEmail;
        private System.Windows.Forms.DataGridViewTextBoxColumn colMessage;
        private System.Windows.Forms.Panel panelLoading;
        private System.Windows.Forms.PictureBox loadingImage;
        private System.Windows.Forms.PictureBox noEmailPicture;

        #endregion

        #region enums

        /// <summary>
        /// MultiPart.PartsStatus derives this per group; the grid shows it as "Ready" or "Not
        /// Ready", and RowsAdded makes the checkbox of every row not marked "Ready" read-only.
        /// </summary>
        public enum PartsStatusEnum
        {
            Ready,
            NotReady,
        }

        #endregion

        #region constructor


        /// <summary>
        /// The No-arg constructor
        /// </summary>
        public IncomingMultiParts()
        {
            InitializeComponent();
            EmailParts = new MultiParts();
            ProcessInitiatedType = ProcessInitiatedTypeEnum.System;
        }

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="addIn">The addin passed in</param>
        public IncomingMultiParts(ThisAddIn addIn)
        {
            InitializeComponent();
            EmailParts = new MultiParts();
            ProcessInitiatedType = ProcessInitiatedTypeEnum.System;


            if (!DesignMode)
            {
                //setup the addin
                this._addIn = addIn;

                //setup the background worker
                _bwCheckForMultiParts = new BackgroundWorker();
                // ReportProgress throws InvalidOperationException unless WorkerReportsProgress is
                // true, and CancelAsync throws unless WorkerSupportsCancellation is true.
                _bwCheckForMultiParts.WorkerReportsProgress = true;
                _bwCheckForMultiParts.WorkerSupportsCancellation = true;
                // DoWork runs on a thread-pool thread; the completed and progress handlers run on
                // the UI thread when RunWorkerAsync is started from it.
                _bwCheckForMultiParts.DoWork += backgroundWorker_DoWork;
                _bwCheckForMultiParts.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
                _bwCheckForMultiParts.ProgressChanged += backgroundWorker_ProgressChanged;

            }
        }

        #endregion

        #region designer

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// panelLoading has the same bounds as the grid and is added to Controls before it, so it
        /// sits in front of the grid until it is hidden. The Cancel button is also the form's
        /// CancelButton, so Escape closes the dialog with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.gridMultiParts = new System.Windows.Forms.DataGridView();
            this.colCheckbox = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colSubject = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colFrom = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colTotalParts = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPartsFound = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colInstructionEmail = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colMessage = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cmdProcess = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.panelLoading = new System.Windows.Forms.Panel();
            this.noEmailPicture = new System.Windows.Forms.PictureBox();
            this.loadingImage = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.gridMultiParts)).BeginInit();
            this.panelButtons.SuspendLayout();
            this.panelLoading.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.noEmailPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.loadingImage)).BeginInit();
            this.SuspendLayout();
            // 
            // gridMultiParts
            // 
            this.gridMultiParts.AllowUserToAddRows = false;
            this.gridMultiParts.AllowUserToDeleteRows = false;
            this.gridMultiParts.AllowUserToResizeRows = false;
            this.gridMultiParts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gridMultiParts.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.gridMultiParts.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gridMultiParts.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.gridMultiParts.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridMultiParts.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colCheckbox,
            this.colSubject,
            this.colFrom,
            this.colStatus,
            this.colTotalParts,
            this.colPartsFound,
            this.colInstructionEmail,
            this.colMessage});
            this.gridMultiParts.Location = new System.Drawing.Point(12, 34);
            this.gridMultiParts.MultiSelect = false;
            this.gridMultiParts.Name = "gridMultiParts";
            this.gridMultiParts.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridMultiParts.ShowCellErrors = false;
            this.gridMultiParts.ShowCellToolTips = false;
            this.gridMultiParts.ShowEditingIcon = false;
            this.gridMultiParts.ShowRowErrors = false;
            this.gridMultiParts.Size = new System.Drawing.Size(569, 208);
            this.gridMultiParts.TabIndex = 0;
            this.gridMultiParts.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.gridMultiParts_RowsAdded);
            // 
            // colCheckbox
            // 
            this.colCheckbox.HeaderText = "";
            this.colCheckbox.Name = "colCheckbox";
            this.colCheckbox.Width = 5;
            // 
            // colSubject
            // 
            this.colSubject.HeaderText = "Subject";
            this.colSubject.Name = "colSubject";
            this.colSubject.ReadOnly = true;
            this.colSubject.Width = 68;
            // 
            // colFrom
            // 
            this.colFrom.HeaderText = "Sender";
            this.colFrom.Name = "colFrom";
            this.colFrom.ReadOnly = true;
            this.colFrom.Width = 66;
            // 
            // colStatus
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.colStatus.DefaultCellStyle = dataGridViewCellStyle1;
            this.colStatus.HeaderText = "Status";
            this.colStatus.Name = "colStatus";
            this.colStatus.ReadOnly = true;
            this.colStatus.Width = 62;
            // 
            // colTotalParts
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.colTotalParts.DefaultCellStyle = dataGridViewCellStyle2;
            this.colTotalParts.HeaderText = "Total Parts";
            this.colTotalParts.Name = "colTotalParts";
            this.colTotalParts.ReadOnly = true;
            this.colTotalParts.Width = 77;
            // 
            // colPartsFound
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.colPartsFound.DefaultCellStyle = dataGridViewCellStyle3;
            this.colPartsFound.HeaderText = "Parts Found";
            this.colPartsFound.Name = "colPartsFound";
            this.colPartsFound.ReadOnly = true;
            this.colPartsFound.Width = 82;
            // 
            // colInstructionEmail
            // 
            this.colInstructionEmail.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colInstructionEmail.HeaderText = "Instr. Email Found?";
            this.colInstructionEmail.Name = "colInstructionEmail";
            this.colInstructionEmail.ReadOnly = true;
            this.colInstructionEmail.Width = 200;
            // 
            // colMessage
            // 
            this.colMessage.HeaderText = "GUID";
            this.colMessage.Name = "colMessage";
            this.colMessage.ReadOnly = true;
            this.colMessage.Visible = false;
            this.colMessage.Width = 59;
            // 
            // cmdProcess
            // 
            this.cmdProcess.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.cmdProcess.Location = new System.Drawing.Point(3, 6);
            this.cmdProcess.Name = "cmdProcess";
            this.cmdProcess.Size = new System.Drawing.Size(79, 23);
            this.cmdProcess.TabIndex = 1;
            this.cmdProcess.Text = "Process";
            this.cmdProcess.UseVisualStyleBackColor = true;
            this.cmdProcess.Click += new System.EventHandler(this.cmdProcess_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(113, 6);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(79, 23);
            this.cmdCancel.TabIndex = 2;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.Location = new System.Drawing.Point(12, 9);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(226, 13);
            this.lblMessage.TabIndex = 3;
            this.lblMessage.Text = "Select the Multipart Emails to Process:";
            this.lblMessage.Visible = false;
            // 
            // panelButtons
            // 
            this.panelButtons.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.panelButtons.Controls.Add(this.cmdCancel);
            this.panelButtons.Controls.Add(this.cmdProcess);
            this.panelButtons.Location = new System.Drawing.Point(191, 248);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(195, 32);
            this.panelButtons.TabIndex = 4;
            // 
            // panelLoading
            // 
            this.panelLoading.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelLoading.BackColor = System.Drawing.SystemColors.Window;
            this.panelLoading.Controls.Add(this.noEmailPicture);
            this.panelLoading.Controls.Add(this.loadingImage);
            this.panelLoading.Location = new System.Drawing.Point(12, 34);
            this.panelLoading.Name = "panelLoading";
            this.panelLoading.Size = new System.Drawing.Size(569, 208);
            this.panelLoading.TabIndex = 5;
            // 
            // noEmailPicture
            // 
            this.noEmailPicture.Image = global::OutlookAttachmentHandler.Properties.Resources.NoEmails;
            this.noEmailPicture.InitialImage = global::OutlookAttachmentHandler.Properties.Resources.NoEmails;
            this.noEmailPicture.Location = new System.Drawing.Point(124, 72);
            this.noEmailPicture.Name = "noEmailPicture";
            this.noEmailPicture.Size = new System.Drawing.Size(336, 50);
            this.noEmailPicture.TabIndex = 1;
            this.noEmailPicture.TabStop = false;
            this.noEmailPicture.Visible = false;
            // 
            // loadingImage
            // 
            this.loadingImage.Image = global::OutlookAttachmentHandler.Properties.Resources.Loading;
            this.loadingImage.InitialImage = global::OutlookAttachmentHandler.Properties.Resources.Loading;
            this.loadingImage.Location = new System.Drawing.Point(228, 72);
            this.loadingImage.Name = "loadingImage";
            this.loadingImage.Size = new System.Drawing.Size(100, 50);
            this.loadingImage.TabIndex = 0;
            this.loadingImage.TabStop = false;
            // 
            // IncomingMultiParts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.cmdCancel;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(593, 283);
            this.ControlBox = false;
            this.Controls.Add(this.panelLoading);
            this.Controls.Add(this.panelButtons);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.gridMultiParts);
            this.Name = "IncomingMultiParts";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Incoming TorraTia Multipart Emails";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.IncomingMultiParts_Load);
            this.Resize += new System.EventHandler(this.IncomingMultiParts_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.gridMultiParts)).EndInit();
            this.panelButtons.ResumeLayout(false);
            this.panelLoading.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.noEmailPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.loadingImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region private

        private void backgroundWorker_ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            if (CheckForMultiPartsProgressChanged != null)
            {
                CheckForMultiPartsProgressChanged(this, e);
            }
        }


        /// <summary>
        /// Runs once DoWork returns, on the thread that started the worker; resetting _cancelled
        /// here lets the next run start uncancelled.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            //the progress bar is finished
            _cancelled = false;


            //check to see if the worker was cancelled for some reason
            if (e.Cancelled) //CancelProcessing stopped the run
            {
                //the result of a cancelled run cannot be read, so the errors are not shown
            }
            else //the run went through all items
            {
                //a run that had errors returns their messages
                if (e.Result != null)
                {
                    // e.Result is present only when CheckForMultiPartEmails returned false, and it
                    // holds the string array that method built.
                    foreach (String errorMessage in (String[])e.Result)
                    {
                        com.torratia.logginghandler.Logger.Write(errorMessage, System.Diagnostics.TraceEventType.Error);
                    }
                }

                //show the mulpart grid and populate
                foreach (MultiPart multiPart in EmailParts)
                {
                    // Cell values follow the designer column order; IsMailPartItemChecked reads
                    // column 0 (checkbox) and column 7 (hidden GUID), and the RowsAdded handler
                    // reads column 3 (status), so reordering columns breaks those lookups.
                    // Mono's Rows.Add(values) raises RowsAdded before it sets the values, so the
                    // row is filled first and then added.
                    DataGridViewRow row = new DataGridViewRow();
                    row.CreateCells(MultiPartsGrid(),
                            false,
                            multiPart.Subject,
                            multiPart.SenderEmailAddress,
                            multiPart.PartsStatus == PartsStatusEnum.Ready ? "Ready" : "Not Ready",
                            multiPart.NumberOfParts.ToString(),
                            multiPart.NumberOfPartsFound.ToString(),
                            multiPart.InstructionEmailFound,
                            multiPart.GUID
                        );
                    // MultiPartsGrid returns the field directly here because this handler already
                    // runs on the UI thread.
                    MultiPartsGrid().Rows.Add(row);

                }

                //check the numb er of parts found
                if (EmailParts.Count == 0)
                {
                    // With zero groups, the loading panel stays in front of the empty grid, the
                    // spinner gives way to the no-email picture, and Process stays disabled
                    // because there is no row to check.
                    SetControlVisible(this.panelLoading, true);
                    SetControlVisible(this.noEmailPicture, true);
                    SetControlVisible(this.loadingImage, false);
                    SetControlVisible(this.lblMessage, false);
                    SetControlEnabled(this.cmdProcess, false);

                    //close the form if process initiated
                    if (ProcessInitiatedType == ProcessInitiatedTypeEnum.System)
                    {
                        // On a form shown with ShowDialog, setting DialogResult closes it.
                        this.DialogResult = DialogResult.Cancel;
                    }
                }
                else
                {
                    // Hiding the loading panel reveals the filled grid in front of it.
                    SetControlVisible(this.panelLoading, false);
                    SetControlVisible(this.noEmailPicture, false);
                    SetControlVisible(this.loadingImage, false);
                    SetControlVisible(this.lblMessage, true);
                    SetControlEnabled(this.cmdProcess, true);
                }
            } //completed successfully execution on backgroundWorker

            //fire off the event to let others know we are done with the run
            if (CheckForMultiPartsComplete != null)
            {
                // On a cancelled run the count includes groups found before the stop, even though
                // the grid was left empty.
                CheckForMultiPartsComplete(this, EmailParts.Count, e.Cancelled);
            }


        } //end 


        /// <summary>
        /// Returns the grid from any thread. Off the UI thread it posts itself with BeginInvoke and
        /// blocks in EndInvoke until the UI thread has run it.
        /// </summary>
        public DataGridView MultiPartsGrid()
        {
            if (this.gridMultiParts.InvokeRequired)
            {
                MultiPartsGridCallBack d = new MultiPartsGridCallBack(MultiPartsGrid);
                IAsyncResult result = this.BeginInvoke(d, new object[] { });
                return (DataGridView)this.EndInvoke(result);
            }
            else
            {
                return this.gridMultiParts;
            }
        }



        /// <summary>
        /// This is a thread-safe way of changing
        /// UI for windows controls
        /// </summary>
        /// <param name="control"></param>
        /// <param name="enabled"></param>
        public void SetControlEnabled(Control control, Boolean enabled)
        {
            // Off the UI thread the change is posted and the call returns at once, so the change
            // takes effect later, in queue order; on the UI thread it applies immediately.
            if (control.InvokeRequired)
            {
                SetControlEnabledCallback d = new SetControlEnabledCallback(SetControlEnabled);
                this.BeginInvoke(d, new object[] { control, enabled });
            }
            else
            {
                control.Enabled = enabled;
            }
        }


        /// <summary>
        /// This is a thread-safe way of changing
        /// UI for windows controls
        /// </summary>
        /// <param name="control"></param>
        /// <param name="visible"></param>
        public void SetControlVisible(Control control, Boolean visible)
        {
            // Follows the same posting rule as SetControlEnabled, applied to Visible.
            if (control.InvokeRequired)
            {
                SetControlVisibleCallback d = new SetControlVisibleCallback(SetControlVisible);
                this.BeginInvoke(d, new object[] { control, visible });
            }
            else
            {
                control.Visible = visible;
            }
        }


        /// <summary>
        /// The worker argument must be the Outlook Items collection passed to RunWorkerAsync by
        /// InitiateCheckingForMultiParts.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //get the active thread
            BackgroundWorker worker = (BackgroundWorker)sender;

            //define to hold any error messages generated in the thread process
            String[] errorMessages = new String[] { };


            // the argument is the collection of outlook items to check
            Items items = (Items)e.Argument;


            //check the items for multipart emails
            if (!CheckForMultiPartEmails(worker, items, out errorMessages))
            {
                // The completed handler logs these and still shows the groups found.
                e.Result = errorMessages;
            }

            // Only a run stopped by CancelProcessing is cancelled; the completed handler then
            // skips filling the grid and cannot read e.Result.
            e.Cancel = _cancelled;

        } //end *_DoWork

        /// <summary>
        /// Checks the outlook items for multipart emails
        /// </summary>
        /// <param name="backgroundWorker">The worker</param>
        /// <param name="items">The outlook items to check</param>
        /// <param name="errorMessages">Errror messages generated</param>
        /// <returns>True if success or false if an error occured</returns>
        public Boolean CheckForMultiPartEmails(BackgroundWorker backgroundWorker, Items items, out String[] errorMessages)
        {
            // This variable is reused on each iteration; every group keeps its own references in
            // MailItems.
            MailItem mailItem;
            List<String> errorMessageCollection = new List<String>();
            errorMessages = new String[] { };
            Boolean success = true;

            // The outer catch handles failures outside the per-item block, such as reading
            // items.Count, and ends the scan.
            try
            {
             //step through the items and parse out multipart
                for (Int32 index = 1; index <= items.Count; index++)
                {
                    // The check runs before each item, so a cancel stops the scan between items;
                    // the item in progress still finishes.
                    if (_cancelled)
                    {
                        break;
                    }

                    // Outlook Items are indexed from 1, so index runs from 1 to Count and the last
                    // item reports 100. For example, 4 items report 25, 50, 75 and 100.
                    float percentage = (float)index / (float)items.Count;
                    backgroundWorker.ReportProgress((int)(Math.Round(percentage * 100)));


                    try
                    {
                        try
                        {
                            // Any item that is not a MailItem fails this cast. Its error is
                            // recorded and the item is skipped, but success is not set to false.
                            mailItem = (MailItem)(items[index]);
                        }
                        catch (System.Exception e)
                        {
                            errorMessageCollection.Add(e.ToString());
                            continue;
                        }


                        //we dont need the attachments, so we wont give the attachment directory
                        String errorMsg = "";
                        OutlookProvider.OutlookEmailWrapper outlookEmailWrapper = new OutlookProvider.OutlookEmailWrapper(mailItem);



                        // A mapping error message is recorded but does not skip the item; the
                        // header check still uses the returned message.
                        com.torratia.emaillibrary.TorraTiaMailMessage emailMessage = this._addIn.MapEmailMessage(outlookEmailWrapper, out errorMsg);
                        if (errorMsg.Length > 0)
                        {
                            errorMessageCollection.Add(errorMsg);
                        }

                        //now validate the header data if this is an iprocess email, and it is a valid
                        //command email
                        if (emailMessage.HeaderData.Contains("MultiPart"))
                        {
                            String subject = mailItem.Subject;
                            // Substring(0, pos - 1) also drops the character before the last dash.
                            // For example, "Report - Part 2" has its dash at index 7, so the grid
                            // gets "Report".
                            int pos = mailItem.Subject.LastIndexOf("-");
                            if (pos > -1)
                            {
                                //dropping the " - Part n" part of the Subject as this goes in the grid
                                subject = mailItem.Subject.Substring(0, pos - 1);
                            }

                            // Only header data with exactly three colon-separated fields is
                            // grouped. A third field shaped A_B marks an instruction email, and
                            // A_B_C_D marks a numbered part with C as the part number and D as the
                            // total. Any other header data is skipped without an error.
                            String[] HeaderDataNamesAndValues = emailMessage.HeaderData.Split(':');
                            if (HeaderDataNamesAndValues.Length == 3)
                            {
                                //cut off the multipart part of the headdata value
                                String headerDataValue = HeaderDataNamesAndValues[2];
                                String[] MultiPartGUID = headerDataValue.Split('_');
                                //the first part is the GUID
                                String GUID = MultiPartGUID[0];

                                // The first email seen with a given GUID creates the group, so its
                                // subject and sender come from that email, whether it is an
                                // instruction or a part.
                                MultiPart part = EmailParts.Find(GUID);
                                if(part == null)
                                {
                                    // The total starts at 0 and is only set when a numbered part
                                    // arrives, so a group holding just its instruction email has 0
                                    // of 0 parts found and counts as Not Ready.
                                    part = new MultiPart(subject, emailMessage.From, 0, GUID);
                                    EmailParts.Add(part);
                                }

                                // A GUID field with any count other than 2 or 4 still creates the
                                // group above but adds no mail item to it.
                                if(MultiPartGUID.Length == 2) //instruction email
                                {
                                    part.InstructionEmailFound = true;
                                    part.MailItems.Add(mailItem);
                                }
                                else if(MultiPartGUID.Length == 4) //actual part
                                {
                                    // A non-numeric field makes Int32.Parse throw; the inner catch
                                    // records it and sets success to false, and the scan goes on
                                    // with the next item, leaving this one out of the group.
                                    // partNumber itself is never used, so a duplicated part number
                                    // still increments the found count.
                                    int partNumber = Int32.Parse(MultiPartGUID[2]);
                                    int totalParts = Int32.Parse(MultiPartGUID[3]);
                                    part.MailItems.Add(mailItem);

                                    // Every part overwrites the total, so the value from the last
                                    // part scanned wins.
                                    part.NumberOfParts = totalParts;
                                    part.NumberOfPartsFound++;
                                }
                            

                            }

                        }
                    }
                    catch (System.Exception e)
                    {
                        // A failure inside one item marks the whole scan unsuccessful but lets the
                        // loop go on with the next item.
                        errorMessageCollection.Add(e.ToString());
                        success = false;
                    }

                } //end index loop of items

            } //end try block
            catch (System.Exception e)
            {
                errorMessageCollection.Add(e.ToString());
                success = false;
            }

            //set the output array
            errorMessages = errorMessageCollection.ToArray();

            // True means no per-item or outer exception was caught, even if cast or mapping
            // messages were collected.
            return success;

        }

        /// <summary>
        /// Process needs at least one checked row, and only rows marked "Ready" have editable
        /// checkboxes, so only complete groups can be selected.
        /// </summary>
        private void cmdProcess_Click(object sender, EventArgs e)
        {
            //check to make sure we have a selected email
            if (!IsMailPartItemChecked())
            {            
                MessageBox.Show("Please select a Multipart message to process.",
                    "No Multipart Item Selected",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            // Closing with OK lets the caller read MailItemsSelected while the grid still holds
            // the checked rows.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Cancel button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // Clearing the groups makes MailItemsSelected return an empty array after Cancel.
            EmailParts.Clear();
            this.DialogResult = DialogResult.Cancel;
        }

        #endregion

        #region public
        /// <summary>
        /// Returns all of the Mail Items selected in the
        /// MultiPart form
        /// </summary>
        public MailItem[] MailItemsSelected
        {
            // Groups are returned in discovery order, and each group's items are returned in the
            // order they were scanned. Instruction and part emails are mixed in that order.
            get
            {
                List<MailItem> mailItems = new List<MailItem>();

                foreach (MultiPart multiPart in EmailParts)
                {
                    // A group is included when its GUID matches the hidden column of a checked
                    // row.
                    if (IsMailPartItemChecked(multiPart.GUID))
                    {

                        //add this multipart's mail items
                        foreach (MailItem mi in multiPart.MailItems)
                        {
                            mailItems.Add(mi);
                        }
                    }
                }

                return mailItems.ToArray();

            }
        }


        public Boolean IsCheckForMultiPartsBackgroundWorkerBusy
        {
            get
            {
                // Callers check this before InitiateCheckingForMultiParts, because RunWorkerAsync
                // throws InvalidOperationException while the worker is busy.
                return _bwCheckForMultiParts.IsBusy;
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending, which the scan never reads; _cancelled is
        /// what stops the loop and marks the run as cancelled.
        /// </summary>
        public void CancelProcessing()
        {
            _bwCheckForMultiParts.CancelAsync();
            _cancelled = true;
        }

        public Boolean IsMailPartItemChecked()
        {
            foreach(DataGridViewRow row in this.gridMultiParts.Rows)
            {
                // The checkbox value is compared to "True" without regard to case; rows are
                // created with false, so the value is never null at creation.
                if(String.Compare(row.Cells[0].Value.ToString(), "True", true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public Boolean IsMailPartItemChecked(String guid)
        {
            foreach (DataGridViewRow row in this.gridMultiParts.Rows)
            {
                // Column 7 holds the group GUID, so this matches a single group's row and also
                // requires its checkbox to be ticked.
                if (row.Cells[7].Value.ToString() == guid 
                    && String.Compare(row.Cells[0].Value.ToString(), "True", true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This touches controls directly, so it must be called on the UI thread; it shows the
        /// spinner and disables Process until the run completes.
        /// </summary>
        public void InitiateCheckingForMultiParts(Items items, ProcessInitiatedTypeEnum processInitiatedType)
        {
            this.panelLoading.Visible = true;
            this.noEmailPicture.Visible = false;
            this.loadingImage.Visible = true;
            this.cmdProcess.Enabled = false;

            EmailParts.Clear();

            // Clearing the rows keeps rows from an earlier run from mixing with the new groups.
            gridMultiParts.Rows.Clear();

            ProcessInitiatedType = processInitiatedType;

            _bwCheckForMultiParts.RunWorkerAsync(items);
        }


        #endregion

        private void IncomingMultiParts_Load(object sender, EventArgs e)
        {
        }

        private void IncomingMultiParts_Resize(object sender, EventArgs e)
        {
            // Centers the button panel on the form and both pictures inside the loading panel; the
            // anchors alone would not keep them centered.
            this.panelButtons.Left = (this.Width - this.panelButtons.Width)/2;
            this.loadingImage.Left = (this.panelLoading.Width - this.loadingImage.Width) / 2;
            this.loadingImage.Top = (this.panelLoading.Height - this.loadingImage.Height) / 2;
            this.noEmailPicture.Left = (this.panelLoading.Width - this.noEmailPicture.Width) / 2;
            this.noEmailPicture.Top = (this.panelLoading.Height - this.noEmailPicture.Height) / 2;
        }

        /// <summary>
        /// The loop covers every row in the added range e.RowIndex to e.RowIndex + e.RowCount - 1,
        /// and it relies on the status cell already being filled.
        /// </summary>
        private void gridMultiParts_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            for (Int32 index = e.RowIndex; index < e.RowIndex + e.RowCount; index++)
            {
                //we should lock it if status column does not indicate parts are complete
                if (String.Compare(this.gridMultiParts.Rows[index].Cells[3].Value.ToString(), "Ready", true) != 0)
                {
                    this.gridMultiParts.Rows[index].Cells[0].ReadOnly = true;
                }
            }

        }


        #region multipart object

        //////////////////////////////////////////////////////////////
        // MultiPart - Structure for Multipart Email                //
        //                                                          //
        // This is used to store the mail items associated with     //
        // a particular multipart set                               //
        //////////////////////////////////////////////////////////////         
        public class MultiPart : IComparable<MultiPart>
        {
            #region members

            public List<MailItem> MailItems;
            public String Subject;
            public Int32 NumberOfParts;
            public String GUID;
            public Int32 NumberOfPartsFound;
            public Boolean InstructionEmailFound;
            public String SenderEmailAddress;


            #endregion

            #region properties

            /// <summary>
            /// The status is computed from the live fields on each read, so it reflects parts added
            /// after the row was shown.
            /// </summary>
            public PartsStatusEnum PartsStatus
            {
                get
                {
                    // Ready needs the instruction email plus a found count equal to the total.
                    // Example: total 3 with 3 parts found is Ready; 2 of 3, 0 of 0, or 3 found
                    // without an instruction email, is Not Ready.
                    if (InstructionEmailFound == true && NumberOfParts > 0 && NumberOfPartsFound == NumberOfParts)
                    {
                        return PartsStatusEnum.Ready;
                    }

                    return PartsStatusEnum.NotReady;
                }
            }

            #endregion


            #region constructors

            /// <summary>
            /// The only constructor
            /// </summary>
            /// <param name="subject"></param>
            public MultiPart(String subject, String senderEmailAddress, Int32 numberOfParts, String guid)
            {
                // The empty-string defaults are replaced at once by the arguments, so a null
                // argument leaves that field null.
                MailItems = new List<MailItem>();
                Subject = "";
                GUID = "";
                SenderEmailAddress = "";
                this.Subject = subject;
                this.NumberOfParts = numberOfParts;
                this.GUID = guid;
                this.SenderEmailAddress = senderEmailAddress;
            }

            #endregion

            #region public methods

            /// <summary>
            /// String.Compare here is culture-sensitive and case-sensitive, and it returns a
            /// negative, zero or positive value.
            /// </summary>
            public Int32 Compare(String subject)
            {
                return String.Compare(this.Subject, subject);
            }

            /// <summary>
            /// CompareTo
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public int CompareTo(MultiPart other)
            {
                // This lets List.Sort order groups by Subject, using the same comparison as
                // Compare.
                return String.Compare(this.Subject, other.Subject);
            }

            #endregion
        }

        /////////////////////////////////////////////////////////////////////////
        //  MultiParts - List of MultiPart Emails                              //  
        /////////////////////////////////////////////////////////////////////////
        public class MultiParts : List<MultiPart>
        {
            /// <summary>
            /// Returns the first group whose GUID is exactly equal, case included, or null when
            /// none matches; the search is linear over the list.
            /// </summary>
            public MultiPart Find(String guid)
            {
                foreach (MultiPart multipart in this)
                {
                    if (multipart.GUID == guid)
                    {
                        return multipart;
                    }
                }
                return null;
            }

            /// <summary>
            /// This matches by GUID string, unlike the inherited Contains overload, which takes a
            /// MultiPart.
            /// </summary>
            public Boolean Contains(String guid)
            {
                foreach (MultiPart multipart in this)
                {
                    if (multipart.GUID == guid)
                    {
                        return true;
                    }
                }
                return false;
            }

        }


        #endregion
    }
}
