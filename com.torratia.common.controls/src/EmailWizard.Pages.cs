/*
 * Checks the fields of each wizard page and runs account setup as a chain of three background
 * workers. The network test's completion handler starts the settings search, and the search's
 * completion handler starts the send and receive test. EmailWizard_Load creates processEmail,
 * which both the network test and the settings search call, so it must run before either of those
 * workers starts. The workers share testControl1 for progress display, and the settings search
 * counts its failures in settingsSearchFailureCount to choose between offering a retry and
 * switching to manual setup. When an account already exists, the load step fills the form from
 * EmailSettings and moves past the first page.
 */
namespace com.torratia.common.controls
{
   using System;
   using System.ComponentModel;
   using System.Drawing;
   using System.Windows.Forms;
   using System.Xml.XPath;

   using com.torratia.emaillistener;
   using com.torratia.emaillibrary;

   public partial class EmailWizard : Form
   {
      /// <summary>
      /// Keeps checking after the first failure, so every bad field gets its own error mark in one
      /// pass, and returns false if any check failed. Page types without a case return true.
      /// </summary>
      private bool ValidatePage(WizardPageType pageType)
      {
         // Clears earlier marks first; otherwise a field the user has since fixed would still show
         // its old error.
         errorProvider1.Clear();
         bool isValid = true;
         switch (pageType)
         {
            case WizardPageType.Basic:
               {
                  if (basic_txtName.Text.Length == 0)
                  {
                     errorProvider1.SetError(
                         basic_txtName,
                         "Please enter a name for this account");
                     isValid = false;
                  }

                  // With the Outlook box checked, only the account name is required on this page;
                  // the address and both password boxes are skipped.
                  if (basic_chkUseOutlook.Checked == false)
                  {
                     if (ProcessEmail.IsValidEmailAddress(basic_txtEmailAddress.Text) == false)
                     {
                        errorProvider1.SetError(
                            basic_txtEmailAddress,
                            "Please enter a valid email address");
                        isValid = false;
                     }

                     // The mismatch check runs only when the first box has text, so an empty first
                     // box with a filled second box reports just the missing password.
                     if (basic_txtPasswordFirst.Text.Length == 0)
                     {
                        errorProvider1.SetError(
                            basic_txtPasswordFirst,
                            "Please enter your email password");
                        isValid = false;
                     }
                     else
                     {
                        if (basic_txtPasswordFirst.Text != basic_txtPasswordSecond.Text)
                        {
                           errorProvider1.SetError(
                               basic_txtPasswordFirst,
                               "Passwords do not match");

                           errorProvider1.SetError(
                               basic_txtPasswordSecond,
                               "Passwords do not match");
                           isValid = false;
                        }
                     }
                  }
               }
               break;
            // Unlike the Basic page, this page has no name field to check.
            case WizardPageType.Auto:
               {
                  if (ProcessEmail.IsValidEmailAddress(auto_txtEmailAddress.Text) == false)
                  {
                     errorProvider1.SetError(
                         auto_txtEmailAddress,
                         "Please enter a valid email address");
                     isValid = false;
                  }

                  if (auto_txtPasswordFirst.Text.Length == 0)
                  {
                     errorProvider1.SetError(
                         auto_txtPasswordFirst,
                         "Please enter your email password");
                     isValid = false;
                  }
                  else
                  {
                     if (auto_txtPasswordFirst.Text != auto_txtPasswordSecond.Text)
                     {
                        errorProvider1.SetError(
                            auto_txtPasswordFirst,
                            "Passwords do not match");

                        errorProvider1.SetError(
                            auto_txtPasswordSecond,
                            "Passwords do not match");
                        isValid = false;
                     }
                  }
               }
               break;
            case WizardPageType.Manual:
               {
                  // Every check here tests only for empty text, so a port such as "abc" passes
                  // this step.
                  if (manual_txtName.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider1.SetError(manual_txtName, "Please enter the account name");
                  }

                  if (ProcessEmail.IsValidEmailAddress(manual_txtEmailAddress.Text) == false)
                  {
                     isValid = false;
                     errorProvider1.SetError(manual_txtEmailAddress, "Please enter a valid email address");
                  }

                  if (manual_UserName.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider1.SetError(manual_UserName, "Please enter the email user name");
                  }

                  if (manual_Password.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider1.SetError(manual_Password, "Please enter the email password");
                  }

                  if (manual_txtIncomingServer.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider1.SetError(manual_txtIncomingServer, "Please enter the incoming email server address");
                  }

                  if (manual_txtIncomingServerPort.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider1.SetError(manual_txtIncomingServerPort, "Please enter the incoming email server port");
                  }

                  if (manual_OutgoingServer.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider1.SetError(manual_OutgoingServer, "Please enter the outgoing email server address");
                  }

                  if (manual_OutgoingServerPort.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider1.SetError(manual_OutgoingServerPort, "Please enter the outgoing email server port");
                  }

                  // Outgoing credentials are required only when the server needs authentication;
                  // otherwise those boxes may stay empty.
                  if (manual_chkOutgoingRequiresAuthentification.Checked == true)
                  {
                     if (manual_OutgoingUsername.Text.Length == 0)
                     {
                        isValid = false;
                        errorProvider1.SetError(manual_OutgoingUsername, "Please enter the outgoing email server user name");
                     }

                     if (manual_OutgoingPassword.Text.Length == 0)
                     {
                        isValid = false;
                        errorProvider1.SetError(manual_OutgoingPassword, "Please enter the outgoing email server password");
                     }
                  }
               }
               break;
            default:
               break;
         }
         return isValid;
      }

