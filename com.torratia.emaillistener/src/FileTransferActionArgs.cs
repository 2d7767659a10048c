/*
 * Carries one incoming message, the reply being prepared for it and per-request settings between
 * the steps that handle a file-transfer request.
 */
using System;
using com.torratia.emaillibrary;
using static com.torratia.emaillibrary.Persist;

namespace com.torratia.emaillistener
{
    public class FileTransferActionArgs
    {
        public EmailAccountsRow AccountsRow;
        public TorraTiaMailMessage IncomingMessage;
        public TorraTiaMailMessage ReturningMessage;
        public long MaximumAttachmentSize;
        public bool CancelReplyEmail;
        public string EncryptionKey;
        public bool DeleteRequestingEmail;
        public string SubjectGUID;
        public RequestSourceType RequestSource;
        public string[] EmailRecipients;

        #region Contructor(s)
        /// <summary>
        /// A null message throws when CreateReply is called. The reply starts from
        /// message.CreateReply() with its attachments dropped, so nothing from the incoming mail is
        /// returned unless it is added later.
        /// </summary>
        public FileTransferActionArgs(TorraTiaMailMessage message)
        {
            
                IncomingMessage = new TorraTiaMailMessage();

                // Default limit of 500000 unless a caller sets another value.
                MaximumAttachmentSize = 500000;

                EncryptionKey = "";

                EmailRecipients = new String[0];

                // A new value for every instance, so no two requests share it.
                SubjectGUID = Guid.NewGuid().ToString();

                IncomingMessage = message;

                ReturningMessage = new TorraTiaMailMessage(message.CreateReply());
                ReturningMessage.DropAttachments();

        }
        #endregion
    }

    
}
