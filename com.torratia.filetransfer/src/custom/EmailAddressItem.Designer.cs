namespace com.torratia.filetransfer.custom
{
  partial class EmailAddressItem
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EmailAddressItem));
        this.cmdRemove = new System.Windows.Forms.Button();
        this.txtEmailAddress = new System.Windows.Forms.TextBox();
        this.cmdSelect = new System.Windows.Forms.Button();
        this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
        ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
        this.SuspendLayout();
        // 
        // cmdRemove
        // 
        this.cmdRemove.Image = ((System.Drawing.Image)(resources.GetObject("cmdRemove.Image")));
        this.cmdRemove.Location = new System.Drawing.Point(53, 0);
        this.cmdRemove.Name = "cmdRemove";
        this.cmdRemove.Size = new System.Drawing.Size(21, 23);
        this.cmdRemove.TabIndex = 0;
        this.cmdRemove.UseVisualStyleBackColor = true;
        this.cmdRemove.Click += new System.EventHandler(this.cmdRemove_Click);
        // 
        // txtEmailAddress
        // 
        this.txtEmailAddress.Location = new System.Drawing.Point(80, 1);
        this.txtEmailAddress.Name = "txtEmailAddress";
        this.txtEmailAddress.Size = new System.Drawing.Size(230, 20);
        this.txtEmailAddress.TabIndex = 3;
        this.txtEmailAddress.Leave += new System.EventHandler(this.txtEmailAddress_Leave);
        this.txtEmailAddress.Enter += new System.EventHandler(this.txtEmailAddress_Enter);
        // 
        // cmdSelect
        // 
        this.cmdSelect.Location = new System.Drawing.Point(0, 0);
        this.cmdSelect.Name = "cmdSelect";
        this.cmdSelect.Size = new System.Drawing.Size(52, 23);
        this.cmdSelect.TabIndex = 4;
        this.cmdSelect.Text = "Select";
        this.cmdSelect.UseVisualStyleBackColor = true;
        this.cmdSelect.Click += new System.EventHandler(this.cmdSelect_Click);
        // 
        // ErrorProvider
        // 
        this.ErrorProvider.ContainerControl = this;
        // 
        // EmailAddressItem
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.cmdSelect);
        this.Controls.Add(this.txtEmailAddress);
        this.Controls.Add(this.cmdRemove);
        this.Name = "EmailAddressItem";
        this.Size = new System.Drawing.Size(384, 23);
        ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button cmdRemove;
    private System.Windows.Forms.TextBox txtEmailAddress;
    private System.Windows.Forms.Button cmdSelect;
    private System.Windows.Forms.ErrorProvider ErrorProvider;
  }
}
