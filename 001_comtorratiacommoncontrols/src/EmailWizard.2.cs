namespace com.torratia.common.controls
{
   using System;
   using System.ComponentModel;
   using System.Drawing;
   using System.Windows.Forms;
   using System.Xml.XPath;

   using com.torratia.emaillistener;
   using com.torratia.emaillibrary;
   using System.Runtime.CompilerServices;

   public partial class EmailWizard : Form
   {
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool ValidatePage(WizardPageType pageType)
      {
         errorProvider.Clear();
         bool isValid = true;
         switch (pageType)
         {
            case WizardPageType.Basic:
               {
                  // Validates only the fields on the given page, clearing earlier errors first. It
                  // marks every failing field rather than stopping at the first, so the user sees
                  // all problems at once.
                  if (basicNameTextBox.Text.Length == 0)
                  {
                     errorProvider.SetError(
                         basicNameTextBox,
                         "Please enter a name for this account");
                     isValid = false;
                  }

                  // Outlook accounts take their address and password from Outlook, so only the
                  // name is required in that case.
                  if (useOutlookCheckBox.Checked == false)
                  {
                     if (ProcessEmail.IsValidEmailAddress(basicEmailTextBox.Text) == false)
                     {
                        errorProvider.SetError(
                            basicEmailTextBox,
                            "Please enter a valid email address");
                        isValid = false;
                     }

                     if (basicPasswordTextBox.Text.Length == 0)
                     {
                        errorProvider.SetError(
                            basicPasswordTextBox,
                            "Please enter your email password");
                        isValid = false;
                     }
                     else
                     {
                        // The mismatch check runs only when a password was entered, so an empty
                        // password gives one error, not two.
                        if (basicPasswordTextBox.Text != basicConfirmPasswordTextBox.Text)
                        {
                           errorProvider.SetError(
                               basicPasswordTextBox,
                               "Passwords do not match");

                           errorProvider.SetError(
                               basicConfirmPasswordTextBox,
                               "Passwords do not match");
                           isValid = false;
                        }
                     }
                  }
               }
               break;
            case WizardPageType.Auto:
               {
                  if (ProcessEmail.IsValidEmailAddress(autoEmailTextBox.Text) == false)
                  {
                     errorProvider.SetError(
                         autoEmailTextBox,
                         "Please enter a valid email address");
                     isValid = false;
                  }

                  if (autoPasswordTextBox.Text.Length == 0)
                  {
                     errorProvider.SetError(
                         autoPasswordTextBox,
                         "Please enter your email password");
                     isValid = false;
                  }
                  else
                  {
                     if (autoPasswordTextBox.Text != autoConfirmPasswordTextBox.Text)
                     {
                        errorProvider.SetError(
                            autoPasswordTextBox,
                            "Passwords do not match");

                        errorProvider.SetError(
                            autoConfirmPasswordTextBox,
                            "Passwords do not match");
                        isValid = false;
                     }
                  }
               }
               break;
            case WizardPageType.Manual:
               {
                  if (manualNameTextBox.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider.SetError(manualNameTextBox, "Please enter the account name");
                  }

                  if (ProcessEmail.IsValidEmailAddress(manualEmailTextBox.Text) == false)
                  {
                     isValid = false;
                     errorProvider.SetError(manualEmailTextBox, "Please enter a valid email address");
                  }

                  if (manualUserIdTextBox.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider.SetError(manualUserIdTextBox, "Please enter the email user name");
                  }

                  if (manualPasswordTextBox.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider.SetError(manualPasswordTextBox, "Please enter the email password");
                  }

                  if (incomingServerTextBox.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider.SetError(incomingServerTextBox, "Please enter the incoming email server address");
                  }

                  if (incomingPortTextBox.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider.SetError(incomingPortTextBox, "Please enter the incoming email server port");
                  }

                  if (outgoingServerTextBox.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider.SetError(outgoingServerTextBox, "Please enter the outgoing email server address");
                  }

                  if (outgoingPortTextBox.Text.Length == 0)
                  {
                     isValid = false;
                     errorProvider.SetError(outgoingPortTextBox, "Please enter the outgoing email server port");
                  }

                  // Outgoing credentials are required only when the server needs authentication.
                  // Port boxes are checked only for being non-empty, not for being numeric.
                  if (outgoingRequiresAuthCheckBox.Checked == true)
                  {
                     if (outgoingUserIdTextBox.Text.Length == 0)
                     {
                        isValid = false;
                        errorProvider.SetError(outgoingUserIdTextBox, "Please enter the outgoing email server user name");
                     }

                     if (outgoingPasswordTextBox.Text.Length == 0)
                     {
                        isValid = false;
                        errorProvider.SetError(outgoingPasswordTextBox, "Please enter the outgoing email server password");
                     }
                  }
               }
               break;
            // Pages without input fields always pass.
            default:
               break;
         }
         return isValid;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void NextButton_Click(object sender, EventArgs e)
      {
         if (MoveToNextPage())
         {
            WizardPageType currentPage = CurrentTab;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void CancelButton_Click(object sender, EventArgs e)
      {
         DialogResult answer = MessageBox.Show("Are you sure you want to cancel?", "Email Account Setup", MessageBoxButtons.YesNo);
         if (answer == DialogResult.Yes)
         {
            // Asks all three workers to stop. CancelAsync only sets a flag, so a worker already
            // inside a blocking call may still finish after the form closes.
            emailSettingsWorker.CancelAsync();
            networkTestWorker.CancelAsync();
            sendReceiveWorker.CancelAsync();
            DialogResult = DialogResult.Cancel;
            this.Cursor = Cursors.Default;
            this.Close();
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void WizardTabControl_SelectedIndexChanged(object sender, EventArgs e)
      {
         // The Next button is hidden on the last page and the Back button on the first. This
         // handler relies on the pages being in wizard order.
         if (wizardTabControl.SelectedIndex == wizardTabControl.TabPages.Count - 1)
         {
            nextButton.Visible = false;
         }
         else
         {
            nextButton.Visible = true;
         }

         if (wizardTabControl.SelectedIndex == 0)
         {
            backButton.Visible = false;
         }
         else
         {
            backButton.Visible = true;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void EmailWizard_Load(object sender, EventArgs e)
      {
         wizardTabControl.Top = wizardTabControl.Top - wizardTabControl.ItemSize.Height;
         wizardTabControl.Height = wizardTabControl.Height + wizardTabControl.ItemSize.Height;
         // Clip the control to the page area plus the strip freed by moving it up, so the tab
         // headers are hidden and pages change only through the wizard buttons. Moving and growing
         // by ItemSize.Height first keeps the page content in its original screen position.
         wizardTabControl.Region = new Region(new RectangleF(firstTabPage.Left, firstTabPage.Top, firstTabPage.Width, firstTabPage.Height + wizardTabControl.ItemSize.Height));

         setupOptionSelector.SelectedIndex = 0;

         string emailProvider = "IMAP";

         bool searchSupported = false;
         // Prefers IMAP as the default server type when it is supported, and otherwise falls back
         // to the first listed type. The Outlook option is shown only when an OUTLOOK server type
         // is registered.
         foreach (ServerType st in EmailServerTypes.SupportedServerTypes)
         {
            if (String.Compare(st.ServerID, emailProvider, true) == 0)
            {
               searchSupported = true;
            }
            if (String.Compare(st.ServerID, "OUTLOOK", true) == 0)
            {
               useOutlookCheckBox.Visible = true;
               outlookAssembly = EmailServerAssemblyTypes.GetAssembly(st);
            }

            serverTypeComboBox.Items.Add(new ComboBoxItem(st.ServerDescription, st.ServerID));
         }

         if (serverTypeComboBox.Items.Count > 0)
         {
            if (searchSupported)
            {
               ControlHelper.SelectComboBoxItem(serverTypeComboBox, emailProvider);
            }
            else
            {
               serverTypeComboBox.SelectedIndex = 0;
            }
         }

         // Each read status item stores its numeric enum value as a string, which is what
         // SelectComboBoxItem matches on below.
         foreach (string enumName in Enum.GetNames(typeof(EmailExtensionBase.EmailReadStatusType)))
         {
            int enumValue = EmailExtensionBase.GetEnumValue(typeof(EmailExtensionBase.EmailReadStatusType), enumName);
            readStatusComboBox.Items.Add(new ComboBoxItem(enumName, enumValue.ToString()));
         }

         processEmail = new ProcessEmail();
         advancedSettingsPanel.Visible = AllowAdvancedSettings;
         // A non-empty stored address means an existing account is being edited. All pages are
         // filled in from it, and manual setup is pre-checked.
         if (EmailSettings.EmailAddress.Length > 0)
         {
            existingAccountPanel.Visible = true;
            basicNameTextBox.Text = EmailSettings.Name;
            basicEmailTextBox.Text = EmailSettings.EmailAddress;
            basicPasswordTextBox.Text = EmailSettings.Password;
            basicConfirmPasswordTextBox.Text = EmailSettings.Password;
            manualSetupCheckBox.Checked = true;
            manualEmailTextBox.Text = EmailSettings.EmailAddress;
            manualNameTextBox.Text = EmailSettings.Name;
            manualUserIdTextBox.Text = EmailSettings.UserID;
            manualPasswordTextBox.Text = EmailSettings.Password;
            incomingServerTextBox.Text = EmailSettings.ServerIncomingAddress;
            incomingPortTextBox.Text = EmailSettings.ServerIncomingPort.ToString();
            incomingUseSslCheckBox.Checked = EmailSettings.UseSSL;
            outgoingServerTextBox.Text = EmailSettings.ServerOutgoingAddress;
            outgoingPortTextBox.Text = EmailSettings.ServerOutgoingPort.ToString();
            outgoingRequiresAuthCheckBox.Checked = EmailSettings.OutgoingRequiresAuthentification;
            outgoingUserIdTextBox.Text = EmailSettings.OutgoingUserID;
            outgoingPasswordTextBox.Text = EmailSettings.OutgoingPassword;
            outgoingUseSslCheckBox.Checked = EmailSettings.OutgoingUseSSL;
            // A value of -1 means no day limit and is shown as an empty box.
            if (EmailSettings.EmailRetrievalNumberOfDaysBack == -1)
            {
               daysBackTextBox.Text = "";
            }
            else
            {
               int numOfDaysBack = 0;
               int.TryParse(EmailSettings.EmailRetrievalNumberOfDaysBack.ToString(), out numOfDaysBack);
               daysBackTextBox.Text = numOfDaysBack.ToString();
            }

            foreach (ComboBoxItem item in serverTypeComboBox.Items)
            {
               if (String.Compare(item.ItemValue.ToString(), EmailSettings.EmailServerType.ServerID, true) == 0)
               {
                  serverTypeComboBox.SelectedItem = item;
                  break;
               }
            }

            // Jumps past the first page straight to the next page for existing accounts.
            // settingsLoaded is set only after this move, so logic that checks it sees the state
            // before the move.
            ShowPage(WizardPageType.Basic);
            MoveToNextPage();
            settingsLoaded = true;

            int status = EmailExtensionBase.GetEnumValue(typeof(EmailExtensionBase.EmailReadStatusType), EmailSettings.EmailReadStatus.ToString());
            ControlHelper.SelectComboBoxItem(readStatusComboBox, status.ToString());
         }
         else
         {
            existingAccountPanel.Visible = false;
            // A new account starts with the read status whose value is 0.
            ControlHelper.SelectComboBoxItem(readStatusComboBox, "0");
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void StartNetworkTest()
      {
         testMessageLabel.Text = "";
         testMessageLabel.Visible = false;

         testControl.SetupNetworkTest();
         this.Cursor = Cursors.WaitCursor;
         // RunWorkerAsync throws InvalidOperationException if the worker is still busy, for
         // example after a cancel that has not yet finished. Pumping messages here keeps the form
         // responsive while the previous run winds down.
         while (networkTestWorker.IsBusy)
         {
            Application.DoEvents();
         }
         networkTestWorker.RunWorkerAsync();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void StartEmailSettingsSearch()
      {
         testControl.SetupEmailSettingsTest(String.Format(com.torratia.common.controls.Properties.Resources.GetEmailSettingsSearchFormat(), basicEmailTextBox.Text));

         this.Cursor = Cursors.WaitCursor;
         // Same wait as in StartNetworkTest: starting a busy worker would throw, so the earlier
         // run must finish first.
         while (emailSettingsWorker.IsBusy)
         {
            Application.DoEvents();
         }
         emailSettingsWorker.RunWorkerAsync();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void StartSendReceiveTest(EmailSettingsEventArgs settings)
      {
         this.Cursor = Cursors.WaitCursor;
         testControl.SetupSendReceiveEmailTest();
         // Same wait as in StartNetworkTest: the worker cannot be restarted until its previous run
         // has completed.
         while (sendReceiveWorker.IsBusy)
         {
            Application.DoEvents();
         }
         sendReceiveWorker.RunWorkerAsync(settings);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void NetworkTestWorker_DoWork(object sender, DoWorkEventArgs e)
      {
         TestNetworkEventArgs result = new TestNetworkEventArgs();
         try
         {
            // This runs on a worker thread, so no controls may be touched here. Any exception is
            // turned into a failed result so that RunWorkerCompleted always gets a non-null Result
            // to cast.
            processEmail.TestNetworkAsync(result);
            e.Result = result;
         }
         catch (Exception)
         {
            result.Passed = false;
            e.Result = result;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void NetworkTestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         // The cast depends on DoWork always setting Result, including on its catch path. The
         // completed handler runs on the UI thread, so controls may be updated here.
         TestNetworkEventArgs result = (TestNetworkEventArgs)e.Result;
         this.Cursor = Cursors.Default;
         if (result.Passed)
         {
            testControl.SetNetworkTestResult(com.torratia.common.controls.controls.TestControl.TestResultState.Success);
            // The steps are chained. The settings search starts only after the network test
            // passes, and the send/receive test starts only after the search succeeds.
            StartEmailSettingsSearch();
         }
         else
         {
            testMessageLabel.Visible = true;
            testMessageLabel.Text = com.torratia.common.controls.Properties.Resources.GetNetworkTestFailedMessage();
            manualSetupCheckBox.Enabled = true;
            testControl.SetNetworkTestResult(com.torratia.common.controls.controls.TestControl.TestResultState.Failed);
            SetNextButtonState(NextButtonStateType.Retry, true, true);
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void EmailSettingsWorker_DoWork(object sender, DoWorkEventArgs e)
      {
         EmailSettingsEventArgs result = new EmailSettingsEventArgs();

         try
         {
            // These text boxes are read from the worker thread. This relies on reading Text
            // without marshalling back to the UI thread.
            result.Name = basicNameTextBox.Text;
            if (googleAccountCheckBox.Checked)
            {
               var address = new System.Net.Mail.MailAddress(basicEmailTextBox.Text);
               result.EmailAddress = String.Format("{0}@{1}", address.User, "gmail.com");
            }
            else
            {
               result.EmailAddress = basicEmailTextBox.Text;
            }

            result.Password = basicPasswordTextBox.Text;
            result.OutgoingPassword = outgoingPasswordTextBox.Text;
            processEmail.SearchEmailSettingsAsync(result);
            e.Result = result;
         }
         catch (Exception)
         {
            // A failed search still returns the partly filled result. Found keeps its default, so
            // the completed handler takes the failure path.
            e.Result = result;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void EmailSettingsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         this.Cursor = Cursors.Default;
         EmailSettingsEventArgs result = (EmailSettingsEventArgs)e.Result;
         if (result.Found)
         {
            outgoingServerTextBox.Text = result.ServerOutgoingAddress;
            outgoingPortTextBox.Text = result.ServerOutgoingPort.ToString();
            incomingServerTextBox.Text = result.ServerIncomingAddress;
            incomingPortTextBox.Text = result.ServerIncomingPort.ToString();
            incomingUseSslCheckBox.Checked = result.UseSSL;
            outgoingRequiresAuthCheckBox.Checked = result.OutgoingRequiresAuthentification;
            outgoingUseSslCheckBox.Checked = result.OutgoingUseSSL;

            if (googleAccountCheckBox.Checked)
            {
               // Put back the address the user typed, so the rewritten gmail.com address is used
               // only for the lookup.
               result.EmailAddress = basicEmailTextBox.Text;
            }

            // Outgoing credentials are taken to be the same as the incoming ones once settings are
            // found automatically.
            result.OutgoingPassword = result.Password;

            if (result.UserNameIsFullEmailAddress)
            {
               manualUserIdTextBox.Text = result.EmailAddress;
               outgoingUserIdTextBox.Text = result.EmailAddress;
            }
            else
            {
               manualUserIdTextBox.Text = new System.Net.Mail.MailAddress(result.EmailAddress).User;
               outgoingUserIdTextBox.Text = new System.Net.Mail.MailAddress(result.EmailAddress).User;
            }

            // Both user IDs come from the incoming user name box. They are copied into the result
            // so that the send/receive test uses the same values shown on the manual page.
            result.UserID = manualUserIdTextBox.Text;
            result.OutgoingUserID = manualUserIdTextBox.Text;

            testControl.SetEmailSettingsTestResult(com.torratia.common.controls.controls.TestControl.TestResultState.Success);
            StartSendReceiveTest(result);
         }
         else
         {
            testControl.SetEmailSettingsTestResult(com.torratia.common.controls.controls.TestControl.TestResultState.Failed);
            retryHintLabel.Visible = true;
            manualSetupCheckBox.Enabled = true;
            // The first failed search offers Retry. From the second failure on, the wizard
            // switches to manual setup and lets the user move on. The counter is never reset here,
            // so each later failure also goes to manual setup.
            if (settingsSearchFailureCount > 0)
            {
               manualSetupCheckBox.Checked = true;
               testMessageLabel.Text = com.torratia.common.controls.Properties.Resources.GetManualSetupMessage();
               testMessageLabel.Visible = true;
               retryHintLabel.Visible = false;

               SetNextButtonState(NextButtonStateType.Next, true, true);
            }
            else
            {
               SetNextButtonState(NextButtonStateType.Retry, true, true);
            }
            settingsSearchFailureCount++;
         }
      }
   }
}
