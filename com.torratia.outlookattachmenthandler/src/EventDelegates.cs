using System;

namespace com.torratia.outlookattachmenthandler
{
    public delegate void AbortFileProcessingEventHandler(object sender);
    public delegate void EmailPartReceivedEventHandler(object sender, string fileName);
    public delegate void TotalEmailsEventHander(object sender, int totalEmails);
    public delegate void EmailSentEventHander(object sender, string subject);
    public delegate void EmailSentExceptionEventHandler(object sender, string subject, Exception exception);
}