      private void NextButton_Click(object sender, EventArgs e)
      {
         if (ShowNextTab())
         {
            WizardPageType currentPage = CurrentTab;
         }
      }

      private void CancelButton_Click(object sender, EventArgs e)
      {
         // CancelAsync only sets each worker's cancellation request and returns at once. The
         // cursor is reset because a running test may have set the wait cursor.
         DialogResult answer = MessageBox.Show("Are you sure you want to cancel?", "Email Account Setup", MessageBoxButtons.YesNo);
         if (answer == DialogResult.Yes)
         {
            backgroundWorker2.CancelAsync();
            backgroundWorker1.CancelAsync();
            backgroundWorker3.CancelAsync();
            DialogResult = DialogResult.Cancel;
            this.Cursor = Cursors.Default;
            this.Close();
         }
      }

      private void WizardTabControl_SelectedIndexChanged(object sender, EventArgs e)
      {
         // Hides Next on the last tab and Back on the first. With four tabs, index 3 hides Next
         // and index 0 hides Back; every index in between shows both.
         if (emailSetupWizard.SelectedIndex == emailSetupWizard.TabPages.Count - 1)
         {
            cmdNext.Visible = false;
         }
         else
         {
            cmdNext.Visible = true;
         }

         if (emailSetupWizard.SelectedIndex == 0)
         {
            cmdBack.Visible = false;
         }
         else
         {
            cmdBack.Visible = true;
         }
      }

