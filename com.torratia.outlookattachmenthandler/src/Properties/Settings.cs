using System.Configuration;

namespace OutlookAttachmentHandler.Properties
{
    /// <summary>
    /// The add-in's settings, saved per user (user.config).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so background workers and the UI thread can read and
        /// write settings concurrently.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Passed as the size limit when oversize attachments are split across several mails.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("2000000")]
        public long MaximumAttachmentSize
        {
            // The indexer returns object and these casts unbox, so a stored value of another type,
            // such as an int here, throws InvalidCastException.
            get { return (long)this["MaximumAttachmentSize"]; }
            // Assigning changes only the in-memory value; Save must be called for it to reach
            // user.config.
            set { this["MaximumAttachmentSize"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string GoogleEmailAddress
        {
            get { return (string)this["GoogleEmailAddress"]; }
            set { this["GoogleEmailAddress"] = value; }
        }

        /// <summary>Stored encrypted with FileTransfer.Encrypt.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string GooglePassword
        {
            // AttachCacheFiles passes this through FileTransfer.Decrypt before logging in, so
            // assign only encrypted text.
            get { return (string)this["GooglePassword"]; }
            set { this["GooglePassword"] = value; }
        }

        /// <summary>-1 when no FTP server is chosen.</summary>
        [UserScopedSetting, DefaultSettingValue("-1")]
        public int LastFTPServerSelectedID
        {
            get { return (int)this["LastFTPServerSelectedID"]; }
            set { this["LastFTPServerSelectedID"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EnableComposing
        {
            get { return (bool)this["EnableComposing"]; }
            set { this["EnableComposing"] = value; }
        }

        /// <summary>A FileOperationEnum name; empty until the user picks a delivery.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string FileOperationMode
        {
            get { return (string)this["FileOperationMode"]; }
            set { this["FileOperationMode"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UserPasswordPrompt
        {
            get { return (bool)this["UserPasswordPrompt"]; }
            set { this["UserPasswordPrompt"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyHostName
        {
            get { return (string)this["ProxyHostName"]; }
            set { this["ProxyHostName"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int ProxyPort
        {
            get { return (int)this["ProxyPort"]; }
            set { this["ProxyPort"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyUserName
        {
            get { return (string)this["ProxyUserName"]; }
            set { this["ProxyUserName"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyPassword
        {
            get { return (string)this["ProxyPassword"]; }
            set { this["ProxyPassword"] = value; }
        }
    }
}
