/*
 * Adapts an Outlook profile, reached through OutlookProvider.OutlookHandler, to the
 * email-extension interface that a ProcessEmail host drives by raising events. Subscribe connects
 * the host's request events to handlers here. Each handler forwards to a member that either calls
 * the lazily created OutlookHandler or returns a fixed result. Messages cross between the two
 * models through the MapEmailMessage overloads: Outlook MailItems become TorraTiaMailMessage
 * objects, and outgoing messages become new MailItems wrapped together with their paths.
 * Attachments pass through files in the handler's temp folder. Subscribe has to run first, because
 * the handlers, logging and mapping code use the emailProcessor field it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Mail;
using System.Diagnostics;
using System.ComponentModel;
using com.torratia.emaillistener;
using com.torratia.emaillibrary;
using com.torratia.logginghandler;
using Chilkat;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using Categories = com.torratia.logginghandler.Categories;

namespace com.torratia.outlook.email
{
    /// <summary>
    /// Registers as the plug-in of type OUTLOOK. Reading and sending go through the local Outlook
    /// profile, so the server, port and credential members of the base class are no-ops or fixed
    /// answers here.
    /// </summary>
    [PlugIn(Author = "TorraTia.com", Name = "Outlook Email Handler", Type = "OUTLOOK", Description = "Handles Outlook Emails")]
    public class EmailOutlook : EmailExtensionBase
    {
        #region Declarations

        /// <summary>
        /// Host set by Subscribe and null until then. Handlers, mapping and log forwarding call it
        /// without a null check.
        /// </summary>
        ProcessEmail emailProcessor;
        /// <summary>
        /// Backing field for the OutlookHandler property, which creates it on first use.
        /// </summary>
        OutlookProvider.OutlookHandler outlookHandler;
        string _accountName;

        #endregion


        #region Constructor

        /// <summary>
        /// Names the extension through Initialize and sets the server type key to OUTLOOK. It also
        /// hooks the base class percent-done event so that send progress reaches the host.
        /// </summary>
        public EmailOutlook()
        {
            _accountName = "";
            Initialize("Default Outlook Email");

            ServerType = new ServerType("OUTLOOK", "OUTLOOK");
            OnPercentDoneSend += new EmailExtensionBase.OnPercentDoneSendEventHandler(EmailOutlook_OnPercentDoneSend);
        }

        #endregion

        /// <summary>
        /// Passes the percentage to the host's outgoing trace as text. Because it uses
        /// emailProcessor, progress raised before Subscribe would hit a null field.
        /// </summary>
        void EmailOutlook_OnPercentDoneSend(MailPercentDoneEventArgs e)
        {
            emailProcessor.emailExtension_EmailOutgoingTrace(this, e.PercentDone.ToString());
        }
        /// <summary>
        /// A host will call this to subscribe to events
        /// </summary>
        /// <param name="host"></param>
        public override void Subscribe(object host)
        {
            //Had to cast as ProcessEmail to access GetEmail event available in ProcessEmail
            emailProcessor = (ProcessEmail)host;
            // Every request event of the host is bound to a handler below. Calling Subscribe twice
            // on the same host adds each handler twice, so every request would then run twice.
            emailProcessor.GetEmail += new EventDelegates.GetEmailEvent(emailProcessor_GetEmail);
            emailProcessor.GetEmailByMessage += new EventDelegates.GetEmailByMessageEvent(emailProcessor_GetEmailByMessage);
            emailProcessor.GetEmails += new EventDelegates.GetEmailsEvent(emailProcessor_GetEmails);
            emailProcessor.GetStats += new EventDelegates.GetStatsEvent(emailProcessor_GetStats);
            emailProcessor.GetTop += new EventDelegates.GetTopEvent(emailProcessor_GetTop);
            emailProcessor.DeleteEmail += new EventDelegates.DeleteEmailEvent(emailProcessor_DeleteEmail);
            emailProcessor.DeleteEmailByMessageID += new EventDelegates.DeleteEmailByMessageIDEvent(emailProcessor_DeleteEmailByMessageID);
            emailProcessor.EmailAccountAssign += new EventDelegates.EmailAccountAssignEvent(emailProcessor_EmailAccountAssign);
            emailProcessor.CloseCurrentConnection += new EventDelegates.CloseCurrentConnectionEvent(emailProcessor_CloseCurrentConnection);
            emailProcessor.SendSavedEmailsAsync += new EventDelegates.SendSavedEmailsEvent(emailProcessor_SendSavedEmailsAsync);
            emailProcessor.SendTestEmail += new EventDelegates.SendTestEmailEvent(emailProcessor_SendTestEmail);
            emailProcessor.ReceiveTestEmail += new EventDelegates.ReceiveTestEmailEvent(emailProcessor_ReceiveTestEmail);

            // Cancellation from the host ends up in EmailProcessingCancelEvent, which stops
            // processing through the static OutlookHandler.CancelProcessing.
            emailProcessor.EmailProccessingCancel += new EmailProcessingCancelHandler(EmailProcessingCancelEvent);
        }

        #region emailProcessor event handlers

        /// <summary>
        /// Runs on the host's send-saved-emails event. Each message is mapped to a new Outlook item
        /// and queued on the handler. The end of each send comes back through the handler's
        /// SendEmailComplete event into smtpClient_SendCompleted.
        /// </summary>
        void emailProcessor_SendSavedEmailsAsync(object sender, SavedEmail[] savedEmails)
        {
            try
            {
                // Each saved email is sent on its own. One exception ends the loop and is logged,
                // so later emails in the array are not sent in that call; the batch is then ended,
                // so a later call sends them.
                foreach (SavedEmail savedEmail in savedEmails)
                {
                    string strError = "";
                    string strServerAddress = savedEmail.FromEmailAddress;
                    if ((savedEmail.EmailMessage.From != null) && (savedEmail.EmailMessage.From.Length > 0))
                    {
                        strServerAddress = savedEmail.EmailMessage.From;
                    }
                    // MapEmailMessage(SavedEmail) copies MessagePath, ServerDataPath and the
                    // attachment path list onto the wrapper along with the new MailItem.
                    OutlookHandler.SendEmailAsync(MapEmailMessage(savedEmail), strServerAddress, out strError);
                }
            }
            catch (Exception ex)
            {
                // The exception is also handed on as the Error of the completion arguments, with
                // Cancelled false, so the host sees why the batch ended.
                Logger.Write(ex.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                smtpClient_AllEmailsSent(this, new AsyncCompletedEventArgs(ex, false, null));
            }
        }

        /// <summary>
        /// Lists the account names in the current Outlook profile.
        /// </summary>
        public List<string> GetProfileAccountNames()
        {
            List<string> AccountNameList = new List<string>();
            try
            {
                AccountNameList = OutlookHandler.GetProfileAccountNames();
            }
            catch (Exception ex)
            {
                // Only the message text is rethrown, so the original exception type, inner
                // exceptions and stack trace are not passed to the caller.
                throw new Exception(ex.Message);
            }

            return AccountNameList;
        }
        void emailProcessor_ReceiveTestEmail(object sender, TestEmailEventArgs testEmailEventArgs)
        {
            // Receiving a test email is left entirely to the Outlook handler.
            ReceiveTestEmail(testEmailEventArgs);
        }

        void emailProcessor_SendTestEmail(object sender, TestEmailEventArgs testEmailEventArgs)
        {
            // Wraps the test message in a SavedEmail so it is mapped the same way as a saved email
            // before the handler sends it.
            SavedEmail savedEmail = new SavedEmail(testEmailEventArgs.Message);
            OutlookHandler.SendTestEmail(MapEmailMessage(savedEmail), testEmailEventArgs);
        }
        void emailProcessor_CloseCurrentConnection(object sender, System.EventArgs e)
        {
            CloseCurrentConnection();
        }

        /// <summary>
        /// Forwards the account settings to EmailAccountAssign, which ignores them and returns an
        /// empty error because the Outlook profile supplies the account.
        /// </summary>
        void emailProcessor_EmailAccountAssign(object sender, string serverAddress, int serverPort, bool useSSL, string userName, string userPassword, int readTimeOutSeconds, int numDaysBack, out string errorMessage)
        {
            EmailAccountAssign(serverAddress, serverPort, useSSL, userName, userPassword, readTimeOutSeconds, numDaysBack, out errorMessage);
        }

        void emailProcessor_DeleteEmail(object sender, TorraTiaMailMessage message, out string errorMessage)
        {
            errorMessage = "";
            // The event sender is cast to ProcessEmail to read the account address, so this event
            // has to be raised by a ProcessEmail. Any other sender throws InvalidCastException.
            ProcessEmail emailProcessor = (ProcessEmail)sender;
            DeleteEmail(message, emailProcessor.EmailAddress, out errorMessage);
        }

        void emailProcessor_DeleteEmailByMessageID(object sender, string messageID, out string errorMessage)
        {
            ProcessEmail emailProcessor = (ProcessEmail)sender;
            // Deletes by Outlook message ID within the sender's account. It uses the same cast as
            // the handler above.
            DeleteEmail(messageID, emailProcessor.EmailAddress, out errorMessage);
        }

        TorraTiaMailMessage emailProcessor_GetTop(object sender, int messageNum, out string errorMessage)
        {
            // GetTop gives the same result as GetEmail for the same number.
            return GetTop(messageNum, out errorMessage);
        }

        EmailStats emailProcessor_GetStats(object sender, out string errorMessage)
        {
            return GetStats(out  errorMessage);
        }

        List<TorraTiaMailMessage> emailProcessor_GetEmails(object sender, EmailReadStatusType emailReadStatus, out string errorMessage)
        {
            // Takes the account address from the raising ProcessEmail, so each host reads only its
            // own account's items.
            ProcessEmail emailProcessor = (ProcessEmail)sender;
            return GetEmails(emailProcessor.EmailAddress, emailReadStatus, out errorMessage);
        }

        TorraTiaMailMessage emailProcessor_GetEmailByMessage(object sender, TorraTiaMailMessage message, out string errorMessage)
        {
            return GetEmail(message, out errorMessage);
        }

        TorraTiaMailMessage emailProcessor_GetEmail(object sender, int messageNum, out string errorMessage)
        {
            return GetEmail(messageNum, out errorMessage);
        }

        #endregion End of emailProcessor event handlers


        #region MapEmailMessage

        /// <summary>
        /// Turns one Outlook item into a TorraTiaMailMessage. Recipients, reply-to, date, ID and
        /// single attachments have their own try blocks, so a failure there only skips that part.
        /// Any other exception is logged by the outer catch, and the message is returned with
        /// whatever was mapped before the failure.
        /// </summary>
        public TorraTiaMailMessage MapEmailMessage(OutlookProvider.OutlookEmailWrapper outlookEmailWrapper)
        {
            TorraTiaMailMessage mail = new TorraTiaMailMessage();
            MailItem message = outlookEmailWrapper.OutlookEmailItem;
            try
            {
                emailProcessor.WriteToLog(String.Format("Mapping Email FROM Outlook: {0}", message.Subject), Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);
                // These null checks only guard the debug log lines. The mapping below does its own
                // checks.
                if( message.SenderEmailAddress != null)
                {
                    emailProcessor.WriteToLog(String.Format("From: {0}", message.SenderEmailAddress), Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);
                }
                if (message.To != null)
                {
                    emailProcessor.WriteToLog(String.Format("To: {0}", message.To), Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);
                }
                if (message.CC != null)
                {
                    emailProcessor.WriteToLog(String.Format("CC: {0}", message.CC), Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);
                }
                if (message.BCC != null)
                {
                    emailProcessor.WriteToLog(String.Format("BCC: {0}", message.BCC), Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);
                }
                mail.Subject = message.Subject;


                #region Set From Email Address
                try
                {
                    // Uses SenderEmailAddress when the host accepts it as valid, and otherwise the
                    // wrapper's FromEmailAddress when that is non-empty. If neither applies, From
                    // stays unset. A null FromEmailAddress throws on Length, which is logged below
                    // and also leaves From unset.
                    if (ProcessEmail.IsValidEmailAddress(message.SenderEmailAddress))
                    {
                        mail.From = message.SenderEmailAddress;
                    }
                    else
                    {
                        string strFromEmailAddress = outlookEmailWrapper.FromEmailAddress;
                        if ((strFromEmailAddress.Length > 0) ) //details: we should always have a from address assigned in a response.
                        {
                            mail.From = strFromEmailAddress;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.ToString(), Categories.EMAIL_DEBUG, 0, 0, System.Diagnostics.TraceEventType.Error);
                }
                #endregion End of assigning email address

                #region Assign To Address
                if ((message.To != null) && (message.To.Length > 0))
                {
                    string[] toAddress = message.To.Split(';');
                    foreach (string strEmailAddress in toAddress)
                    {
                        // Each To address has its own try block, so an address that AddTo rejects
                        // is dropped and the rest are still added.
                        try
                        {
                            if (strEmailAddress.Trim().Length > 0)
                            {
                                mail.AddTo(strEmailAddress, strEmailAddress); //details: placed here instead of elsewhere. was causing validation errors.
                            }
                        }
                        catch { }
                    }
                }
                #endregion

                #region Assign CC Address
                if (message.CC != null)
                {
                    // One try block surrounds the whole CC loop, so the first address that AddCC
                    // rejects also skips every CC address after it. BCC below works the same way.
                    try
                    {
                        string[] ccAddress = message.CC.Split(';');
                        foreach (string strCCAddress in ccAddress)
                        {
                            if (strCCAddress.Trim().Length > 0)
                            {
                                 mail.AddCC(strCCAddress, strCCAddress);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                #endregion

                #region Assign BCC Address
                if (message.BCC != null)
                {
                    try
                    {
                        string[] bccAddress = message.BCC.Split(';');
                        foreach (string strBCCAddress in bccAddress)
                        {
                            if (strBCCAddress.Trim().Length > 0)
                            {
                                mail.AddBcc(strBCCAddress, strBCCAddress);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                #endregion

                #region Set email content

                // The HTML body is preferred. When it is non-empty, the plain Body is not used.
                bool htmlBody = false;
                string strEmailError = "";

                //try if html body has been set
                if ((message.HTMLBody != null) && (message.HTMLBody.Length > 0))
                {
                    htmlBody = true;
                    // Errors reported by BodyToProperties are logged and do not stop the mapping.
                    mail.BodyToProperties(message.HTMLBody, out strEmailError);
                    if (strEmailError.Length > 0)
                    {
                        Logger.Write(strEmailError, Categories.EMAIL_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                    }
                    mail.SetHtmlBody(message.HTMLBody);
                }

                //if html body was not set, set text body
                if ((htmlBody == false) && (message.Body != null))
                {
                    mail.BodyToProperties(message.Body, out strEmailError); ;
                    if (strEmailError.Length > 0)
                    {
                        Logger.Write(strEmailError, Categories.EMAIL_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                    }
                    mail.Body = message.Body;
                }

                try
                {
                    // If ReceivedTime cannot be read, EmailDate keeps its default value.
                    mail.EmailDate = message.ReceivedTime;
                }
                catch { }
                try
                {
                    // The wrapper's Outlook ID becomes MessageId.
                    // MapEmailMessage(TorraTiaMailMessage) copies it back into the wrapper's ID,
                    // so later deletes can find the original item.
                    mail.MessageId = outlookEmailWrapper.ID;
                }
                catch
                { }
                #region Reply to address
                try
                {
                    // Outlook collections are 1-based, so index 1 is the first reply recipient.
                    // Only that one becomes ReplyTo.
                    Recipients replyRecipients = message.ReplyRecipients;
                    if (replyRecipients.Count > 0)
                    {
                        mail.ReplyTo = replyRecipients[1].Address;
                    }
                }
                catch { }
                #endregion


                #region Set email priority
                OlImportance priority;
                priority = message.Importance;
                // High and Normal map one to one. Low and any other importance value become Low.
                // The reverse mapping further down follows the same rule.
                switch (priority)
                {
                    case OlImportance.olImportanceHigh:
                        mail.Priority = MailPriority.High;
                        break;
                    case OlImportance.olImportanceNormal:
                        mail.Priority = MailPriority.Normal;
                        break;
                    case OlImportance.olImportanceLow:
                    default:
                        mail.Priority = MailPriority.Low;
                        break;
                }
                #endregion End of email priority

                #region Set email attachments

                // Each attachment is saved to a temp file, read back into bytes, added as a data
                // attachment, and then the file is deleted. An exception in SaveAsFile or in the
                // read goes to the outer catch, and the remaining attachments are not mapped.
                emailProcessor.WriteToLog(string.Format("Outlook Message {0} has {1} attachments", message.Subject, message.Attachments.Count.ToString()), Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);
                foreach (Attachment objAttachment in message.Attachments)
                {
                    // The helper has already tried to delete a file at this path. The check below
                    // tries again so that SaveAsFile writes to a free path.
                    string strTempAttachFile = GetAttachmentDownloadFilePath(objAttachment.FileName);
                    if (File.Exists(strTempAttachFile))
                    {
                        try
                        {
                            File.Delete(strTempAttachFile);
                        }
                        catch { }
                    }

                    emailProcessor.WriteToLog(String.Format("Saving Outlook Attachment {0} with {1} bytes to {2}", objAttachment.DisplayName, objAttachment.Size.ToString(), strTempAttachFile), Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);
                    objAttachment.SaveAsFile(strTempAttachFile);

                    // The whole file is read in one Read call into an array sized from the stream
                    // length.
                    FileStream fInputStream = new FileStream(strTempAttachFile, FileMode.Open);
                    byte[] msgFile = new byte[fInputStream.Length];
                    fInputStream.Read(msgFile, 0, (int)fInputStream.Length);
                    fInputStream.Close();
                    mail.AddDataAttachment(objAttachment.FileName, msgFile);
                    emailProcessor.WriteToLog(String.Format("Attachment {0} added to list, total now is {1} attachments", objAttachment.DisplayName, mail.NumAttachments.ToString(), strTempAttachFile), Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);

                    try
                    {
                        File.Delete(strTempAttachFile);
                    }
                    catch { }
                }
                #endregion

                #endregion End of email content
            }
            catch (Exception objE)
            {
                emailProcessor.WriteToLog("MapEmailMessage(Outlook.MailItem):" + objE, Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Error);
            }
            return mail;
        }

        /// <summary>
        /// Builds a path in the handler's temp folder for an attachment name. Path.GetFileName
        /// drops any directory part, so "..\\docs\\report.pdf" becomes "report.pdf" inside the temp
        /// folder.
        /// </summary>
        private string GetAttachmentDownloadFilePath(string strFileName)
        {
            string fileName = Path.GetFileName(strFileName);
            // Names that are empty, or only dots and spaces such as ".." or " . ", are replaced
            // with a random file name.
            if (String.IsNullOrEmpty(fileName) || fileName.Trim('.', ' ').Length == 0)
            {
                fileName = Path.GetRandomFileName();
            }
            string AttachFile = Path.Combine(OutlookHandler.OutlookHandlerTempFolder, fileName);
            // Removes any file already at the path and ignores errors. Two attachments with the
            // same name share a path, which works only because each one is used and deleted before
            // the next.
            if (File.Exists(AttachFile))
            {
                try
                {
                    File.Delete(AttachFile);
                }
                catch { }
            }
            return AttachFile;
        }

        /// <summary>
        /// Builds the outgoing item from the saved message, then puts the saved paths on the
        /// wrapper for the handler's send.
        /// </summary>
        public OutlookProvider.OutlookEmailWrapper MapEmailMessage(SavedEmail savedEmail)
        {
            OutlookProvider.OutlookEmailWrapper outlookEmailWrapper = MapEmailMessage(savedEmail.EmailMessage);
            outlookEmailWrapper.MessagePath = savedEmail.MessagePath;           //there should be no need to move files locally when saving an email
            outlookEmailWrapper.ServerDataPath = savedEmail.ServerDataPath;     //there should be no need to move files locally when saving an email
            outlookEmailWrapper.AttachmentFilePathObjects = savedEmail.EmailMessage.AttachmentFilePathList;     //there should be no need to move files locally when saving an email
            return outlookEmailWrapper;
        }

        /// <summary>
        /// Since we do not have a strong reference to an email message we need to recreate objectMapEmailMessage
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public OutlookProvider.OutlookEmailWrapper MapEmailMessage(TorraTiaMailMessage message)
        {
            // The handler creates the new item. The finally block attaches it to the wrapper even
            // when mapping fails partway, so callers always get a wrapper that holds an item,
            // possibly only partly filled.
            MailItem objMsg = OutlookHandler.CreateEmail();
            OutlookProvider.OutlookEmailWrapper outlookEmailWrapper = new OutlookProvider.OutlookEmailWrapper();


            try
            {

                objMsg.Subject = (message.Subject);
                #region Setup To Address
                string strAddress = "";
                for (int i = 0; i < message.NumTo; i++)
                {
                    if (message.GetTo(i).Trim().Length > 0)
                    {
                        strAddress += (message.GetTo(i) + ";");
                    }
                }

                if (strAddress.Length > 0)
                {
                    objMsg.To = strAddress;
                }
                #endregion
                #region Setup CC Address
                strAddress = "";

                for (int i = 0; i < message.NumCC; i++)
                {
                    if (message.GetCC(i).Trim().Length > 0)
                    {
                        strAddress += (message.GetCC(i) + ";");
                    }
                }

                if (strAddress.Length > 0)
                {
                    objMsg.CC=strAddress;
                    
                }
                #endregion
                #region Setup BCC Address
                strAddress = "";
                for (int i = 0; i < message.NumBcc; i++)
                {
                    if (message.GetBcc(i).Trim().Length > 0)
                    {
                        strAddress += (message.GetBcc(i) + ";");
                    }
                }

                if (strAddress.Length > 0)
                {
                    objMsg.BCC=strAddress;
                }
                #endregion

              
                // Resolves all recipient strings set above against the Outlook address book before
                // the item is used.
                objMsg.Recipients.ResolveAll();

                // details: Were we to use the method SBM.SendEmail the message should be saved prior to sending anyway.  
                // Therefore it is possible to keep DeleteAfterSubmit true.
                objMsg.DeleteAfterSubmit = true;
                // The body is always sent as HTML, even when it came in as plain text. It is
                // appended with += to whatever HTMLBody the created item already holds.
                objMsg.BodyFormat = OlBodyFormat.olFormatHTML;
                objMsg.HTMLBody += message.Body;

                // Carries the host's message ID on the wrapper, not on the MailItem.
                outlookEmailWrapper.ID = message.MessageId;

                #region Setup mail priority
                switch (message.Priority)
                {
                    case MailPriority.High:
                        objMsg.Importance = OlImportance.olImportanceHigh;
                        break;
                    case MailPriority.Normal:
                        objMsg.Importance = OlImportance.olImportanceNormal;
                        break;
                    case MailPriority.Low:
                    default:
                        objMsg.Importance = OlImportance.olImportanceLow;
                        break;
                }
                #endregion

                #region Assign email attachments
                // In-memory attachments are written to the temp folder under their own names and
                // added by value, so Outlook stores a copy inside the item.
                for (int i = 0; i < message.NumAttachments; i++)
                {
                    string strTempAttachFile = GetAttachmentDownloadFilePath(message.GetAttachmentFilename(i));
                    if (File.Exists(strTempAttachFile))
                    {
                        try
                        {
                            File.Delete(strTempAttachFile);
                        }
                        catch
                        { }
                    }

                    FileStream fOutputStream = new FileStream(strTempAttachFile, FileMode.Create);
                    message.GetAttachmentData(i);
                    fOutputStream.Write(message.GetAttachmentData(i), 0, message.GetAttachmentData(i).Length);
                    fOutputStream.Flush();
                    fOutputStream.Close();
                    objMsg.Attachments.Add(strTempAttachFile, OlAttachmentType.olByValue, 0, message.GetAttachmentFilename(i));
                }

                // Each existing AttachmentFilePathList file is copied under its real name and the
                // copy is deleted once attached; the file itself stays for a later send or retry.
                // A failure on one item is logged and the loop goes on to the next item, so one bad
                // file does not stop the others.
                foreach (AttachmentFilePathObject item in message.AttachmentFilePathList)
                {
                    string strTempFile = "";
                    try
                    {
                        // Entries whose file is missing are skipped without a log entry.
                        if (File.Exists(item.FilePath))
                        {
                            strTempFile = GetAttachmentDownloadFilePath(item.FileName);
                            // A file left at that path is overwritten.
                            // GetAttachmentDownloadFilePath has already tried to delete any file
                            // at that path.
                            File.WriteAllBytes(strTempFile, File.ReadAllBytes(item.FilePath));
                            objMsg.Attachments.Add(strTempFile, OlAttachmentType.olByValue, 0, item.FileName);
                            try
                            {
                                File.Delete(strTempFile);
                            }
                            catch { }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(ex.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                        continue;
                    }

                }

                #endregion

            }
            catch (Exception objE)
            {
                emailProcessor.WriteToLog("MapEmailMessage(IncomingMailMessage):" + objE, Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Error);
            }
            finally
            {
                outlookEmailWrapper.OutlookEmailItem = objMsg;
            }
            return outlookEmailWrapper;
        }

        #endregion End of MapEmailMessage

        #region EmailAccountAssign

        /// <summary>
        /// No account setup is needed, because the Outlook profile supplies the account. The call
        /// always reports an empty error.
        /// </summary>
        public override void EmailAccountAssign(string serverAddress, int serverPort, bool useSSL, string userName, string userPassword, int readTimeOutSeconds, int numDaysBack, out string errorMessage)
        {
            errorMessage = "";
        }

        #endregion End of EmailAccountAssign

        /// <summary>
        /// Creates the handler on first use and hooks its error, logging and send-complete events
        /// at that moment only. Later reads reuse the same instance, so these handlers are added
        /// once.
        /// </summary>
        private OutlookProvider.OutlookHandler OutlookHandler
        {
            get
            {
                if (outlookHandler == null)
                {
                    outlookHandler = new OutlookProvider.OutlookHandler();
                    outlookHandler.ErrorHandler += new OutlookProvider.OutlookHandler.ErrorHandlerEvent(outlookHandler_ErrorHandler);
                    outlookHandler.LoggingHandler += new OutlookProvider.OutlookHandler.LoggingHandlerEvent(outlookHandler_LoggingHandler);
                    outlookHandler.SendEmailComplete += new OutlookProvider.OutlookHandler.SendEmailCompleteEvent(smtpClient_SendCompleted);
                }
                return outlookHandler;
            }
        }

        void outlookHandler_LoggingHandler(object sender, string message)
        {
            // Handler log text goes to the host at debug level.
            emailProcessor.WriteToLog(message, Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);
        }

        void outlookHandler_ErrorHandler(object sender, Exception ex)
        {
            // Handler errors are logged by the host with the full exception text.
            emailProcessor.WriteToLog(ex.ToString(), Categories.EMAIL_CATEGORY, System.Diagnostics.EventLogEntryType.Error);
        }

        public void DeleteEmail(TorraTiaMailMessage message, string accountEmailAddress, out string errorMessage)
        {
            // Maps the host message to a new Outlook item so the handler receives its ID along
            // with the account address.
            OutlookHandler.DeleteEmail(MapEmailMessage(message), accountEmailAddress, out errorMessage);            
        }


        public void DeleteEmail(string messageID, string accountEmailAddress, out string errorMessage)
        {
            OutlookHandler.DeleteEmail(messageID, accountEmailAddress, out errorMessage);            
        }

        /// <summary>
        /// The base overloads, which take no account address, do nothing and report no error.
        /// Deletes from the host go through the overloads above that take the account address.
        /// </summary>
        public override void DeleteEmail(string messageID, out string errorMessage)
        {
            errorMessage = "";
        }
        public override void DeleteEmail(TorraTiaMailMessage message, out string errorMessage)
        {
            errorMessage = "";
        }

        #region GetEmail

        public override TorraTiaMailMessage GetEmail(TorraTiaMailMessage message, out string errorMessage)
        {
            errorMessage = "";
            TorraTiaMailMessage mail = null;
            try
            {
                // The given message's MessageNum is used as the lookup key. A failure puts the
                // exception text in errorMessage.
                OutlookHandler.GetEmail(message.MessageNum);
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
            }
            return mail;
        }

        public override TorraTiaMailMessage GetEmail(int messageNum, out string errorMessage)
        {
            TorraTiaMailMessage mail = null;
            errorMessage = "";
            try
            {
                // Any exception from the handler is caught and its text returned in errorMessage.
                OutlookHandler.GetEmail(messageNum);
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
            }
            return mail;
        }
        #endregion End of GetEmail

        #region GetTop

        public override TorraTiaMailMessage GetTop(int messageNum, out string errorMessage)
        {
            // Same as GetEmail with the same number.
            return GetEmail(messageNum, out errorMessage);
        }

        #endregion End of GetTop

        #region GetEmails

        public override List<TorraTiaMailMessage> GetEmails(EmailReadStatusType emailReadStatus, out string errorMessage)
        {
            // Passes an empty account address to the handler.
            return GetEmails("", emailReadStatus, out errorMessage);            
        }

        public List<TorraTiaMailMessage> GetEmails(string accountEmailAddress, EmailReadStatusType emailReadStatus, out string errorMessage)
        {
            List<TorraTiaMailMessage> mails = new List<TorraTiaMailMessage>();
            errorMessage = "";
            try
            {
                // The handler's error text is checked first. When it is non-empty, the list comes
                // back empty with that text. Otherwise each wrapper is mapped in order.
                List<OutlookProvider.OutlookEmailWrapper> lstOutlookEmailWrapper = OutlookHandler.GetEmails(accountEmailAddress, out errorMessage);
                if ( errorMessage.Length == 0 )
                {
                    foreach (OutlookProvider.OutlookEmailWrapper wrapper in lstOutlookEmailWrapper)
                    {
                        mails.Add(MapEmailMessage(wrapper));
                    }
                }
            }
            catch (Exception ex)
            {
                // A thrown exception returns the messages mapped so far, together with the
                // exception text.
                errorMessage = ex.ToString();
            }
            return mails;
        }

        #endregion End of GetEmails

        public override void CancelEmailProcessing()
        {
        }


        public override EmailStats GetStats(out string errorMessage)
        {
            errorMessage = "";
            EmailStats stats = new EmailStats();
            try
            {
                // Only the count of incoming items is read. Size is always reported as 0, and
                // StatsRead is set only when reading the count did not throw.
                stats.numberOfEmailsInMailBox = OutlookHandler.IncomingEmailCount;
                stats.mailBoxSize = 0;
                stats.StatsRead = true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
            }
            return stats;
        }


        public override void CloseCurrentConnection()
        {
        }

        /// <summary>
        /// There is no connection step, because Outlook is reached through the local profile.
        /// Connect reports success with an empty error.
        /// </summary>
        public override bool Connect(out string errorMessage)
        {
            errorMessage = "";
            return true;
        }

        public override bool isConnected
        {
            // Always reports connected.
            get { return true; }

        }

        #region ReceiveTestEmail

        public override void ReceiveTestEmail(TestEmailEventArgs testEmailEventArgs)
        {
            // Test receiving is left to the handler.
            OutlookHandler.ReceiveTestEmail(testEmailEventArgs);
        }

        #endregion

        public override void EmailProcessingCancelEvent(object source, EmailCancelReasonType emailCancelReason)
        {
            // Cancels through the static method on the handler type. It does not use the instance
            // held in outlookHandler, and the cancel reason is not used.
            OutlookProvider.OutlookHandler.CancelProcessing();
        }

        public override void smtpClient_SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Each finished send is reported to the host twice: first as one completed send, then
            // as the end of all sends.
            this.emailProcessor.smtpClient_SendCompleted(this, e);
            emailProcessor.smtpClient_AllEmailsSent(sender, e);
        }

        public override int ResetEmailsRead()
        {
            // Read state is not tracked here, so the count reset is always 0.
            return 0;
        }

        public override void smtpClient_AllEmailsSent(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
                try
                {
                    // Exceptions from the host's handler are logged here and not rethrown. That
                    // keeps the catch in the saved-emails handler from failing a second time.
                    emailProcessor.smtpClient_AllEmailsSent(sender, e);
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                }
        }

    }
}
