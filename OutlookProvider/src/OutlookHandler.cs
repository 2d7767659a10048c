using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Timers;
using System.ComponentModel;
using System.Runtime.InteropServices;
using com.torratia.emaillibrary; 
using com.torratia.logginghandler;
using com.torratia.emaillistener;
using System.Threading;

namespace OutlookProvider
{
    /// <summary>
    /// Wraps one Outlook session logged on to the default profile. It reads unread mail from an
    /// account's Inbox, sends through the account whose SMTP address matches, and deletes mail by
    /// entry ID.
    /// </summary>
    public class OutlookHandler
    {
        #region Events
        public delegate void ErrorHandlerEvent(object source, Exception exception);
        public event ErrorHandlerEvent ErrorHandler;

        public delegate void LoggingHandlerEvent(object source, string message);
        public event LoggingHandlerEvent LoggingHandler;

        public delegate void SendEmailCompleteEvent(object source, AsyncCompletedEventArgs args);
        public event SendEmailCompleteEvent SendEmailComplete;
        #endregion

        #region Private Variables
        /// <summary>
        /// Holds the entry ID of every mail GetEmails has already returned, so each unread mail is
        /// handed out once per instance. Only the finalizer clears it; removing an ID lets a mail
        /// that is still unread be returned again.
        /// </summary>
        public List<string> EntryIDs = new List<string>();

        private BackgroundWorker processOutlookEmailWorker;

        private Microsoft.Office.Interop.Outlook.Application outlookApplication;
        private Microsoft.Office.Interop.Outlook.NameSpace outlookNamespace;
        private string outlookHandlerTempFolder = Path.Combine(Path.GetTempPath(), "torratia");

        private System.Timers.Timer purgeFilesTimer;

        /// <summary>
        /// This is a second Outlook instance, used only by CreateEmail. As a field initializer it
        /// runs before the constructor body, so a failure here throws before the logon is
        /// attempted.
        /// </summary>
        private Outlook._Application outlookApplicationLate = new Microsoft.Office.Interop.Outlook.ApplicationClass();
        #endregion

        #region Public Properties
        /// <summary>
        /// Only this property creates the folder. CleanupFolders and SaveAsMsg use the field
        /// directly and do not create it.
        /// </summary>
        public string OutlookHandlerTempFolder
        {
            get
            {
                if (!Directory.Exists(this.outlookHandlerTempFolder))
                {
                    Directory.CreateDirectory(this.outlookHandlerTempFolder);
                }
                return this.outlookHandlerTempFolder;
            }
        }

        /// <summary>
        /// Counts every item in the profile's default Inbox, read or unread, and never an
        /// account-specific Inbox.
        /// </summary>
        public int IncomingEmailCount
        {
            get
            {
                Microsoft.Office.Interop.Outlook.MAPIFolder outlookFolder;
                outlookFolder = this.outlookNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
                return outlookFolder.Items.Count;
            }
        }

        public int UnReadEmailCount
        {
            get
            {
                Microsoft.Office.Interop.Outlook.MAPIFolder outlookFolder;
                outlookFolder = this.outlookNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
                return outlookFolder.UnReadItemCount;
            }
        }
        #endregion

