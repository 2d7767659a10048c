/*
 * Builds a fixed download-progress window with a "Downloading..." heading, a location label, a
 * progress bar, a status label and a button captioned Cancel. The code shown only creates and
 * positions these controls and sets their designer text.
 */
using System.Windows.Forms;

namespace com.torratia.common.controls.windows
{
    public class Updater : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Label lblDownloadStatus;
        private System.Windows.Forms.ProgressBar progressBarDownload;
        private System.Windows.Forms.Label lblDownloadLocation;
        private System.Windows.Forms.Label label2;

        public Updater()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cmdOK = new System.Windows.Forms.Button();
            this.lblDownloadStatus = new System.Windows.Forms.Label();
            this.progressBarDownload = new System.Windows.Forms.ProgressBar();
            this.lblDownloadLocation = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cmdOK
            // 
            this.cmdOK.Location = new System.Drawing.Point(176, 119);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.TabIndex = 3;
            this.cmdOK.Text = "Cancel";
            this.cmdOK.UseVisualStyleBackColor = true;
            // 
            // lblDownloadStatus
            // 
            this.lblDownloadStatus.Location = new System.Drawing.Point(15, 93);
            this.lblDownloadStatus.Name = "lblDownloadStatus";
            this.lblDownloadStatus.Size = new System.Drawing.Size(408, 23);
            this.lblDownloadStatus.TabIndex = 7;
            this.lblDownloadStatus.Text = "label3";
            this.lblDownloadStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // progressBarDownload
            // 
            this.progressBarDownload.Location = new System.Drawing.Point(15, 63);
            this.progressBarDownload.Name = "progressBarDownload";
            this.progressBarDownload.Size = new System.Drawing.Size(408, 23);
            this.progressBarDownload.TabIndex = 6;
            // 
            // lblDownloadLocation
            // 
            this.lblDownloadLocation.AutoSize = true;
            this.lblDownloadLocation.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDownloadLocation.Location = new System.Drawing.Point(12, 35);
            this.lblDownloadLocation.Name = "lblDownloadLocation";
            this.lblDownloadLocation.Size = new System.Drawing.Size(120, 16);
            this.lblDownloadLocation.TabIndex = 5;
            this.lblDownloadLocation.Text = "DownloadLocation";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(12, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 16);
            this.label2.TabIndex = 4;
            this.label2.Text = "Downloading...";
            // 
            // Updater
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(435, 163);
            this.Controls.Add(this.lblDownloadStatus);
            this.Controls.Add(this.progressBarDownload);
            this.Controls.Add(this.lblDownloadLocation);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmdOK);
            this.Name = "Updater";
            this.Text = "Updater";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
