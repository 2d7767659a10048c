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

		public EmailSettingsEventArgs EmailSettings = new EmailSettingsEventArgs();
		public int EmailAccountID = -1;
		public bool AllowAdvancedSettings = true;

		public WizardPageType CurrentTab
		{
			// The enum values must match the tab order, because the selected index is turned
			// straight into a WizardPageType. SetCurrentTab relies on the same mapping in reverse.
			// With no tab selected the index is -1, and Enum.Parse returns an undefined value
			// rather than throwing.
			get { return (WizardPageType)Enum.Parse(typeof(WizardPageType), tcWizard.SelectedIndex.ToString()); }
		}
		#endregion

		#region Variables

		private ProcessEmail _oEmail;
		private Int32 _iLoop;
		private bool _bCanceling = true;
		private Assembly _oCurrentAssembly;
		private ApplicationTypeEnum _eApplicationType;

		#endregion

		#region Controls

		private IContainer components;
		private TabControl tcWizard;
		private TabPage tpBasic;
		private TabPage tpAuto;
		private TextBox txtServer;
		private Label lblServer;
		private TextBox txtPassword;
		private Label lblPassword;
		private TextBox txtDisplayName;
		private CheckBox chkAdvancedSettings;
		private Label lblDisplayName;
		private Panel pnlSearching;
		private TextBox txtAutoServer;
		private Label lblAutoServer;
		private TextBox txtAutoPassword;
		private Label lblAutoPassword;
		private TextBox txtAutoUserID;
		private Label lblAutoUserID;
		private Label lblAutoInfo;
		private TabPage tpManual;
		private TextBox txtName;
		private Label lblName;
		private TextBox txtIncomingPassword;
		private Label lblIncomingPassword;
		private TextBox txtIncomingUserID;
		private Label lblIncomingUserID;
		private TextBox txtOutGoingServer;
		private Label lblOutGoingServer;
		private TextBox txtIncomingServer;
		private Label lblIncomingServer;
		private Label lblServerInformation;
		private TextBox txtManualEmailAddress;
		private Label lblManualEmailAddress;
		private Button btnTest;
		private ComboBox cboTypeManual;
		private Button btnBack;
		private Button btnNext;
		private Button btnCancel;
		private ImageList imageList1;
		private BackgroundWorker backgroundWorker1;
		private BackgroundWorker backgroundWorker2;
		private BackgroundWorker backgroundWorker3;
		private ErrorProvider errorProvider1;
		private TextBox txtOutGoingServerPort;
		private Label lblOutGoingServerPort;
		private TextBox txtIncomingServerPort;
		private Label lblIncomingServerPort;
		private TestControl testControl1;
		private RichTextBox rtbManualInfo;
		private Label lblManualInfo;
		private CheckBox chkIncomingSSL;
		private Label lblTypeManual;
		private GroupBox grpIncoming;
		private GroupBox grpOutgoing;
		private CheckBox chkRequireAuthentication;
		private GroupBox grpUserInformation;
		private Label lblError;
		private RichTextBox txtMessages;
		private Button btnRetry;
		private ProgressBar pbSearching;
		private GroupBox grpIncomingOptions;
		private Label lblIncomingEmailDaysBack;
		private TextBox txtIncomingEmailDaysBack;
		private Label lblDaysBackInfo;
		private CheckBox chkIncomingOption;
		private RichTextBox rtbIncomingInfo;
		private RichTextBox rtbOutgoingInfo;
		private RichTextBox rtbUserInfo;
		private CheckBox chkAutoConfigUsingOutlook;
		private Panel pnlBasic;
		private TabPage tpOutlook;
		private ProgressBar pbOutlook;
		private RichTextBox rtbOutlook;
		private Label lblOutlook;
		private Button btnOutlookRetry;
		private Label lblOutlookAccounts;
		private ComboBox cboOutlookAccounts;
		private Panel pnlEmailAddress;
		private TextBox txtEmailAddress;
		private Label lblEmailAddress;
		private RichTextBox rtbSearching;
		private ProgressBar pbAuto;
		private RichTextBox rtbAuto;
		private Button btnAutoRetry;
		private Label lblAutoStatus;
		private Label lblOutgoingUserName;
		private TextBox txtOutgoingUserName;
		private Label lblOutGoingPassword;
		private Label lblOutgoingHeader;
		private TextBox txtOutGoingPassword;
		private CheckBox chkSSLOutgoing;
		private BackgroundWorker backgroundWorker4;
		private Label lblEmailReadStatus;
		private ComboBox cboTypeAuto;
		private ComboBox cboEmailReadStatus;
		private Label lblTypeAuto;

		#endregion

		#region Constructors

		public EmailWizard()
		{
			InitializeComponent();

			AddHandlers();
		}

		/// <summary>
		/// The parameterless constructor leaves _eApplicationType at the enum's zero value.
		/// </summary>
		public EmailWizard(ApplicationTypeEnum applicationType)
		{
			InitializeComponent();

			AddHandlers();

			_eApplicationType = applicationType;
		}

		#endregion
		#region Private

		#region TabStop Function Methods

		private NextButtonStateType GetTabStopType()
		{
			// Before SetTabStopType has run at least once, the Tag may not hold a
			// NextButtonStateType, and this cast throws.
			return (NextButtonStateType)btnNext.Tag;
		}

		private void SetTabStopType(NextButtonStateType eType, bool bEnabled, bool bVisible)
		{
			// The Next button's Tag stores the wizard's state. ShowNextTab reads it back to choose
			// between Retry, Finish and moving to the Manual page.
			btnNext.Tag = eType;
			btnNext.Enabled = bEnabled;
			btnNext.Visible = bVisible;

			switch (eType)
			{
				case NextButtonStateType.Finish:
					btnNext.Text = "Finish";
					break;
				case NextButtonStateType.Next:
					btnNext.Text = "Next >";
					break;
				case NextButtonStateType.Retry:
					btnNext.Text = "Retry";
					break;
			}
		}

		private void SetCurrentTab(WizardPageType eTab)
		{
			// This cast assumes the index of each tab page equals its WizardPageType value.
			tcWizard.SelectedIndex = (int)eTab;
			tcWizard.Refresh();
		}

		#endregion

		private bool ShowNextTab()
		{
			lblError.Text = "";

			// Past the last page there is nothing to advance to.
			if (tcWizard.SelectedIndex >= tcWizard.TabPages.Count)
			{
				return false;
			}
			switch (CurrentTab)
			{
				case WizardPageType.Basic:
					if (ValidateTab(WizardPageType.Basic))
					{
						// The Basic entries are copied into both the Auto and the Manual pages
						// before branching, so whichever page is shown starts prefilled.
						txtAutoUserID.Text = txtEmailAddress.Text;
						txtAutoPassword.Text = txtPassword.Text;
						txtAutoServer.Text = txtServer.Text;

						txtManualEmailAddress.Text = txtEmailAddress.Text;
						txtIncomingUserID.Text = txtEmailAddress.Text;
						txtIncomingPassword.Text = txtPassword.Text;
						txtName.Text = txtDisplayName.Text;
						
						if (chkAdvancedSettings.Checked)
						{
							SetCurrentTab(WizardPageType.Manual);
							SetTabStopType(NextButtonStateType.Finish, true, true);
						}
						else if (chkAutoConfigUsingOutlook.Checked)
						{
							// The loop counter is reset so that each new search starts from its
							// first attempt.
							_iLoop = 0;
							backgroundWorker4.RunWorkerAsync();

							SetCurrentTab(WizardPageType.Outlook);
							// Finish stays disabled until the Outlook worker has finished its
							// work.
							SetTabStopType(NextButtonStateType.Finish, false, true);
						}
						else
						{
							_iLoop = 0;
							// Advanced settings are locked while discovery runs. ShowPreviousTab
							// unlocks them again.
							chkAdvancedSettings.Enabled = false;
							SetCurrentTab(WizardPageType.Auto);
							SetTabStopType(NextButtonStateType.Next, false, true);

							DiscoverSettings();
						}
					}
					break;
				case WizardPageType.Auto:
				case WizardPageType.Manual:
					// On Retry, any edits made on the Auto page are copied back to the Basic
					// fields first, so DiscoverSettings searches with the corrected values.
					if (GetTabStopType() == NextButtonStateType.Retry)
					{
						txtEmailAddress.Text = txtAutoUserID.Text;
						txtPassword.Text = txtAutoPassword.Text;
						txtServer.Text = txtAutoServer.Text;

						btnNext.Enabled = false;
						chkAdvancedSettings.Enabled = false;
						pnlSearching.Visible = false;

						DiscoverSettings();
					}
					else if (GetTabStopType() == NextButtonStateType.Finish)
					{
						// When not canceling, the whole settings object is rebuilt from the Manual
						// page. Otherwise only the days-back and read-status fields are written,
						// and every other EmailSettings field keeps its earlier value.
						if (!_bCanceling)
						{
							if (!ValidateTab(WizardPageType.Manual))
							{
								return false;
							}
							else
							{								
								// Answering Yes leaves the dialog open on the same page and
								// returns false. No settings are written.
								if (System.Windows.Forms.MessageBox.Show("Did you want to test your settings?", "Not Tested", MessageBoxButtons.YesNo) == DialogResult.Yes)
								{
									txtMessages.Text = "Please test your settings";
									txtMessages.Visible = true;
									return false;
								}
								Int32 iDays = -1;

								if (_eApplicationType == ApplicationTypeEnum.Desktop)
								{
									iDays = 0;
								}

								// On failure TryParse sets iDays to 0, which overwrites the value
								// chosen above, so the fallback is repeated here. For example, "7"
								// gives 7. "abc" gives -1, or 0 for Desktop.
								if (!Int32.TryParse(txtIncomingEmailDaysBack.Text, out iDays))
								{
									iDays = -1;
									if (_eApplicationType == ApplicationTypeEnum.Desktop)
									{
										iDays = 0;
									}
								}

								EmailSettings.EmailRetrievalNumberOfDaysBack = iDays;
								// This needs an item selected in cboTypeManual. With SelectedIndex
								// at -1, the indexer throws.
								var sTypeManual = ((ComboBoxItem)cboTypeManual.Items[cboTypeManual.SelectedIndex]).ItemValue.ToString();
								EmailSettings.EmailServerType = new ServerType(sTypeManual, sTypeManual);
								EmailSettings.Name = txtName.Text;
								EmailSettings.EmailAddress = txtManualEmailAddress.Text;
								EmailSettings.OutgoingPassword = txtOutGoingPassword.Text;
								EmailSettings.OutgoingRequiresAuthentification = chkRequireAuthentication.Checked;
								EmailSettings.OutgoingUserID = txtOutgoingUserName.Text;
								EmailSettings.OutgoingUseSSL = chkSSLOutgoing.Checked;
								EmailSettings.Password = txtIncomingPassword.Text;
								EmailSettings.ServerIncomingAddress = txtIncomingServer.Text;
								// If the port text is empty or not numeric, TryParse stores 0 in
								// the port field.
								Int32.TryParse(txtIncomingServerPort.Text, out EmailSettings.ServerIncomingPort);
								EmailSettings.ServerOutgoingAddress = txtOutGoingServer.Text;
								Int32.TryParse(txtOutGoingServerPort.Text, out EmailSettings.ServerOutgoingPort);
								EmailSettings.UserID = txtIncomingUserID.Text;
								EmailSettings.UseSSL = chkIncomingSSL.Checked;
								// The ItemValue of the selected item must be the name or number of
								// an EmailReadStatusType member, or Enum.Parse throws.
								EmailSettings.EmailReadStatus = (EmailExtensionBase.EmailReadStatusType)Enum.Parse(typeof(EmailExtensionBase.EmailReadStatusType), 
									((ComboBoxItem)cboEmailReadStatus.Items[cboEmailReadStatus.SelectedIndex]).ItemValue.ToString());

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
							if (!Int32.TryParse(txtIncomingEmailDaysBack.Text, out iDays))
							{
								iDays = -1;
								if (_eApplicationType == ApplicationTypeEnum.Desktop)
								{
									iDays = 0;
								}
							}
							EmailSettings.EmailRetrievalNumberOfDaysBack = iDays;
							EmailSettings.EmailReadStatus = (EmailExtensionBase.EmailReadStatusType)Enum.Parse(typeof(EmailExtensionBase.EmailReadStatusType),
								((ComboBoxItem)cboEmailReadStatus.Items[cboEmailReadStatus.SelectedIndex]).ItemValue.ToString());

							DialogResult = DialogResult.OK;
							Close();
						}
					}
					else
					{
						SetCurrentTab(WizardPageType.Manual);
						SetTabStopType(NextButtonStateType.Finish, true, true);
					}
					break;
				// The Outlook page closes with OK without building EmailSettings here.
				case WizardPageType.Outlook:
					DialogResult = DialogResult.OK;
					Close();
					break;
			}

			return true;
		}

		private bool ShowPreviousTab()
		{
			// This returns false on the first page, where there is no previous tab.
			if (tcWizard.SelectedIndex == (int) WizardPageType.Basic)
			{
				return false;
			}
			else
			{
				// The advanced option stays disabled if Outlook import was chosen.
				if (!chkAutoConfigUsingOutlook.Checked)
				{
					chkAdvancedSettings.Enabled = true;
				}
				Cursor = Cursors.Default;
				switch (CurrentTab)
				{
					case WizardPageType.Auto:
					case WizardPageType.Manual:
					case WizardPageType.Outlook:
						// Going back always clears Advanced, so the next Next press starts from
						// the automatic or Outlook choice again.
						chkAdvancedSettings.Checked = false;
						SetTabStopType(NextButtonStateType.Next, true, true);
						SetCurrentTab(WizardPageType.Basic);
						break;
				}
			}
			return true;
		}
		#endregion

		#region Events

		private void btnRetry_Click(object sender, EventArgs e)
		{
			// CancelAsync only requests cancellation. Each worker must check CancellationPending
			// itself, so a worker may still be running when the previous tab is shown.
			backgroundWorker2.CancelAsync();
			backgroundWorker1.CancelAsync();
			backgroundWorker3.CancelAsync();

			pnlSearching.Visible = false;

			ShowPreviousTab();
		}

		#endregion
	}
}
