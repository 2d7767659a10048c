/*
 * Mutable record of one mail account's connection settings, passed to
 * SearchEmailServerSettingsEvent handlers and embedded in ReplyArgs and TestEmailEventArgs; code
 * reads and overwrites the public fields directly.
 */
using System;
using Chilkat;
using com.torratia.emaillibrary;
using com.torratia.emaillistener.schema;

namespace com.torratia.emaillistener
{
    public class EmailSettingsEventArgs : EventArgs
    {
        public EmailSettings.EmailProviderDataTable EmailSettingOptions;
        public String Name;
        /// <summary>
        /// Not set by the constructor, so it stays false until a handler assigns it.
        /// </summary>
        public Boolean Found;
        public String UserID;
        public String Password;
        public String ServerOutgoingAddress;
        public String ServerIncomingAddress;
        public Int32 ServerIncomingPort;
        public Int32 ServerOutgoingPort;
        public String EmailAddress;
        public Boolean UserNameIsFullEmailAddress;
        public Boolean OutgoingRequiresAuthentification;
        public ServerType EmailServerType;
        public Int32 EmailRetrievalNumberOfDaysBack;
        public Boolean UseSSL;
        public Boolean OutgoingUseSSL;
        public String OutgoingUserID;
        public String OutgoingPassword;
        public EmailExtensionBase.EmailReadStatusType EmailReadStatus;

        /// <summary>
        /// Strings start empty rather than null; EmailRetrievalNumberOfDaysBack and EmailReadStatus
        /// keep their type defaults, zero and the enum's zero value.
        /// </summary>
        public EmailSettingsEventArgs()
        {
            EmailSettingOptions = new EmailSettings.EmailProviderDataTable();
            Name = "";
            UserID = "";
            Password = ""; 
            ServerOutgoingAddress = "";
            ServerIncomingAddress = "";
            // 110 is the standard POP3 port and 465 the standard SMTP-over-SSL port.
            ServerIncomingPort = 110;
            ServerOutgoingPort = 465;
            EmailAddress = "";
            UserNameIsFullEmailAddress = true;
            OutgoingRequiresAuthentification = true;
            EmailServerType = new ServerType("POP","POP");
            UseSSL = true;
            OutgoingUseSSL = true;
            OutgoingUserID = "";
            OutgoingPassword = "";
        }
    }
}
