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
        /// Runs on a BackgroundWorker thread but writes straight into form controls; those writes
        /// are made from this thread, not the UI thread. Errors never escape: any exception becomes
        /// a failed TestEmailEventArgs in args.Result.
        /// </summary>
        private void OnTestEmailWorkerDoWork(object sender, DoWorkEventArgs args) {
			TestEmailEventArgs skinSettings = new TestEmailEventArgs();
			try {
				EmailSettingsEventArgs emails = (EmailSettingsEventArgs)args.Argument;
				skinSettings.Emailsettings = emails;
				// The typed address is both sender and recipient, so the message sent here is the
				// one the receive step looks for.
				skinSettings.Message = new TorraTiaMailMessage(LHJJJNFJFEABDILOAKNMANEIMMBCPCKEJHEG.Text, LHJJJNFJFEABDILOAKNMANEIMMBCPCKEJHEG.Text, "Test Email", "Test Email", "<html>Test Email</html>");
				GFFMDNOFJACDEPJHBFMFJDKNPJOFNELIFJMP.SendTestEmailAsync(skinSettings);
				if (skinSettings.Passed) {
					ControlHelper.SelectComboBoxItem(DJNJODKJJADEHIFMGNFPEJOFGJPKDLLBNKEB, emails.EmailServerType.ServerID);
					IMKPICHFANBCBDHEGLAHHHGMKPCFIIEBOGMG.Text = emails.ServerOutgoingAddress;
					DIDJPKJBKHPDMHKIJMEJHLFCCICOPJGCKDAI.Text = emails.ServerOutgoingPort.ToString();
					HDPKDJHNDHJFCALOPPLPMOFIFJAEMCNILPJD.Text = emails.ServerIncomingAddress;
					ALBJNHNIGJAAIDELEMDADHKMLNFJMJMCCCEK.Text = emails.ServerIncomingPort.ToString();
					LBPJHKHPBJPJKEPGCAJFEHAKALNFHEOLDDFF.Checked = emails.OutgoingRequiresAuthentification;
					OAPJELDEKGMOGDEKLEONFLDEIJNKFOHGLOIL.Checked = emails.OutgoingUseSSL;
					OHIGMDLICJKMCFIEPJFPJKCGBHGFOLGEMHCB.Checked = emails.UseSSL;
					// Settings without outgoing authentication are stored with empty outgoing
					// credentials, so stale user and password values never travel with them.
					if (!emails.OutgoingRequiresAuthentification) {
						emails.OutgoingUserID = "";
						emails.OutgoingPassword = "";
						KJGKCFFECICHIBMBPJKBMLNNOLMOMMMLOJIP.Text = "";
						DNPKBJPKOANODDCDIJBAFKLFFKFIEELBGHNM.Text = "";
					} else {
						KJGKCFFECICHIBMBPJKBMLNNOLMOMMMLOJIP.Text = emails.OutgoingUserID;
						DNPKBJPKOANODDCDIJBAFKLFFKFIEELBGHNM.Text = emails.OutgoingPassword;
					}
					// The receive check gets a fresh args object sharing the same settings, so the
					// caller's Passed reflects retrieval only, not the earlier send.
					TestEmailEventArgs oble = new TestEmailEventArgs();
					oble.Emailsettings = emails;
					GFFMDNOFJACDEPJHBFMFJDKNPJOFNELIFJMP.ReceiveTestEmailAsync(oble);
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
			CELBJKDMBHDPAIJKLCBDIECCLIEDCIGALEKP.Enabled = true;
			this.Cursor = Cursors.Default;
			if (oble.Passed) {
				MNINCGNFEGEMFGMMDKFDOKHJPIEEPKHDGKNI.SetupSendReceiveEmailTestResult(controls.TestControl.TestResultState.Success);
				OPHGCNENLCPKKLFPPHNCHNIHGLOLPLGFKFLJ.Visible = false;
				MOFEHLPMPNHBKKEGHFEKOKPLCIHOOOBDFONI(NextButtonStateType.Finish, true, true);
				// This flag marks the current settings as tested; any edit to a setting clears it
				// again.
				BCJOACBCPIEKHGAFECDMGHEJINALCALCGDPB = true;
                EmailSettings = oble.Emailsettings;
			} else {
				MNINCGNFEGEMFGMMDKFDOKHJPIEEPKHDGKNI.SetupSendReceiveEmailTestResult(controls.TestControl.TestResultState.Failed);
				OPHGCNENLCPKKLFPPHNCHNIHGLOLPLGFKFLJ.Visible = true;
				// The counter starts the retry logic: the first failure offers Retry, and any
				// later failure ticks the alternate choice and moves on with Next instead of
				// retrying again.
				if (CBCLOGMMGECLNMCIFBPJBOADAONLOPFHDJPH > 0) {
					CELBJKDMBHDPAIJKLCBDIECCLIEDCIGALEKP.Checked = true;
					OPHGCNENLCPKKLFPPHNCHNIHGLOLPLGFKFLJ.Visible = false;
					MOFEHLPMPNHBKKEGHFEKOKPLCIHOOOBDFONI(NextButtonStateType.Next, true, true);
				} else {
					MOFEHLPMPNHBKKEGHFEKOKPLCIHOOOBDFONI(NextButtonStateType.Retry, true, true);
				}
				// Incremented after the branch, so the first failure sees zero and only the second
				// and later failures take the Next path.
				CBCLOGMMGECLNMCIFBPJBOADAONLOPFHDJPH++;
				// Assumes EmailServerErrorMessage is never null; an empty message keeps the
				// earlier error text on screen.
				if (oble.EmailServerErrorMessage.Length > 0) {
					EABJDPBENBFMAGGFDAIHHEMPGMBHIPEGABHL.Text = oble.EmailServerErrorMessage;
				}
			}
		}

        private void OnTransferFieldsClick(object sender, EventArgs args) {
			LHJJJNFJFEABDILOAKNMANEIMMBCPCKEJHEG.Text = JOFHDKMLBFHAAGCMFGPNFHOGIHCIKBCDEHND.Text;
			PMFNKCBIAHGADOFFOKOHOJONEJINFANFPKGI.Text = AKEIKDINJMEIGLHHFNPDEIEBJFDHOIPCJJEE.Text;
			LBMFNEJGANAIAIBANLEEAELJLJBOBLHFLLMN.Text = JNIHNNKGCMGDGKNALIGJPPGOJNNJHFFFPFNC.Text;
			JNCCFJFFDJCMGGKCGDOMCBALJMIBIPGFGPBH();
        }
        private void OnAutoFieldChanged(object sender, EventArgs args) {
			if (CurrentTab == WizardPageType.Auto) {
				MOFEHLPMPNHBKKEGHFEKOKPLCIHOOOBDFONI(NextButtonStateType.Next, true, true);
			}
        }
        #region Manual Test Email
		private void DisableManualControls() {
			AEHBPMLDOOIJDCPLJOFKIDNBMFOEBGOHGCKE.Enabled = false;
			HCHCMAAJOMHHADMGHEIGLIIOKPAIMDILIBKF.Enabled = false;
			AIACGMMFPHLNCMHKKHPDIECMMNFFMJFOAPCG.Enabled = false;
			GDLAHGLBCJOJFNJPPJEBGNNLEFLHJCLGJADN.Enabled = false;
		}
		private void EnableManualControls() {
			AEHBPMLDOOIJDCPLJOFKIDNBMFOEBGOHGCKE.Enabled = true;
			HCHCMAAJOMHHADMGHEIGLIIOKPAIMDILIBKF.Enabled = true;
			AIACGMMFPHLNCMHKKHPDIECMMNFFMJFOAPCG.Enabled = true;
			GDLAHGLBCJOJFNJPPJEBGNNLEFLHJCLGJADN.Enabled = true;
		}
        private void OnManualTestClick(object sender, EventArgs args) {
			JAOOIHBKDCNHPOHIJOCNCOEJHGNECMFMJGMI.Visible = false;
			CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.Text = "";
			CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.Refresh();
			//First check the Internet availability
			ComboBoxItem item = (ComboBoxItem)DJNJODKJJADEHIFMGNFPEJOFGJPKDLLBNKEB.SelectedItem;
			// The OUTLOOK type skips the page check, as it has no server fields to validate.
			if (string.Compare(item.ItemValue.ToString(), "OUTLOOK", true) == 0 || NLBFAFLHDAJBOFELICIELKNCGAABEMEHFBKB(WizardPageType.Manual)) {
				CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.ForeColor = Color.Black;
				DisableManualControls();
				CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.Text = "Testing Network...";
				DAFKFAAEPLOFPCJHNCGGMOCAGFEMEFCANPBN.Visible = true;
				DAFKFAAEPLOFPCJHNCGGMOCAGFEMEFCANPBN.Value = 0;
				ComboBoxItem serversItem = (ComboBoxItem)DJNJODKJJADEHIFMGNFPEJOFGJPKDLLBNKEB.SelectedItem;
				// The server type is built with its value as both id and name here, while the send
				// step below uses the display text as the name.
				EmailDirector.Subscribe(new ServerType(serversItem.ItemValue.ToString(), serversItem.ItemValue.ToString()), GFFMDNOFJACDEPJHBFMFJDKNPJOFNELIFJMP, false);
				TestNetworkEventArgs TestNetworkEventArgsVar = new TestNetworkEventArgs();
				// Despite the Async name, Passed is read right after the call, so these calls must
				// complete before returning. Progress moves in thirds: 0, 33 after the network
				// test, 66 after sending, 100 after retrieval.
				GFFMDNOFJACDEPJHBFMFJDKNPJOFNELIFJMP.TestNetworkAsync(TestNetworkEventArgsVar);

				DAFKFAAEPLOFPCJHNCGGMOCAGFEMEFCANPBN.Value = 33;
				// DoEvents lets the label and progress bar repaint between the blocking steps; it
				// also lets other handlers run while the test is in progress.
				Application.DoEvents();
				if (!TestNetworkEventArgsVar.Passed) {
					CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.ForeColor = Color.Red;
					CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.Text = "Failed";
					JAOOIHBKDCNHPOHIJOCNCOEJHGNECMFMJGMI.Text = Resources.GMFIOGDCBPLACEHICBMOONELNGEIDBNJOLBC();
					JAOOIHBKDCNHPOHIJOCNCOEJHGNECMFMJGMI.Visible = true;
					EnableManualControls();
				} else {
					CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.Text = "Sending Test Email...";
					Application.DoEvents();
					//Test the actual email and server
					TestEmailEventArgs TestEmailEventArgsVar = new TestEmailEventArgs();
					TestEmailEventArgsVar.Emailsettings.EmailAddress = NLEBKFDCIDMHENDHJNODHLIFNCCDHPFMLJCD.Text;
					ComboBoxItem serverItem = (ComboBoxItem)DJNJODKJJADEHIFMGNFPEJOFGJPKDLLBNKEB.SelectedItem;
					ServerType type = new ServerType(serverItem.ItemValue.ToString(), serverItem.ItemDisplay);
					TestEmailEventArgsVar.Emailsettings.EmailServerType = type;
					TestEmailEventArgsVar.Emailsettings.Name = LHKMGCFADBEOBPGMNKDEOBOICANBGGAMAPOF.Text;
					TestEmailEventArgsVar.Emailsettings.OutgoingRequiresAuthentification = LBPJHKHPBJPJKEPGCAJFEHAKALNFHEOLDDFF.Checked;
					TestEmailEventArgsVar.Emailsettings.Password = AKHKPFBGNEJNMCJOPCNJOCMAJMJKBCDACDBI.Text;
					TestEmailEventArgsVar.Emailsettings.ServerIncomingAddress = HDPKDJHNDHJFCALOPPLPMOFIFJAEMCNILPJD.Text;
					// int.Parse throws on an empty port box; the key filter blocks non-digits but
					// not empty text or values above int range.
					TestEmailEventArgsVar.Emailsettings.ServerIncomingPort = int.Parse(ALBJNHNIGJAAIDELEMDADHKMLNFJMJMCCCEK.Text);
					TestEmailEventArgsVar.Emailsettings.ServerOutgoingAddress = IMKPICHFANBCBDHEGLAHHHGMKPCFIIEBOGMG.Text;
					TestEmailEventArgsVar.Emailsettings.ServerOutgoingPort = int.Parse(DIDJPKJBKHPDMHKIJMEJHLFCCICOPJGCKDAI.Text);
					TestEmailEventArgsVar.Emailsettings.UserID = LJNHJOKICGFHKALEBHJEIGDEKEDCBFOKMFDA.Text;
					TestEmailEventArgsVar.Emailsettings.UseSSL = OHIGMDLICJKMCFIEPJFPJKCGBHGFOLGEMHCB.Checked;
					TestEmailEventArgsVar.Emailsettings.OutgoingUseSSL = OAPJELDEKGMOGDEKLEONFLDEIJNKFOHGLOIL.Checked;
					TestEmailEventArgsVar.Emailsettings.OutgoingUserID = KJGKCFFECICHIBMBPJKBMLNNOLMOMMMLOJIP.Text;
					TestEmailEventArgsVar.Emailsettings.OutgoingPassword = DNPKBJPKOANODDCDIJBAFKLFFKFIEELBGHNM.Text;
					TestEmailEventArgsVar.Message = new TorraTiaMailMessage(TestEmailEventArgsVar.Emailsettings.EmailAddress, TestEmailEventArgsVar.Emailsettings.EmailAddress, Resources.OGDJDHNKCEJNEGLHLLAMIDBLKEJNCIAGLDNP(), Resources.JPFEEAHKBIIELMEIPCAKBMNLDPBMCONCCNLE(), Resources.HHCNIANNBFHKAHFDPDLFIOFBHJMKBNAEEILB());
					GFFMDNOFJACDEPJHBFMFJDKNPJOFNELIFJMP.SendTestEmailAsync(TestEmailEventArgsVar);

					DAFKFAAEPLOFPCJHNCGGMOCAGFEMEFCANPBN.Value = 66;
					Application.DoEvents();
					if (TestEmailEventArgsVar.Passed) {
						CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.Text = "Retrieving Test Email...";
						Application.DoEvents();
						//Test retrieval of the email we just sent
						TestEmailEventArgs TestEmailEventArgsVar3 = new TestEmailEventArgs();
						// Retrieval reuses the exact settings that sent the message, so both
						// checks test the same account.
						TestEmailEventArgsVar3.Emailsettings = TestEmailEventArgsVar.Emailsettings;
						GFFMDNOFJACDEPJHBFMFJDKNPJOFNELIFJMP.ReceiveTestEmailAsync(TestEmailEventArgsVar3);
						// Controls come back before the result is shown, on both pass and fail of
						// the retrieval.
						EnableManualControls();
						DAFKFAAEPLOFPCJHNCGGMOCAGFEMEFCANPBN.Value = 100;
						Application.DoEvents();
						if (TestEmailEventArgsVar3.Passed) {
							BCJOACBCPIEKHGAFECDMGHEJINALCALCGDPB = true;
							CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.ForeColor = Color.Green;
							CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.Text = "Passed";
							//pass back literal EmailSettings.
                            EmailSettings = TestEmailEventArgsVar.Emailsettings;
						} else {
							CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.ForeColor = Color.Red;
							CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.Text = "Failed";
							JAOOIHBKDCNHPOHIJOCNCOEJHGNECMFMJGMI.Text = Resources.DEGMFHOAFINNCBLEOPFNHCFCOAMGOBJPDACP() + Environment.NewLine + TestEmailEventArgsVar.EmailServerErrorMessage;
							JAOOIHBKDCNHPOHIJOCNCOEJHGNECMFMJGMI.Visible = true;
						}
					} else {
						CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.ForeColor = Color.Red;
						CHJONGBFJLFEAPKGBPLIHFADCPLIEMCGHJCD.Text = "Failed";
						JAOOIHBKDCNHPOHIJOCNCOEJHGNECMFMJGMI.Text = Resources.EPLKOLJNBCDKHAPOEEBCBGBBPBLLPFBIKJPI() + Environment.NewLine + TestEmailEventArgsVar.EmailServerErrorMessage;
						JAOOIHBKDCNHPOHIJOCNCOEJHGNECMFMJGMI.Visible = true;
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
			BCJOACBCPIEKHGAFECDMGHEJINALCALCGDPB = false;
        }
        private void OnCancelClick(object sender, EventArgs args) {
			// Unsubscribe before closing so the director drops this dialog's handler.
			EmailDirector.UnSubscribe(GFFMDNOFJACDEPJHBFMFJDKNPJOFNELIFJMP);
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
			BLAJHOHOAAMJMAOHFGOLPFMGBBBLEGIIMDLA.Enabled = true;
			GJOEOOIICMEBHAEIDOKFJFIEDPIGOCKAABKB.Enabled = true;
			FBEMINACOHJCJJNEOODOLDPLNGLNDPGGGBDC.Enabled = true;
			ComboBoxItem item = (ComboBoxItem)DJNJODKJJADEHIFMGNFPEJOFGJPKDLLBNKEB.SelectedItem;
			// Sets the standard plain-text incoming port for the chosen protocol: 143 for IMAP,
			// 110 for POP. Unlike the manual test, these comparisons are case sensitive.
			if (string.Compare(item.ItemValue.ToString(), "IMAP") == 0) {
				ALBJNHNIGJAAIDELEMDADHKMLNFJMJMCCCEK.Text = "143";
			} else if (string.Compare(item.ItemValue.ToString(), "POP") == 0) {
				ALBJNHNIGJAAIDELEMDADHKMLNFJMJMCCCEK.Text = "110";
			} else if (string.Compare(item.ItemValue.ToString(), "OUTLOOK") == 0) {
				NEBONINEPBFGHBMBLFLCLGJBJAKKFOOOGLGJ(WizardPageType.Outlook);
				PJNHIMFDBIFBOMMEOAAIPBLIFNONAONIFFEM.Checked = true;
			}
        }
        private void OnSettingChanged(object sender, EventArgs args) {
			OnSettingsKeyDown(this, new KeyEventArgs(Keys.A));
		}

        private void OnOutgoingAuthenticationChanged(object sender, EventArgs args) {
			OnSettingsKeyDown(this, new KeyEventArgs(Keys.A));
			KJGKCFFECICHIBMBPJKBMLNNOLMOMMMLOJIP.Enabled = LBPJHKHPBJPJKEPGCAJFEHAKALNFHEOLDDFF.Checked;
			DNPKBJPKOANODDCDIJBAFKLFFKFIEELBGHNM.Enabled = LBPJHKHPBJPJKEPGCAJFEHAKALNFHEOLDDFF.Checked;
			if (LBPJHKHPBJPJKEPGCAJFEHAKALNFHEOLDDFF.Checked) {
				// Restores the outgoing credentials from the last accepted settings rather than
				// leaving the boxes empty.
				KJGKCFFECICHIBMBPJKBMLNNOLMOMMMLOJIP.Text = EmailSettings.OutgoingUserID;
				DNPKBJPKOANODDCDIJBAFKLFFKFIEELBGHNM.Text = EmailSettings.OutgoingPassword;
			} else {
				KJGKCFFECICHIBMBPJKBMLNNOLMOMMMLOJIP.Text = "";
				DNPKBJPKOANODDCDIJBAFKLFFKFIEELBGHNM.Text = "";
			}
			// Repeats the reset done above, so the flag stays cleared after the field edits.
			BCJOACBCPIEKHGAFECDMGHEJINALCALCGDPB = false;
        }
        private void OnOptionChanged(object sender, EventArgs args) {
		}
        private void OnUseOutlookChanged(object sender, EventArgs args) {
			// Turning Outlook on disables the alternate option and always unticks it.
			IFMOLDPOPLEGHMHAHIBCBMJFPLOLCJMLLIJN.Enabled = !PJNHIMFDBIFBOMMEOAAIPBLIFNONAONIFFEM.Checked;
			CELBJKDMBHDPAIJKLCBDIECCLIEDCIGALEKP.Enabled = !PJNHIMFDBIFBOMMEOAAIPBLIFNONAONIFFEM.Checked;
			CELBJKDMBHDPAIJKLCBDIECCLIEDCIGALEKP.Checked = false;
        }
        private void OnOutlookTestClick(object sender, EventArgs args) {
			//First check the Internet availability
			this.Cursor = Cursors.WaitCursor;
			ADIHFDJJJJDLMOGCFLFMADODJHJOCPLCCHCB.Visible = false;
			HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.Text = "";
			HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.Refresh();
			HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.ForeColor = Color.Black;
			HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.Text = "Testing Network...";
			DDOOFJNOJHLJGGMAHDLDBJNHGCODCONDHJGI.Visible = true;
			DDOOFJNOJHLJGGMAHDLDBJNHGCODCONDHJGI.Value = 0;
			TestNetworkEventArgs TestNetworkEventArgsVar = new TestNetworkEventArgs();
			GFFMDNOFJACDEPJHBFMFJDKNPJOFNELIFJMP.TestNetworkAsync(TestNetworkEventArgsVar);

			DDOOFJNOJHLJGGMAHDLDBJNHGCODCONDHJGI.Value = 33;
			Application.DoEvents();
			if (!TestNetworkEventArgsVar.Passed) {
				HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.ForeColor = Color.Red;
				HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.Text = "Failed";
				ADIHFDJJJJDLMOGCFLFMADODJHJOCPLCCHCB.Text = Resources.GMFIOGDCBPLACEHICBMOONELNGEIDBNJOLBC();
				ADIHFDJJJJDLMOGCFLFMADODJHJOCPLCCHCB.Visible = true;
				// Re-enables the manual-page controls even though this test runs from the Outlook
				// page.
				EnableManualControls();
				this.Cursor = Cursors.Default;
			} else {
				HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.Text = "Sending Test Email...";
				Application.DoEvents();
				//Test the actual email and server
				TestEmailEventArgs TestEmailEventArgsVar = new TestEmailEventArgs();
				// Indexes Items directly; with nothing selected, SelectedIndex is -1 and this
				// throws.
				ComboBoxItem serverItem = (ComboBoxItem)NHIIOHFMLBGEMBMEENFKOOGJDILJLHGHOBIA.Items[NHIIOHFMLBGEMBMEENFKOOGJDILJLHGHOBIA.SelectedIndex];
				// For Outlook the chosen account's value is used as the address, so the test mail
				// goes from and to that account.
				TestEmailEventArgsVar.Emailsettings.EmailAddress = serverItem.ItemValue.ToString();
				ServerType type = new ServerType("OUTLOOK", "OUTLOOK");
				TestEmailEventArgsVar.Emailsettings.EmailServerType = type;
				TestEmailEventArgsVar.Emailsettings.Name = LHKMGCFADBEOBPGMNKDEOBOICANBGGAMAPOF.Text;
				TestEmailEventArgsVar.Message = new TorraTiaMailMessage(TestEmailEventArgsVar.Emailsettings.EmailAddress, TestEmailEventArgsVar.Emailsettings.EmailAddress, Resources.OGDJDHNKCEJNEGLHLLAMIDBLKEJNCIAGLDNP(), Resources.JPFEEAHKBIIELMEIPCAKBMNLDPBMCONCCNLE(), Resources.HHCNIANNBFHKAHFDPDLFIOFBHJMKBNAEEILB());
				GFFMDNOFJACDEPJHBFMFJDKNPJOFNELIFJMP.SendTestEmailAsync(TestEmailEventArgsVar);

				DDOOFJNOJHLJGGMAHDLDBJNHGCODCONDHJGI.Value = 66;
				Application.DoEvents();
				if (TestEmailEventArgsVar.Passed) {
					HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.Text = "Retrieving Test Email...";
					Application.DoEvents();
					//Test retrieval of the email we just sent
					TestEmailEventArgs TestEmailEventArgsVar3 = new TestEmailEventArgs();
					TestEmailEventArgsVar3.Emailsettings = TestEmailEventArgsVar.Emailsettings;
					GFFMDNOFJACDEPJHBFMFJDKNPJOFNELIFJMP.ReceiveTestEmailAsync(TestEmailEventArgsVar3);
					EnableManualControls();
					DDOOFJNOJHLJGGMAHDLDBJNHGCODCONDHJGI.Value = 100;
					Application.DoEvents();
					if (TestEmailEventArgsVar3.Passed) {
						BCJOACBCPIEKHGAFECDMGHEJINALCALCGDPB = true;
						HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.ForeColor = Color.Green;
						HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.Text = "Passed";
                        EmailSettings = TestEmailEventArgsVar.Emailsettings;
					} else {
						HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.ForeColor = Color.Red;
						HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.Text = "Failed";
						ADIHFDJJJJDLMOGCFLFMADODJHJOCPLCCHCB.Text = Resources.DEGMFHOAFINNCBLEOPFNHCFCOAMGOBJPDACP() + Environment.NewLine + TestEmailEventArgsVar.EmailServerErrorMessage;
						ADIHFDJJJJDLMOGCFLFMADODJHJOCPLCCHCB.Visible = true;
					}
				} else {
					HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.ForeColor = Color.Red;
					HJMNOHLCEEBCJBLGAHKCNOCJBCMAOEEBBFJD.Text = "Failed";
					ADIHFDJJJJDLMOGCFLFMADODJHJOCPLCCHCB.Text = Resources.EPLKOLJNBCDKHAPOEEBCBGBBPBLLPFBIKJPI() + Environment.NewLine + TestEmailEventArgsVar.EmailServerErrorMessage;
					ADIHFDJJJJDLMOGCFLFMADODJHJOCPLCCHCB.Visible = true;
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
