/*
 * Plug-in that builds and stores the reply for a file transfer requested through the web
 * application. Subscribe casts the host to ProcessEmail, validates the licence for this plug-in's
 * ID and attaches DoReply to the host's ReplyHandling event, so it must run before replies arrive.
 * DoReply acts only on its own template name. It sets the subject, priority and HTML body and
 * replaces the To list with the request's recipients. It then handles attachments in one of three
 * ways: none, zipped into a single archive when no maximum size is set, or passed to
 * SplitOversizeAttachments otherwise. Each resulting message goes to the host's SaveEmailToDisk,
 * and the first error stops processing and is copied to ReplyArgs.ErrorMessage.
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
    /// Reply template for file transfers requested through the web application
    /// </summary>
    [PlugIn(Author = "TorraTia.com",
        Name = "File Transfer Reply Web Templates",
        Description = "Handles Replys to the FileTransfers using Web",
        ID = "E7FB5A33-6966-4cf3-A675-B85327E6EEBD")]
    public class FileTransferReplyWeb : ReplyExtensionBase
    {
        #region Attributes

        /// <summary>
        /// Matches the ID in the PlugIn attribute and is the key used for the licence check in
        /// Subscribe.
        /// </summary>
        public static string ID = "E7FB5A33-6966-4cf3-A675-B85327E6EEBD";
        /// <summary>
        /// Differs from the e-mail reply's name, so each plug-in acts only on its own template even
        /// though both subscribe to ReplyHandling.
        /// </summary>
        public override string Name
        {
            get { return "FileTransfer Web Reply"; }
        }
        public override string Description
        {
            get { return "Used for Replies to the 'Web Application'"; }
        }
        /// <summary>
        /// Null until the cast in Subscribe succeeds; DoReply uses it for saving and logging.
        /// </summary>
        private ProcessEmail myHost;
        private Licensing myLicense;

        #endregion
        #region ctor
        public FileTransferReplyWeb()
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
                // The licence check comes before the event hookup, so if it throws, DoReply is
                // never attached and false is returned.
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
                // The match ignores case, so "filetransfer web reply" also selects this template;
                // any other name leaves the message untouched.
                if (string.Compare(ai.ReplyTemplateName, Name, true) == 0)
                {
                    oErrorMessage = "";
                    ai.Message.Subject = Constants.FileTransferWebReplySubject;
                    ai.Message.HeaderData = ai.Message.Subject;
                    ai.Message.Priority = MailPriority.High;
                    ai.Message.SetHtmlBody(custom.FileTransferResources.MessageBodyHTMLWebRetrieval);

                    // Recipients from the request replace the existing To list, and each address
                    // is also used as its own display name. With an empty array the To list is
                    // left as it was.
                    if (ai.EmailRecipients.Length > 0)
                    {
                        ai.Message.ClearTo();
                        foreach (String user in ai.EmailRecipients)
                        {
                            ai.Message.AddTo(user, user);
                        }
                    }

                    //Zip them up
                    if (ai.Message.AttachmentFilePathList.Count > 0)
                    {
                        //Attachments - split Emails if they are to big.
                        if (ai.MaximumAttachmentSize == 0)//zip and attach!
                        {
                            // A maximum size of zero means no splitting: all attachments are
                            // zipped into one archive with the request's encryption key, and that
                            // archive replaces them on the message.
                            string attachname = "";
                            // A single file names the archive after itself, so C:\data\report.pdf
                            // gives report.zip before it goes through GetTempFileNameOrSimilar.
                            // Several files get a generated temp name with the zip extension
                            // instead.
                            if (ai.Message.AttachmentFilePathList.Count == 1)
                            {
                                System.IO.FileInfo tFile = new System.IO.FileInfo(ai.Message.AttachmentFilePathList[0].FileName);
                                //use the name of the attachment
                                attachname = System.IO.Path.GetFileNameWithoutExtension(tFile.Name) + ".zip";

                                attachname = ZipHelper.GetTempFileNameOrSimilar(attachname);
                            }
                            else
                            {
                                //create a random zip file
                                attachname = ZipHelper.GetTempFileName("zip");
                            }
                            // If zipping fails, the reply is abandoned with the zip error and
                            // nothing is saved; the original attachments are still on the message
                            // at that point.
                            if (!ZipHelper.ZipFiles(ai.Message.AttachmentFilePathList, attachname, ai.EncryptionKey, out oErrorMessage))
                            {
                                ai.ErrorMessage = oErrorMessage;
                                return;
                            }

                            // Both the attachments and their path list are emptied, so only the
                            // archive added next remains on the message.
                            ai.Message.DropAttachments();
                            ai.Message.AttachmentFilePathList.Clear();
                            ai.Message.AddFileAttachment(attachname);

                            myHost.SaveEmailToDisk(ai.Emailsettings.EmailAddress,
                                                 ai.Emailsettings.ServerOutgoingAddress,
                                                  ai.Emailsettings.ServerOutgoingPort,
                                                  ai.Emailsettings.UseSSL,
                                                  ai.Emailsettings.UserID,
                                                  ai.Emailsettings.Password,
                                                   ai.Message,
                                                   out oErrorMessage);
                            // A save error stops here and is passed back through ErrorMessage.
                            if (oErrorMessage.Length > 0)
                            {
                                ai.ErrorMessage = oErrorMessage;
                                return;
                            }
                        }
                        else
                        {
                            //Split up the email and hold till sent
                            List<TorraTiaMailMessage> oMessages = new List<TorraTiaMailMessage>();

                            // With a size limit, the split receives the web source type and the
                            // request's encryption key, unlike the e-mail reply. The produced
                            // messages come back in oMessages, and Constants.FileTransferSubject
                            // is passed rather than the reply subject.
                            FileTransfer.SplitOversizeAttachments(RequestSourceType.Web, ai.EncryptionKey, ai.Message, Constants.FileTransferSubject, ai.MaximumAttachmentSize, out oMessages, ai.MultiPartID);

                            //this is just to let the request know it successfully processed.
                            myHost.SaveEmailToDisk(ai.Emailsettings.EmailAddress,
                                                 ai.Emailsettings.ServerOutgoingAddress,
                                                  ai.Emailsettings.ServerOutgoingPort,
                                                  ai.Emailsettings.UseSSL,
                                                  ai.Emailsettings.UserID,
                                                  ai.Emailsettings.Password,
                                                   ai.Message,
                                                   out oErrorMessage);

                            // The main message is saved first; if that fails, none of the split
                            // messages are saved.
                            if (oErrorMessage.Length > 0)
                            {
                                ai.ErrorMessage = oErrorMessage;
                                return;
                            }

                            // Split messages are saved in list order, stopping at the first error,
                            // so later ones are left unsaved.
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
                    }
                    else
                    {
                        // With no attachments, the message is saved with its new subject, body and
                        // recipients.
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
                // Exceptions are only logged; ai.ErrorMessage is not set on this path.
                myHost.WriteToLog(err.ToString(), logginghandler.Categories.EXCEPTION_CATEGORY, EventLogEntryType.Error);
            }
        }
        #endregion
    }
}
