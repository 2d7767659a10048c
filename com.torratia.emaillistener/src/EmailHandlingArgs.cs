using System;
using com.torratia.emaillibrary;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Raised for each checked message: whether filters matched it, and which. A listener sets
    /// Cancel to stop the run.
    /// </summary>
    public class EmailHandlingArgs : EventArgs
    {
        public TorraTiaMailMessage Message;
        public EmailFilters Filters;
        public bool MatchFound;
        public int EmailAccountID;
        public bool Cancel;

        public EmailHandlingArgs(TorraTiaMailMessage message, EmailFilters filters, bool matchFound)
        {
            Message = message;
            Filters = filters;
            MatchFound = matchFound;
        }

        public EmailHandlingArgs(TorraTiaMailMessage message, bool matchFound)
            : this(message, null, matchFound)
        {
        }
    }

    public class CheckingEmailArgs : EventArgs
    {
        public EmailCheckingStatusType EmailStatus;
        public int EmailNumber;
        public int TotalEmails;

        public CheckingEmailArgs(EmailCheckingStatusType emailStatus, int emailNumber, int totalEmails)
        {
            EmailStatus = emailStatus;
            EmailNumber = emailNumber;
            TotalEmails = totalEmails;
        }

        public CheckingEmailArgs(EmailCheckingStatusType emailStatus, int totalEmails)
            : this(emailStatus, totalEmails, totalEmails)
        {
        }
    }

    public class EmailMessageExceptionArgs : EventArgs
    {
        public Exception Error;

        public EmailMessageExceptionArgs(Exception error)
        {
            Error = error;
        }
    }

    public class NoExtensionSubscribedArgs : EventArgs
    {
        public string Message;

        public NoExtensionSubscribedArgs(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// A whole message handed to an action extension (Print with no target). Value is the
    /// action's value from the filter.
    /// </summary>
    public class HandleEmailArgs : EventArgs
    {
        public TorraTiaMailMessage Message;
        public string ErrorMessage;
        public string Value;

        public HandleEmailArgs(TorraTiaMailMessage message, string errorMessage, string value)
        {
            Message = message;
            ErrorMessage = errorMessage;
            Value = value;
        }
    }

    /// <summary>
    /// One attachment handed to an action extension (Print with a content-type target).
    /// </summary>
    public class HandleAttachmentArgs : EventArgs
    {
        public byte[] Data;
        public string FileName;
        public string ContentType;
        public string ErrorMessage;
        public string Value;

        public HandleAttachmentArgs(byte[] data, string fileName, string contentType, string errorMessage, string value)
        {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
            ErrorMessage = errorMessage;
            Value = value;
        }
    }

    public class CustomActionArgs : EventArgs
    {
    }

    /// <summary>
    /// What the file-transfer handler returns for a request: the reply to send and how.
    /// </summary>
    public class FileTransferReturnArgs
    {
        public TorraTiaMailMessage Message;
        public bool DeleteRequestingEmail;
        public string ReplyTemplate;
        public long MaximumAttachmentSize;

        public FileTransferReturnArgs()
        {
            Message = new TorraTiaMailMessage();
            ReplyTemplate = "";
            MaximumAttachmentSize = 500000;
        }
    }
}
