/*
 * Runs the email wizard's account tests and reacts to user input on its pages. The automatic test
 * runs a send and then a receive on a background worker and applies the outcome on completion. The
 * manual and Outlook tests run network, send and receive checks one after another on the UI
 * thread, pumping messages between stages so progress shows. The processEmail object is shared by
 * all three tests, as are the settingsTested flag, EmailSettings and settingsSearchFailureCount.
 * Each test moves on only if the previous stage passed, and only a full pass sets settingsTested
 * and stores EmailSettings; input handlers clear settingsTested again.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Drawing;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using com.torratia.logginghandler;
using com.torratia.emaillistener;
using com.torratia.emaillibrary;
using com.torratia.common.controls.Properties;

namespace com.torratia.common.controls
{
	public partial class EmailWizard : Form {
        /// <summary>
        /// Runs on a BackgroundWorker thread, so the form controls are read and written through
        /// Invoke on the UI thread. Errors never escape: any exception becomes a failed
        /// TestEmailEventArgs in args.Result.
        /// </summary>
        private void OnTestEmailWorkerDoWork(object sender, DoWorkEventArgs args) {
			// Created outside the try block so that the catch can fill it with the error and
			// return it as the result.
			TestEmailEventArgs sendTest = new TestEmailEventArgs();
			try {
				// A wrong argument type throws InvalidCastException, which the catch turns into a
				// failed result.
				EmailSettingsEventArgs settings = (EmailSettingsEventArgs)args.Argument;
				sendTest.Emailsettings = settings;
				// The same address serves as sender and recipient, so the receive stage can look
				// for the message this send produces.
				string address = (string)this.Invoke(new Func<string>(delegate { return basic_txtEmailAddress.Text; }));
				sendTest.Message = new TorraTiaMailMessage(address, address, "Test Email", "Test Email", "<html>Test Email</html>");
				// Passed is read as soon as this call returns, so the code relies on the call
				// having set it by then.
				processEmail.SendTestEmailAsync(sendTest);
				if (sendTest.Passed) {
					// Copies the settings that sent successfully into the manual page controls, so
					// switching to manual entry shows them.
					this.Invoke(new MethodInvoker(delegate {
						ControlHelper.SelectComboBoxItem(manual_cboAccountType, settings.EmailServerType.ServerID);
						manual_OutgoingServer.Text = settings.ServerOutgoingAddress;
						manual_OutgoingServerPort.Text = settings.ServerOutgoingPort.ToString();
						manual_txtIncomingServer.Text = settings.ServerIncomingAddress;
						manual_txtIncomingServerPort.Text = settings.ServerIncomingPort.ToString();
						manual_chkOutgoingRequiresAuthentification.Checked = settings.OutgoingRequiresAuthentification;
						manual_OutgoingUseSSL.Checked = settings.OutgoingUseSSL;
						manual_UseSSL.Checked = settings.UseSSL;
						// Without outgoing authentication, the stored outgoing credentials are
						// blanked in the settings object as well as on screen, so the settings
						// handed back carry none.
						if (!settings.OutgoingRequiresAuthentification) {
							settings.OutgoingUserID = "";
							settings.OutgoingPassword = "";
							manual_OutgoingUsername.Text = "";
							manual_OutgoingPassword.Text = "";
						} else {
							manual_OutgoingUsername.Text = settings.OutgoingUserID;
							manual_OutgoingPassword.Text = settings.OutgoingPassword;
						}
					}));
					// The receive result replaces the send result, so a Passed result on
					// completion means both send and receive succeeded.
					TestEmailEventArgs receiveTest = new TestEmailEventArgs();
					receiveTest.Emailsettings = settings;
					processEmail.ReceiveTestEmailAsync(receiveTest);
					args.Result = receiveTest;
				} else {
					args.Result = sendTest;
				}
			} catch (Exception ex) {
				sendTest.EmailServerErrorMessage = ex.Message;
				sendTest.Passed = false;
				args.Result = sendTest;
			}
		}

		/// <summary>
		/// Runs on the UI thread, and DoWork sets Result on every path, including after an
		/// exception.
		/// </summary>
		private void OnTestEmailWorkerCompleted(object sender, RunWorkerCompletedEventArgs args) {
			TestEmailEventArgs result = (TestEmailEventArgs)args.Result;
			basic_chkManualSettings.Enabled = true;
			this.Cursor = Cursors.Default;
			if (result.Passed) {
				testControl1.SetupSendReceiveEmailTestResult(controls.TestControl.TestResultState.Success);
				panelVerifySettings.Visible = false;
				// Success allows finishing the wizard and keeps the tested settings as the form's
				// EmailSettings.
				SetTabStopType(NextButtonStateType.Finish, true, true);
				settingsTested = true;
                EmailSettings = result.Emailsettings;
			} else {
				testControl1.SetupSendReceiveEmailTestResult(controls.TestControl.TestResultState.Failed);
				panelVerifySettings.Visible = true;
				// Failures escalate. With a count of 0, the user gets Retry and the verify panel,
				// and the count becomes 1. At 1 or more, manual settings are checked and Next
				// leads on to manual entry.
				if (settingsSearchFailureCount > 0) {
					basic_chkManualSettings.Checked = true;
					panelVerifySettings.Visible = false;
					SetTabStopType(NextButtonStateType.Next, true, true);
				} else {
					SetTabStopType(NextButtonStateType.Retry, true, true);
				}
				settingsSearchFailureCount++;
				// An empty server message leaves whatever richMessage already shows.
				if (result.EmailServerErrorMessage.Length > 0) {
					richMessage.Text = result.EmailServerErrorMessage;
				}
			}
		}

        /// <summary>
        /// Copies the auto page's address and both password entries into the basic page, then
        /// starts the network test.
        /// </summary>
        private void OnTransferFieldsClick(object sender, EventArgs args) {
			basic_txtEmailAddress.Text = auto_txtEmailAddress.Text;
			basic_txtPasswordFirst.Text = auto_txtPasswordFirst.Text;
			basic_txtPasswordSecond.Text = auto_txtPasswordSecond.Text;
			StartNetworkTest();
        }
        /// <summary>
        /// An edit on the auto page re-enables Next only while that page is current.
        /// </summary>
        private void OnAutoFieldChanged(object sender, EventArgs args) {
			if (CurrentTab == WizardPageType.Auto) {
				SetTabStopType(NextButtonStateType.Next, true, true);
			}
        }
        #region Manual Test Email
		/// <summary>
		/// Locks the test button and the navigation buttons while a synchronous test pumps
		/// messages, so the user can't start a second test or leave the page.
		/// </summary>
		private void DisableManualControls() {
			manual_cmdTestAccount.Enabled = false;
			cmdBack.Enabled = false;
			cmdNext.Enabled = false;
			cmdCancel.Enabled = false;
		}
		private void EnableManualControls() {
			manual_cmdTestAccount.Enabled = true;
			cmdBack.Enabled = true;
			cmdNext.Enabled = true;
			cmdCancel.Enabled = true;
		}
        /// <summary>
        /// Progress moves 0, 33, 66, 100 as the network, send and receive stages complete, and any
        /// failed stage stops the test with a red Failed label.
        /// </summary>
        private void OnManualTestClick(object sender, EventArgs args) {
			richManualMessage.Visible = false;
			lblTestResult.Text = "";
			lblTestResult.Refresh();
			//First check the Internet availability
			ComboBoxItem item = (ComboBoxItem)manual_cboAccountType.SelectedItem;
			// An OUTLOOK account type, matched case-insensitively, skips page validation.
			if (string.Compare(item.ItemValue.ToString(), "OUTLOOK", true) == 0 || ValidatePage(WizardPageType.Manual)) {
				lblTestResult.ForeColor = Color.Black;
				DisableManualControls();
				lblTestResult.Text = "Testing Network...";
				progressBarTestAccount.Visible = true;
				progressBarTestAccount.Value = 0;
				ComboBoxItem serversItem = (ComboBoxItem)manual_cboAccountType.SelectedItem;
				// Registers processEmail for the selected server type before any test runs on it.
				EmailDirector.Subscribe(new ServerType(serversItem.ItemValue.ToString(), serversItem.ItemValue.ToString()), processEmail, false);
				TestNetworkEventArgs networkTest = new TestNetworkEventArgs();
				processEmail.TestNetworkAsync(networkTest);

				progressBarTestAccount.Value = 33;
				// The test runs on the UI thread, so DoEvents lets the label and progress bar
				// repaint between stages.
				Application.DoEvents();
				if (!networkTest.Passed) {
					lblTestResult.ForeColor = Color.Red;
					lblTestResult.Text = "Failed";
					richManualMessage.Text = Resources.GMFIOGDCBPLACEHICBMOONELNGEIDBNJOLBC();
					richManualMessage.Visible = true;
					// Controls are unlocked on each failure path, or the wizard would stay
					// disabled.
					EnableManualControls();
				} else {
					lblTestResult.Text = "Sending Test Email...";
					Application.DoEvents();
					//Test the actual email and server
					TestEmailEventArgs sendTest = new TestEmailEventArgs();
					// Writes into the Emailsettings object that a new TestEmailEventArgs already
					// holds.
					sendTest.Emailsettings.EmailAddress = manual_txtEmailAddress.Text;
					ComboBoxItem serverItem = (ComboBoxItem)manual_cboAccountType.SelectedItem;
					ServerType type = new ServerType(serverItem.ItemValue.ToString(), serverItem.ItemDisplay);
					sendTest.Emailsettings.EmailServerType = type;
					sendTest.Emailsettings.Name = manual_txtName.Text;
					sendTest.Emailsettings.OutgoingRequiresAuthentification = manual_chkOutgoingRequiresAuthentification.Checked;
					sendTest.Emailsettings.Password = manual_Password.Text;
					sendTest.Emailsettings.ServerIncomingAddress = manual_txtIncomingServer.Text;
					// Port text goes through int.Parse, so digit-only text such as "995" gives
					// 995.
					sendTest.Emailsettings.ServerIncomingPort = int.Parse(manual_txtIncomingServerPort.Text);
					sendTest.Emailsettings.ServerOutgoingAddress = manual_OutgoingServer.Text;
					sendTest.Emailsettings.ServerOutgoingPort = int.Parse(manual_OutgoingServerPort.Text);
					sendTest.Emailsettings.UserID = manual_UserName.Text;
					sendTest.Emailsettings.UseSSL = manual_UseSSL.Checked;
					sendTest.Emailsettings.OutgoingUseSSL = manual_OutgoingUseSSL.Checked;
					sendTest.Emailsettings.OutgoingUserID = manual_OutgoingUsername.Text;
					sendTest.Emailsettings.OutgoingPassword = manual_OutgoingPassword.Text;
					// The account sends to itself, with the subject and bodies taken from resource
					// strings.
					sendTest.Message = new TorraTiaMailMessage(sendTest.Emailsettings.EmailAddress, sendTest.Emailsettings.EmailAddress, Resources.OGDJDHNKCEJNEGLHLLAMIDBLKEJNCIAGLDNP(), Resources.JPFEEAHKBIIELMEIPCAKBMNLDPBMCONCCNLE(), Resources.HHCNIANNBFHKAHFDPDLFIOFBHJMKBNAEEILB());
					processEmail.SendTestEmailAsync(sendTest);

					progressBarTestAccount.Value = 66;
					Application.DoEvents();
					if (sendTest.Passed) {
						lblTestResult.Text = "Retrieving Test Email...";
						Application.DoEvents();
						//Test retrieval of the email we just sent
						TestEmailEventArgs receiveTest = new TestEmailEventArgs();
						// Receive shares the send's settings object, so it checks the same account
						// and servers.
						receiveTest.Emailsettings = sendTest.Emailsettings;
						processEmail.ReceiveTestEmailAsync(receiveTest);
						// Controls are unlocked before the receive outcome is shown, whichever way
						// it goes.
						EnableManualControls();
						progressBarTestAccount.Value = 100;
						Application.DoEvents();
						if (receiveTest.Passed) {
							// Only a passed receive marks the settings tested and publishes them.
							settingsTested = true;
							lblTestResult.ForeColor = Color.Green;
							lblTestResult.Text = "Passed";
							//pass back literal EmailSettings.
                            EmailSettings = sendTest.Emailsettings;
						} else {
							lblTestResult.ForeColor = Color.Red;
							lblTestResult.Text = "Failed";
							// Shows a resource message with the server's own error text on the
							// line below it.
							richManualMessage.Text = Resources.DEGMFHOAFINNCBLEOPFNHCFCOAMGOBJPDACP() + Environment.NewLine + receiveTest.EmailServerErrorMessage;
							richManualMessage.Visible = true;
						}
					} else {
						lblTestResult.ForeColor = Color.Red;
						lblTestResult.Text = "Failed";
						richManualMessage.Text = Resources.EPLKOLJNBCDKHAPOEEBCBGBBPBLLPFBIKJPI() + Environment.NewLine + sendTest.EmailServerErrorMessage;
						richManualMessage.Visible = true;
						EnableManualControls();
					}
				}
			}
        }
		#endregion
        private void SetAcceptButton(Button button) {
			this.AcceptButton = button;
		}
        private void OnProcessDialogKey(object sender, EventArgs args) {
        }
        private void OnOutlookProgressClick(object sender, EventArgs args) {
        }
        /// <summary>
        /// Characters at or below 31, such as backspace (8) and Enter (13), pass through. Any other
        /// non-digit is swallowed: 'a' (97) is blocked and '7' passes.
        /// </summary>
        private void OnDigitsOnlyKeyPress(object sender, KeyPressEventArgs args) {
			if (args.KeyChar > 31 && (args.KeyChar < '0' || args.KeyChar > '9')) {
				args.Handled = true;
			}
		}
        private void OnSettingsKeyDown(object sender, KeyEventArgs args) {
			// Any edit invalidates an earlier pass, so old test results can't be applied to
			// changed settings.
			settingsTested = false;
        }
        private void OnCancelClick(object sender, EventArgs args) {
			// Detaches processEmail before closing and reports No as the dialog result.
			EmailDirector.UnSubscribe(processEmail);
			this.DialogResult = DialogResult.No;
			this.Close();
        }
        private void OnPortDigitsKeyPress(object sender, KeyPressEventArgs args) {
			// Same filter as the digit-only handler, used for the port boxes.
			if (args.KeyChar > 31 && (args.KeyChar < '0' || args.KeyChar > '9')) {
				args.Handled = true;
			}
		}

        #region Auto Test Email
        private void OnServerTypeChanged(object sender, EventArgs args) {
			// Reuses the key handler with a dummy key just to clear settingsTested.
			OnSettingsKeyDown(this, new KeyEventArgs(Keys.A));
			groupUserINfo.Enabled = true;
			groupIncoming.Enabled = true;
			groupOutgoing.Enabled = true;
			ComboBoxItem item = (ComboBoxItem)manual_cboAccountType.SelectedItem;
			// Matching is case-sensitive. IMAP sets incoming port 143, POP sets 110, and OUTLOOK
			// jumps to the Outlook page and ticks Use Outlook instead of changing ports.
			if (string.Compare(item.ItemValue.ToString(), "IMAP") == 0) {
				manual_txtIncomingServerPort.Text = "143";
			} else if (string.Compare(item.ItemValue.ToString(), "POP") == 0) {
				manual_txtIncomingServerPort.Text = "110";
			} else if (string.Compare(item.ItemValue.ToString(), "OUTLOOK") == 0) {
				SetCurrentTab(WizardPageType.Outlook);
				basic_chkUseOutlook.Checked = true;
			}
        }
        private void OnSettingChanged(object sender, EventArgs args) {
			OnSettingsKeyDown(this, new KeyEventArgs(Keys.A));
		}

        private void OnOutgoingAuthenticationChanged(object sender, EventArgs args) {
			OnSettingsKeyDown(this, new KeyEventArgs(Keys.A));
			// The credential boxes are editable only while authentication is required.
			manual_OutgoingUsername.Enabled = manual_chkOutgoingRequiresAuthentification.Checked;
			manual_OutgoingPassword.Enabled = manual_chkOutgoingRequiresAuthentification.Checked;
			if (manual_chkOutgoingRequiresAuthentification.Checked) {
				// Checking the box restores the outgoing credentials held in EmailSettings, and
				// unchecking it blanks them on screen.
				manual_OutgoingUsername.Text = EmailSettings.OutgoingUserID;
				manual_OutgoingPassword.Text = EmailSettings.OutgoingPassword;
			} else {
				manual_OutgoingUsername.Text = "";
				manual_OutgoingPassword.Text = "";
			}
			settingsTested = false;
        }
        private void OnOptionChanged(object sender, EventArgs args) {
		}
        private void OnUseOutlookChanged(object sender, EventArgs args) {
			// Use Outlook disables the address group and the manual option, and unchecks the
			// manual option.
			groupbasic_EmailAddress.Enabled = !basic_chkUseOutlook.Checked;
			basic_chkManualSettings.Enabled = !basic_chkUseOutlook.Checked;
			basic_chkManualSettings.Checked = false;
        }
        /// <summary>
        /// Follows the manual test's network, send and receive stages, but skips validation and
        /// subscription and resets the cursor on each path.
        /// </summary>
        private void OnOutlookTestClick(object sender, EventArgs args) {
			//First check the Internet availability
			this.Cursor = Cursors.WaitCursor;
			richOutlookMessage.Visible = false;
			lblOutlookTestResult.Text = "";
			lblOutlookTestResult.Refresh();
			lblOutlookTestResult.ForeColor = Color.Black;
			lblOutlookTestResult.Text = "Testing Network...";
			progressBarOutlookTest.Visible = true;
			progressBarOutlookTest.Value = 0;
			TestNetworkEventArgs networkTest = new TestNetworkEventArgs();
			processEmail.TestNetworkAsync(networkTest);

			progressBarOutlookTest.Value = 33;
			Application.DoEvents();
			if (!networkTest.Passed) {
				lblOutlookTestResult.ForeColor = Color.Red;
				lblOutlookTestResult.Text = "Failed";
				richOutlookMessage.Text = Resources.GMFIOGDCBPLACEHICBMOONELNGEIDBNJOLBC();
				richOutlookMessage.Visible = true;
				// Also unlocks the manual page's controls and navigation buttons.
				EnableManualControls();
				this.Cursor = Cursors.Default;
			} else {
				lblOutlookTestResult.Text = "Sending Test Email...";
				Application.DoEvents();
				//Test the actual email and server
				TestEmailEventArgs sendTest = new TestEmailEventArgs();
				// The address comes from the value of the selected Outlook account item.
				ComboBoxItem serverItem = (ComboBoxItem)cboOutlookAccounts.Items[cboOutlookAccounts.SelectedIndex];
				sendTest.Emailsettings.EmailAddress = serverItem.ItemValue.ToString();
				// Only the address, a fixed OUTLOOK server type and the name are set, with no
				// server addresses, ports or credentials.
				ServerType type = new ServerType("OUTLOOK", "OUTLOOK");
				sendTest.Emailsettings.EmailServerType = type;
				sendTest.Emailsettings.Name = manual_txtName.Text;
				sendTest.Message = new TorraTiaMailMessage(sendTest.Emailsettings.EmailAddress, sendTest.Emailsettings.EmailAddress, Resources.OGDJDHNKCEJNEGLHLLAMIDBLKEJNCIAGLDNP(), Resources.JPFEEAHKBIIELMEIPCAKBMNLDPBMCONCCNLE(), Resources.HHCNIANNBFHKAHFDPDLFIOFBHJMKBNAEEILB());
				processEmail.SendTestEmailAsync(sendTest);

				progressBarOutlookTest.Value = 66;
				Application.DoEvents();
				if (sendTest.Passed) {
					lblOutlookTestResult.Text = "Retrieving Test Email...";
					Application.DoEvents();
					//Test retrieval of the email we just sent
					TestEmailEventArgs receiveTest = new TestEmailEventArgs();
					receiveTest.Emailsettings = sendTest.Emailsettings;
					processEmail.ReceiveTestEmailAsync(receiveTest);
					EnableManualControls();
					progressBarOutlookTest.Value = 100;
					Application.DoEvents();
					if (receiveTest.Passed) {
						settingsTested = true;
						lblOutlookTestResult.ForeColor = Color.Green;
						lblOutlookTestResult.Text = "Passed";
                        // A full pass publishes the Outlook settings, just as the manual test
                        // does.
                        EmailSettings = sendTest.Emailsettings;
					} else {
						lblOutlookTestResult.ForeColor = Color.Red;
						lblOutlookTestResult.Text = "Failed";
						richOutlookMessage.Text = Resources.DEGMFHOAFINNCBLEOPFNHCFCOAMGOBJPDACP() + Environment.NewLine + receiveTest.EmailServerErrorMessage;
						richOutlookMessage.Visible = true;
					}
				} else {
					lblOutlookTestResult.ForeColor = Color.Red;
					lblOutlookTestResult.Text = "Failed";
					richOutlookMessage.Text = Resources.EPLKOLJNBCDKHAPOEEBCBGBBPBLLPFBIKJPI() + Environment.NewLine + sendTest.EmailServerErrorMessage;
					richOutlookMessage.Visible = true;
					EnableManualControls();
				}
				this.Cursor = Cursors.Default;
			}
        }
        private void OnOutlookAccountChanged(object sender, EventArgs args) {
		}
        #endregion
    }
}