      private void EmailWizard_Load(object sender, EventArgs e)
      {
         // Moves the tab control up by the header height and makes it taller by the same amount.
         // The Region then clips it to the page area, so the tab headers are hidden and pages
         // change only through code. With a header height of 20 and Top of 50, Top becomes 30 and
         // Height grows by 20.
         emailSetupWizard.Top = emailSetupWizard.Top - emailSetupWizard.ItemSize.Height;
         emailSetupWizard.Height = emailSetupWizard.Height + emailSetupWizard.ItemSize.Height;
         emailSetupWizard.Region = new Region(new RectangleF(tabBasicInfo.Left, tabBasicInfo.Top, tabBasicInfo.Width, tabBasicInfo.Height + emailSetupWizard.ItemSize.Height));

         manual_IncomingMailBox.SelectedIndex = 0;

         // Account type to preselect when the supported list contains it, matched on ServerID
         // without regard to case.
         string emailProvider = "IMAP";

         bool searchSupported = false;
         // Every supported type goes into the account type list. An "OUTLOOK" entry also shows the
         // Outlook box and stores its assembly, and if that entry appears twice, the later one
         // wins.
         foreach (ServerType st in EmailServerTypes.SupportedServerTypes)
         {
            if (String.Compare(st.ServerID, emailProvider, true) == 0)
            {
               searchSupported = true;
            }
            if (String.Compare(st.ServerID, "OUTLOOK", true) == 0)
            {
               basic_chkUseOutlook.Visible = true;
               outlookAssembly = EmailServerAssemblyTypes.GetAssembly(st);
            }

            manual_cboAccountType.Items.Add(new ComboBoxItem(st.ServerDescription, st.ServerID));
         }

         // Selects IMAP when it was found and the first entry otherwise; with an empty list
         // nothing is selected.
         if (manual_cboAccountType.Items.Count > 0)
         {
            if (searchSupported)
            {
               ControlHelper.SelectComboBoxItem(manual_cboAccountType, emailProvider);
            }
            else
            {
               manual_cboAccountType.SelectedIndex = 0;
            }
         }

         // Each read status item shows the enum name and holds its numeric value as a string, so
         // later selection matches by value text such as "0".
         foreach (string enumName in Enum.GetNames(typeof(EmailExtensionBase.EmailReadStatusType)))
         {
            int enumValue = EmailExtensionBase.GetEnumValue(typeof(EmailExtensionBase.EmailReadStatusType), enumName);
            cboEmailStatus.Items.Add(new ComboBoxItem(enumName, enumValue.ToString()));
         }

         processEmail = new ProcessEmail();
         groupAdvanced.Visible = AllowAdvancedSettings;
         // A non-empty stored address means an existing account is being edited. Its values fill
         // both the Basic and Manual pages, and manual settings are checked.
         if (EmailSettings.EmailAddress.Length > 0)
         {
            cmdDeleteAccount.Visible = true;
            basic_txtName.Text = EmailSettings.Name;
            basic_txtEmailAddress.Text = EmailSettings.EmailAddress;
            basic_txtPasswordFirst.Text = EmailSettings.Password;
            basic_txtPasswordSecond.Text = EmailSettings.Password;
            basic_chkManualSettings.Checked = true;
            manual_txtEmailAddress.Text = EmailSettings.EmailAddress;
            manual_txtName.Text = EmailSettings.Name;
            manual_UserName.Text = EmailSettings.UserID;
            manual_Password.Text = EmailSettings.Password;
            manual_txtIncomingServer.Text = EmailSettings.ServerIncomingAddress;
            manual_txtIncomingServerPort.Text = EmailSettings.ServerIncomingPort.ToString();
            manual_UseSSL.Checked = EmailSettings.UseSSL;
            manual_OutgoingServer.Text = EmailSettings.ServerOutgoingAddress;
            manual_OutgoingServerPort.Text = EmailSettings.ServerOutgoingPort.ToString();
            manual_chkOutgoingRequiresAuthentification.Checked = EmailSettings.OutgoingRequiresAuthentification;
            manual_OutgoingUsername.Text = EmailSettings.OutgoingUserID;
            manual_OutgoingPassword.Text = EmailSettings.OutgoingPassword;
            manual_OutgoingUseSSL.Checked = EmailSettings.OutgoingUseSSL;
            // -1 is shown as an empty box. Any other value round-trips through ToString and
            // TryParse unchanged, so 30 is shown as "30".
            if (EmailSettings.EmailRetrievalNumberOfDaysBack == -1)
            {
               manual_EmailNumberOfDaysBack.Text = "";
            }
            else
            {
               int numOfDaysBack = 0;
               int.TryParse(EmailSettings.EmailRetrievalNumberOfDaysBack.ToString(), out numOfDaysBack);
               manual_EmailNumberOfDaysBack.Text = numOfDaysBack.ToString();
            }

            // Picks the account type whose value equals the stored ServerID, ignoring case. If
            // none matches, the selection made above stays.
            foreach (ComboBoxItem item in manual_cboAccountType.Items)
            {
               if (String.Compare(item.ItemValue.ToString(), EmailSettings.EmailServerType.ServerID, true) == 0)
               {
                  manual_cboAccountType.SelectedItem = item;
                  break;
               }
            }

            // Jumps past the first page straight to the next page for existing accounts.
            // settingsTested is set only after this move, so logic that checks it sees the state
            // before the move.
            SetCurrentTab(WizardPageType.Basic);
            ShowNextTab();
            settingsTested = true;

            // Converts the stored status to its numeric value so it can be matched against the
            // item values added above.
            int status = EmailExtensionBase.GetEnumValue(typeof(EmailExtensionBase.EmailReadStatusType), EmailSettings.EmailReadStatus.ToString());
            ControlHelper.SelectComboBoxItem(cboEmailStatus, status.ToString());
         }
         else
         {
            cmdDeleteAccount.Visible = false;
            // A new account starts on the status item whose value is "0".
            ControlHelper.SelectComboBoxItem(cboEmailStatus, "0");
         }
      }

