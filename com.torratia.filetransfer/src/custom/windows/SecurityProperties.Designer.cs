namespace com.torratia.filetransfer.custom.windows
{
    partial class SecurityProperties
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._label1 = new System.Windows.Forms.Label();
            this._cboAccounts = new System.Windows.Forms.ComboBox();
            this._bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this._PropertyData = new com.torratia.filetransfer.custom.data.PropertyData();
            this._groupFiles = new System.Windows.Forms.GroupBox();
            this._checkedListFiles = new System.Windows.Forms.CheckedListBox();
            this._cmdSave = new System.Windows.Forms.Button();
            this._cmdCancel = new System.Windows.Forms.Button();
            this._groupBox1 = new System.Windows.Forms.GroupBox();
            this._checkedListDirectories = new System.Windows.Forms.CheckedListBox();
            this._cbAllowAllEmails = new System.Windows.Forms.CheckBox();
            this._PanelDirectories = new System.Windows.Forms.Panel();
            this._cmdAddDirectory = new System.Windows.Forms.Button();
            this._lblCurrentEmailAddress = new System.Windows.Forms.Label();
            this._cmdAddEmailAddress = new System.Windows.Forms.Button();
            this._PanelEmailAddresses = new System.Windows.Forms.Panel();
            this._cbAllDirectories = new System.Windows.Forms.CheckBox();
            this._label2 = new System.Windows.Forms.Label();
            this._txtEncryptionKey = new System.Windows.Forms.TextBox();
            this._cbAllowKeyRetrieval = new System.Windows.Forms.CheckBox();
            this._cmdGenerateKey = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(EmailData)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._bindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._PropertyData)).BeginInit();
            this._groupFiles.SuspendLayout();
            this._groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _label1
            // 
            this._label1.AutoSize = true;
            this._label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._label1.Location = new System.Drawing.Point(13, 9);
            this._label1.Name = "label1";
            this._label1.Size = new System.Drawing.Size(67, 16);
            this._label1.TabIndex = 0;
            this._label1.Text = "Account:";
            // 
            // _cboAccounts
            // 
            this._cboAccounts.CausesValidation = false;
            this._cboAccounts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cboAccounts.FormattingEnabled = true;
            this._cboAccounts.Location = new System.Drawing.Point(87, 9);
            this._cboAccounts.Name = "cboAccounts";
            this._cboAccounts.Size = new System.Drawing.Size(268, 21);
            this._cboAccounts.TabIndex = 1;
            this._cboAccounts.SelectionChangeCommitted += new System.EventHandler(this._cboAccounts_SelectionChangeCommitted);
            this._cboAccounts.SelectedIndexChanged += new System.EventHandler(this._cboAccounts_SelectedIndexChanged);
            // 
            // _bindingSource
            // 
            this._bindingSource.DataSource = this._PropertyData;
            this._bindingSource.Position = 0;
            // 
            // _PropertyData
            // 
            this._PropertyData.DataSetName = "PropertyData";
            this._PropertyData.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // _groupFiles
            // 
            this._groupFiles.Controls.Add(this._checkedListFiles);
            this._groupFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._groupFiles.Location = new System.Drawing.Point(415, 79);
            this._groupFiles.Name = "groupFiles";
            this._groupFiles.Size = new System.Drawing.Size(159, 168);
            this._groupFiles.TabIndex = 3;
            this._groupFiles.TabStop = false;
            this._groupFiles.Text = "File Permissions";
            // 
            // _checkedListFiles
            // 
            this._checkedListFiles.BackColor = System.Drawing.SystemColors.Control;
            this._checkedListFiles.CheckOnClick = true;
            this._checkedListFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this._checkedListFiles.Enabled = false;
            this._checkedListFiles.FormattingEnabled = true;
            this._checkedListFiles.Location = new System.Drawing.Point(3, 18);
            this._checkedListFiles.Name = "checkedListFiles";
            this._checkedListFiles.Size = new System.Drawing.Size(153, 140);
            this._checkedListFiles.TabIndex = 0;
            this._checkedListFiles.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this._checkedList_ItemCheck);
            // 
            // _cmdSave
            // 
            this._cmdSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._cmdSave.Location = new System.Drawing.Point(172, 401);
            this._cmdSave.Name = "cmdSave";
            this._cmdSave.Size = new System.Drawing.Size(79, 29);
            this._cmdSave.TabIndex = 4;
            this._cmdSave.Text = "Save";
            this._cmdSave.UseVisualStyleBackColor = true;
            this._cmdSave.Click += new System.EventHandler(this._cmdSave_Click);
            // 
            // _cmdCancel
            // 
            this._cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cmdCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._cmdCancel.Location = new System.Drawing.Point(302, 401);
            this._cmdCancel.Name = "cmdCancel";
            this._cmdCancel.Size = new System.Drawing.Size(79, 29);
            this._cmdCancel.TabIndex = 5;
            this._cmdCancel.Text = "Cancel";
            this._cmdCancel.UseVisualStyleBackColor = true;
            this._cmdCancel.Click += new System.EventHandler(this._cmdCancel_Click);
            // 
            // _groupBox1
            // 
            this._groupBox1.Controls.Add(this._checkedListDirectories);
            this._groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._groupBox1.Location = new System.Drawing.Point(415, 253);
            this._groupBox1.Name = "groupBox1";
            this._groupBox1.Size = new System.Drawing.Size(159, 168);
            this._groupBox1.TabIndex = 6;
            this._groupBox1.TabStop = false;
            this._groupBox1.Text = "Directory Permissions";
            // 
            // _checkedListDirectories
            // 
            this._checkedListDirectories.BackColor = System.Drawing.SystemColors.Control;
            this._checkedListDirectories.CheckOnClick = true;
            this._checkedListDirectories.Dock = System.Windows.Forms.DockStyle.Fill;
            this._checkedListDirectories.Enabled = false;
            this._checkedListDirectories.FormattingEnabled = true;
            this._checkedListDirectories.Location = new System.Drawing.Point(3, 18);
            this._checkedListDirectories.Name = "checkedListDirectories";
            this._checkedListDirectories.Size = new System.Drawing.Size(153, 140);
            this._checkedListDirectories.TabIndex = 0;
            this._checkedListDirectories.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this._checkedList_ItemCheck);
            // 
            // _cbAllowAllEmails
            // 
            this._cbAllowAllEmails.AutoSize = true;
            this._cbAllowAllEmails.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._cbAllowAllEmails.Location = new System.Drawing.Point(87, 68);
            this._cbAllowAllEmails.Name = "cbAllowAllEmails";
            this._cbAllowAllEmails.Size = new System.Drawing.Size(248, 20);
            this._cbAllowAllEmails.TabIndex = 7;
            this._cbAllowAllEmails.Text = "Respond to all incoming emails.";
            this._cbAllowAllEmails.UseVisualStyleBackColor = true;
            this._cbAllowAllEmails.Click += new System.EventHandler(this._cbAllowAllEmails_Click);
            this._cbAllowAllEmails.CheckedChanged += new System.EventHandler(this._cbAllEmails_CheckedChanged);
            // 
            // _PanelDirectories
            // 
            this._PanelDirectories.AutoScroll = true;
            this._PanelDirectories.Location = new System.Drawing.Point(12, 269);
            this._PanelDirectories.Name = "panelDirectories";
            this._PanelDirectories.Size = new System.Drawing.Size(397, 116);
            this._PanelDirectories.TabIndex = 8;
            // 
            // _cmdAddDirectory
            // 
            this._cmdAddDirectory.Location = new System.Drawing.Point(12, 245);
            this._cmdAddDirectory.Name = "cmdAddDirectory";
            this._cmdAddDirectory.Size = new System.Drawing.Size(94, 23);
            this._cmdAddDirectory.TabIndex = 9;
            this._cmdAddDirectory.Text = "Add Directory";
            this._cmdAddDirectory.UseVisualStyleBackColor = true;
            this._cmdAddDirectory.Click += new System.EventHandler(this._cmdAddDirectory_Click);
            // 
            // _lblCurrentEmailAddress
            // 
            this._lblCurrentEmailAddress.AutoSize = true;
            this._lblCurrentEmailAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblCurrentEmailAddress.Location = new System.Drawing.Point(243, 248);
            this._lblCurrentEmailAddress.Name = "lblCurrentEmailAddress";
            this._lblCurrentEmailAddress.Size = new System.Drawing.Size(0, 16);
            this._lblCurrentEmailAddress.TabIndex = 10;
            // 
            // _cmdAddEmailAddress
            // 
            this._cmdAddEmailAddress.Location = new System.Drawing.Point(12, 90);
            this._cmdAddEmailAddress.Name = "cmdAddEmailAddress";
            this._cmdAddEmailAddress.Size = new System.Drawing.Size(123, 23);
            this._cmdAddEmailAddress.TabIndex = 12;
            this._cmdAddEmailAddress.Text = "Add Email Address";
            this._cmdAddEmailAddress.UseVisualStyleBackColor = true;
            this._cmdAddEmailAddress.Click += new System.EventHandler(this._cmdAddEmailAddress_Click);
            // 
            // _PanelEmailAddresses
            // 
            this._PanelEmailAddresses.AutoScroll = true;
            this._PanelEmailAddresses.Location = new System.Drawing.Point(12, 114);
            this._PanelEmailAddresses.Name = "panelEmailAddresses";
            this._PanelEmailAddresses.Size = new System.Drawing.Size(397, 116);
            this._PanelEmailAddresses.TabIndex = 11;
            // 
            // _cbAllDirectories
            // 
            this._cbAllDirectories.AutoSize = true;
            this._cbAllDirectories.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._cbAllDirectories.Location = new System.Drawing.Point(112, 247);
            this._cbAllDirectories.Name = "cbAllDirectories";
            this._cbAllDirectories.Size = new System.Drawing.Size(125, 20);
            this._cbAllDirectories.TabIndex = 13;
            this._cbAllDirectories.Text = "All Directories";
            this._cbAllDirectories.UseVisualStyleBackColor = true;
            this._cbAllDirectories.Click += new System.EventHandler(this._cbAllDirectories_Click);
            this._cbAllDirectories.CheckedChanged += new System.EventHandler(this._cbAllDirectories_CheckedChanged);
            // 
            // _label2
            // 
            this._label2.AutoSize = true;
            this._label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._label2.Location = new System.Drawing.Point(13, 33);
            this._label2.Name = "label2";
            this._label2.Size = new System.Drawing.Size(115, 16);
            this._label2.TabIndex = 14;
            this._label2.Text = "Encryption Key:";
            // 
            // _txtEncryptionKey
            // 
            this._txtEncryptionKey.Location = new System.Drawing.Point(134, 33);
            this._txtEncryptionKey.Name = "txtEncryptionKey";
            this._txtEncryptionKey.Size = new System.Drawing.Size(201, 20);
            this._txtEncryptionKey.TabIndex = 15;
            // 
            // _cbAllowKeyRetrieval
            // 
            this._cbAllowKeyRetrieval.AutoSize = true;
            this._cbAllowKeyRetrieval.Checked = true;
            this._cbAllowKeyRetrieval.CheckState = System.Windows.Forms.CheckState.Checked;
            this._cbAllowKeyRetrieval.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._cbAllowKeyRetrieval.Location = new System.Drawing.Point(418, 33);
            this._cbAllowKeyRetrieval.Name = "cbAllowKeyRetrieval";
            this._cbAllowKeyRetrieval.Size = new System.Drawing.Size(161, 20);
            this._cbAllowKeyRetrieval.TabIndex = 16;
            this._cbAllowKeyRetrieval.Text = "Allow Key Retrieval";
            this._cbAllowKeyRetrieval.UseVisualStyleBackColor = true;
            // 
            // _cmdGenerateKey
            // 
            this._cmdGenerateKey.Location = new System.Drawing.Point(341, 31);
            this._cmdGenerateKey.Name = "cmdGenerateKey";
            this._cmdGenerateKey.Size = new System.Drawing.Size(71, 23);
            this._cmdGenerateKey.TabIndex = 17;
            this._cmdGenerateKey.Text = "Generate";
            this._cmdGenerateKey.UseVisualStyleBackColor = true;
            this._cmdGenerateKey.Click += new System.EventHandler(this._cmdGenerateKey_Click);
            // 
            // SecurityProperties
            // 
            this.AcceptButton = this._cmdSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(587, 441);
            this.Controls.Add(this._cmdGenerateKey);
            this.Controls.Add(this._cbAllowKeyRetrieval);
            this.Controls.Add(this._txtEncryptionKey);
            this.Controls.Add(this._label2);
            this.Controls.Add(this._cbAllDirectories);
            this.Controls.Add(this._cmdAddEmailAddress);
            this.Controls.Add(this._PanelEmailAddresses);
            this.Controls.Add(this._lblCurrentEmailAddress);
            this.Controls.Add(this._cmdAddDirectory);
            this.Controls.Add(this._PanelDirectories);
            this.Controls.Add(this._cbAllowAllEmails);
            this.Controls.Add(this._groupBox1);
            this.Controls.Add(this._cmdCancel);
            this.Controls.Add(this._cmdSave);
            this.Controls.Add(this._groupFiles);
            this.Controls.Add(this._cboAccounts);
            this.Controls.Add(this._label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SecurityProperties";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SecurityProperties";
            this.Load += new System.EventHandler(this.SecurityProperties_Load);
            ((System.ComponentModel.ISupportInitialize)(EmailData)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._bindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._PropertyData)).EndInit();
            this._groupFiles.ResumeLayout(false);
            this._groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label _label1;
        private System.Windows.Forms.ComboBox _cboAccounts;
        private com.torratia.filetransfer.custom.data.PropertyData _PropertyData;
        private System.Windows.Forms.GroupBox _groupFiles;
        private System.Windows.Forms.CheckedListBox _checkedListFiles;
        private System.Windows.Forms.BindingSource _bindingSource;
        private System.Windows.Forms.Button _cmdSave;
        private System.Windows.Forms.Button _cmdCancel;
        private System.Windows.Forms.GroupBox _groupBox1;
        private System.Windows.Forms.CheckedListBox _checkedListDirectories;
        private System.Windows.Forms.CheckBox _cbAllowAllEmails;
        private System.Windows.Forms.Panel _PanelDirectories;
        private System.Windows.Forms.Button _cmdAddDirectory;
        private System.Windows.Forms.Label _lblCurrentEmailAddress;
        private System.Windows.Forms.Button _cmdAddEmailAddress;
        private System.Windows.Forms.Panel _PanelEmailAddresses;
        private System.Windows.Forms.CheckBox _cbAllDirectories;
        private System.Windows.Forms.Label _label2;
        private System.Windows.Forms.TextBox _txtEncryptionKey;
        private System.Windows.Forms.CheckBox _cbAllowKeyRetrieval;
        private System.Windows.Forms.Button _cmdGenerateKey;
    }
}
