using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.torratia.filetransfer.custom
{
	partial class DirectoryItem : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DirectoryItem));
			this.cmdRemove = new System.Windows.Forms.Button();
			this.cbIsHome = new System.Windows.Forms.CheckBox();
			this.cmdBrowse = new System.Windows.Forms.Button();
			this.txtDirectory = new System.Windows.Forms.TextBox();
			this.cmdSelect = new System.Windows.Forms.Button();
			this.errGeneral = new System.Windows.Forms.ErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this.errGeneral)).BeginInit();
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
			this.cmdRemove.Click += new System.EventHandler(this.CmdRemoveClick);
			// 
			// cbIsHome
			// 
			this.cbIsHome.AutoSize = true;
			this.cbIsHome.Location = new System.Drawing.Point(76, 4);
			this.cbIsHome.Name = "cbIsHome";
			this.cbIsHome.Size = new System.Drawing.Size(66, 17);
			this.cbIsHome.TabIndex = 1;
			this.cbIsHome.Text = "Default?";
			this.cbIsHome.UseVisualStyleBackColor = true;
			this.cbIsHome.CheckedChanged += new System.EventHandler(this.CbIsHomeCheckedChanged);
			// 
			// cmdBrowse
			// 
			this.cmdBrowse.Location = new System.Drawing.Point(353, 0);
			this.cmdBrowse.Name = "cmdBrowse";
			this.cmdBrowse.Size = new System.Drawing.Size(25, 23);
			this.cmdBrowse.TabIndex = 2;
			this.cmdBrowse.Text = "...";
			this.cmdBrowse.UseVisualStyleBackColor = true;
			this.cmdBrowse.Click += new System.EventHandler(this.CmdBrowseClick);
			// 
			// txtDirectory
			// 
			this.txtDirectory.Location = new System.Drawing.Point(148, 1);
			this.txtDirectory.Name = "txtDirectory";
			this.txtDirectory.Size = new System.Drawing.Size(162, 20);
			this.txtDirectory.TabIndex = 3;
			this.txtDirectory.Leave += new System.EventHandler(this.TxtDirectoryLeave);
			this.txtDirectory.Enter += new System.EventHandler(this.TxtDirectoryEnter);
			// 
			// cmdSelect
			// 
			this.cmdSelect.Location = new System.Drawing.Point(0, 0);
			this.cmdSelect.Name = "cmdSelect";
			this.cmdSelect.Size = new System.Drawing.Size(52, 23);
			this.cmdSelect.TabIndex = 4;
			this.cmdSelect.Text = "Select";
			this.cmdSelect.UseVisualStyleBackColor = true;
			this.cmdSelect.Click += new System.EventHandler(this.CmdSelectClick);
			// 
			// errGeneral
			// 
			this.errGeneral.ContainerControl = this;
			// 
			// DirectoryItem
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.cmdSelect);
			this.Controls.Add(this.txtDirectory);
			this.Controls.Add(this.cmdBrowse);
			this.Controls.Add(this.cbIsHome);
			this.Controls.Add(this.cmdRemove);
			this.Name = "DirectoryItem";
			this.Size = new System.Drawing.Size(384, 23);
			((System.ComponentModel.ISupportInitialize)(this.errGeneral)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button cmdSelect;
		private System.Windows.Forms.TextBox txtDirectory;
		private System.Windows.Forms.Button cmdBrowse;
		private System.Windows.Forms.CheckBox cbIsHome;
		private System.Windows.Forms.Button cmdRemove;
		private System.Windows.Forms.ErrorProvider errGeneral;
	}
}