      /// <summary>
      /// Clears any earlier message and resets the test display before starting the first step of
      /// the chain.
      /// </summary>
      private void StartNetworkTest()
      {
         richMessage.Text = "";
         richMessage.Visible = false;

         testControl1.SetupNetworkTest();
         this.Cursor = Cursors.WaitCursor;
         // RunWorkerAsync throws InvalidOperationException while the worker is busy, so this waits
         // for a previous run to finish. DoEvents keeps the window responsive during the wait.
         while (backgroundWorker1.IsBusy)
         {
            Application.DoEvents();
         }
         backgroundWorker1.RunWorkerAsync();
      }

      private void StartEmailSettingsSearch()
      {
         // The progress text is the resource format string with the typed email address inserted.
         testControl1.SetupEmailSettingsTest(String.Format(com.torratia.common.controls.Properties.Resources.GetEmailSettingsSearchFormat(), basic_txtEmailAddress.Text));

         this.Cursor = Cursors.WaitCursor;
         // Same busy wait as the network test, for the settings search worker.
         while (backgroundWorker2.IsBusy)
         {
            Application.DoEvents();
         }
         backgroundWorker2.RunWorkerAsync();
      }

      private void StartSendReceiveTest(EmailSettingsEventArgs settings)
      {
         this.Cursor = Cursors.WaitCursor;
         testControl1.SetupSendReceiveEmailTest();
         // Same busy wait, for the send and receive worker.
         while (backgroundWorker3.IsBusy)
         {
            Application.DoEvents();
         }
         // Passes the found settings as the worker argument.
         backgroundWorker3.RunWorkerAsync(settings);
      }

      /// <summary>
      /// Any exception is turned into Passed = false, so the completion handler always receives a
      /// result object.
      /// </summary>
      private void NetworkTestWorker_DoWork(object sender, DoWorkEventArgs e)
      {
         TestNetworkEventArgs result = new TestNetworkEventArgs();
         try
         {
            processEmail.TestNetworkAsync(result);
            e.Result = result;
         }
         catch (Exception)
         {
            result.Passed = false;
            e.Result = result;
         }
      }

      /// <summary>
      /// A pass starts the settings search. A failure shows the network message, lets the user
      /// choose manual settings and turns Next into Retry.
      /// </summary>
      private void NetworkTestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         TestNetworkEventArgs result = (TestNetworkEventArgs)e.Result;
         this.Cursor = Cursors.Default;
         if (result.Passed)
         {
            testControl1.SetNetworkTestResult(com.torratia.common.controls.controls.TestControl.TestResultState.Success);
            StartEmailSettingsSearch();
         }
         else
         {
            richMessage.Visible = true;
            richMessage.Text = com.torratia.common.controls.Properties.Resources.GetNetworkTestFailedMessage();
            basic_chkManualSettings.Enabled = true;
            testControl1.SetNetworkTestResult(com.torratia.common.controls.controls.TestControl.TestResultState.Failed);
            SetTabStopType(NextButtonStateType.Retry, true, true);
         }
      }

