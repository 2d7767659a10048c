/*
 * Runs a multi-page dialog for setting up an email account. The Next button's Tag holds its
 * current role (Next, Finish or Retry), and ShowNextTab branches on that role together with the
 * selected tab page, whose index is read as a WizardPageType. From the Basic page, the entered
 * address, name and password are copied onto the Auto and Manual pages. The user is then sent to
 * manual entry, to an Outlook lookup on a background worker, or to an automatic network search.
 * Finishing writes the chosen values into EmailSettings and closes the form with DialogResult.OK,
 * while Back cancels three workers and returns to the Basic page.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.torratia.common.controls.controls;
using com.torratia.emaillibrary;
using com.torratia.emaillistener;

namespace com.torratia.common.controls
{
	public partial class EmailWizard : Form
	{
		#region Properties

		/// <summary>
		/// Filled in by the Finish path on the Auto or Manual page just before the form closes with
		/// DialogResult.OK.
		/// </summary>
		public EmailSettingsEventArgs EmailSettings = new EmailSettingsEventArgs();
		/// <summary>
		/// The account that the delete button passes to DeleteEmailAccount; it stays -1 until a
		/// caller assigns it.
		/// </summary>
		public int EmailAccountID = -1;
		public bool AllowAdvancedSettings = true;

		public WizardPageType CurrentTab
		{
			// Converts the selected index to the enum by parsing its decimal string. For example,
			// index 2 becomes "2" and then the member with value 2, so the page order in the tab
			// control must match the enum values.
			get { return (WizardPageType)Enum.Parse(typeof(WizardPageType), emailSetupWizard.SelectedIndex.ToString()); }
		}
		#endregion

		#region Variables

		private ProcessEmail processEmail;
		/// <summary>
		/// Reset to 0 before each Outlook or network search that is started from the Basic page.
		/// </summary>
		private Int32 settingsSearchFailureCount;
		/// <summary>
		/// While this is true, Finish on the Manual page takes the short path that only updates
		/// days back and read status.
		/// </summary>
		private bool settingsTested = true;
		private Assembly outlookAssembly;
		/// <summary>
		/// The parameterless constructor leaves this at the enum default; Desktop changes the
		/// days-back fallback from -1 to 0.
		/// </summary>
		private ApplicationTypeEnum _eApplicationType;

		#endregion

		#region Controls

		private IContainer components;
		private TabControl emailSetupWizard;
		private TabPage tabBasicInfo;
		private Panel groupbasic_EmailAddress;
		private TextBox basic_txtEmailAddress;
		private Label label2;
		private RichTextBox richTextBox1;
		private RichTextBox richTextBox3;
		private TextBox basic_txtPasswordSecond;
		private Label label3;
		private CheckBox basic_chkGoogleApp;
		private Label label4;
		private TextBox basic_txtPasswordFirst;
		private RichTextBox richTextBox2;
		private Panel groupBasic_Outlook;
		private CheckBox basic_chkUseOutlook;
		private RichTextBox richTextBox4;
		private TextBox basic_txtName;
		private Label label1;
		private TabPage tabAutoSetupVerify;
		private RichTextBox richMessage;
		private Panel panelVerifySettings;
		private TextBox auto_txtPasswordSecond;
		private Label label10;
		private TextBox auto_txtPasswordFirst;
		private Label label11;
		private TextBox auto_txtEmailAddress;
		private Label label12;
		private Label label9;
		private TestControl testControl1;
		private TabPage tabManualEntry;
		private GroupBox groupAdvanced;
		private ProgressBar progressBar1;
		private Label label17;
		private Label label14;
		private RichTextBox richTextBox5;
		private TextBox manual_EmailNumberOfDaysBack;
		private Button button1;
		private Label label21;
		private ProgressBar progressBarTestAccount;
		private RichTextBox richManualMessage;
		private Label lblTestResult;
		private GroupBox groupUserINfo;
		private TextBox manual_txtEmailAddress;
		private Label label13;
		private TextBox manual_txtName;
		private Label label15;
		private GroupBox groupOutgoing;
		private Label label23;
		private TextBox manual_OutgoingUsername;
		private Label label24;
		private Label label25;
		private TextBox manual_OutgoingPassword;
		private CheckBox manual_OutgoingUseSSL;
		private CheckBox manual_chkOutgoingRequiresAuthentification;
		private Label label7;
		private Label label8;
		private TextBox manual_OutgoingServerPort;
		private Label label19;
		private TextBox manual_OutgoingServer;
		private GroupBox groupIncoming;
		private Label label26;
		private ComboBox manual_IncomingMailBox;
		private Label label22;
		private TextBox manual_UserName;
		private Label label6;
		private Label label20;
		private Label label5;
		private TextBox manual_Password;
		private Label label16;
		private ComboBox manual_cboAccountType;
		private TextBox manual_txtIncomingServer;
		private CheckBox manual_UseSSL;
		private TextBox manual_txtIncomingServerPort;
		private Label label18;
		private Button manual_cmdTestAccount;
		private TabPage tabOutlook;
		private ProgressBar progressBarOutlookTest;
		private RichTextBox richOutlookMessage;
		private Label lblOutlookTestResult;
		private Button cmdOutlookTestSettings;
		private Label basic_lblOutlookProfiles;
		private ComboBox cboOutlookAccounts;
		private CheckBox basic_chkManualSettings;
		private Button cmdBack;
		private Button cmdNext;
		private Button cmdCancel;
		private ImageList imageList1;
		private BackgroundWorker backgroundWorker1;
		private BackgroundWorker backgroundWorker2;
		private BackgroundWorker backgroundWorker3;
		private ErrorProvider errorProvider1;
		private Button cmdDeleteAccount;
		private BackgroundWorker backgroundWorker4;
		private Label label27;
		private ComboBox cboEmailStatus;

		#endregion

		#region Constructors

		public EmailWizard()
		{
			InitializeComponent();
		}

		public EmailWizard(ApplicationTypeEnum applicationType)
		{
			InitializeComponent();

			_eApplicationType = applicationType;
		}

		#endregion
		#region Private

		#region TabStop Function Methods

		private NextButtonStateType GetTabStopType()
		{
			// Unboxes the role stored in the Next button's Tag, so SetTabStopType must have stored
			// one first, because a null Tag cannot be unboxed to the enum.
			return (NextButtonStateType)cmdNext.Tag;
		}

		/// <summary>
		/// Stores the role in the Tag so later clicks can branch on it, and sets a matching
		/// caption; a role outside the three cases keeps the previous caption.
		/// </summary>
		private void SetTabStopType(NextButtonStateType eType, bool bEnabled, bool bVisible)
		{
			cmdNext.Tag = eType;
			cmdNext.Enabled = bEnabled;
			cmdNext.Visible = bVisible;

			switch (eType)
			{
				case NextButtonStateType.Finish:
					cmdNext.Text = "Finish";
					break;
				case NextButtonStateType.Next:
					cmdNext.Text = "Next >";
					break;
				case NextButtonStateType.Retry:
					cmdNext.Text = "Retry";
					break;
			}
		}

		private void SetCurrentTab(WizardPageType eTab)
		{
			// Selects the page whose index equals the enum value, the reverse of CurrentTab, and
			// repaints the control at once.
			emailSetupWizard.SelectedIndex = (int)eTab;
			emailSetupWizard.Refresh();
		}

		#endregion

		/// <summary>
		/// Advances the wizard one step based on the current page and the Next button's role. It
		/// returns false when the selected index is out of range, when Manual validation fails, or
		/// when the user chooses to test first; every other path returns true, including a failed
		/// Basic validation.
		/// </summary>
		private bool ShowNextTab()
		{
			label21.Text = "";

			if (emailSetupWizard.SelectedIndex >= emailSetupWizard.TabPages.Count)
			{
				return false;
			}
			switch (CurrentTab)
			{
				case WizardPageType.Basic:
					if (ValidatePage(WizardPageType.Basic))
					{
						auto_txtEmailAddress.Text = basic_txtEmailAddress.Text;
						auto_txtPasswordFirst.Text = basic_txtPasswordFirst.Text;
						auto_txtPasswordSecond.Text = basic_txtPasswordSecond.Text;

						manual_txtEmailAddress.Text = basic_txtEmailAddress.Text;
						// The address fills both the Manual address and its user name, so the
						// incoming login defaults to the full address.
						manual_UserName.Text = basic_txtEmailAddress.Text;
						manual_Password.Text = basic_txtPasswordFirst.Text;
						manual_txtName.Text = basic_txtName.Text;
						
						// Manual settings take priority over Outlook when both boxes are checked,
						// because this test comes first.
						if (basic_chkManualSettings.Checked)
						{
							SetCurrentTab(WizardPageType.Manual);
							SetTabStopType(NextButtonStateType.Finish, true, true);
						}
						else if (basic_chkUseOutlook.Checked)
						{
							settingsSearchFailureCount = 0;
							// The Outlook lookup runs on a worker, and Finish is shown but
							// disabled while it runs.
							backgroundWorker4.RunWorkerAsync();

							SetCurrentTab(WizardPageType.Outlook);
							SetTabStopType(NextButtonStateType.Finish, false, true);
						}
						else
						{
							settingsSearchFailureCount = 0;
							// The manual option is locked while the automatic search runs;
							// ShowPreviousTab enables it again.
							basic_chkManualSettings.Enabled = false;
							SetCurrentTab(WizardPageType.Auto);
							SetTabStopType(NextButtonStateType.Next, false, true);

							StartNetworkTest();
						}
					}
					break;
				case WizardPageType.Auto:
				case WizardPageType.Manual:
					// On Retry, any edits made on the Auto page are copied back to the Basic
					// fields first, so StartNetworkTest searches with the corrected values.
					if (GetTabStopType() == NextButtonStateType.Retry)
					{
						basic_txtEmailAddress.Text = auto_txtEmailAddress.Text;
						basic_txtPasswordFirst.Text = auto_txtPasswordFirst.Text;
						basic_txtPasswordSecond.Text = auto_txtPasswordSecond.Text;

						// Next stays disabled and the verify panel stays hidden while the repeated
						// search runs.
						cmdNext.Enabled = false;
						basic_chkManualSettings.Enabled = false;
						panelVerifySettings.Visible = false;

						StartNetworkTest();
					}
					else if (GetTabStopType() == NextButtonStateType.Finish)
					{
						// When untested, the whole settings object is rebuilt from the Manual
						// page. Otherwise only the days-back and read-status fields are written,
						// and every other EmailSettings field keeps its earlier value.
						if (!settingsTested)
						{
							if (!ValidatePage(WizardPageType.Manual))
							{
								return false;
							}
							else
							{								
								// Answering Yes leaves the wizard open on the Manual page with a
								// prompt; answering No goes on to save the untested values.
								if (System.Windows.Forms.MessageBox.Show("Did you want to test your settings?", "Not Tested", MessageBoxButtons.YesNo) == DialogResult.Yes)
								{
									richManualMessage.Text = "Please test your settings";
									richManualMessage.Visible = true;
									return false;
								}
								Int32 iDays = -1;

								if (_eApplicationType == ApplicationTypeEnum.Desktop)
								{
									iDays = 0;
								}

								// Days back come from the text box; if the text does not parse,
								// the value is -1, or 0 for Desktop. For example, "7" gives 7,
								// while "" gives -1 for other application types.
								if (!Int32.TryParse(manual_EmailNumberOfDaysBack.Text, out iDays))
								{
									iDays = -1;
									if (_eApplicationType == ApplicationTypeEnum.Desktop)
									{
										iDays = 0;
									}
								}

								EmailSettings.EmailRetrievalNumberOfDaysBack = iDays;
								// This needs an item selected in manual_cboAccountType. With SelectedIndex
								// at -1, the indexer throws.
								var sTypeManual = ((ComboBoxItem)manual_cboAccountType.Items[manual_cboAccountType.SelectedIndex]).ItemValue.ToString();
								EmailSettings.EmailServerType = new ServerType(sTypeManual, sTypeManual);
								EmailSettings.Name = manual_txtName.Text;
								EmailSettings.EmailAddress = manual_txtEmailAddress.Text;
								EmailSettings.OutgoingPassword = manual_OutgoingPassword.Text;
								EmailSettings.OutgoingRequiresAuthentification = manual_chkOutgoingRequiresAuthentification.Checked;
								EmailSettings.OutgoingUserID = manual_OutgoingUsername.Text;
								EmailSettings.OutgoingUseSSL = manual_OutgoingUseSSL.Checked;
								EmailSettings.Password = manual_Password.Text;
								EmailSettings.ServerIncomingAddress = manual_txtIncomingServer.Text;
								// A port that fails to parse leaves 0 in the field, because
								// TryParse writes 0 on failure; for example, "995x" gives 0.
								Int32.TryParse(manual_txtIncomingServerPort.Text, out EmailSettings.ServerIncomingPort);
								EmailSettings.ServerOutgoingAddress = manual_OutgoingServer.Text;
								Int32.TryParse(manual_OutgoingServerPort.Text, out EmailSettings.ServerOutgoingPort);
								EmailSettings.UserID = manual_UserName.Text;
								EmailSettings.UseSSL = manual_UseSSL.Checked;
								// The selected status item's value must be an enum name or number;
								// an empty selection or an unknown value makes this throw.
								EmailSettings.EmailReadStatus = (EmailExtensionBase.EmailReadStatusType)Enum.Parse(typeof(EmailExtensionBase.EmailReadStatusType), 
									((ComboBoxItem)cboEmailStatus.Items[cboEmailStatus.SelectedIndex]).ItemValue.ToString());

								// Setting DialogResult before Close lets the code that called
								// ShowDialog see OK.
								DialogResult = DialogResult.OK;
								Close();
							}
						}
						else
						{							
							Int32 iDays = -1;
							if (_eApplicationType == ApplicationTypeEnum.Desktop)
							{
								iDays = 0;
							}
							// Uses the same fallback as the untested path: -1, or 0 for Desktop,
							// when the text does not parse.
							if (!Int32.TryParse(manual_EmailNumberOfDaysBack.Text, out iDays))
							{
								iDays = -1;
								if (_eApplicationType == ApplicationTypeEnum.Desktop)
								{
									iDays = 0;
								}
							}
							EmailSettings.EmailRetrievalNumberOfDaysBack = iDays;
							EmailSettings.EmailReadStatus = (EmailExtensionBase.EmailReadStatusType)Enum.Parse(typeof(EmailExtensionBase.EmailReadStatusType),
								((ComboBoxItem)cboEmailStatus.Items[cboEmailStatus.SelectedIndex]).ItemValue.ToString());

							DialogResult = DialogResult.OK;
							Close();
						}
					}
					else
					{
						// With the Next role, the wizard moves to the Manual page and enables
						// Finish so the settings can be edited before saving.
						SetCurrentTab(WizardPageType.Manual);
						SetTabStopType(NextButtonStateType.Finish, true, true);
					}
					break;
				case WizardPageType.Outlook:
					// The Outlook page closes with OK without writing anything into EmailSettings
					// here.
					DialogResult = DialogResult.OK;
					Close();
					break;
			}

			return true;
		}

		/// <summary>
		/// Returns false on the Basic page. From any later page it resets the cursor, clears the
		/// manual-settings choice, restores an enabled Next button and goes back to Basic.
		/// </summary>
		private bool ShowPreviousTab()
		{
			if (emailSetupWizard.SelectedIndex == (int) WizardPageType.Basic)
			{
				return false;
			}
			else
			{
				// The manual option stays disabled when Outlook is chosen.
				if (!basic_chkUseOutlook.Checked)
				{
					basic_chkManualSettings.Enabled = true;
				}
				Cursor = Cursors.Default;
				switch (CurrentTab)
				{
					case WizardPageType.Auto:
					case WizardPageType.Manual:
					case WizardPageType.Outlook:
						basic_chkManualSettings.Checked = false;
						SetTabStopType(NextButtonStateType.Next, true, true);
						SetCurrentTab(WizardPageType.Basic);
						break;
				}
			}
			return true;
		}
		#endregion

		#region Events

		private void cmdBack_Click(object sender, EventArgs e)
		{
			// CancelAsync only requests a stop and throws if a worker does not support
			// cancellation; the page switch below happens without waiting for the workers to end.
			backgroundWorker2.CancelAsync();
			backgroundWorker1.CancelAsync();
			backgroundWorker3.CancelAsync();

			panelVerifySettings.Visible = false;

			ShowPreviousTab();
		}

		private void cmdDeleteAccount_Click(object sender, EventArgs e)
		{
			// Deletion uses EmailAccountID as the caller set it, or -1 if it was never set, and
			// the wizard stays open afterwards.
			processEmail.DeleteEmailAccount(EmailAccountID);
		}

		#endregion
	}
}
