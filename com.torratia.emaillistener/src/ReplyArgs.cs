/*
 * Event data for a reply: the message being replied to, the reply template name, an attachment
 * size limit, account settings, recipients, and an error message the handler can fill.
 */
using System;
using com.torratia.emaillibrary;

namespace com.torratia.emaillistener
{
    public class ReplyArgs : EventArgs
    {
        public TorraTiaMailMessage Message;
        public String ReplyTemplateName;
        public String MultiPartID;
        public Int64 MaximumAttachmentSize;
        public EmailSettingsEventArgs Emailsettings;
        public String ErrorMessage;
        public String EncryptionKey;
        public String[] EmailRecipients;

        public ReplyArgs(TorraTiaMailMessage message, String replyTemplateName)
            : base()
        {
            Message = new TorraTiaMailMessage();
            ReplyTemplateName = "";
            MultiPartID = "";
            // 500 * 1000 = 500,000 bytes, not 512,000.
            MaximumAttachmentSize = 500*1000;/*500KB*/
            Emailsettings = new EmailSettingsEventArgs();
            ErrorMessage = "";
            EncryptionKey = "";
            EmailRecipients = new String[0];
            // Overwrites the placeholder set above, so a null message argument leaves Message
            // null.
            Message = message;
            ReplyTemplateName = replyTemplateName;
        }
    }
}
