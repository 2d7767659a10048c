/*
 * Defines the abstract base of the mail-server plug-ins, where only Subscribe must be implemented.
 * The other operations are virtuals with inert defaults for a plug-in to override: empty error
 * text, an empty list, a null message, a zero count and a successful connect. EmailDirector picks
 * only types whose BaseType is exactly this class and whose PlugInAttribute type matches the
 * server. It creates them with Activator.CreateInstance, so a public parameterless constructor is
 * needed, then calls Subscribe with the ProcessEmail.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Chilkat;
using com.torratia.emaillibrary;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Base of the mail-server plug-ins ("*email.dll"). Subscribe attaches the plug-in to the
    /// ProcessEmail events; the members below are what the events are answered with.
    /// </summary>
    public abstract class EmailExtensionBase
    {
        /// <summary>
        /// The stored name of a member is an account's EmailReadStatus.
        /// </summary>
        public enum EmailReadStatusType
        {
            UnRead,
            Read,
            All
        }

        /// <summary>
        /// A default instance has StatsRead false and both counts zero.
        /// </summary>
        public class EmailStats
        {
            public int numberOfEmailsInMailBox;
            public long mailBoxSize;
            public bool StatsRead;
        }

        public delegate void OnPercentDoneSendEventHandler(MailPercentDoneEventArgs e);

        public event OnPercentDoneSendEventHandler OnPercentDoneSend;

        public string Name = "";
        public ServerType ServerType;

        /// <summary>
        /// Turns a stored member name back into its number, e.g. "Read" on EmailReadStatusType
        /// gives 1. The match is case-sensitive and an unknown name throws.
        /// </summary>
        public static int GetEnumValue(Type enumType, string name)
        {
            return (int)Enum.Parse(enumType, name);
        }

        public void Initialize(string name)
        {
            Name = name;
        }

        public abstract void Subscribe(object host);

        /// <summary>
        /// The default ignores the settings and reports no error. Because errorMessage is an out
        /// parameter, every override must assign it on all paths.
        /// </summary>
        public virtual void EmailAccountAssign(string serverAddress, int serverPort, bool useSSL, string userName, string userPassword, int readTimeOutSeconds, int numDaysBack, out string errorMessage)
        {
            errorMessage = "";
        }

        public virtual void DeleteEmail(string messageID, out string errorMessage)
        {
            errorMessage = "";
        }

        public virtual void DeleteEmail(TorraTiaMailMessage message, out string errorMessage)
        {
            errorMessage = "";
        }

        public virtual TorraTiaMailMessage GetEmail(TorraTiaMailMessage message, out string errorMessage)
        {
            errorMessage = "";
            return message;
        }

        public virtual TorraTiaMailMessage GetEmail(int messageNum, out string errorMessage)
        {
            errorMessage = "";
            return null;
        }

        /// <summary>
        /// Unless overridden, fetching only the header falls back to GetEmail, whose base version
        /// returns null.
        /// </summary>
        public virtual TorraTiaMailMessage GetTop(int messageNum, out string errorMessage)
        {
            return GetEmail(messageNum, out errorMessage);
        }

        public virtual List<TorraTiaMailMessage> GetEmails(EmailReadStatusType emailReadStatus, out string errorMessage)
        {
            errorMessage = "";
            return new List<TorraTiaMailMessage>();
        }

        public virtual void CancelEmailProcessing()
        {
        }

        public virtual EmailStats GetStats(out string errorMessage)
        {
            errorMessage = "";
            return new EmailStats();
        }

        public virtual void CloseCurrentConnection()
        {
        }

        public virtual bool Connect(out string errorMessage)
        {
            errorMessage = "";
            return true;
        }

        public virtual bool isConnected
        {
            get { return true; }
        }

        public virtual void ReceiveTestEmail(TestEmailEventArgs testEmailEventArgs)
        {
        }

        /// <summary>
        /// Its shape matches EmailProcessingCancelHandler. It ignores the reason and routes every
        /// cancel to CancelEmailProcessing, so overriding that method is enough.
        /// </summary>
        public virtual void EmailProcessingCancelEvent(object source, EmailCancelReasonType emailCancelReason)
        {
            CancelEmailProcessing();
        }

        public virtual void smtpClient_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
        }

        public virtual int ResetEmailsRead()
        {
            return 0;
        }

        public virtual void smtpClient_AllEmailsSent(object sender, AsyncCompletedEventArgs e)
        {
        }
    }
}
