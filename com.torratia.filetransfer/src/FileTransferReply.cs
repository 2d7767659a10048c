/*
 * Plug-in that builds and stores the reply for a file transfer requested by e-mail. Subscribe
 * casts the host to ProcessEmail, validates the licence for this plug-in's ID and attaches DoReply
 * to the host's ReplyHandling event, so Subscribe must run before any reply arrives. DoReply
 * ignores replies meant for other templates. For its own template it sets the subject, priority
 * and HTML body, then hands the message, and any messages produced by the split, to the host's
 * SaveEmailToDisk with the account settings from the event args. Save failures are reported back
 * through ReplyArgs.ErrorMessage, while exceptions are only written to the host log.
 */
using System;
using System.IO;
using com.torratia.emaillibrary;
using com.torratia.emaillistener;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Chilkat;
using System.Net.Mail;

namespace com.torratia.filetransfer
{
    /// <summary>
    /// Reply template for file transfers requested by e-mail
    /// </summary>
    [PlugIn(Author = "TorraTia.com",
        Name = "File Transfer Reply Templates",
        Description = "Handles Replys to the FileTransfer Extension",
        ID = "4FC029A3-CF2C-4982-9B0C-606AE407287C")]
    public class FileTransferReply : ReplyExtensionBase
    {
        #region Attributes

        /// <summary>
        /// Same value as the ID in the PlugIn attribute; it is the key passed to ValidateLicense
        /// when subscribing.
        /// </summary>
        public static string ID = "4FC029A3-CF2C-4982-9B0C-606AE407287C";
        /// <summary>
        /// DoReply compares the requested template name against this value, so it must match what
        /// the host puts in ReplyTemplateName.
        /// </summary>
        public override string Name
        {
            get { return "FileTransfer Reply"; }
        }
        public override string Description
        {
            get { return "Used for Replies to the 'FileTransfer' action"; }
        }
        /// <summary>
        /// Set in Subscribe and used by DoReply for saving and logging, so it is null until
        /// Subscribe has run.
        /// </summary>
        private ProcessEmail myHost;
        /// <summary>
        /// Starts as a fresh Licensing and is replaced by the result of ValidateLicense in
        /// Subscribe.
        /// </summary>
        private Licensing myLicense;

        #endregion
        #region ctor
        public FileTransferReply()
        {
            myLicense = new Licensing();
        }
        #endregion
        #region Main
        /// <summary>
        /// Subscribes to the reply handling of the host
        /// </summary>
        /// <param name="host">Host application</param>
        /// <returns>True if the subscription succeeded</returns>
        /// <remarks>Called by the core application</remarks>
        public override bool Subscribe(object host)
        {
            try
            {
                myHost = (ProcessEmail) host;
                // The licence check runs before the event hookup, so if it throws, DoReply is
                // never attached and Subscribe returns false.
                myLicense = FileTransfer.ValidateLicense(myHost.ApplicationName, ID);
                myHost.ReplyHandling += new EventDelegates.ReplyHandlingEvent(DoReply);
                return true;
            }
            catch (Exception err)
            {
                myHost.WriteToLog(err.ToString(), logginghandler.Categories.EXCEPTION_CATEGORY, EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Replys from extension
        /// </summary>
        /// <param name="sender">Object that called the event</param>
        /// <param name="ai">Event Args</param>
        private void DoReply(object sender, ReplyArgs ai)
        {
            try
            {
                string oErrorMessage;
                // The third argument makes the match case-insensitive, so "filetransfer reply"
                // still matches Name; any other template name leaves the message untouched.
                if (string.Compare(ai.ReplyTemplateName, Name, true) == 0)
                {
                    oErrorMessage = "";
                    ai.Message.Subject = Constants.FileTransferReplySubject;
                    // The header data mirrors the subject that was just set.
                    ai.Message.HeaderData = ai.Message.Subject;
                    ai.Message.Priority = MailPriority.High;
                    ai.Message.SetHtmlBody(custom.FileTransferResources.MessageBodyHTML);

                    //Attachments - split Emails if they are to big.
                    if (ai.Message.AttachmentFilePathList.Count > 0)
                    {
                        //Split up the email and hold till sent
                        List<TorraTiaMailMessage> oMessages = new List<TorraTiaMailMessage>();

                        // The call fills oMessages through its out parameter.
                        // Constants.FileTransferSubject is passed rather than the reply subject,
                        // and an empty string goes where the web reply passes its encryption key.
                        FileTransfer.SplitOversizeAttachments(RequestSourceType.Email, "", ai.Message, Constants.FileTransferSubject, ai.MaximumAttachmentSize, out oMessages, ai.MultiPartID);

                        //this is just to let the request know it successfully processed.
                        myHost.SaveEmailToDisk(ai.Emailsettings.EmailAddress,
                                                 ai.Emailsettings.ServerOutgoingAddress,
                                                  ai.Emailsettings.ServerOutgoingPort,
                                                  ai.Emailsettings.UseSSL,
                                                  ai.Emailsettings.UserID,
                                                  ai.Emailsettings.Password,
                                                   ai.Message,
                                                     out oErrorMessage);

                        // Processing stops at the first failed save, so if the main message fails,
                        // none of the split messages are saved.
                        if (oErrorMessage.Length > 0)
                        {
                            ai.ErrorMessage = oErrorMessage;
                            return;
                        }

                        // Each message from the split is saved in list order; an error on one
                        // leaves the later ones unsaved.
                        foreach (TorraTiaMailMessage mail in oMessages)
                        {
                            myHost.SaveEmailToDisk(ai.Emailsettings.EmailAddress,
                                            ai.Emailsettings.ServerOutgoingAddress,
                                             ai.Emailsettings.ServerOutgoingPort,
                                             ai.Emailsettings.UseSSL,
                                             ai.Emailsettings.UserID,
                                             ai.Emailsettings.Password,
                                              mail,
                                              out oErrorMessage);
                            if (oErrorMessage.Length > 0)
                            {
                                ai.ErrorMessage = oErrorMessage;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Without attachments, the single message is saved as it is.
                        myHost.SaveEmailToDisk(ai.Emailsettings.EmailAddress,
                                                 ai.Emailsettings.ServerOutgoingAddress,
                                                  ai.Emailsettings.ServerOutgoingPort,
                                                  ai.Emailsettings.UseSSL,
                                                  ai.Emailsettings.UserID,
                                                  ai.Emailsettings.Password,
                                                   ai.Message,
                                                   out oErrorMessage);
                        if (oErrorMessage.Length > 0)
                        {
                            ai.ErrorMessage = oErrorMessage;
                            return;
                        }
                    }
                }//end right name
            }
            catch (Exception err)
            {
                // Exceptions are only logged; ai.ErrorMessage is not set, so the caller sees no
                // error on this path.
                myHost.WriteToLog(err.ToString(), logginghandler.Categories.EXCEPTION_CATEGORY, EventLogEntryType.Error);
            }
        }
        #endregion
    }
}
