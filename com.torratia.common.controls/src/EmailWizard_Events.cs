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
			TestEmailEventArgs skinSettings = new TestEmailEventArgs();
			try {
				EmailSettingsEventArgs emails = (EmailSettingsEventArgs)args.Argument;
				skinSettings.Emailsettings = emails;
				// The typed address is both sender and recipient, so the message sent here is the
				// one the receive step looks for.
				string address = (string)this.Invoke(new Func<string>(delegate { return basic_txtEmailAddress.Text; }));
				skinSettings.Message = new TorraTiaMailMessage(address, address, "Test Email", "Test Email", "<html>Test Email</html>");
				processEmail.SendTestEmailAsync(skinSettings);
				if (skinSettings.Passed) {
					this.Invoke(new MethodInvoker(delegate {
						ControlHelper.SelectComboBoxItem(manual_cboAccountType, emails.EmailServerType.ServerID);
						manual_OutgoingServer.Text = emails.ServerOutgoingAddress;
						manual_OutgoingServerPort.Text = emails.ServerOutgoingPort.ToString();
						manual_txtIncomingServer.Text = emails.ServerIncomingAddress;
						manual_txtIncomingServerPort.Text = emails.ServerIncomingPort.ToString();
						manual_chkOutgoingRequiresAuthentification.Checked = emails.OutgoingRequiresAuthentification;
						manual_OutgoingUseSSL.Checked = emails.OutgoingUseSSL;
						manual_UseSSL.Checked = emails.UseSSL;
						// Settings without outgoing authentication are stored with empty outgoing
						// credentials, so stale user and password values never travel with them.
						if (!emails.OutgoingRequiresAuthentification) {
							emails.OutgoingUserID = "";
							emails.OutgoingPassword = "";
							manual_OutgoingUsername.Text = "";
							manual_OutgoingPassword.Text = "";
						} else {
							manual_OutgoingUsername.Text = emails.OutgoingUserID;
							manual_OutgoingPassword.Text = emails.OutgoingPassword;
						}
					}));
					// The receive check gets a fresh args object sharing the same settings, so the
					// caller's Passed reflects retrieval only, not the earlier send.
					TestEmailEventArgs oble = new TestEmailEventArgs();
					oble.Emailsettings = emails;
					processEmail.ReceiveTestEmailAsync(oble);
					args.Result = oble;
				} else {
					args.Result = skinSettings;
				}
			} catch (Exception ex) {
				skinSettings.EmailServerErrorMessage = ex.Message;
				skinSettings.Passed = false;
				args.Result = skinSettings;
			}
		}

		/// <summary>
		/// Expects args.Result to always hold a TestEmailEventArgs, which DoWork guarantees by
		/// catching every exception.
		/// </summary>
		private void OnTestEmailWorkerCompleted(object sender, RunWorkerCompletedEventArgs args) {
			TestEmailEventArgs oble = (TestEmailEventArgs)args.Result;
			basic_chkManualSettings.Enabled = true;
			this.Cursor = Cursors.Default;
			if (oble.Passed) {
				testControl1.SetupSendReceiveEmailTestResult(controls.TestControl.TestResultState.Success);
				panelVerifySettings.Visible = false;
				SetTabStopType(NextButtonStateType.Finish, true, true);
				// This flag marks the current settings as tested; any edit to a setting clears it
				// again.
				settingsLoaded = true;
                EmailSettings = oble.Emailsettings;
			} else {
				testControl1.SetupSendReceiveEmailTestResult(controls.TestControl.TestResultState.Failed);
				panelVerifySettings.Visible = true;
				// The counter starts the retry logic: the first failure offers Retry, and any
				// later failure ticks the alternate choice and moves on with Next instead of
				// retrying again.
				if (settingsSearchFailureCount > 0) {
					basic_chkManualSettings.Checked = true;
					panelVerifySettings.Visible = false;
					SetTabStopType(NextButtonStateType.Next, true, true);
				} else {
					SetTabStopType(NextButtonStateType.Retry, true, true);
				}
				// Incremented after the branch, so the first failure sees zero and only the second
				// and later failures take the Next path.
				settingsSearchFailureCount++;
				// Assumes EmailServerErrorMessage is never null; an empty message keeps the
				// earlier error text on screen.
				if (oble.EmailServerErrorMessage.Length > 0) {
					richMessage.Text = oble.EmailServerErrorMessage;
				}
			}
		}

        private void OnTransferFieldsClick(object sender, EventArgs args) {
			basic_txtEmailAddress.Text = auto_txtEmailAddress.Text;
			basic_txtPasswordFirst.Text = auto_txtPasswordFirst.Text;
			basic_txtPasswordSecond.Text = auto_txtPasswordSecond.Text;
			StartNetworkTest();
        }
        private void OnAutoFieldChanged(object sender, EventArgs args) {
			if (CurrentTab == WizardPageType.Auto) {
				SetTabStopType(NextButtonStateType.Next, true, true);
			}
        }
        #region Manual Test Email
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
        private void OnManualTestClick(object sender, EventArgs args) {
			richManualMessage.Visible = false;
			lblTestResult.Text = "";
			lblTestResult.Refresh();
			//First check the Internet availability
			ComboBoxItem item = (ComboBoxItem)manual_cboAccountType.SelectedItem;
			// The OUTLOOK type skips the page check, as it has no server fields to validate.
			if (string.Compare(item.ItemValue.ToString(), "OUTLOOK", true) == 0 || ValidatePage(WizardPageType.Manual)) {
				lblTestResult.ForeColor = Color.Black;
				DisableManualControls();
				lblTestResult.Text = "Testing Network...";
				progressBarTestAccount.Visible = true;
				progressBarTestAccount.Value = 0;
				ComboBoxItem serversItem = (ComboBoxItem)manual_cboAccountType.SelectedItem;
				// The server type is built with its value as both id and name here, while the send
				// step below uses the display text as the name.
				EmailDirector.Subscribe(new ServerType(serversItem.ItemValue.ToString(), serversItem.ItemValue.ToString()), processEmail, false);
				TestNetworkEventArgs TestNetworkEventArgsVar = new TestNetworkEventArgs();
				// Despite the Async name, Passed is read right after the call, so these calls must
				// complete before returning. Progress moves in thirds: 0, 33 after the network
				// test, 66 after sending, 100 after retrieval.
				processEmail.TestNetworkAsync(TestNetworkEventArgsVar);

				progressBarTestAccount.Value = 33;
				// DoEvents lets the label and progress bar repaint between the blocking steps; it
				// also lets other handlers run while the test is in progress.
				Application.DoEvents();
				if (!TestNetworkEventArgsVar.Passed) {
					lblTestResult.ForeColor = Color.Red;
					lblTestResult.Text = "Failed";
					richManualMessage.Text = Resources.GMFIOGDCBPLACEHICBMOONELNGEIDBNJOLBC();
					richManualMessage.Visible = true;
					EnableManualControls();
				} else {
					lblTestResult.Text = "Sending Test Email...";
					Application.DoEvents();
					//Test the actual email and server
					TestEmailEventArgs TestEmailEventArgsVar = new TestEmailEventArgs();
					TestEmailEventArgsVar.Emailsettings.EmailAddress = manual_txtEmailAddress.Text;
					ComboBoxItem serverItem = (ComboBoxItem)manual_cboAccountType.SelectedItem;
					ServerType type = new ServerType(serverItem.ItemValue.ToString(), serverItem.ItemDisplay);
					TestEmailEventArgsVar.Emailsettings.EmailServerType = type;
					TestEmailEventArgsVar.Emailsettings.Name = manual_txtName.Text;
					TestEmailEventArgsVar.Emailsettings.OutgoingRequiresAuthentification = manual_chkOutgoingRequiresAuthentification.Checked;
					TestEmailEventArgsVar.Emailsettings.Password = manual_Password.Text;
					TestEmailEventArgsVar.Emailsettings.ServerIncomingAddress = manual_txtIncomingServer.Text;
					// int.Parse throws on an empty port box; the key filter blocks non-digits but
					// not empty text or values above int range.
					TestEmailEventArgsVar.Emailsettings.ServerIncomingPort = int.Parse(manual_txtIncomingServerPort.Text);
					TestEmailEventArgsVar.Emailsettings.ServerOutgoingAddress = manual_OutgoingServer.Text;
					TestEmailEventArgsVar.Emailsettings.ServerOutgoingPort = int.Parse(manual_OutgoingServerPort.Text);
					TestEmailEventArgsVar.Emailsettings.UserID = manual_UserName.Text;
					TestEmailEventArgsVar.Emailsettings.UseSSL = manual_UseSSL.Checked;
					TestEmailEventArgsVar.Emailsettings.OutgoingUseSSL = manual_OutgoingUseSSL.Checked;
					TestEmailEventArgsVar.Emailsettings.OutgoingUserID = manual_OutgoingUsername.Text;
					TestEmailEventArgsVar.Emailsettings.OutgoingPassword = manual_OutgoingPassword.Text;
					TestEmailEventArgsVar.Message = new TorraTiaMailMessage(TestEmailEventArgsVar.Emailsettings.EmailAddress, TestEmailEventArgsVar.Emailsettings.EmailAddress, Resources.OGDJDHNKCEJNEGLHLLAMIDBLKEJNCIAGLDNP(), Resources.JPFEEAHKBIIELMEIPCAKBMNLDPBMCONCCNLE(), Resources.HHCNIANNBFHKAHFDPDLFIOFBHJMKBNAEEILB());
					processEmail.SendTestEmailAsync(TestEmailEventArgsVar);

					progressBarTestAccount.Value = 66;
					Application.DoEvents();
					if (TestEmailEventArgsVar.Passed) {
						lblTestResult.Text = "Retrieving Test Email...";
						Application.DoEvents();
						//Test retrieval of the email we just sent
						TestEmailEventArgs TestEmailEventArgsVar3 = new TestEmailEventArgs();
						// Retrieval reuses the exact settings that sent the message, so both
						// checks test the same account.
						TestEmailEventArgsVar3.Emailsettings = TestEmailEventArgsVar.Emailsettings;
						processEmail.ReceiveTestEmailAsync(TestEmailEventArgsVar3);
						// Controls come back before the result is shown, on both pass and fail of
						// the retrieval.
						EnableManualControls();
						progressBarTestAccount.Value = 100;
						Application.DoEvents();
						if (TestEmailEventArgsVar3.Passed) {
							settingsLoaded = true;
							lblTestResult.ForeColor = Color.Green;
							lblTestResult.Text = "Passed";
							//pass back literal EmailSettings.
                            EmailSettings = TestEmailEventArgsVar.Emailsettings;
						} else {
							lblTestResult.ForeColor = Color.Red;
							lblTestResult.Text = "Failed";
							richManualMessage.Text = Resources.DEGMFHOAFINNCBLEOPFNHCFCOAMGOBJPDACP() + Environment.NewLine + TestEmailEventArgsVar3.EmailServerErrorMessage;
							richManualMessage.Visible = true;
						}
					} else {
						lblTestResult.ForeColor = Color.Red;
						lblTestResult.Text = "Failed";
						richManualMessage.Text = Resources.EPLKOLJNBCDKHAPOEEBCBGBBPBLLPFBIKJPI() + Environment.NewLine + TestEmailEventArgsVar.EmailServerErrorMessage;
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
        private void OnWindowMessage(object sender, EventArgs args) {
        }
        private void OnDigitsOnlyKeyPress(object sender, KeyPressEventArgs args) {
			// Characters below 32 are control keys such as Backspace and are let through; every
			// other non-digit is swallowed.
			if (args.KeyChar > 31 && (args.KeyChar < '0' || args.KeyChar > '9')) {
				args.Handled = true;
			}
		}
        private void OnSettingsKeyDown(object sender, KeyEventArgs args) {
			// Any keystroke in a settings field marks the settings as untested, so Finish needs a
			// new successful test.
			settingsLoaded = false;
        }
        private void OnCancelClick(object sender, EventArgs args) {
			// Unsubscribe before closing so the director drops this dialog's handler.
			EmailDirector.UnSubscribe(processEmail);
			this.DialogResult = DialogResult.No;
			this.Close();
        }
        private void OnPortDigitsKeyPress(object sender, KeyPressEventArgs args) {
			if (args.KeyChar > 31 && (args.KeyChar < '0' || args.KeyChar > '9')) {
				args.Handled = true;
			}
		}

        #region Auto Test Email
        private void OnServerTypeChanged(object sender, EventArgs args) {
			// Reuses the key-down handler only for its side effect of clearing the tested flag;
			// the key passed is ignored.
			OnSettingsKeyDown(this, new KeyEventArgs(Keys.A));
			groupUserINfo.Enabled = true;
			groupIncoming.Enabled = true;
			groupOutgoing.Enabled = true;
			ComboBoxItem item = (ComboBoxItem)manual_cboAccountType.SelectedItem;
			// Sets the standard plain-text incoming port for the chosen protocol: 143 for IMAP,
			// 110 for POP. Unlike the manual test, these comparisons are case sensitive.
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
			manual_OutgoingUsername.Enabled = manual_chkOutgoingRequiresAuthentification.Checked;
			manual_OutgoingPassword.Enabled = manual_chkOutgoingRequiresAuthentification.Checked;
			if (manual_chkOutgoingRequiresAuthentification.Checked) {
				// Restores the outgoing credentials from the last accepted settings rather than
				// leaving the boxes empty.
				manual_OutgoingUsername.Text = EmailSettings.OutgoingUserID;
				manual_OutgoingPassword.Text = EmailSettings.OutgoingPassword;
			} else {
				manual_OutgoingUsername.Text = "";
				manual_OutgoingPassword.Text = "";
			}
			// Repeats the reset done above, so the flag stays cleared after the field edits.
			settingsLoaded = false;
        }
        private void OnOptionChanged(object sender, EventArgs args) {
		}
        private void OnUseOutlookChanged(object sender, EventArgs args) {
			// Turning Outlook on disables the alternate option and always unticks it.
			groupbasic_EmailAddress.Enabled = !basic_chkUseOutlook.Checked;
			basic_chkManualSettings.Enabled = !basic_chkUseOutlook.Checked;
			basic_chkManualSettings.Checked = false;
        }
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
			TestNetworkEventArgs TestNetworkEventArgsVar = new TestNetworkEventArgs();
			processEmail.TestNetworkAsync(TestNetworkEventArgsVar);

			progressBarOutlookTest.Value = 33;
			Application.DoEvents();
			if (!TestNetworkEventArgsVar.Passed) {
				lblOutlookTestResult.ForeColor = Color.Red;
				lblOutlookTestResult.Text = "Failed";
				richOutlookMessage.Text = Resources.GMFIOGDCBPLACEHICBMOONELNGEIDBNJOLBC();
				richOutlookMessage.Visible = true;
				// Re-enables the manual-page controls even though this test runs from the Outlook
				// page.
				EnableManualControls();
				this.Cursor = Cursors.Default;
			} else {
				lblOutlookTestResult.Text = "Sending Test Email...";
				Application.DoEvents();
				//Test the actual email and server
				TestEmailEventArgs TestEmailEventArgsVar = new TestEmailEventArgs();
				// Indexes Items directly; with nothing selected, SelectedIndex is -1 and this
				// throws.
				ComboBoxItem serverItem = (ComboBoxItem)cboOutlookAccounts.Items[cboOutlookAccounts.SelectedIndex];
				// For Outlook the chosen account's value is used as the address, so the test mail
				// goes from and to that account.
				TestEmailEventArgsVar.Emailsettings.EmailAddress = serverItem.ItemValue.ToString();
				ServerType type = new ServerType("OUTLOOK", "OUTLOOK");
				TestEmailEventArgsVar.Emailsettings.EmailServerType = type;
				TestEmailEventArgsVar.Emailsettings.Name = manual_txtName.Text;
				TestEmailEventArgsVar.Message = new TorraTiaMailMessage(TestEmailEventArgsVar.Emailsettings.EmailAddress, TestEmailEventArgsVar.Emailsettings.EmailAddress, Resources.OGDJDHNKCEJNEGLHLLAMIDBLKEJNCIAGLDNP(), Resources.JPFEEAHKBIIELMEIPCAKBMNLDPBMCONCCNLE(), Resources.HHCNIANNBFHKAHFDPDLFIOFBHJMKBNAEEILB());
				processEmail.SendTestEmailAsync(TestEmailEventArgsVar);

				progressBarOutlookTest.Value = 66;
				Application.DoEvents();
				if (TestEmailEventArgsVar.Passed) {
					lblOutlookTestResult.Text = "Retrieving Test Email...";
					Application.DoEvents();
					//Test retrieval of the email we just sent
					TestEmailEventArgs TestEmailEventArgsVar3 = new TestEmailEventArgs();
					TestEmailEventArgsVar3.Emailsettings = TestEmailEventArgsVar.Emailsettings;
					processEmail.ReceiveTestEmailAsync(TestEmailEventArgsVar3);
					EnableManualControls();
					progressBarOutlookTest.Value = 100;
					Application.DoEvents();
					if (TestEmailEventArgsVar3.Passed) {
						settingsLoaded = true;
						lblOutlookTestResult.ForeColor = Color.Green;
						lblOutlookTestResult.Text = "Passed";
                        EmailSettings = TestEmailEventArgsVar.Emailsettings;
					} else {
						lblOutlookTestResult.ForeColor = Color.Red;
						lblOutlookTestResult.Text = "Failed";
						richOutlookMessage.Text = Resources.DEGMFHOAFINNCBLEOPFNHCFCOAMGOBJPDACP() + Environment.NewLine + TestEmailEventArgsVar3.EmailServerErrorMessage;
						richOutlookMessage.Visible = true;
					}
				} else {
					lblOutlookTestResult.ForeColor = Color.Red;
					lblOutlookTestResult.Text = "Failed";
					richOutlookMessage.Text = Resources.EPLKOLJNBCDKHAPOEEBCBGBBPBLLPFBIKJPI() + Environment.NewLine + TestEmailEventArgsVar.EmailServerErrorMessage;
					richOutlookMessage.Visible = true;
					EnableManualControls();
				}
				// The wait cursor is reset here, once the send and receive branches finish, and in
				// the network-failure branch above, so every path returns to the default cursor.
				this.Cursor = Cursors.Default;
			}
        }
        private void OnOutlookAccountChanged(object sender, EventArgs args) {
		}
        #endregion
    }
}