      /// <summary>
      /// Both the success path and the catch path store the result object. When an exception
      /// occurs, it holds only what was filled in before the exception.
      /// </summary>
      private void EmailSettingsWorker_DoWork(object sender, DoWorkEventArgs e)
      {
         EmailSettingsEventArgs result = new EmailSettingsEventArgs();

         try
         {
            // This runs on the worker thread, so the boxes are read through Invoke on the UI
            // thread.
            this.Invoke(new MethodInvoker(delegate
            {
               result.Name = basic_txtName.Text;
               if (basic_chkGoogleApp.Checked)
               {
                  var address = new System.Net.Mail.MailAddress(basic_txtEmailAddress.Text);
                  result.EmailAddress = String.Format("{0}@{1}", address.User, "gmail.com");
               }
               else
               {
                  result.EmailAddress = basic_txtEmailAddress.Text;
               }

               result.Password = basic_txtPasswordFirst.Text;
               result.OutgoingPassword = manual_OutgoingPassword.Text;
            }));
            // The search runs on this worker thread with the values gathered above.
            processEmail.SearchEmailSettingsAsync(result);
            e.Result = result;
         }
         catch (Exception)
         {
            e.Result = result;
         }
      }

      private void EmailSettingsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         this.Cursor = Cursors.Default;
         // Runs on the UI thread, so the found values are written straight into the Manual page
         // boxes.
         EmailSettingsEventArgs result = (EmailSettingsEventArgs)e.Result;
         if (result.Found)
         {
            manual_OutgoingServer.Text = result.ServerOutgoingAddress;
            manual_OutgoingServerPort.Text = result.ServerOutgoingPort.ToString();
            manual_txtIncomingServer.Text = result.ServerIncomingAddress;
            manual_txtIncomingServerPort.Text = result.ServerIncomingPort.ToString();
            manual_UseSSL.Checked = result.UseSSL;
            manual_chkOutgoingRequiresAuthentification.Checked = result.OutgoingRequiresAuthentification;
            manual_OutgoingUseSSL.Checked = result.OutgoingUseSSL;

            // Restores the typed address for Google Apps, so the user names below come from the
            // user's own address and not the gmail.com form.
            if (basic_chkGoogleApp.Checked)
            {
               result.EmailAddress = basic_txtEmailAddress.Text;
            }

            // The search result's outgoing password is replaced with the incoming password before
            // the send and receive test.
            result.OutgoingPassword = result.Password;

            if (result.UserNameIsFullEmailAddress)
            {
               manual_UserName.Text = result.EmailAddress;
               manual_OutgoingUsername.Text = result.EmailAddress;
            }
            else
            {
               manual_UserName.Text = new System.Net.Mail.MailAddress(result.EmailAddress).User;
               manual_OutgoingUsername.Text = new System.Net.Mail.MailAddress(result.EmailAddress).User;
            }

            // Both IDs come from the incoming user name box, so the test uses one user name for
            // both servers.
            result.UserID = manual_UserName.Text;
            result.OutgoingUserID = manual_UserName.Text;

            testControl1.SetEmailSettingsTestResult(com.torratia.common.controls.controls.TestControl.TestResultState.Success);
            StartSendReceiveTest(result);
         }
         else
         {
            testControl1.SetEmailSettingsTestResult(com.torratia.common.controls.controls.TestControl.TestResultState.Failed);
            panelVerifySettings.Visible = true;
            basic_chkManualSettings.Enabled = true;
            // The first failure offers Retry and keeps the verify panel visible. From the second
            // failure on, the wizard switches to manual setup and shows Next. The count starts at
            // 0 for the first failure and is 1 or more for later ones.
            if (settingsSearchFailureCount > 0)
            {
               basic_chkManualSettings.Checked = true;
               richMessage.Text = com.torratia.common.controls.Properties.Resources.GetManualSetupMessage();
               richMessage.Visible = true;
               panelVerifySettings.Visible = false;

               SetTabStopType(NextButtonStateType.Next, true, true);
            }
            else
            {
               SetTabStopType(NextButtonStateType.Retry, true, true);
            }
            settingsSearchFailureCount++;
         }
      }
   }
}
