/*
 * Declares, as nested types of one class, the delegate signatures the listener uses for its
 * events: attachment, reply, filter and custom actions, account setup, mail retrieval, sending,
 * deletion, settings lookup and tests. Most take a source and a single args object. The rest pass
 * values such as server address, port and credentials as separate parameters, and many of those
 * hand back an out errorMessage.
 */
using System;
using System.Collections.Generic;
using com.torratia.emaillibrary;
namespace com.torratia.emaillistener
{
    public class EventDelegates
    {
        public delegate void AttachmentHandlingEvent(Object source, AttachmentEventArgs args);
       
        public delegate void CheckingEmailStatusEvent(Object source, CheckingEmailArgs args);
        
        public delegate void CloseCurrentConnectionEvent(Object source, EventArgs args);
        
        public delegate void CustomActionHandlingEvent(Object source, CustomActionArgs args);
       
        /// <summary>
        /// For every delegate with an out errorMessage, C# requires each handler to assign it
        /// before returning, even on success; with several subscribers, the caller sees only the
        /// last handler's out values and return value.
        /// </summary>
        public delegate void DeleteEmailByMessageIDEvent(Object source, String messageID, out String errorMessage);
        
        public delegate void DeleteEmailEvent(Object source, TorraTiaMailMessage args, out String errorMessage);
        
        public delegate void EmailAccountAssignEvent(Object source, String serverAddress, Int32 serverPort, Boolean useSSL, String userName, String userPassword, Int32 readTimeOutSeconds, Int32 numDaysBack, out String errorMessage);
        
        public delegate void EmailAccountDeletingEventHandler(Object source, Int32 emailAccountID);

        public delegate void EmailAttachmentHandlingEvent(Object source, HandleAttachmentArgs args);
        
        public delegate void EmailExtensionHandlingEvent(Object source, HandleEmailArgs args);
       
        public delegate void EmailHandlingEvent(Object source, EmailHandlingArgs args);
        
        public delegate void EmailMessageExceptionEvent(Object source, EmailMessageExceptionArgs args);
        
        public delegate void ExtensionResetSettings(Object source, EventArgs args);

        /// <summary>
        /// Reports success as a Boolean while also handing back an untyped data object and an error
        /// message through out parameters.
        /// </summary>
        public delegate Boolean ExtensionSetDefaultPermissions(Object source, int emailAccountID, string defaultEmailAddress, out Object data, out String errorMessage);
        
        /// <summary>
        /// Unlike most events here, the result comes back as the return value rather than through
        /// the args object.
        /// </summary>
        public delegate FileTransferReturnArgs FileTransferActionHandlingEvent(Object source, FileTransferActionArgs args);
       
        public delegate void FilterActionNotificationEvent(Object source, FilterActionNotificationArgs args);
       
        /// <summary>
        /// This one locates a message from a message object, while GetEmailEvent and GetTopEvent
        /// take a message number instead.
        /// </summary>
        public delegate TorraTiaMailMessage GetEmailByMessageEvent(Object source, TorraTiaMailMessage message, out String errorMessage);
        
        public delegate TorraTiaMailMessage GetEmailEvent(Object source, Int32 messageNum, out String errorMessage);
        
        public delegate List<TorraTiaMailMessage> GetEmailsEvent(Object source, EmailExtensionBase.EmailReadStatusType emailReadStatus, out String errorMessage);
       
        public delegate EmailExtensionBase.EmailStats GetStatsEvent(Object source, out String errorMessage);
        
        public delegate TorraTiaMailMessage GetTopEvent(Object source, int messageNum, out String errorMessage);
        
        public delegate void NoActionExtensionSubscribedEvent(Object source, NoExtensionSubscribedArgs args);
        
        public delegate void ProcessExceptionEvent(Object source, ProcessExceptionArgs args);
        
        public delegate void ReceiveTestEmailEvent(Object source,TestEmailEventArgs args);
        
        public delegate void ReplyHandlingEvent(Object source, ReplyArgs args);
        
        public delegate void SearchEmailServerSettingsEvent(Object source, EmailSettingsEventArgs args);
        
        public delegate void SendEmailEvent(Object source, string serverAddress, int serverPort, bool useSSL, string serverUserID, string serverPassword, TorraTiaMailMessage message, out string errorMessage);
        
        /// <summary>
        /// Each SavedEmail holds its own server settings, so entries in one array may target
        /// different servers.
        /// </summary>
        public delegate void SendSavedEmailsEvent(Object source, SavedEmail[] savedEmails);
       
        public delegate void SendTestEmailEvent(Object source, TestEmailEventArgs args);

        public delegate void TestNetworkEvent(Object source, TestNetworkEventArgs args);
    }
}
