/*
 * Shows a three-step checklist for an e-mail setup test: network connection, search for server
 * settings, and logon with a test message. A caller drives it in order: SetupNetworkTest first,
 * then each step's Setup method followed by its matching result method, which shows a check or
 * error icon from the image list beside that step's label. The active step's label is drawn in a
 * bold font that the Load handler builds from the first step label's font, and a successful result
 * puts the label back to the regular font. Reset hides the icons and the later steps so the
 * sequence can run again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace com.torratia.common.controls.controls
{
    /// <summary>
    /// Status message display for the automatic e-mail setup test
    /// </summary>
    public class TestControl : UserControl
    {
        /////******************************************
        #region INITIALIZATION
        /////******************************************
        public TestControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the ImageList created in InitializeComponent, so disposing it also
            // releases the icon images.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // The bold font is made in TestControl_Load and belongs to this control alone.
            if (disposing && (boldFont != null))
            {
                boldFont.Dispose();
            }
        }

        #endregion



        /////******************************************
        #region Component Designer generated code
        /////******************************************
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The three picture boxes hold the check or error icon for each step; they sit at x=42
        /// with y 46, 63 and 79, so each one lines up with its step label at x=64.
        /// </summary>
        private System.Windows.Forms.PictureBox auto_imgLogOnAndTest;
        private System.Windows.Forms.PictureBox auto_imgSearchForSettings;
        private System.Windows.Forms.PictureBox auto_imgEstablishNetwork;
        private System.Windows.Forms.Label auto_lblLogOnAndTest;
        private System.Windows.Forms.Label auto_lblSearchForSettings;
        private System.Windows.Forms.Label auto_lblEstablishNetwork;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// Images are looked up by the key names "check" and "error", which SetKeyName gives to
        /// indexes 0 and 1 of the stream loaded from resources.
        /// </summary>
        private System.Windows.Forms.ImageList imageList;
        /// <summary>
        /// The red "(Please wait...)" labels start hidden and sit to the right of their step
        /// labels: for example, the e-mail one is at x=490, past the 363-pixel label that starts at
        /// x=64 and ends at 427.
        /// </summary>
        private System.Windows.Forms.Label lblPleaseWait_Network;
        private System.Windows.Forms.Label lblPleaseWait_EmailTest;

        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TestControl));
            this.auto_imgLogOnAndTest = new System.Windows.Forms.PictureBox();
            this.auto_imgSearchForSettings = new System.Windows.Forms.PictureBox();
            this.auto_imgEstablishNetwork = new System.Windows.Forms.PictureBox();
            this.auto_lblLogOnAndTest = new System.Windows.Forms.Label();
            this.auto_lblSearchForSettings = new System.Windows.Forms.Label();
            this.auto_lblEstablishNetwork = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.lblPleaseWait_Network = new System.Windows.Forms.Label();
            this.lblPleaseWait_EmailTest = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.auto_imgLogOnAndTest)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.auto_imgSearchForSettings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.auto_imgEstablishNetwork)).BeginInit();
            this.SuspendLayout();
            // 
            // auto_imgLogOnAndTest
            // 
            this.auto_imgLogOnAndTest.Location = new System.Drawing.Point(42, 79);
            this.auto_imgLogOnAndTest.Name = "auto_imgLogOnAndTest";
            this.auto_imgLogOnAndTest.Size = new System.Drawing.Size(16, 16);
            this.auto_imgLogOnAndTest.TabIndex = 13;
            this.auto_imgLogOnAndTest.TabStop = false;
            this.auto_imgLogOnAndTest.Visible = false;
            // 
            // auto_imgSearchForSettings
            // 
            this.auto_imgSearchForSettings.Location = new System.Drawing.Point(42, 63);
            this.auto_imgSearchForSettings.Name = "auto_imgSearchForSettings";
            this.auto_imgSearchForSettings.Size = new System.Drawing.Size(16, 16);
            this.auto_imgSearchForSettings.TabIndex = 12;
            this.auto_imgSearchForSettings.TabStop = false;
            this.auto_imgSearchForSettings.Visible = false;
            // 
            // auto_imgEstablishNetwork
            // 
            this.auto_imgEstablishNetwork.Location = new System.Drawing.Point(42, 46);
            this.auto_imgEstablishNetwork.Name = "auto_imgEstablishNetwork";
            this.auto_imgEstablishNetwork.Size = new System.Drawing.Size(16, 16);
            this.auto_imgEstablishNetwork.TabIndex = 11;
            this.auto_imgEstablishNetwork.TabStop = false;
            // 
            // auto_lblLogOnAndTest
            // 
            this.auto_lblLogOnAndTest.AutoSize = true;
            this.auto_lblLogOnAndTest.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.auto_lblLogOnAndTest.Location = new System.Drawing.Point(64, 77);
            this.auto_lblLogOnAndTest.Name = "auto_lblLogOnAndTest";
            this.auto_lblLogOnAndTest.Size = new System.Drawing.Size(363, 17);
            this.auto_lblLogOnAndTest.TabIndex = 10;
            this.auto_lblLogOnAndTest.Text = "Logging on to server and sending a test e-mail message";
            this.auto_lblLogOnAndTest.Visible = false;
            // 
            // auto_lblSearchForSettings
            // 
            this.auto_lblSearchForSettings.AutoSize = true;
            this.auto_lblSearchForSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.auto_lblSearchForSettings.Location = new System.Drawing.Point(64, 60);
            this.auto_lblSearchForSettings.Name = "auto_lblSearchForSettings";
            this.auto_lblSearchForSettings.Size = new System.Drawing.Size(193, 17);
            this.auto_lblSearchForSettings.TabIndex = 9;
            this.auto_lblSearchForSettings.Text = "Search for {0} server settings";
            this.auto_lblSearchForSettings.Visible = false;
            // 
            // auto_lblEstablishNetwork
            // 
            this.auto_lblEstablishNetwork.AutoSize = true;
            this.auto_lblEstablishNetwork.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.auto_lblEstablishNetwork.Location = new System.Drawing.Point(64, 43);
            this.auto_lblEstablishNetwork.Name = "auto_lblEstablishNetwork";
            this.auto_lblEstablishNetwork.Size = new System.Drawing.Size(191, 17);
            this.auto_lblEstablishNetwork.TabIndex = 8;
            this.auto_lblEstablishNetwork.Text = "Establish network connection";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(3, 10);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(409, 17);
            this.label5.TabIndex = 7;
            this.label5.Text = "Testing e-mail server settings.  This might take several minutes.";
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "check");
            this.imageList.Images.SetKeyName(1, "error");
            // 
            // lblPleaseWait_Network
            // 
            this.lblPleaseWait_Network.AutoSize = true;
            this.lblPleaseWait_Network.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPleaseWait_Network.ForeColor = System.Drawing.Color.Red;
            this.lblPleaseWait_Network.Location = new System.Drawing.Point(285, 45);
            this.lblPleaseWait_Network.Name = "lblPleaseWait_Network";
            this.lblPleaseWait_Network.Size = new System.Drawing.Size(76, 13);
            this.lblPleaseWait_Network.TabIndex = 14;
            this.lblPleaseWait_Network.Text = "(Please wait...)";
            this.lblPleaseWait_Network.Visible = false;
            // 
            // lblPleaseWait_EmailTest
            // 
            this.lblPleaseWait_EmailTest.AutoSize = true;
            this.lblPleaseWait_EmailTest.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPleaseWait_EmailTest.ForeColor = System.Drawing.Color.Red;
            this.lblPleaseWait_EmailTest.Location = new System.Drawing.Point(490, 79);
            this.lblPleaseWait_EmailTest.Name = "lblPleaseWait_EmailTest";
            this.lblPleaseWait_EmailTest.Size = new System.Drawing.Size(76, 13);
            this.lblPleaseWait_EmailTest.TabIndex = 15;
            this.lblPleaseWait_EmailTest.Text = "(Please wait...)";
            this.lblPleaseWait_EmailTest.Visible = false;
            // 
            // TestControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblPleaseWait_EmailTest);
            this.Controls.Add(this.lblPleaseWait_Network);
            this.Controls.Add(this.auto_imgLogOnAndTest);
            this.Controls.Add(this.auto_imgSearchForSettings);
            this.Controls.Add(this.auto_imgEstablishNetwork);
            this.Controls.Add(this.auto_lblLogOnAndTest);
            this.Controls.Add(this.auto_lblSearchForSettings);
            this.Controls.Add(this.auto_lblEstablishNetwork);
            this.Controls.Add(this.label5);
            this.Name = "TestControl";
            this.Size = new System.Drawing.Size(569, 107);
            this.Load += new System.EventHandler(this.TestControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.auto_imgLogOnAndTest)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.auto_imgSearchForSettings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.auto_imgEstablishNetwork)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion



        /////******************************************
        #region RESET
        /////******************************************

        /// <summary>
        /// Hides all status icons so the progress panel can be re-displayed safely
        /// </summary>
        public void Reset()
        {
            // The network icon is visible by default in the designer, so it must be hidden here as
            // well as the other two.
            auto_imgEstablishNetwork.Visible = false;
            auto_imgSearchForSettings.Visible = false;
            auto_imgLogOnAndTest.Visible = false;
            // set gui to default font and hide the later prompts again
            auto_lblEstablishNetwork.Font = defaultFont;
            // The network label is never hidden because it is always the first step; only the
            // later step labels and the wait prompts are hidden.
            auto_lblLogOnAndTest.Visible = false;
            auto_lblSearchForSettings.Visible = false;
            lblPleaseWait_EmailTest.Visible = false;
            lblPleaseWait_Network.Visible = false;
        }

        #endregion



        /////******************************************
        #region List Step One: NETWORK TEST
        /////******************************************
        /// <summary>
        /// Display gui to know we're starting the network test
        /// </summary>
        public void SetupNetworkTest()
        {
            // Reset runs first so that a repeated run starts with no icons and regular fonts;
            // bolding the first label then marks it as the active step.
            Reset();
            auto_lblEstablishNetwork.Font = boldFont;
        }

        /// <summary>
        /// Displays final test results
        /// </summary>
        /// <param name="testResult"></param>
        public void SetNetworkTestResult(TestResultState testResult)
        {
            auto_imgEstablishNetwork.Visible = true;
            // hide partial progress icon
            lblPleaseWait_Network.Visible = false;

            // Only success restores the regular font; on failure the label stays bold beside the
            // error icon, so the failed step stays marked.
            if (testResult == TestResultState.Success)
            {
                auto_lblEstablishNetwork.Font = defaultFont;
                auto_imgEstablishNetwork.Image = imageList.Images["check"];
            }
            else
            {
                auto_imgEstablishNetwork.Image = imageList.Images["error"];
            }
        }

        #endregion
        /////******************************************
        #region List Step Two: GET E-mail Settings
        /////******************************************
        /// <summary>
        /// Begins email setting setup test process - 
        /// Only sets up gui, to continue messaging test class must handle messages to displayMessage
        /// </summary>
        public void SetupEmailSettingsTest(string displayMessage)
        {
            // This does not call Reset and depends on SetupNetworkTest having cleared earlier
            // state; displayMessage replaces the designer text containing "{0}" as is, with no
            // formatting applied here.
            auto_lblSearchForSettings.Font = boldFont;
            auto_lblSearchForSettings.Text = displayMessage;
            auto_lblSearchForSettings.Visible = true;
        }

        /// <summary>
        /// Displays final test results
        /// </summary>
        /// <param name="testResult"></param>
        public void SetEmailSettingsTestResult(TestResultState testResult)
        {
            auto_imgSearchForSettings.Visible = true;

            // Same pattern as step one: success shows the check and unbolds the label, and any
            // other value shows the error icon.
            if (testResult == TestResultState.Success)
            {
                auto_lblSearchForSettings.Font = defaultFont;
                auto_imgSearchForSettings.Image = imageList.Images["check"];
            }
            else
            {
                auto_imgSearchForSettings.Image = imageList.Images["error"];
            }
        }

        #endregion
        /////******************************************
        #region List Step Three: TEST EMAIL SERVER CONNECTION
        /////******************************************
        /// <summary>
        /// Setup gui to begin send/receive test.  Note that this doesn't seem
        /// like an appropriate place to put this, but due to the way the test messaging'
        /// works it makes sense... Its up to test class to handle when the step is actually
        /// setup and ready, at which time this method is called to setup gui.
        /// </summary>
        public void SetupSendReceiveEmailTest()
        {
            // The wait prompt is shown together with the bolded step label and stays up until
            // SetupSendReceiveEmailTestResult hides it.
            lblPleaseWait_EmailTest.Visible = true;

            auto_lblLogOnAndTest.Font = boldFont;
            auto_lblLogOnAndTest.Visible = true;
        }

        /// <summary>
        /// Displays final test results
        /// </summary>
        /// <param name="testResult"></param>
        public void SetupSendReceiveEmailTestResult(TestResultState testResult)
        {
            // show image; remove "please wait"
            auto_imgLogOnAndTest.Visible = true;
            lblPleaseWait_EmailTest.Visible = false;

            // Any value other than Success, which in this enum means Failed, takes the error
            // branch and leaves the label bold.
            if (testResult == TestResultState.Success)
            {
                auto_lblLogOnAndTest.Font = defaultFont;
                auto_imgLogOnAndTest.Image = imageList.Images["check"];
            }
            else
            {
                auto_imgLogOnAndTest.Image = imageList.Images["error"];
            }
        }
        #endregion



        /////******************************************
        #region MISC / ENUMS
        /////******************************************
        // result of each test step
        public enum TestResultState { Success = 0, Failed };

        // used when resetting gui for different test steps
        private Font defaultFont;
        /// <summary>
        /// boldFont is created in TestControl_Load and disposed in Dispose; defaultFont is only a
        /// reference to the label's own font and is not disposed here. Both stay null until Load
        /// has run, so the step methods rely on the control having loaded.
        /// </summary>
        private Font boldFont;

        /// <summary>
        /// Stores the default font and builds a bold version of it once the control loads.
        /// </summary>
        void TestControl_Load(object sender, EventArgs e)
        {
            // get initial font style as default - resuse instead of defining constants
            defaultFont = auto_lblEstablishNetwork.Font;

            // create a boldface version of the default font based on current settings
            boldFont = new Font(defaultFont.FontFamily, defaultFont.Size, FontStyle.Bold,
                defaultFont.Unit, defaultFont.GdiCharSet, defaultFont.GdiVerticalFont);
        }

        #endregion
    }
}