        #region Constructor and Destructor
        public OutlookHandler()
        {
            try
            {   
                this.processOutlookEmailWorker = new BackgroundWorker();
                this.outlookHandlerTempFolder = Path.Combine(Path.GetTempPath(), "torratia");

                //log on to the default profile.
                this.outlookApplication = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                // Outlook accepts only the MAPI namespace type here.
                this.outlookNamespace = outlookApplication.GetNamespace("mapi");
                // No logon dialog is shown (showDialog false), and a new session is requested
                // (newSession true).
                this.outlookNamespace.Logon(outlookApplication.DefaultProfileName, Type.Missing, false, true);  

                processOutlookEmailWorker.DoWork += new DoWorkEventHandler(processOutlookEmailWorkerDoWork);
                processOutlookEmailWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(processOutlookEmailWorkerRunWorkerCompleted);
                processOutlookEmailWorker.ProgressChanged += new ProgressChangedEventHandler(processOutlookEmailWorkerProgressChanged);

                purgeFilesTimer = new System.Timers.Timer();
                purgeFilesTimer.Elapsed += new ElapsedEventHandler(PurgeFilesTimerTick);
                purgeFilesTimer.Interval = 900000; // 15 minutes
                purgeFilesTimer.Enabled = true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// For Exchange entries, Address holds the Exchange form rather than an SMTP address.
        /// GetEmails resolves SMTP separately.
        /// </summary>
        public string GetEmailAddress(string emailAddressID)
        {
            Microsoft.Office.Interop.Outlook.Recipient emailRecipient;
            emailRecipient = this.outlookNamespace.GetRecipientFromID(emailAddressID);
            return emailRecipient.Address;
        }

        private void PurgeFilesTimerTick(object sender, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// Removes every file in the temp folder. One locked file does not stop the rest, and a
        /// missing folder makes GetFiles throw into the outer catch.
        /// </summary>
        private void CleanupFolders()
        {
            try
            {
                string[] files = Directory.GetFiles(this.outlookHandlerTempFolder);
                foreach (string file in files)
                {
                    try
                    {
                        // GetFiles returns full paths, and Path.Combine returns an absolute second
                        // argument unchanged, so this is the file's own path.
                        File.Delete(Path.Combine(this.outlookHandlerTempFolder, file));
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs on the finalizer thread. Every failure is swallowed because an exception escaping a
        /// finalizer ends the process. Logoff must come before the references are dropped.
        /// </summary>
        ~OutlookHandler()
        {
            try
            {
                purgeFilesTimer.Enabled = false;
                outlookNamespace.Logoff();
                this.EntryIDs.Clear();
                outlookNamespace = null;
                outlookApplication = null;
                CleanupFolders();
            }
            catch
            {

            }
        }
        #endregion

        #region Email Functions

        private void SaveAsMsg(Outlook.MailItem emailItem)
        {
            try
            {
                // The file is named by the mail's EntryID with no extension, and any failure is
                // ignored.
                emailItem.SaveAs(Path.Combine(outlookHandlerTempFolder, emailItem.EntryID), Outlook.OlSaveAsType.olMSG);
            }
            catch
            { }
        }



        void processOutlookEmailWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// The sender is the worker that finished. If DoWork threw, e.Error carries that exception,
        /// since BackgroundWorker captures it.
        /// </summary>
        void processOutlookEmailWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (SendEmailComplete != null)
            {
                SendEmailComplete(sender, e);
            }
        }

        /// <summary>
        /// The argument must be a List&lt;object&gt; holding [0] an OutlookEmailWrapper and [1] the
        /// sender address. Unlike SendEmail, there is no fallback to the default account: if no
        /// account matches (case-insensitive), this throws.
        /// </summary>
        void processOutlookEmailWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                OutlookEmailWrapper email; 
                List<object>arguments = (List<object>)e.Argument;
                email = (OutlookEmailWrapper)arguments[0];
                string senderEmailAddress = arguments[1].ToString();
                foreach (Outlook.Account account in this.outlookNamespace.Accounts)
                {
                    if (String.Compare(account.SmtpAddress, senderEmailAddress, true) == 0)
                    {
                        email.OutlookEmailItem.SendUsingAccount = account;
                        email.OutlookEmailItem.Send();
                        // Pushes the Outbox out now instead of waiting for the next scheduled
                        // send; false suppresses the progress dialog.
                        this.outlookNamespace.SendAndReceive(false);
                        
                        //cleanup
                        try
                        {
                            if(File.Exists(email.MessagePath))
                            {
                                File.Delete(email.MessagePath);
                            }
                        }
                        catch(Exception ex)
                        {
                            Logger.Write(ex.ToString(), com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                        }

                        try
                        {
                            if (File.Exists(email.ServerDataPath))
                            {
                                File.Delete(email.ServerDataPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Write(ex.ToString(), com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                        }

                        foreach (AttachmentFilePathObject attachmentFilePathObject in email.AttachmentFilePathObjects)
                        {
                            try
                            {
                                if (File.Exists(attachmentFilePathObject.FilePath))
                                {
                                    File.Delete(attachmentFilePathObject.FilePath);
                                }

                            }
                            catch (Exception ex)
                            {
                                Logger.Write(ex.ToString(), com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                            }
                        }
                        // Returns before the throw below, which is reached only when no account
                        // matched.
                        return;
                    }
                }
                throw new Exception(String.Format("No Outlook account has the address '{0}'", senderEmailAddress));
            }
            catch(Exception ex)
            {
                Logger.Write(ex.ToString(), com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                // Rethrown so that BackgroundWorker reports it through RunWorkerCompleted as
                // e.Error.
                throw;
            }
        }

        public List<string> GetProfileAccountNames()
        {
            List<string> profileAccountNames = new List<string>();
            try
            {
                foreach (Outlook.Account account in this.outlookNamespace.Accounts)
                {
                    profileAccountNames.Add(account.SmtpAddress);
                }
            }
            catch (System.Exception ex)
            {
                // Callers receive a plain System.Exception carrying only the message, so a
                // COMException cannot be caught by type here.
                throw new System.Exception(ex.Message);
            }

            return profileAccountNames;
        }

        /// <summary>
        /// Creates a new email item
        /// </summary>
        /// <returns></returns>
        public Outlook.MailItem CreateEmail()
        {
            // The item comes from outlookApplicationLate, not from the instance that was logged on
            // in the constructor.
            return (Outlook.MailItem)this.outlookApplicationLate.CreateItem(Outlook.OlItemType.olMailItem);
        }

        private Microsoft.Office.Interop.Outlook.MAPIFolder GetOutlookFolder(string accountEmailAddress)
        {
            // An empty address keeps the default Inbox. A null address throws at Length. An
            // address matching no account also falls back to the default Inbox without any error.
            Microsoft.Office.Interop.Outlook.MAPIFolder outlookFolder = this.outlookNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);

            if (accountEmailAddress.Length > 0)
            {
                bool found = false;
                foreach (Microsoft.Office.Interop.Outlook.Account account in this.outlookNamespace.Accounts)
                {
                    if (found)
                    {
                        break;
                    }
                    if (String.Compare(account.SmtpAddress, accountEmailAddress, true) == 0)
                    {
                        // Session.Folders lists every store in the session, so the store is chosen
                        // by its name equalling the account's DisplayName, and then its child
                        // "Inbox" is taken.
                        foreach (Microsoft.Office.Interop.Outlook.Folder folder in account.Session.Folders)
                        {
                            if (found)
                            {
                                break;
                            }
                            if (String.Compare(folder.Name, account.DisplayName, true) == 0)
                            {
                                foreach (Microsoft.Office.Interop.Outlook.Folder customFolder in folder.Folders)
                                {
                                    if (String.Compare(customFolder.Name, "Inbox", true) == 0)
                                    {
                                        outlookFolder = customFolder;
                                        // Setting found ends both outer loops, so the first match
                                        // wins.
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return outlookFolder;
        }

        /// <summary>
        /// Gets new unread emails from folder
        /// </summary>
        /// <returns></returns>
        public List<OutlookEmailWrapper> GetEmails(string accountEmailAddress, out string errorMessage)
        {
            // Never returns null. Failures are reported through errorMessage alongside whatever
            // was collected before the failure.
            errorMessage = "";
            List<OutlookEmailWrapper> returnableEmails = new List<OutlookEmailWrapper>();
            try
            {
                Microsoft.Office.Interop.Outlook.MAPIFolder outlookFolder = GetOutlookFolder(accountEmailAddress);
                // The folder is resolved first, then a send/receive runs before the unread filter
                // is taken.
                this.outlookNamespace.SendAndReceive(false);

                Microsoft.Office.Interop.Outlook.Items items = outlookFolder.Items;
                items = items.Restrict("[Unread] = true");

                // Outlook collections are 1-based, so the indices run from 1 to Count inclusive.
                for (int z = 1; z <= items.Count; z++)
                {
                    try
                    {
                        // Items that are not mail, such as meeting requests and reports, fail this
                        // cast and are skipped by the InvalidCastException catch.
                        Outlook.MailItem outlookMail = (Outlook.MailItem)items[z];
                        if (!this.EntryIDs.Contains(outlookMail.EntryID))
                        {
                            string logMsg = string.Format("Found Outlook Email:{0} with {1} attachment(s)", outlookMail.Subject, outlookMail.Attachments.Count.ToString());
                            LogMessage(logMsg);
                            OutlookEmailWrapper wrapper = new OutlookEmailWrapper(outlookMail);
                            // "EX" marks an Exchange sender. Its primary SMTP address replaces
                            // FromEmailAddress; if it cannot be resolved, the value the wrapper
                            // set is kept.
                            if (outlookMail.SenderEmailType == "EX")
                            {
                                Microsoft.Office.Interop.Outlook.Recipient recip;
                                recip = this.outlookNamespace.CreateRecipient(outlookMail.SenderEmailAddress);
                                if (recip.Resolve() && (recip.AddressEntry.GetExchangeUser() != null))
                                {
                                    wrapper.FromEmailAddress = recip.AddressEntry.GetExchangeUser().PrimarySmtpAddress;
                                    LogMessage(wrapper.FromEmailAddress);
                                    LogMessage(recip.AddressEntry.Address);
                                }
                                else
                                {
                                    LogMessage("Not Resolved");
                                }
                            }
                            // The ID is recorded only after wrapping succeeds, so a mail whose
                            // handling threw is offered again on the next call.
                            EntryIDs.Add(outlookMail.EntryID);
                            returnableEmails.Add(wrapper);

                        }
                    }
                    catch (InvalidCastException)
                    { }
                    catch (Exception ex)
                    {
                        ProcessErrorHandler(ex);
                    }
                }
            }
            catch(System.Runtime.InteropServices.COMException)
            {
                // Any COM failure is reported with this fixed text instead of the exception.
                errorMessage = "Microsoft Outlook is not responding";

            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
            }
            return returnableEmails;
        }

        /// <summary>
        /// Gets the email at the given position (1-based) of the Inbox
        /// </summary>
        public OutlookEmailWrapper GetEmail(int messageNum)
        {
            // Indexes all items in the default Inbox, not only unread ones. The position is
            // 1-based; a position out of range throws, and a non-mail item throws
            // InvalidCastException.
            Microsoft.Office.Interop.Outlook.Items items = GetOutlookFolder("").Items;
            return new OutlookEmailWrapper((Outlook.MailItem)items[messageNum]);
        }

        /// <summary>
        /// Sends a test email
        /// </summary>
        /// <param name="wrapper"></param>
        /// <param name="args"></param>
        public void SendTestEmail(OutlookEmailWrapper wrapper, TestEmailEventArgs args)
        {
            // SendEmail falls back to the item's own account when no address matches, so the send
            // can succeed even if Emailsettings.EmailAddress names no account.
            try
            {
                string errorMessage = "";
                SendEmail(wrapper, args.Emailsettings.EmailAddress, out errorMessage);
                
                if (errorMessage.Length > 0)
                {
                    args.EmailServerErrorMessage = errorMessage;
                    args.Passed = false;
                    return;
                }

                this.outlookNamespace.SendAndReceive(false);
                // Passed is set before cleanup, so a failed temp-file delete is only logged and
                // does not fail the test.
                args.Passed = true;

                try
                {
                    if (File.Exists(wrapper.MessagePath))
                    {
                        File.Delete(wrapper.MessagePath);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.ToString(), com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                }

                try
                {
                    if (File.Exists(wrapper.ServerDataPath))
                    {
                        File.Delete(wrapper.ServerDataPath);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.ToString(), com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                }
            }
            catch (Exception ex)
            {
                args.EmailServerErrorMessage = ex.Message;
                args.Passed = false;
            }
        }

        public void SendEmailAsync(OutlookEmailWrapper wrapper, string senderEmailAddress, out string errorMessage)
        {
            // errorMessage reports only failures to start the worker. Send failures arrive through
            // SendEmailComplete as args.Error.
            errorMessage = "";
            try
            {
                List<object> arguments = new List<object>();
                arguments.Add(wrapper);
                arguments.Add(senderEmailAddress);

                // Each call gets its own worker, so sends can run concurrently. RunWorkerCompleted
                // is raised on the synchronization context current at RunWorkerAsync; on a
                // WinForms UI thread, that is the UI thread.
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(processOutlookEmailWorkerDoWork);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(processOutlookEmailWorkerRunWorkerCompleted);
                bw.RunWorkerAsync(arguments);
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
                ProcessErrorHandler(ex);
            }
        }

        public void SendEmail(OutlookEmailWrapper wrapper, string senderEmailAddress, out string errorMessage)
        {
            // If no account matches, the item is sent with whatever account it already has. There
            // is no send/receive and no temp-file cleanup here.
            errorMessage = "";
            try
            {
                
                foreach (Outlook.Account account in this.outlookNamespace.Accounts)
                {
                    if (String.Compare(account.SmtpAddress, senderEmailAddress, true) == 0)
                    {
                        wrapper.OutlookEmailItem.SendUsingAccount = account;
                        wrapper.OutlookEmailItem.Send();
                        return;
                    }
                }
                wrapper.OutlookEmailItem.Send();
            }
            catch(Exception ex)
            {
                errorMessage = ex.ToString();
            }
        }

        public void ReceiveTestEmail(TestEmailEventArgs testEmailEventArgs)
        {
            // Polls every 3 seconds until a mail arrives, an error occurs, or about 30 seconds
            // pass, which gives roughly ten polls. Any unseen unread mail passes the test, not
            // just the test mail.
            DateTime start = DateTime.Now;
            testEmailEventArgs.Passed = false;
            TimeSpan elapsed;
            List<OutlookEmailWrapper> emails;
            string errorMessage = "";
            do
            {
                // Mail picked up here is recorded in EntryIDs, so later GetEmails calls on this
                // instance will not return it.
                emails = GetEmails(testEmailEventArgs.Emailsettings.EmailAddress, out errorMessage);
                if (emails.Count == 0)
                {
                    Thread.Sleep(3000);
                }
                elapsed = DateTime.Now.Subtract(start);
            }
            while ((emails.Count == 0) && (elapsed.TotalSeconds < 30) && (errorMessage.Length == 0));
            if ((emails.Count > 0) && (errorMessage.Length == 0))
            {
                testEmailEventArgs.Passed = true;
            }
        }

        #endregion

        #region Logging
        private void LogMessage(string message)
        {
            // The handler runs on the caller's thread, which inside GetEmails can be a worker
            // thread.
            if (LoggingHandler != null)
            {
                LoggingHandler(this, message);
            }
        }

        private void ProcessErrorHandler(Exception exception)
        {
            if (ErrorHandler != null)
            {
                ErrorHandler(this, exception);
            }
        }
        #endregion

        #region CancelProcessing
        public static void CancelProcessing()
        {
        }
        #endregion

        public void DeleteEmail(string messageID, string accountEmailAddress, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                // Scans all items in the account's folder, not only unread ones. If nothing
                // matches, it returns with an empty errorMessage, and errors on individual items,
                // including non-mail items, are swallowed.
                this.LogMessage(string.Format("Deleting Message with ID '{0}'", messageID));
                Microsoft.Office.Interop.Outlook.MAPIFolder outlookFolder = GetOutlookFolder(accountEmailAddress);
                Microsoft.Office.Interop.Outlook.Items items = outlookFolder.Items;
                for (int z = 1; z <= items.Count; z++)
                {
                    try
                    {
                        Outlook.MailItem outlookMail = (Outlook.MailItem)items[z];

                        if (outlookMail.EntryID == messageID)
                        {
                            // Delete shifts the indices of the collection, so returning straight
                            // after it keeps the loop from skipping or misreading items.
                            outlookMail.Delete();
                            this.LogMessage("Message Deleted");
                            return;
                        }
                    }
                    catch
                    { }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
                ProcessErrorHandler(ex);
            }
        }

        public void DeleteEmail(OutlookEmailWrapper wrapper, string accountEmailAddress, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                this.LogMessage(string.Format("Deleting Message '{0}'", wrapper.OutlookEmailItem.Subject)); 
                Microsoft.Office.Interop.Outlook.MAPIFolder outlookFolder = GetOutlookFolder(accountEmailAddress);
                Microsoft.Office.Interop.Outlook.Items items = outlookFolder.Items;
                for (int z = 1; z <= items.Count; z++)
                {
                    try
                    {
                        Outlook.MailItem outlookMail = (Outlook.MailItem)items[z];
                        // Logs every item scanned until the match, so a large folder produces one
                        // line per mail.
                        this.LogMessage(string.Format("Incoming Message (wrapper):{0} - Item Message:{1}", wrapper.ID, outlookMail.EntryID)); 
                        if (outlookMail.EntryID == wrapper.ID)
                        {
                            outlookMail.Delete();
                            this.LogMessage(string.Format("Message Deleted: '{0}'", wrapper.OutlookEmailItem.Subject)); 
                            return;
                        }
                    }
                    catch
                    { }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
                ProcessErrorHandler(ex);
            }
        }
    }
}
