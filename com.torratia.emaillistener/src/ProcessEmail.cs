using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Net.Mime;
using System.Net.Mail;
using Chilkat;
using com.torratia.emaillibrary;
using com.torratia.logginghandler;
using com.torratia.appupdaterclient;
using com.torratia.emaillistener.extensions;
using System.Xml;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Summary description for ProcessEmail.
    /// </summary>

    #region Process Email Class Implementation
    public class ProcessEmail
    #endregion
    {

        /// <summary>
        /// Static check used without an instance; it returns false for null, otherwise matches the
        /// whole string against the pattern, and turns any exception from the match into a logged
        /// false.
        /// </summary>
        public static bool IsValidEmailAddress(string sEmail)
        {
            try
            {
                if (sEmail == null) { return false; }


                // With IgnorePatternWhitespace the line breaks and indentation inside the pattern
                // are ignored. The local part must start with a letter, digit or hyphen and may
                // contain dots after that. The host part needs at least one dot before the final
                // label. That label must be one of the listed names or exactly two letters, so an
                // unlisted three-letter ending fails. No IgnoreCase option is set, so the listed
                // names match only in the lower case written here.
                return Regex.IsMatch(sEmail,
     @"
                        ^
                        [-a-zA-Z0-9][-.a-zA-Z0-9]*
                        @
                        [-.a-zA-Z0-9]+
                        (\.[-.a-zA-Z0-9]+)*
                        \.
                        (
                        com|edu|info|gov|int|mil|net|org|biz|
                        name|museum|coop|aero|pro
                        |
                        [a-zA-Z]{2}
                        )
                        $",
     RegexOptions.IgnorePatternWhitespace);
            }
            catch (System.Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                // A caller gets the same false for a regex failure as for an address that simply
                // does not match; only the log tells them apart.
                return false;
            }
        }

        /// <summary>
        /// Records one plug-in load attempt. ExtensionsLoaded is the list later searched by
        /// ExtensionNameFound, ExtensionIDFound, LicenseComponentInitiated and
        /// CheckForPluginUpdates. No duplicate check is made, so the same attribute passed twice is
        /// listed twice.
        /// </summary>
        public void AddExtensionsLoaded(PlugInAttribute plugInAttribute)
        {
            // Failed plug-ins are left out of ExtensionsLoaded, but ExtensionLoaded is still
            // raised for them so listeners see every load attempt.
            if (plugInAttribute.PlugInRequirements != PluginRequirementsType.Failed)
            {
                this.ExtensionsLoaded.Add(plugInAttribute);
            }

            // The null check skips the raise when nobody has subscribed; invoking a null event
            // delegate would throw a NullReferenceException.
            if (ExtensionLoaded != null)
            {
                ExtensionLoaded(this, plugInAttribute);
            }
        }


        /// <summary>
        /// ActionObjects is reached through the ActionValues type, not through this instance, so
        /// the addition is shared and is not undone by UnSubscribeEmailEvents.
        /// </summary>
        public void AddActionValue(ActionObject actionObject)
        {
            ActionValues.ActionObjects.Add(actionObject);
        }

        /// <summary>
        /// _managedServerType is filled only by CheckEmail from the account row, so before the
        /// first successful account lookup this property returns OTHER.
        /// </summary>
        public EmailServerType EmailServer
        {
            get
            {
                // Server type names are compared ignoring case. Any unlisted or empty value maps
                // to OTHER.
                if (string.Compare(_managedServerType, "POP", true) == 0)
                {
                    return EmailServerType.POP;
                }

                if (string.Compare(_managedServerType, "IMAP", true) == 0)
                {
                    return EmailServerType.IMAP;
                }

                if (string.Compare(_managedServerType, "OUTLOOK", true) == 0)
                {
                    return EmailServerType.OUTLOOK;
                }

                return EmailServerType.OTHER;
            }
        }

        /// <summary>
        /// Linear search over ExtensionsLoaded comparing names ignoring case. A plug-in passed to
        /// AddExtensionsLoaded with Failed requirements was never added, so it is not found here.
        /// </summary>
        public bool ExtensionNameFound(string name)
        {
            foreach (PlugInAttribute p in this.ExtensionsLoaded)
            {
                if (string.Compare(p.Name, name, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same scan as ExtensionNameFound, but on the plug-in ID; FileTransferHandlerExist relies
        /// on it.
        /// </summary>
        public bool ExtensionIDFound(string id)
        {
            foreach (PlugInAttribute p in this.ExtensionsLoaded)
            {
                if (string.Compare(p.ID, id, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The licence decision belongs entirely to whoever subscribed to HasValidLicenseEvent;
        /// this method only compares the string that subscriber gives back.
        /// </summary>
        public bool HasValidLicense(string plugInID)
        {
            if (HasValidLicenseEvent != null)
            {
                // A plug-in is licensed only when the handler returns its own ID, compared
                // ignoring case. With no handler the result is always false.
                string licensedID = HasValidLicenseEvent(this, plugInID);
                // With several subscribers, a multicast delegate returns only the value from the
                // last one invoked, so only that subscriber's answer counts.
                if (string.Compare(plugInID, licensedID, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when a loaded extension carries this fixed ID, compared ignoring case. It looks
        /// only at ExtensionsLoaded and does not inspect the FileTransferActionHandling event.
        /// </summary>
        public bool FileTransferHandlerExist
        {
            get { return ExtensionIDFound("21147961-4E76-4769-A510-8CE93AB8D5E5"); }
        }

        #region events declarations
        /// <summary>
        /// The attached email plug-in answers many of these events (GetEmails, GetEmailByMessage,
        /// DeleteEmail, SendEmail and the like), and UnSubscribeEmailEvents detaches those. The
        /// rest notify the host about status, traces, logging and errors.
        /// </summary>
        public event EventDelegates.EmailHandlingEvent HandlingEmailNotification;
        public event EventDelegates.CheckingEmailStatusEvent CheckingEmailStatus;
        public event EventDelegates.FilterActionNotificationEvent FilterActionNotification;
        public event EventDelegates.EmailMessageExceptionEvent EmailMessageException;
        public event EventDelegates.ProcessExceptionEvent ProcessExceptionException;
        public event EventDelegates.EmailAttachmentHandlingEvent EmailAttachmentHandling;
        public event EventDelegates.EmailExtensionHandlingEvent EmailExtensionHandling;
        public event EventDelegates.NoActionExtensionSubscribedEvent NoActionExtensionSubscribed;
        public event EventDelegates.CustomActionHandlingEvent CustomActionHandling;
        public event EventDelegates.FileTransferActionHandlingEvent FileTransferActionHandling;
        public event EventDelegates.ExtensionSetDefaultPermissions ExtensionSetDefaultPermissionsHandling;
        public event EventDelegates.ExtensionResetSettings ExtensionResetSettingsHandling;
        public event EventDelegates.ReplyHandlingEvent ReplyHandling;
        public event EventDelegates.EmailAccountAssignEvent EmailAccountAssign;
        public event EventDelegates.DeleteEmailEvent DeleteEmail;
        public event EventDelegates.DeleteEmailByMessageIDEvent DeleteEmailByMessageID;
        public event EventDelegates.GetEmailEvent GetEmail;
        public event EventDelegates.GetEmailByMessageEvent GetEmailByMessage;
        public event EventDelegates.GetTopEvent GetTop;
        /// <summary>
        /// CheckEmail reads the message list from this event. A null result is treated as an empty
        /// list.
        /// </summary>
        public event EventDelegates.GetEmailsEvent GetEmails;
        public event EventDelegates.GetStatsEvent GetStats;
        public event EventDelegates.CloseCurrentConnectionEvent CloseCurrentConnection;
        public event EventDelegates.SendEmailEvent SendEmail;
        public event EventDelegates.SendEmailEvent SendEmailAsync;
        public event EventDelegates.SendSavedEmailsEvent SendSavedEmailsAsync;
        public event EventDelegates.SendSavedEmailsEvent SendSavedEmails;
        public event EventDelegates.SendTestEmailEvent SendTestEmail;
        public event EventDelegates.ReceiveTestEmailEvent ReceiveTestEmail;
        public event EventDelegates.AttachmentHandlingEvent AttachmentHandling;
        public event EventDelegates.EmailAccountDeletingEventHandler EmailAccountDeleting;
        public event ActionExtensionReplyEvent ActionExtensionReply;
        public event EmailWarningHandler EmailWarning;
        public event EmailTraceHandler EmailIncomingTrace;
        public event EmailTraceHandler EmailOutgoingTrace;
        public event LoggingHandler Logging;
        public event EmailExtension_EmailReadHandler EmailExtension_EmailRead;
        public event ExtensionLoadedHandler ExtensionLoaded;
        public event EmailProcessingCancelHandler EmailProccessingCancel;
        public event ResetEmailsReadHandler ResetEmailsReadEvent;
        public event UpdateProgressBarValueEventHandler UpdateProgressBarValueEvent;
        public event UpdateStatusTextEventHandler UpdateStatusTextEvent;
        public event GetServerStatsEventHandler GetServerStatsEvent;
        public event HasValidLicenseEventHandler HasValidLicenseEvent;
        public event LicenseComponentInitiatedEventHandler LicenseComponentInitiatedEvent;
        #endregion

        #region Variables
        /// <summary>
        /// Set by the string constructor or by Initialize(applicationName, pluginPath). It stays
        /// empty with the other constructors until one of those runs.
        /// </summary>
        private string _pluginPath = "";

        /// <summary>
        /// These handlers are created only in Initialize. They are null before it runs, so
        /// CheckForExtensions called earlier throws a NullReferenceException on ceh.
        /// </summary>
        private ActionExtensionHandler aeh;
        private CustomExtensionHandler ceh;
        private EmailExtensionHandler eeh;
        private ReplyExtensionHandler reh;

        /// <summary>
        /// Both are reset by UnSubscribeEmailEvents whenever CheckEmail switches to a different
        /// account.
        /// </summary>
        public Type CurrentEmailAssembly;
        public List<Type> LoadedEmailAssemblies = new List<Type>();
        /// <summary>
        /// Passed to ZipHelper.GetTempPath to choose the default queue folder. SaveEmailToDisk and
        /// LoadEmailsFromDisk must run with the same value to see each other's files.
        /// </summary>
        public string ApplicationName = "";
        public bool IgnoreEmailsAlreadyReceived = true;
        /// <summary>
        /// Server type name of the account last looked up by CheckEmail. While it is empty, the
        /// next CheckEmail looks the account up again even when the ID is unchanged.
        /// </summary>
        string _managedServerType = "";

        /// <summary>
        /// Starts at -1, so the first CheckEmail for any other ID counts as an account change and
        /// subscribes a plug-in.
        /// </summary>
        int _lastEmailAccountID = -1;

        public string EmailAddress = "";
        /// <summary>
        /// Re-entry guard for CheckEmail. It is set at the start of a run and cleared by the run's
        /// finally block and by CancelEmailProcessing.
        /// </summary>
        private bool _processingEmail;
        /// <summary>
        /// The two-argument CheckEmail overload passes this field by reference into the full
        /// CheckEmail, so it must be assigned before that overload is called.
        /// </summary>
        public Persist PersistData;
        public long MaxAttachmentSize = 2000000;
        /// <summary>
        /// Replaced with a new EmailDataHandler at the start of every CheckEmail run. It is null
        /// before the first run, and the Filters lookup and Save action go through it.
        /// </summary>
        public EmailDataHandler emailLibraryHandler;
        public List<PropertiesWindowBase> PropertiesWindows = new List<PropertiesWindowBase>();
        public List<PlugInAttribute> ExtensionsLoaded = new List<PlugInAttribute>();
        /// <summary>
        /// Parsed from the account row whenever CheckEmail reloads the account, and handed to each
        /// GetEmails call.
        /// </summary>
        private EmailExtensionBase.EmailReadStatusType _EmailReadStatus;
        /// <summary>
        /// Windows Forms timer; Tick is raised only while the creating thread pumps messages.
        /// </summary>
        private System.Windows.Forms.Timer _Timer;
        /// <summary>
        /// True while a batch started by SendEmailsFromDiskAsync is in flight.
        /// </summary>
        private bool _SendingSavedEmails;
        #endregion
        #region Properties
        public string PluginPath
        {
            get { return _pluginPath; }
        }
        #endregion
        #region Methods
        #region constructors

        /// <summary>
        /// Stores the plug-in folder and starts the retry timer straight away, the same as the
        /// parameterless constructor but with PluginPath set.
        /// </summary>
        public ProcessEmail(string pluginPath)
        {
            _pluginPath = pluginPath;
            // A Windows Forms timer raises Tick on the thread that runs the message loop. Every
            // 15000 ms it retries the queued outgoing mail.
            _Timer = new System.Windows.Forms.Timer();
            _Timer.Tick += new EventHandler(_Timer_Tick);
            _Timer.Interval = 15000; //15 seconds
            _Timer.Start();
        }


        /// <summary>
        /// PluginPath stays empty until Initialize(applicationName, pluginPath) sets it.
        /// </summary>
        public ProcessEmail()
        {
            _Timer = new System.Windows.Forms.Timer();
            _Timer.Tick += new EventHandler(_Timer_Tick);
            _Timer.Interval = 15000; //15 seconds
            _Timer.Start();
        }

        /// <summary>
        /// With false the timer is created but not started, so saved emails are sent only on an
        /// explicit call.
        /// </summary>
        public ProcessEmail(bool startEmailTime)
        {
            // As with the parameterless constructor, PluginPath stays empty here.
            _Timer = new System.Windows.Forms.Timer();
            _Timer.Tick += new EventHandler(_Timer_Tick);
            _Timer.Interval = 15000; //15 seconds
            if(startEmailTime) _Timer.Start();
        }

        /// <summary>
        /// Has the event-handler shape of source plus args. It copies the licence state and key
        /// onto the matching loaded plug-in entry, then re-raises LicenseComponentInitiatedEvent
        /// with the original source rather than this instance.
        /// </summary>
        public void LicenseComponentInitiated(object source, Licensing licensing)
        {
            foreach (PlugInAttribute p in this.ExtensionsLoaded)
            {
                // This ID comparison is case-sensitive and only the first matching plug-in is
                // updated. The event is forwarded whether or not a match was found.
                if (p.ID == licensing.ComponentID)
                {
                    //Add this here so the component can be licensed after the addin has been loaded.
                    p.LicenseState = licensing.LicenseState;
                    // The entry in ExtensionsLoaded is updated in place, so anyone holding that
                    // PlugInAttribute sees the new key.
                    p.LicenseKey = licensing.LicenseKey;

                    break;
                }
            }

            if(LicenseComponentInitiatedEvent != null)
            {
                LicenseComponentInitiatedEvent(source, licensing);
            }
        }

        #endregion constructors
        #region mapi sending
        /// <summary>
        /// Synchronous counterpart of SendEmailsFromDiskAsync. It loads every .info file in
        /// savePath (empty means the application temp folder) and hands the whole array to
        /// SendSavedEmails. The _SendingSavedEmails flag is neither checked nor set here. It
        /// returns true even with no subscriber or an empty folder; only an exception gives false.
        /// </summary>
        public bool SendEmailsFromDisk(string savePath, out string errorMessage)
        {
            errorMessage = "";

            try
            {
                // LoadEmailsFromDisk catches its own errors, so a missing folder arrives here as
                // an empty array rather than an exception.
                SavedEmail[] savedEmails = LoadEmailsFromDisk(savePath);

                if (SendSavedEmails != null)
                {
                    SendSavedEmails(this, savedEmails);
                }

                return true;
            }
            catch (Exception err)
            {
                // The full exception text, stack trace included, is returned, not just Message.
                errorMessage = err.ToString();
               return false;
            }
        }
        #endregion

        public void SendEmailsFromDiskAsync()
        {
            // Only one batch of saved emails is sent at a time. The flag is set when a batch
            // starts and cleared by smtpClient_AllEmailsSent, or here when loading or starting the
            // batch throws.
            if (this._SendingSavedEmails) return;


            try
            {
                #region send old emails
                // Without a SendSavedEmailsAsync subscriber nothing is loaded, and the flag stays
                // clear.
                if (SendSavedEmailsAsync != null)
                {
                    //Try and send any old email from previous instance
                    SavedEmail[] savedEmails = LoadEmailsFromDisk("");

                    // An empty queue leaves the flag unset, so the next timer tick tries again.
                    if (savedEmails.Length > 0)
                    {
                        this._SendingSavedEmails = true;
                        // The subscriber receives the whole batch at once. The flag stays set
                        // until smtpClient_AllEmailsSent clears it, and until then every timer
                        // tick returns at the first line of this method.
                        SendSavedEmailsAsync(this, savedEmails);
                    }
                }
                #endregion
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                this._SendingSavedEmails = false;
            }
        }
        
        /// <summary>
        /// Runs every 15 seconds on the UI thread while the timer is started. The
        /// SendSavedEmailsAsync subscriber is invoked synchronously, so a slow subscriber holds
        /// that thread until it returns.
        /// </summary>
        void _Timer_Tick(object sender, EventArgs e)
        {
            this.SendEmailsFromDiskAsync();
        }

        /// <summary>
        /// Precondition: Initialize must have run, because ceh is created there.
        /// </summary>
        public void CheckForExtensions()
        {
            ceh.CheckForExtensions();
        }

        /// <summary>
        /// The path is stored first so that PluginPath already holds it when
        /// Initialize(applicationName) builds the extension handlers with this instance.
        /// </summary>
        public void Initialize(string applicationName, string pluginPath)
        {
            _pluginPath = pluginPath;
            Initialize(applicationName);
        }

        /// <summary>
        /// Creates the action, custom, email and reply extension handlers, each constructed with
        /// this instance. An exception in any constructor is logged and skips the handlers after
        /// it, and the method returns normally.
        /// </summary>
        public void Initialize(string applicationName)
        {
            try
            {
                ApplicationName = applicationName;

                aeh = new ActionExtensionHandler(this);
                // Replies from the action handler reach this class's own ActionExtensionReply
                // listeners through HandleActionExtensionReply.
                aeh.ActionExtensionReply += new ActionExtensionReplyEvent(HandleActionExtensionReply);
                ceh = new CustomExtensionHandler(this);
                eeh = new EmailExtensionHandler(this);
                reh = new ReplyExtensionHandler(this);

                // Each reply template name goes into FilterValues.LoadedReplyTemplateList.
                // CheckEmail's Template action searches that list and rejects names not found in
                // it.
                foreach (string templateName in reh.Names)
                {
                    FilterValues.LoadedReplyTemplateList.Add(templateName);
                }

                // These three handlers are held only in locals; this method does nothing with them
                // beyond constructing them with this instance.
                MonitorExtensionHandler meh = new MonitorExtensionHandler(this);
                AttachmentExtensionHandler atteh = new AttachmentExtensionHandler(this);
                SecurityExtensionHandler seh = new SecurityExtensionHandler(this);

            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
        }


        /// <summary>
        /// Forwards the original source, not this, so listeners see the action handler as the
        /// sender.
        /// </summary>
        private void HandleActionExtensionReply(object source, ExtensionReplyArgs e)
        {
            if (ActionExtensionReply != null)
            {
                ActionExtensionReply(source, e);
            }
        }
        /// <summary>
        /// Raises ExtensionResetSettingsHandling with empty EventArgs; an exception from a
        /// subscriber is not caught here and reaches the caller.
        /// </summary>
        public void ResetSettings()
        {
            if (this.ExtensionResetSettingsHandling != null)
            {
                this.ExtensionResetSettingsHandling(this, new EventArgs());
            }
        }

        /// <summary>
        /// With several subscribers, the return value and both out values come from the last
        /// subscriber invoked. If a subscriber throws, the exception is logged and false is
        /// returned with errorMessage still empty.
        /// </summary>
        public bool CreateDefaultExtensionHandlingPermissions(int emailAccountID, string defaultEmailAddress, out object data, out string errorMessage)
        {
            errorMessage = "";
            data = null;
            try
            {
                if (this.ExtensionSetDefaultPermissionsHandling != null)
                {
                    // The subscriber's bool becomes the result directly, together with whatever it
                    // wrote into data and errorMessage.
                    return this.ExtensionSetDefaultPermissionsHandling(this, emailAccountID, defaultEmailAddress, out data, out errorMessage);
                }
                // With no handler there is nothing to set, and this counts as success.
                return true;
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                return false;
            }
        }

        #region log file
        /// <summary>
        /// Every WriteToLog overload funnels into the four-argument one, which defaults the
        /// category to DEFAULT_CATEGORY and eventData to null. Output goes only to Logging
        /// subscribers, unlike the Logger.Write calls made directly in the catch blocks.
        /// </summary>
        public void WriteToLog(string message)
        {
            WriteToLog(message, System.Diagnostics.EventLogEntryType.Information);
        }

        public void WriteToLog(string message, string category, System.Diagnostics.EventLogEntryType eventLogEntryType)
        {
            WriteToLog(message, category, eventLogEntryType, null);
        }

        public void WriteToLog(string message, System.Diagnostics.EventLogEntryType eventLogEntryType)
        {
            WriteToLog(message, Categories.DEFAULT_CATEGORY, eventLogEntryType, null);
        }

        public void WriteToLog(string message, System.Diagnostics.EventLogEntryType eventLogEntryType, byte[] eventData)
        {
            WriteToLog(message, Categories.DEFAULT_CATEGORY, eventLogEntryType, eventData);
        }

        /// <summary>
        /// With no Logging subscriber the message is dropped without any error.
        /// </summary>
        public void WriteToLog(string message, string category, System.Diagnostics.EventLogEntryType eventLogEntryType, byte[] eventData)
        {
            if (this.Logging != null)
            {
                Logging(this, message, category, eventLogEntryType, eventData);
            }
        }
        #endregion

        /// <summary>
        /// Precondition: a plug-in must already be subscribed to EmailAccountAssign, since the
        /// event is raised here without a null check. errorMessage holds whatever the subscriber
        /// wrote.
        /// </summary>
        public void AssignEmailAccount(string serverAddress, int serverPort, bool useSSL, string userName, string userPassword, int readTimeOutSeconds, int numDaysBack, out string errorMessage)
        {
            this.EmailAccountAssign(this, serverAddress, serverPort, useSSL, userName, userPassword, readTimeOutSeconds, numDaysBack, out errorMessage);
        }

        /// <summary>
        /// Defers entirely to EmailDirector.PlugInInstalled with no arguments.
        /// </summary>
        public bool EmailPlugInInstalled()
        {
            return EmailDirector.PlugInInstalled();
        }

        /// <summary>
        /// Check to see if plugin is installed in the EmailAccounts table.
        /// </summary>
        /// <param name="persistData">The DB object containing stored accounts</param>
        /// <param name="accountID">The ID of the account to check</param>
        /// <param name="serverType"></param>
        /// <returns>Bool.  True=Plugin exists.  False=No Plugin avail</returns>
        public bool EmailPlugInInstalled(Persist persistData, int accountID, out ServerType serverType)
        {
            bool found = false;
            // serverType stays null when no account row has this ID. Once the row is found it is
            // set, even if no plug-in is installed for that type.
            serverType = null;

            Persist.EmailAccountsRow accountRow = persistData.EmailAccounts.FindByID(accountID);

            if (accountRow != null)
            {
                // The account's stored server type string is passed as both arguments of
                // ServerType, the same pattern CheckEmail uses when subscribing.
                serverType = new ServerType(accountRow.EmailServerType, accountRow.EmailServerType);
                if (EmailDirector.PlugInInstalled(serverType))
                {
                    found = true;
                }
            }

            return found;

        }

        /// <summary>
        /// Gathers problems for all filters of the account into accountProblems, keyed by filter
        /// name. It returns true only when nothing was recorded, and any exception is logged and
        /// gives false.
        /// </summary>
        public bool ValidFilters(Persist persistData, int accountID, out Hashtable accountProblems)
        {
            accountProblems = new Hashtable();

            try
            {
                // EmailFilters reads the filters stored for this account in persistData.
                EmailFilters filters = new EmailFilters(persistData, accountID);

                // An account with no filters is invalid. Problems are keyed by filter name, with
                // "No Filters" used for the empty case.
                if (filters.Count == 0)
                {
                    accountProblems.Add("No Filters", "You must have at least one filter");
                }

                foreach (EmailFilter filter in filters)
                {
                    List<string> filterProblems = null;
                    if (!ValidFilter(filter, out filterProblems))
                    {
                        foreach (string problem in filterProblems)
                        {
                            accountProblems.Add(filter.FilterName, problem);
                        }
                    }

                }
                // The result is true exactly when the Hashtable is still empty.
                return accountProblems.Count == 0 ? true : false;
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// Checks each selected action of one filter. filterProblems is always a new list, never
        /// null, even when an exception turns the result into false.
        /// </summary>
        public bool ValidFilter(EmailFilter filter, out List<string> filterProblems)
        {
            filterProblems = new List<string>();

            try
            {
                UserSelectedActionItemList userSelectedActionItems = filter.UserSelectedActionItems;

                foreach (UserSelectedActionItem userSelectedActionItem in userSelectedActionItems)
                {
                    // Only Print actions are validated. A Print target must be "all" with at least
                    // one print extension, or the no-target ID, or a content type a print
                    // extension supports.
                    switch ((ActionValues.ActionListEnum)userSelectedActionItem.actionObjectID)
                    {
                        case ActionValues.ActionListEnum.Print:
                            // These two target-ID comparisons are case-sensitive, unlike the
                            // content type lookup in ContentTypeCanBeHandled.
                            string actionTargetID = userSelectedActionItem.actionTargetID.ToString();
                            if (string.Compare(actionTargetID, FilterValues.AttachmentActionTargetAllID) == 0)
                            {
                                if (FilterValues.SupportedPrintAttachmentContentTypeList.Count == 0)
                                {
                                    filterProblems.Add("There are no Print Extensions installed.");
                                }
                            }
                            else if (string.Compare(actionTargetID, FilterValues.NoActionTargetID) != 0)
                            {
                                // For example, a target of "application/pdf" passes when
                                // SupportedPrintAttachmentContentTypeList holds "Application/PDF".
                                // If the list holds neither spelling, the message names the type.
                                if (!ContentTypeCanBeHandled(actionTargetID))
                                {
                                    filterProblems.Add(string.Format("There is no Print Extension installed to support {0}.", actionTargetID));
                                }
                            }
                            break;
                    }
                }

                return filterProblems.Count == 0 ? true : false;
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// errorMessage stays empty when no plug-in subscribed, so a caller sees the same result as
        /// for a successful delete.
        /// </summary>
        public void DeleteEmailMessageByMessageID(string messageID, out string errorMessage)
        {
            errorMessage = "";

            if (this.DeleteEmailByMessageID != null)
            {
                this.DeleteEmailByMessageID(this, messageID, out errorMessage);
            }
        }

        /// <summary>
        /// CheckEmail's Delete action calls this with a null account row; only the message is
        /// handed to the DeleteEmail subscriber.
        /// </summary>
        public void DeleteEmailMessage(Persist.EmailAccountsRow accountRow, TorraTiaMailMessage message, out string errorMessage)
        {
            errorMessage = "";

            if (this.DeleteEmail != null)
            {
                this.DeleteEmail(this, message, out errorMessage);
            }
        }



        /// <summary>
        /// Runs the full CheckEmail on _lastEmailAccountID using the PersistData field, with
        /// deleteReadEmailMessages false, and discards the result, count and error text. Before any
        /// full run it is -1, so no account row is found.
        /// </summary>
        public void CheckEmail(bool forceRetrieveAllMessageParts, EmailExtensionBase.EmailReadStatusType emailReadStatus)
        {
            string errorMessage = "";
            int numEmailsRead = 0;
            this.CheckEmail(ref PersistData, this._lastEmailAccountID, false, forceRetrieveAllMessageParts, out numEmailsRead, out errorMessage);
        }


        /// <summary>
        /// Detaches the plug-in operation events through reflection so a different plug-in can be
        /// attached for the next account. Only the fourteen events named here are removed;
        /// SendSavedEmails and the host notification events keep their subscribers.
        /// </summary>
        public void UnSubscribeEmailEvents()
        {
            try
            {
                //unsubscribe all registered delegates
                EventInfo eventInfo = default(EventInfo);

                //unsubscribe all registered delegates
                eventInfo = typeof(ProcessEmail).GetEvent("GetEmail");
                // RemoveEventHandler is given the whole combined delegate held by each event,
                // which detaches every subscriber the plug-in added.
                eventInfo.RemoveEventHandler(this, this.GetEmail);

                eventInfo = typeof(ProcessEmail).GetEvent("GetEmailByMessage");
                eventInfo.RemoveEventHandler(this, this.GetEmailByMessage);

                eventInfo = typeof(ProcessEmail).GetEvent("GetEmails");
                eventInfo.RemoveEventHandler(this, this.GetEmails);

                eventInfo = typeof(ProcessEmail).GetEvent("GetStats");
                eventInfo.RemoveEventHandler(this, this.GetStats);

                eventInfo = typeof(ProcessEmail).GetEvent("GetTop");
                eventInfo.RemoveEventHandler(this, this.GetTop);

                eventInfo = typeof(ProcessEmail).GetEvent("DeleteEmail");
                eventInfo.RemoveEventHandler(this, this.DeleteEmail);

                eventInfo = typeof(ProcessEmail).GetEvent("DeleteEmailByMessageID");
                eventInfo.RemoveEventHandler(this, this.DeleteEmailByMessageID);

                eventInfo = typeof(ProcessEmail).GetEvent("EmailAccountAssign");
                eventInfo.RemoveEventHandler(this, this.EmailAccountAssign);

                eventInfo = typeof(ProcessEmail).GetEvent("CloseCurrentConnection");
                eventInfo.RemoveEventHandler(this, this.CloseCurrentConnection);

                eventInfo = typeof(ProcessEmail).GetEvent("SendEmail");
                eventInfo.RemoveEventHandler(this, this.SendEmail);

                eventInfo = typeof(ProcessEmail).GetEvent("SendEmailAsync");
                eventInfo.RemoveEventHandler(this, this.SendEmailAsync);

                eventInfo = typeof(ProcessEmail).GetEvent("SendSavedEmailsAsync");
                eventInfo.RemoveEventHandler(this, this.SendSavedEmailsAsync);

                eventInfo = typeof(ProcessEmail).GetEvent("SendTestEmail");
                eventInfo.RemoveEventHandler(this, this.SendTestEmail);

                eventInfo = typeof(ProcessEmail).GetEvent("ReceiveTestEmail");
                eventInfo.RemoveEventHandler(this, this.ReceiveTestEmail);

                // The loaded plug-in types are forgotten, so the next Subscribe starts clean.
                this.CurrentEmailAssembly = null;
                this.LoadedEmailAssemblies.Clear();

            }
            catch (Exception err)
            {
                // An exception stops at the event being removed. The events after it and both
                // assembly fields keep their current values, and the error is only logged.
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// An exception from the FileTransferActionHandling subscriber is not caught here; it
        /// reaches the caller.
        /// </summary>
        public FileTransferReturnArgs HandleFileTransfer(FileTransferActionArgs args)
        {
            // When no file-transfer handler is attached, a new default result is returned and
            // never null.
            FileTransferReturnArgs ret = new FileTransferReturnArgs();

            if (this.FileTransferActionHandling != null)
            {
                ret = this.FileTransferActionHandling(this, args);
            }

            return ret;
        }

        /// <summary>
        /// CheckEmail's Reply and Template actions build their own ReplyArgs and raise the same
        /// ReplyHandling event directly.
        /// </summary>
        public void HandleReply(ReplyArgs args)
        {
            if (this.ReplyHandling != null)
            {
                this.ReplyHandling(this, args);
            }
        }

        #region CheckEmail
        /// <summary>
        /// One mail check for an account. When the account changes it rebinds the plug-in; then it
        /// fetches messages through GetEmails, fetches full bodies where needed, matches each
        /// message against the account's filters and runs the selected actions, raising Started,
        /// Canceled and Completed status events. numEmailsRead is the count GetEmails returned, set
        /// before processing, so it counts fetched messages even when the loop stops early. Errors
        /// give false with their text in errorMessage.
        /// </summary>
        public bool CheckEmail(ref Persist persistData, int accountID, bool deleteReadEmailMessages, bool retrieveAllMessageParts, out int numEmailsRead, out string errorMessage)
        {
            errorMessage = "";
            numEmailsRead = 0;
            string logMessage = "";

            // Re-entry guard: a call made while a check is already running returns true at once
            // and does nothing. The finally block below always clears the flag, so a failed run
            // never leaves the class locked.
            if (_processingEmail)
            {
                return true;
            }

            try
            {
                // Set inside the outer try so that the finally block clears it on every exit path
                // after this point.
                _processingEmail = true;

                try
                {
                    // A new data handler is created for each run over the same persistData. Its
                    // Filters(accountID) supplies the filters matched against each message below.
                    emailLibraryHandler = new EmailDataHandler(ref persistData);

                    //only want to do this if the account has changed or if _managedServerType has never been set since a plugin is tied
                    //to an email account
                    if (_lastEmailAccountID != accountID || _managedServerType.Length == 0)
                    {
                        ///Now we need to find the one get the record that matches the accountID
                        Persist.EmailAccountsRow accountRow = persistData.EmailAccounts.FindByID(accountID);

                        if (accountRow != null)
                        {

                            // Kept so that a later run for the same account skips this lookup and
                            // so that EmailServer reports this account's type.
                            _managedServerType = accountRow.EmailServerType;
                            this.EmailAddress = accountRow.EmailAddress;
                            // Enum.Parse throws when the stored read status is not a member name
                            // of EmailReadStatusType. That exception ends the whole check through
                            // the outer catch, which returns false.
                            _EmailReadStatus = (EmailExtensionBase.EmailReadStatusType)Enum.Parse(typeof(EmailExtensionBase.EmailReadStatusType), accountRow.EmailReadStatus);

                            //only want to subscribe if different from last time
                            if (_lastEmailAccountID != accountID)
                            {
                                // Handlers from the previous account's plug-in are removed first,
                                // so the new plug-in's GetEmails and similar handlers are not
                                // added alongside the old ones.
                                UnSubscribeEmailEvents();

                                //Must subscribe to proper service provider
                                if (!EmailDirector.Subscribe(new ServerType(_managedServerType, _managedServerType), this, false))
                                {
                                    // On this early return _lastEmailAccountID is not updated, so
                                    // the next call sees an account change again and retries the
                                    // subscription. The finally block still clears
                                    // _processingEmail.
                                    errorMessage = string.Format("Could not load plug-in for {0}", _managedServerType);
                                    return false;
                                }

                                // The newly attached plug-in is given the account's incoming
                                // server, port, SSL flag, credentials and retrieval window.
                                if (this.EmailAccountAssign != null)
                                {
                                    // The 60 passed here is the read timeout in seconds.
                                    this.EmailAccountAssign(this, accountRow.EmailIncomingServerAddress, accountRow.EmailIncomingServerPort, accountRow.EmailServerUseSSL, accountRow.EmailUserName, accountRow.EmailPassword, 60, accountRow.EmailRetrievalNumberOfDaysBack, out errorMessage);
                                }
                            }

                        }

                        // This is recorded even when no account row was found. A later call with
                        // the same ID then skips the lookup until _managedServerType is empty.
                        _lastEmailAccountID = accountID;

                        // Without a GetEmails handler nothing can be fetched. Throwing here sends
                        // control to the catch that closes the connection and returns false.
                        if (this.GetEmails == null)
                        {
                            throw new Exception("No Email Handler Found");
                        }
                    }

                    List<TorraTiaMailMessage> emails = null;

                    //depending on email type, the headers may not be retrieved....
                    emails = this.GetEmails(this, this._EmailReadStatus, out errorMessage) ?? new List<TorraTiaMailMessage>();

                    numEmailsRead = emails.Count;


                    // An empty list skips filtering and goes straight to the Completed status
                    // below.
                    if (emails != null && emails.Count > 0)
                    {
                        #region process found email
                        //we need to update status bar.
                        this.UpdateStatusText("Filtering Email....");

                        // MatchFound fills this with the filters that matched the current message.
                        EmailFilters emailFilters;
                        if (!retrieveAllMessageParts)
                        {
                            //and if all of the filters are support at the header
                            bool headerFilterOnly = emailLibraryHandler.Filters(accountID).HeaderFiltersOnly;
                        }


                        // For example, three messages from an IMAP account log "3 Emails returned
                        // using IMAP".
                        logMessage = string.Format("{0} Emails returned using {1}", emails.Count.ToString(), _managedServerType);

                        WriteToLog(logMessage, Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);

                        if (this.CheckingEmailStatus != null)
                        {
                            // Started carries 0 and the total. Canceled and Completed below use
                            // the shorter constructor with only the count.
                            this.CheckingEmailStatus(this, new CheckingEmailArgs(EmailCheckingStatusType.Started, 0, emails.Count));
                        }

                        for (int cntr = 0; cntr < emails.Count; cntr++)
                        {
                            // Sleep(0) gives up the rest of the time slice so other ready threads
                            // can run between messages.
                            System.Threading.Thread.Sleep(0);
                            TorraTiaMailMessage msg = null;


                            try
                            {
                                // Outlook messages are marked as fully retrieved, so they never go
                                // through GetEmailByMessage. Server plug-ins may return headers
                                // only, and those messages are fetched below.
                                if (string.Compare(_managedServerType, "OUTLOOK", true) == 0)
                                {
                                    logMessage = string.Format("Assigning Outlook Message:{0} to 'msg'", emails[cntr].Subject);
                                    WriteToLog(logMessage, Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);

                                    #region because we are using MAPI for outlook, we must set this to true....
                                    // The entry is used as it stands, and marking it fully
                                    // retrieved keeps it away from GetEmailByMessage below.
                                    msg = emails[cntr];

                                    bool nullMessage = msg == null;
                                    msg.EmailFullyRetrieved = true;

                                    logMessage = string.Format("Outlook Message:{0} assigned to 'msg', msg==null is {1}", emails[cntr].Subject, nullMessage.ToString());
                                    WriteToLog(logMessage, Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);
                                    #endregion

                                }
                                else if (emails[cntr].EmailFullyRetrieved)
                                {
                                    logMessage = string.Format("Assigning Already Loaded Message:{0} to 'msg'", emails[cntr].Subject);
                                    WriteToLog(logMessage, Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);
                                    msg = emails[cntr];

                                }
                                else
                                {
                                    logMessage = string.Format("Assigning Unloaded Message:{0} to 'msg'", emails[cntr].Subject);
                                    WriteToLog(logMessage, Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);

                                    msg = emails[cntr];
                                }

                                if (msg != null)
                                {
                                    // Filters are matched against the complete message, so a
                                    // header-only message is fetched first. On a fetch error the
                                    // break ends the loop over every remaining message, and the
                                    // non-empty errorMessage makes the method return false.
                                    if (!msg.EmailFullyRetrieved)
                                    {
                                        logMessage = string.Format("Calling 'GetEmail' for Message Number{0}", emails[cntr].MessageNum.ToString());
                                        WriteToLog(logMessage, Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);

                                        // GetEmailByMessage is raised without a null check. A
                                        // plug-in that returns header-only messages must subscribe
                                        // to it, because otherwise the exception reaches the
                                        // per-message catch and ends the run.
                                        msg = GetEmailByMessage(this, emails[cntr], out errorMessage);

                                        if (errorMessage.Length > 0) { break; }
                                    }
                                    logMessage = string.Format("Checking Filters for message:{0}", msg.Subject);
                                    WriteToLog(logMessage, Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);

                                    // The matching filters come back in emailFilters, and the
                                    // action loop below walks them in that order.
                                    if (emailLibraryHandler.Filters(accountID).MatchFound(msg, out emailFilters))
                                    {


                                        logMessage = string.Format("{0} filters found for Message with subject: {1}",
                                                        emailFilters.Count.ToString(),
                                                        msg.Subject);

                                        WriteToLog(logMessage, Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);


                                        if (!msg.EmailFullyRetrieved)
                                        {
                                            msg = GetEmailByMessage(this, emails[cntr], out errorMessage);

                                            if (errorMessage.Length > 0) { break; }

                                        }

                                        // The true flag marks a message with matching filters; the
                                        // no-match branch below passes false.
                                        if (this.HandlingEmailNotification != null)
                                        {
                                            EmailHandlingArgs emailHandlingArgs = new EmailHandlingArgs(msg, emailFilters, true);
                                            //set this to know the email account for the email
                                            emailHandlingArgs.EmailAccountID = accountID;

                                            this.HandlingEmailNotification(this, emailHandlingArgs);

                                            // A listener can set Cancel to stop the run. The loop
                                            // ends, but the Completed status is still raised after
                                            // it.
                                            if (emailHandlingArgs.Cancel)
                                            {
                                                if (this.CheckingEmailStatus != null)
                                                {
                                                    this.CheckingEmailStatus(this, new CheckingEmailArgs(EmailCheckingStatusType.Canceled, emails.Count));
                                                }

                                                break;
                                            }
                                        }

                                        // A Clear action stops every later action in this filter
                                        // and every later filter for this message. Actions listed
                                        // before the Clear have already run.
                                        bool cleared = false;
                                        foreach (EmailFilter filter in emailFilters)
                                        {

                                            UserSelectedActionItemList userSelectedActionItems = filter.UserSelectedActionItems;

                                            foreach (UserSelectedActionItem userSelectedActionItem in userSelectedActionItems)
                                            {
                                                // Action IDs not listed in this switch are ignored.
                                                switch ((ActionValues.ActionListEnum)userSelectedActionItem.actionObjectID)
                                                {
                                                    case ActionValues.ActionListEnum.Clear:
                                                        //once we have a clear the only thing we can do is get pass the in the user not walk away and clear our the filters so far
                                                        cleared = true; //don't add any more actions
                                                        break;

                                                    case ActionValues.ActionListEnum.Print:
                                                        #region print
                                                        string printActionTargetID = userSelectedActionItem.actionTargetID.ToString();
                                                        // NoActionTargetID means the whole message goes to
                                                        // the extension. Any other target is matched per
                                                        // attachment against its content type.
                                                        if (string.Compare(printActionTargetID, FilterValues.NoActionTargetID) == 0)
                                                        {
                                                            //at this time we are the only plugin available
                                                            if (this.EmailExtensionHandling != null)
                                                            {
                                                                // FilterActionNotification is raised before the
                                                                // extension gets the message, so the host learns
                                                                // which action is about to run. The action's Value
                                                                // is passed through unchanged as the last argument.
                                                                this.ActionExtensionNotification(ActionValues.ActionListEnum.Print);
                                                                this.EmailExtensionHandling(this, new HandleEmailArgs(msg, "", userSelectedActionItem.Value));
                                                            }
                                                            else if (this.NoActionExtensionSubscribed != null)
                                                            {
                                                                //we need to let the client know so they can alert the user.
                                                                this.NoActionExtensionSubscribed(this, new NoExtensionSubscribedArgs("No Action Extension Subscribed"));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //if required filters were not processed then we need to find them according to the actiontargetID
                                                            for (int attch = 0; attch < msg.NumAttachments; attch++)
                                                            {
                                                                // An exception on one attachment is swallowed, so
                                                                // the remaining attachments are still handed to the
                                                                // extension.
                                                                try
                                                                {
                                                                    bool process = false;

                                                                    // The "all" target ID selects every attachment.
                                                                    // Otherwise spaces are removed from the target and
                                                                    // it is compared case-insensitively. For example,
                                                                    // "image/ jpeg" matches an attachment of type
                                                                    // "IMAGE/JPEG".
                                                                    if (userSelectedActionItem.actionTargetID.ToString() == FilterValues.AttachmentActionTargetAllID)
                                                                    {
                                                                        process = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        string attachmentActionTargetID = userSelectedActionItem.actionTargetID.ToString().Replace(" ", "");
                                                                        if (string.Compare(attachmentActionTargetID, msg.GetAttachmentContentType(attch), true) == 0)
                                                                        {
                                                                            process = true;
                                                                        }
                                                                    }

                                                                    if (process)
                                                                    {
                                                                        if (this.EmailAttachmentHandling != null)
                                                                        {
                                                                            this.ActionExtensionNotification(ActionValues.ActionListEnum.Print);
                                                                            // Each selected attachment is handed over on its
                                                                            // own, with its data, file name and content type.
                                                                            this.EmailAttachmentHandling(this, new HandleAttachmentArgs(msg.GetAttachmentData(attch), msg.GetAttachmentFilename(attch), msg.GetAttachmentContentType(attch), "", userSelectedActionItem.Value));
                                                                        }
                                                                        else if (this.NoActionExtensionSubscribed != null)
                                                                        {
                                                                            //we need to let the client know so they can alert the user.
                                                                            this.NoActionExtensionSubscribed(this, new NoExtensionSubscribedArgs("No Action Extension Subscribed"));
                                                                        }
                                                                    }
                                                                }
                                                                catch
                                                                {
                                                                }
                                                            }
                                                        }
                                                        #endregion
                                                        break;
                                                    case ActionValues.ActionListEnum.Delete:
                                                        #region delete
                                                        // A failed delete leaves errorMessage set. A later
                                                        // call that writes errorMessage through an out
                                                        // parameter can overwrite it before the final
                                                        // return.
                                                        this.DeleteEmailMessage(null, msg, out errorMessage);
                                                        if (errorMessage.Length > 0) { break; }
                                                        #endregion
                                                        break;
                                                    case ActionValues.ActionListEnum.Save:
                                                        #region save
                                                        // For Save, NoActionTargetID saves every attachment.
                                                        // Any other target saves only the attachments whose
                                                        // content type matches case-insensitively, with
                                                        // spaces left in.
                                                        string saveActionTargetID = userSelectedActionItem.actionTargetID.ToString();
                                                        // Worked case: with the target "application/pdf" and
                                                        // attachments of types application/pdf, image/png
                                                        // and APPLICATION/PDF, the first and third are saved
                                                        // and the second is skipped.
                                                        for (int attch = 0; attch < msg.NumAttachments; attch++)
                                                        {
                                                            if (string.Compare(saveActionTargetID, FilterValues.NoActionTargetID) == 0)
                                                            {
                                                                // The Save notification is raised once for each
                                                                // saved attachment, not once for each action.
                                                                this.ActionExtensionNotification(ActionValues.ActionListEnum.Save);
                                                                emailLibraryHandler.SaveAttachment(msg.GetAttachmentData(attch), msg.GetAttachmentFilename(attch), msg.GetAttachmentContentType(attch), userSelectedActionItem.Value);

                                                                continue;
                                                            }

                                                            if (string.Compare(saveActionTargetID, msg.GetAttachmentContentType(attch), true) == 0)
                                                            {
                                                                this.ActionExtensionNotification(ActionValues.ActionListEnum.Save);
                                                                emailLibraryHandler.SaveAttachment(msg.GetAttachmentData(attch), msg.GetAttachmentFilename(attch), msg.GetAttachmentContentType(attch), userSelectedActionItem.Value);
                                                                continue;
                                                            }
                                                        }
                                                        #endregion
                                                        break;
                                                    case ActionValues.ActionListEnum.Listener:
                                                        #region read
                                                        // The Listener action does nothing except raise
                                                        // FilterActionNotification, and only when the
                                                        // message has an ID. Without one, a warning is
                                                        // logged under EMAIL_CATEGORY.
                                                        if (msg.MessageId != null)
                                                        {
                                                            //we need to know that props dialog that is open from returned value.  This 'should' match the value in the Custom Plugin Dialog in the properties window.
                                                            this.ActionExtensionNotification(ActionValues.ActionListEnum.Listener);
                                                        }
                                                        else
                                                        {
                                                            logMessage = string.Format("MessageID == null for message:{0}", msg.Subject);
                                                            WriteToLog(logMessage, Categories.EMAIL_CATEGORY, System.Diagnostics.EventLogEntryType.Warning);
                                                        }
                                                        #endregion
                                                        break;

                                                    case ActionValues.ActionListEnum.Reply:
                                                        #region reply to server request
                                                        // Raised before the file-transfer subscriber is
                                                        // checked, so it fires even when no subscriber
                                                        // exists and nothing else happens.
                                                        this.ActionExtensionNotification(ActionValues.ActionListEnum.Reply);
                                                        if (this.FileTransferActionHandling != null)
                                                        {
                                                            //Inbound
                                                            //REQUEST::DATA
                                                            FileTransferActionArgs arg = new FileTransferActionArgs(msg);
                                                            // The account row gives both the file-transfer
                                                            // subscriber and the reply below the account's
                                                            // outgoing settings.
                                                            arg.AccountsRow = persistData.EmailAccounts.FindByID(accountID);

                                                            //File Handler Process File
                                                            FileTransferReturnArgs replyArg = this.FileTransferActionHandling(this, arg);

                                                            // CancelReplyEmail is read from the request args
                                                            // after the file-transfer handler has run, so the
                                                            // handler can suppress the reply.
                                                            if (arg.CancelReplyEmail == false)
                                                            {
                                                                bool deleteRequestingEmail = replyArg.DeleteRequestingEmail;

                                                                //we can also just reply back here if needed
                                                                if (this.ReplyHandling != null)
                                                                {

                                                                    // Since we can't get the subject from the email to send back,
                                                                    // I am going to embedd it in the email for now
                                                                    // Split to remove and delimiter after the subject
                                                                    if ((replyArg.Message.NumAttachments <= 1 & arg.IncomingMessage.HeaderData.IndexOf(MessageType.Values.MultiPart.ToString()) > -1))
                                                                    {
                                                                        // Worked case: header data "Report:2" gives the
                                                                        // subject and header data "Report", the text before
                                                                        // the first colon. This happens when the reply has
                                                                        // at most one attachment and the header data
                                                                        // contains the MultiPart marker. Header data without
                                                                        // a colon is used whole.
                                                                        replyArg.Message.Subject = arg.IncomingMessage.HeaderData.Split(':')[0];
                                                                        replyArg.Message.HeaderData = arg.IncomingMessage.HeaderData.Split(':')[0];
                                                                    }
                                                                    else
                                                                    {
                                                                        replyArg.Message.Subject = arg.IncomingMessage.Subject;
                                                                        replyArg.Message.HeaderData = arg.IncomingMessage.HeaderData;
                                                                    }

                                                                    // The request types and client ID are copied back so
                                                                    // the reply can be matched to the incoming request.
                                                                    replyArg.Message.RequestTypes = arg.IncomingMessage.RequestTypes;
                                                                    replyArg.Message.ClientID = arg.IncomingMessage.ClientID;


                                                                    // The reply template name comes from the
                                                                    // file-transfer subscriber's result, not from the
                                                                    // filter.
                                                                    ReplyArgs rArgs = new ReplyArgs(replyArg.Message, replyArg.ReplyTemplate);

                                                                    // The attachment size limit is likewise taken from
                                                                    // that result.
                                                                    rArgs.MaximumAttachmentSize = replyArg.MaximumAttachmentSize;

                                                                    // The reply is sent as the receiving account: its
                                                                    // address, server type, credentials and outgoing
                                                                    // server all come from the row looked up for the
                                                                    // request.
                                                                    rArgs.Emailsettings.EmailAddress = arg.AccountsRow.EmailAddress;
                                                                    rArgs.Emailsettings.EmailServerType = new ServerType(arg.AccountsRow.EmailServerType, arg.AccountsRow.EmailServerType);
                                                                    rArgs.Emailsettings.Password = arg.AccountsRow.EmailPassword;
                                                                    rArgs.Emailsettings.ServerOutgoingAddress = arg.AccountsRow.EmailOutgoingServerAddress;
                                                                    rArgs.Emailsettings.ServerOutgoingPort = arg.AccountsRow.EmailOutgoingServerPort;
                                                                    rArgs.Emailsettings.UserID = arg.AccountsRow.EmailUserName;
                                                                    rArgs.Emailsettings.UseSSL = arg.AccountsRow.EmailServerUseSSL;

                                                                    // The recipients are taken from the request args as
                                                                    // the file-transfer subscriber left them.
                                                                    rArgs.EmailRecipients = arg.EmailRecipients;

                                                                    // The subject GUID and encryption key come from the
                                                                    // request args, so the reply uses the same multipart
                                                                    // ID and key as the request.
                                                                    rArgs.MultiPartID = arg.SubjectGUID;
                                                                    rArgs.EncryptionKey = arg.EncryptionKey;

                                                                    //Outbound
                                                                    this.ReplyHandling(this, rArgs);
                                                                }
                                                            }
                                                        }
                                                        #endregion
                                                        break;
                                                    case ActionValues.ActionListEnum.Forward:
                                                        #region forward
                                                        // The forward is not sent here. It is queued through
                                                        // SaveEmailToDisk, which writes it to the default
                                                        // queue folder and then calls
                                                        // SendEmailsFromDiskAsync.
                                                        Persist.EmailAccountsRow accountRow = persistData.EmailAccounts.FindByID(accountID);
                                                        if (accountRow != null)
                                                        {
                                                            string forwardTo = userSelectedActionItem.Value;

                                                            this.ActionExtensionNotification(ActionValues.ActionListEnum.Forward);
                                                            //Now we need to alert the calling client so they can send the email.

                                                            TorraTiaMailMessage forwardMsg = new TorraTiaMailMessage(msg.CreateForward());

                                                            forwardMsg.From = accountRow.EmailAddress;
                                                            // The action's Value holds the forward-to address,
                                                            // which is used as both the address and the display
                                                            // name.
                                                            forwardMsg.AddTo(forwardTo, forwardTo);

                                                            //hopefully CreateForward() above has attached any attachements to the message

                                                            SaveEmailToDisk(accountRow.EmailAddress, accountRow.EmailOutgoingServerAddress, accountRow.EmailOutgoingServerPort, accountRow.EmailServerUseSSL, accountRow.EmailUserName, accountRow.EmailPassword, forwardMsg, out errorMessage);
                                                            if (errorMessage.Length > 0) { break; }
                                                        }
                                                        #endregion
                                                        break;
                                                    case ActionValues.ActionListEnum.Template:
                                                        #region reply
                                                        // For Template, actionTargetID holds the template
                                                        // name.
                                                        string templateAction = userSelectedActionItem.actionTargetID.ToString();

                                                        bool foundTemplate = false;
                                                        // A template name must match a loaded reply
                                                        // template, ignoring case. An unknown name raises
                                                        // EmailMessageException and the message's other
                                                        // actions continue.
                                                        foreach (string loadedTemplate in FilterValues.LoadedReplyTemplateList)
                                                        {
                                                            if (string.Compare(templateAction, loadedTemplate, true) == 0)
                                                            {
                                                                foundTemplate = true;
                                                                break;
                                                            }
                                                        }

                                                        if (foundTemplate)
                                                        {
                                                            this.ActionExtensionNotification(ActionValues.ActionListEnum.Template);
                                                            if (this.ReplyHandling != null)
                                                            {
                                                                Persist.EmailAccountsRow replyAccountRow = persistData.EmailAccounts.FindByID(accountID);
                                                                if (replyAccountRow != null)
                                                                {
                                                                    // The reply is built with CreateReply. Unlike the
                                                                    // Reply action, no recipients, multipart ID or key
                                                                    // are set; only the account's outgoing server and
                                                                    // login go into the settings.
                                                                    TorraTiaMailMessage replyMsg = new TorraTiaMailMessage(msg.CreateReply());

                                                                    ReplyArgs rArgs = new ReplyArgs(replyMsg, templateAction);

                                                                    rArgs.Emailsettings.ServerOutgoingAddress = replyAccountRow.EmailOutgoingServerAddress;
                                                                    rArgs.Emailsettings.ServerOutgoingPort = replyAccountRow.EmailOutgoingServerPort;

                                                                    rArgs.Emailsettings.EmailAddress = replyAccountRow.EmailAddress;
                                                                    rArgs.Emailsettings.UseSSL = replyAccountRow.EmailServerUseSSL;
                                                                    rArgs.Emailsettings.EmailServerType = new ServerType(replyAccountRow.EmailServerType, replyAccountRow.EmailServerType);
                                                                    rArgs.Emailsettings.Password = replyAccountRow.EmailPassword;
                                                                    rArgs.Emailsettings.UserID = replyAccountRow.EmailUserName;

                                                                    this.ReplyHandling(this, rArgs);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (this.EmailMessageException != null)
                                                            {
                                                                this.EmailMessageException(this, new EmailMessageExceptionArgs(new Exception(string.Format("Reply Template '{0}' not found.", templateAction))));
                                                            }

                                                        }
                                                        #endregion
                                                        break;
                                                }
                                                if (cleared) { break; }
                                            }

                                            if (cleared) { break; }
                                        }
                                    }
                                    else
                                    {
                                        //no filters so just go back..
                                        logMessage = string.Format("No filters found for Message with subject: {1}", emailFilters.Count.ToString(), msg.Subject);
                                        WriteToLog(logMessage, Categories.EMAIL_DEBUG, System.Diagnostics.EventLogEntryType.Information);

                                        // Messages with no matching filter are still reported to
                                        // the host, with false as the flag, and the host can
                                        // cancel the run the same way.
                                        if (this.HandlingEmailNotification != null)
                                        {
                                            EmailHandlingArgs emailHandlingArgs = new EmailHandlingArgs(msg, emailFilters, false);
                                            this.HandlingEmailNotification(this, emailHandlingArgs);

                                            if (emailHandlingArgs.Cancel)
                                            {
                                                if (this.CheckingEmailStatus != null)
                                                {
                                                    this.CheckingEmailStatus(this, new CheckingEmailArgs(EmailCheckingStatusType.Canceled, emails.Count));
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (this.HandlingEmailNotification != null)
                                    {
                                        EmailHandlingArgs emailHandlingArgs = new EmailHandlingArgs(emails[cntr], true);
                                        this.HandlingEmailNotification(this, emailHandlingArgs);
                                        if (emailHandlingArgs.Cancel)
                                        {
                                            if (this.CheckingEmailStatus != null)
                                            {
                                                this.CheckingEmailStatus(this, new CheckingEmailArgs(EmailCheckingStatusType.Canceled, emails.Count));
                                            }
                                        }
                                    }
                                }
                            }
                            catch (com.torratia.emaillibrary.entities.NoFilterException err)
                            {
                                //well if we have NOT filters then we are done!!!
                                if (this.ProcessExceptionException != null)
                                {
                                    // A NoFilterException at any step for this message ends the
                                    // whole check, not just this message, after
                                    // ProcessExceptionException listeners are told and the
                                    // connection is closed. Completed is not raised.
                                    this.ProcessExceptionException(this, new ProcessExceptionArgs(err.Message));
                                }

                                this.CloseCurrentConnection?.Invoke(this, new EventArgs());
                                errorMessage = err.Message;
                                _processingEmail = false;
                                return false;
                            }
                            catch (Exception err)
                            {
                                // Any other exception for one message also ends the run. The
                                // remaining messages are skipped, Completed is not raised and the
                                // result is false.
                                if (this.EmailMessageException != null)
                                {
                                    this.EmailMessageException(this, new EmailMessageExceptionArgs(err));
                                }
                                this.CloseCurrentConnection?.Invoke(this, new EventArgs());
                                errorMessage = err.Message;
                                _processingEmail = false;
                                return false;
                            }
                        }
                        #endregion
                    }

                    // Completed is also raised after a Cancel or after the loop is left by a
                    // failed fetch, since both only leave the loop.
                    if (this.CheckingEmailStatus != null)
                    {
                        this.CheckingEmailStatus(this, new CheckingEmailArgs(EmailCheckingStatusType.Completed, emails.Count));
                    }

                    // The flag is cleared before the connection is closed; the finally block
                    // clears it again.
                    _processingEmail = false;
                    this.CloseCurrentConnection?.Invoke(this, new EventArgs());


                    // The result is false whenever an error message is left over from any step,
                    // even though every message was visited.
                    return errorMessage.Length > 0 ? false : true;
                }
                catch (Exception err)
                {
                    // Failures outside the per-message handling land here: creating the data
                    // handler, the account lookup, Enum.Parse, subscribing, the missing GetEmails
                    // handler, GetEmails itself, or a status subscriber. The message goes through
                    // WriteToLog, so it reaches only Logging subscribers.
                    string processingError = string.Format("Processing Email Error: {0}", err.ToString());
                    WriteToLog(processingError, Categories.EXCEPTION_CATEGORY, System.Diagnostics.EventLogEntryType.Error);

                    this.CloseCurrentConnection?.Invoke(this, new EventArgs());
                    errorMessage = err.Message;
                    _processingEmail = false;
                    return false;
                }

            }
            catch (Exception err)
            {
                // Reached only when the inner catch itself throws, for example from a Logging or
                // CloseCurrentConnection subscriber.
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                this.CloseCurrentConnection?.Invoke(this, new EventArgs());
                _processingEmail = false;
                return false;
            }
            finally
            {
                _processingEmail = false;
            }
        }

        #region email read
        /// <summary>
        /// These relays re-raise the matching public event and pass the original source through
        /// unchanged.
        /// </summary>
        public void emailExtension_EmailWarning(object source, string warningText, string response)
        {
            if (EmailWarning != null)
            {
                EmailWarning(source, warningText, response);
            }
        }

        /// <summary>
        /// emailID and numberOfEmails are passed through unchanged, so listeners can show progress
        /// through a read.
        /// </summary>
        public void emailExtension_EmailRead(object source, int emailID, int numberOfEmails)
        {
            if (this.EmailExtension_EmailRead != null)
            {
                this.EmailExtension_EmailRead(source, emailID, numberOfEmails);
            }
        }
        #endregion

        public void emailExtension_EmailIncomingTrace(object source, string traceText)
        {
            if (this.EmailIncomingTrace != null)
            {
                this.EmailIncomingTrace(source, traceText);
            }
        }

        public void emailExtension_EmailOutgoingTrace(object source, string traceText)
        {
            if (this.EmailOutgoingTrace != null)
            {
                this.EmailOutgoingTrace(source, traceText);
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Synchronous send through the SendEmail subscriber. errorMessage is what the subscriber
        /// wrote; it stays empty when there is no subscriber or when the subscriber threw, in which
        /// case the exception is only logged.
        /// </summary>
        public void SendEmailMessage(string serverAddress, int serverPort, bool useSSL, string serverUserID, string serverPassword, TorraTiaMailMessage message, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                if (this.SendEmail != null)
                {
                    this.SendEmail(this, serverAddress, serverPort, useSSL, serverUserID, serverPassword, message, out errorMessage);
                }
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }

        }

        /// <summary>
        /// Unlike SendEmailsFromDiskAsync, this neither checks nor sets _SendingSavedEmails.
        /// </summary>
        public void SendSavedMessagesAsync(SavedEmail[] savedEmails)
        {
            if (this.SendSavedEmailsAsync != null)
            {
                this.SendSavedEmailsAsync(this, savedEmails);
            }
        }

        /// <summary>
        /// Matches AsyncCompletedEventHandler, so it can be attached to the completion of an
        /// asynchronous batch. Clearing the flag lets the next timer tick start a new batch.
        /// </summary>
        public void smtpClient_AllEmailsSent(object sender, AsyncCompletedEventArgs e)
        {
            //if user wants to know when all emails are send
            //(mainly used by the ServiceEmailReiever so we can stop the service to clear its memory cache)
            _SendingSavedEmails = false;
        }

        /// <summary>
        /// Expects UserState to be the SavedEmail the send was started with. A null UserState is
        /// ignored, and another type makes the cast throw, which is logged.
        /// </summary>
        public void smtpClient_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.UserState != null)
                {
                    // The SavedEmail carries its own outcome, so SendState and MessageException
                    // are read from it rather than from e.Error.
                    SavedEmail savedEmail = (SavedEmail)e.UserState;

                    // Failures are reported through EmailMessageException and each server response
                    // is traced and logged. Successes only emit a timestamped trace.
                    if (savedEmail.SendState == SavedEmail.SendStateType.Failed)
                    {
                        if (savedEmail.MessageException != null && this.EmailMessageException != null)
                        {
                            this.EmailMessageException(this, new EmailMessageExceptionArgs(savedEmail.MessageException));
                        }

                        foreach (String response in savedEmail.ResponseMessages)
                        {
                            this.emailExtension_EmailOutgoingTrace(this, response);
                            Logger.Write(response, Categories.EMAIL_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                        }
                    }
                    else
                    {
                        if (this.EmailOutgoingTrace != null)
                        {
                            // The success trace is the local time followed by " - Email Sent".
                            this.EmailOutgoingTrace(this, string.Format("{0} - {1}", DateTime.Now, "Email Sent"));
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }

        }

        /// <summary>
        /// Looks the type up in FilterValues.SupportedAttachmentContentTypeList, ignoring case. An
        /// exception while reading the list is logged and gives false.
        /// </summary>
        private bool ContentTypeIsPrintable(string contentType)
        {
            bool found = false;
            try
            {
                foreach (string str in FilterValues.SupportedAttachmentContentTypeList)
                {
                    if (string.Compare(contentType, str, true) == 0)
                    {
                        found = true;
                        break;
                    }
                }

            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                return false;
            }

            return found;
        }

        /// <summary>
        /// ValidFilter uses this for Print targets. It searches
        /// SupportedPrintAttachmentContentTypeList ignoring case, so "Application/PDF" matches an
        /// entry "application/pdf".
        /// </summary>
        private bool ContentTypeCanBeHandled(string contentType)
        {
            bool found = false;
            try
            {
                foreach (string str in FilterValues.SupportedPrintAttachmentContentTypeList)
                {
                    if (string.Compare(contentType, str, true) == 0)
                    {
                        found = true;
                        break;
                    }
                }

            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                return false;
            }

            return found;
        }


        /// <summary>
        /// Compares against ContentType.MediaType, which leaves out parameters. For example,
        /// "text/plain" matches a content type of "text/plain; charset=utf-8".
        /// </summary>
        private bool MediaTypeMatch(string contentType, ContentType contentInfo)
        {

            try
            {
                if (string.Compare(contentType, contentInfo.MediaType, true) == 0)
                {
                    return true;
                }
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                return false;
            }

            return false;

        }

        /// <summary>
        /// Tells the host which filter action is about to run. An exception from a subscriber is
        /// logged and swallowed, so the action itself still goes ahead.
        /// </summary>
        private void ActionExtensionNotification(ActionValues.ActionListEnum actionObjectID)
        {
            try
            {
                if (this.FilterActionNotification != null)
                {
                    this.FilterActionNotification(this, new FilterActionNotificationArgs(actionObjectID));
                }
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
        }
        #endregion

        /// <summary>
        /// Hands the args to NetworkHelper.TestNetwork; any exception is logged, not rethrown.
        /// </summary>
        public void TestNetworkAsync(TestNetworkEventArgs testNetworkEventArgs)
        {
            try
            {
                NetworkHelper.TestNetwork(testNetworkEventArgs);
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Hands the args to NetworkHelper.SearchEmailSettings; any exception is logged, not
        /// rethrown.
        /// </summary>
        public void SearchEmailSettingsAsync(EmailSettingsEventArgs searchEmailSettingsEventArgs)
        {
            try
            {
                NetworkHelper.SearchEmailSettings(searchEmailSettingsEventArgs);
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
        }

        #region save email / load email for retry at later time

        /// <summary>
        /// Empty savePath selects the default queue folder derived from ApplicationName.
        /// </summary>
        public void SaveEmailToDisk(string fromEmailAddress, string serverAddress, int serverPort, bool useSSL, string serverUserID, string serverPassword, TorraTiaMailMessage message, out string errorMessage)
        {
            this.SaveEmailToDisk(fromEmailAddress, serverAddress, serverPort, useSSL, serverUserID, serverPassword, message, "", out errorMessage);
        }

        /// <summary>
        /// Queues a message for later sending. It writes each attachment to its own file, the
        /// message without attachments to the path ending .msg, and the server settings to a .info
        /// XML file sharing the same GUID base name, then calls SendEmailsFromDiskAsync. The
        /// message object passed in is changed: its attachments are renamed and then dropped.
        /// </summary>
        public void SaveEmailToDisk(string fromEmailAddress, string serverAddress, int serverPort, bool useSSL, string serverUserID, string serverPassword, TorraTiaMailMessage message, string savePath, out string errorMessage)
        {
            errorMessage = "";

            try
            {
                // The SavedEmail carries the server address, port, SSL flag and credentials, and
                // its XML form becomes the .info file written below.
                SavedEmail savedEmail = new SavedEmail(fromEmailAddress, serverAddress, serverPort, useSSL, serverUserID, serverPassword, message);

                // The "N" format gives 32 hex digits with no hyphens. The .msg file and the .info
                // file share this base name so they can be paired.
                string serverDataPathFile = Guid.NewGuid().ToString("N");

                //we need to set the path to the message
                if (savePath.Length == 0)
                {
                    // The default folder is the same one LoadEmailsFromDisk scans when it is given
                    // an empty path.
                    savedEmail.MessagePath = Path.Combine(ZipHelper.GetTempPath(ApplicationName), serverDataPathFile + ".msg");
                }
                else
                {
                    savedEmail.MessagePath = Path.Combine(savePath, serverDataPathFile + ".msg");
                }

                int numAttachments = message.NumAttachments;

                string attachmentFile;
                string realAttachmentFileName;

                // Each attachment is renamed to a temporary file name before it is saved, so it is
                // written under that name. The real file name is kept in AttachmentFilePathList so
                // it can be restored when the message is resent.
                for (int i = 0; i < numAttachments; i++)
                {
                    // In the default case this full path is recorded. With a savePath, the same
                    // file name under savePath is recorded instead.
                    attachmentFile = ZipHelper.GetTempFileName(".attach");
                    FileInfo fileInfo = new FileInfo(attachmentFile);
                    realAttachmentFileName = message.GetAttachmentFilename(i);
                    message.SetAttachmentFilename(i, fileInfo.Name);

                    if (savePath.Length == 0)
                    {
                        // The attachment was just renamed to the temp file's name, so saving it
                        // into that file's folder puts it exactly at attachmentFile.
                        message.SaveAttachedFile(i, fileInfo.DirectoryName);
                    }
                    else
                    {
                        message.SaveAttachedFile(i, savePath);
                        attachmentFile = Path.Combine(savePath, fileInfo.Name);
                    }

                    message.AttachmentFilePathList.Add(new AttachmentFilePathObject(attachmentFile, realAttachmentFileName));
                }
                // Attachments are dropped after being written out, so the saved .eml holds only
                // the body and the attachments live in their own files.
                message.DropAttachments();
                message.WriteBodyToBase();
                // The message is saved in EML form, even though the file name ends in .msg.
                message.SaveEml(savedEmail.MessagePath);


                // The .info file is written last. LoadEmailsFromDisk looks only for *.info files,
                // so a message is not picked up before its .msg exists.
                XmlDocument doc = savedEmail.ToXML();
                // SendEmailsFromDiskAsync, called right after this, scans only the default folder.
                // Mail saved under a custom savePath is sent only through
                // SendEmailsFromDisk(savePath, ...), while default-folder mail can leave before
                // the next timer tick unless a batch is already running.
                if (savePath.Length == 0)
                {
                    doc.Save(Path.Combine(ZipHelper.GetTempPath(ApplicationName), serverDataPathFile + ".info"));
                }
                else
                {
                    doc.Save(Path.Combine(savePath, serverDataPathFile + ".info"));
                }

                //try and send this email - if server is found
                this.SendEmailsFromDiskAsync();
            }
            catch (Exception err)
            {
                // errorMessage gets the full exception text, and any files written before the
                // failure stay on disk.
                errorMessage = err.ToString();
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
        }





        /// <summary>
        /// Removes the message file and the server-data file of one saved email; a failure is
        /// logged and reported through errorMessage and false.
        /// </summary>
        public bool DeleteEmailFromDisk(SavedEmail savedEmail, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                // Files that are already missing are skipped, so deleting the same saved email
                // twice still returns true.
                if (File.Exists(savedEmail.MessagePath))
                {
                    File.Delete(savedEmail.MessagePath);
                }

                if (File.Exists(savedEmail.ServerDataPath))
                {
                    File.Delete(savedEmail.ServerDataPath);
                }

                return true;
            }
            catch (Exception err)
            {
                errorMessage = err.Message;
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// Builds one SavedEmail for each .info file found, in the order GetFiles returns them,
        /// which is not guaranteed to be sorted. If one file fails to load, the exception is logged
        /// and the emails read before it are returned.
        /// </summary>
        public SavedEmail[] LoadEmailsFromDisk(string savePath)
        {
            List<SavedEmail> savedEmails = new List<SavedEmail>();

            try
            {
                // An empty path means the application's temp folder, the same default
                // SaveEmailToDisk uses.
                if (savePath.Length == 0)
                {
                    savePath = ZipHelper.GetTempPath(ApplicationName);
                }
                DirectoryInfo di = new DirectoryInfo(savePath);

                // A missing folder makes GetFiles throw DirectoryNotFoundException, which the
                // catch turns into an empty result.
                FileInfo[] filesInDir = di.GetFiles("*.info");

                SavedEmail savedEmail;
                foreach (FileInfo fileInfo in filesInDir)
                {
                    savedEmail = new SavedEmail(fileInfo.FullName);

                    savedEmails.Add(savedEmail);
                }
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
            return savedEmails.ToArray();
        }
        #endregion

        /// <summary>
        /// Searches the provider options for a working configuration for a test send. Each row
        /// whose plug-in loads is copied into the settings before its test, so after the loop the
        /// settings hold the last such row, which is the passing one if any passed.
        /// </summary>
        public void SendTestEmailAsync(TestEmailEventArgs sendTestEmailEventArgs)
        {
            try
            {
                if (sendTestEmailEventArgs.Emailsettings.EmailSettingOptions.Rows.Count > 0)
                {
                    DataView incomingView = sendTestEmailEventArgs.Emailsettings.EmailSettingOptions.DefaultView;
                    // Sorting the default view makes the loop visit rows by ascending SortOrder.
                    incomingView.Sort = "SortOrder";

                    foreach (DataRowView item in incomingView)
                    {
                        schema.EmailSettings.EmailProviderRow row = (schema.EmailSettings.EmailProviderRow)item.Row;
                        ServerType serverType = new ServerType(row.ServerIncomingType, row.ServerIncomingType);
                        // Providers are tried in SortOrder. The first one whose plug-in loads and
                        // whose test passes ends the search. A failure message from an earlier
                        // provider is left in place if a later one fails.
                        if (EmailDirector.Subscribe(serverType, this, false))
                        {
                            // These overwrite the caller's settings in place, so the caller reads
                            // the chosen provider's values from the same args object.
                            sendTestEmailEventArgs.Emailsettings.ServerIncomingAddress = row.ServerIncomingAddress;
                            sendTestEmailEventArgs.Emailsettings.ServerIncomingPort = row.ServerIncomingPort;
                            sendTestEmailEventArgs.Emailsettings.ServerOutgoingAddress = row.ServerOutgoingAddress;
                            sendTestEmailEventArgs.Emailsettings.ServerOutgoingPort = row.ServerOutgoingPort;
                            sendTestEmailEventArgs.Emailsettings.EmailServerType = new ServerType(row.ServerIncomingType, row.ServerIncomingType);
                            sendTestEmailEventArgs.Emailsettings.UserNameIsFullEmailAddress = row.UserNameIsFullEmailAddress;
                            sendTestEmailEventArgs.Emailsettings.UseSSL = row.OutgoingUseSSL;
                            sendTestEmailEventArgs.Emailsettings.OutgoingRequiresAuthentification = row.OutgoingRequiresAuthentication;
                            sendTestEmailEventArgs.Emailsettings.OutgoingUseSSL = row.OutgoingUseSSL;

                            if (this.SendTestEmail != null)
                            {
                                this.SendTestEmail(this, sendTestEmailEventArgs);
                                if (sendTestEmailEventArgs.Passed)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                sendTestEmailEventArgs.EmailServerErrorMessage = string.Format("No Email Providers Found");
                            }
                        }
                        else
                        {
                            sendTestEmailEventArgs.EmailServerErrorMessage = string.Format("No Email Providers Found for {0}", row.ServerIncomingType);
                        }
                    }
                }
                else
                {
                    // With no provider options, the server type already in the settings is used
                    // directly.
                    EmailDirector.Subscribe(sendTestEmailEventArgs.Emailsettings.EmailServerType, this, false);
                    if (this.SendTestEmail != null)
                    {
                        this.SendTestEmail(this, sendTestEmailEventArgs);
                    }
                }

            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
        }


        /// <summary>
        /// we need to delete the emailsettinds here so the email addin can delete the emailsettings that are stored
        /// </summary>
        /// <param name="emailAccountID"></param>
        public void DeleteEmailAccount(int emailAccountID)
        {
            // Only EmailAccountDeleting subscribers act here; this method does not touch the
            // Persist data itself.
            try
            {
                if (EmailAccountDeleting != null)
                {
                    EmailAccountDeleting(this, emailAccountID);
                }

            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Relays a value and its total to the host. A subscriber's exception is logged, not
        /// rethrown.
        /// </summary>
        public void UpdateProgressBarValue(int progressValue, int progressTotal)
        {
            try
            {
                if (UpdateProgressBarValueEvent != null)
                {
                    UpdateProgressBarValueEvent(this, progressValue, progressTotal);
                }
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Unlike SendTestEmailAsync, this subscribes no plug-in, so a ReceiveTestEmail subscriber
        /// must already be attached or nothing happens.
        /// </summary>
        public void ReceiveTestEmailAsync(TestEmailEventArgs receiveTestEmailEventArgs)
        {
            try
            {
                if (this.ReceiveTestEmail != null)
                {
                    this.ReceiveTestEmail(this, receiveTestEmailEventArgs);
                }
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// True when at least one AttachmentHandling subscriber exists.
        /// </summary>
        public bool HasAttachmentHandler
        {
            get
            {
                if (this.AttachmentHandling != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A subscriber's exception is logged, not rethrown, so the caller cannot tell whether
        /// handling succeeded.
        /// </summary>
        public void HandleAttachment(AttachmentEventArgs attachmentEventArgs)
        {
            try
            {
                if (this.AttachmentHandling != null)
                {
                    this.AttachmentHandling(this, attachmentEventArgs);
                }
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }

        }

        /// <summary>
        /// Raises EmailProccessingCancel with the reason and clears the guard flag. A running
        /// CheckEmail loop itself stops only through the Cancel flag on EmailHandlingArgs.
        /// </summary>
        public void CancelEmailProcessing(EmailCancelReasonType emailCancelReasonType)
        {
            try
            {
                if (this.EmailProccessingCancel != null)
                {
                    this.EmailProccessingCancel(this, emailCancelReasonType);
                }

                // The flag is cleared even when no listener handles the cancel, so the next
                // CheckEmail call is not skipped.
                this._processingEmail = false;
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// With several subscribers, only the count from the last one invoked is returned.
        /// </summary>
        public int ResetEmailsRead()
        {
            try
            {
                if (this.ResetEmailsReadEvent != null)
                {
                    // Returns the handler's count, or 0 when no handler is attached or the handler
                    // throws.
                    return this.ResetEmailsReadEvent(this, new EventArgs());
                }
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }

            return 0;
        }

        /// <summary>
        /// CheckEmail calls this with "Filtering Email...." when a run finds mail. A subscriber's
        /// exception is logged, not rethrown.
        /// </summary>
        public void UpdateStatusText(string text)
        {
            try
            {
                if (this.UpdateStatusTextEvent != null)
                {
                    this.UpdateStatusTextEvent(this, text);
                }
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Returns null when there is no subscriber. Unlike most relays here, an exception from the
        /// subscriber is not caught.
        /// </summary>
        public StatsData GetServerStats()
        {
            if (this.GetServerStatsEvent != null)
            {
                return this.GetServerStatsEvent(this);
            }
            else
            {
                return null;
            }
        }

        //returns the plugins needing update
        public List<PlugInAttribute> CheckForPluginUpdates()
        {
            // Each loaded plug-in with an ID gets its own UpdateCheckerClient and is checked
            // against its current Version. The returned list holds the same PlugInAttribute
            // objects that stay in ExtensionsLoaded, not copies.
            List<PlugInAttribute> plugInAttributesThatRequiresUpdate = new List<PlugInAttribute>();
            try
            {
                foreach (PlugInAttribute plugInAttribute in this.ExtensionsLoaded)
                {
                    // Plug-ins with an empty ID are not checked. A failed check for one plug-in is
                    // ignored and the others are still checked.
                    if (plugInAttribute.ID.Length > 0)
                    {
                        UpdateCheckerClient updateClient = new UpdateCheckerClient();
                        string updatePath = "";
                        string newVersion = "";
                        try
                        {
                            if (updateClient.NewVersionAvailable(plugInAttribute.ID, plugInAttribute.Version, out updatePath, out newVersion))
                            {
                                // The update path and new version are written onto the loaded
                                // plug-in entry itself, as well as being returned in the list.
                                plugInAttribute.UpdatePath = updatePath;
                                plugInAttribute.NewVersion = newVersion;
                                plugInAttributesThatRequiresUpdate.Add(plugInAttribute);
                            }
                        }
                        catch (Exception err)
                        {
                            err.ToString();
                        }
                    }
                }
                // An empty list means no update was found, or no check could be completed.
                return plugInAttributesThatRequiresUpdate;
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                return plugInAttributesThatRequiresUpdate;
            }
        }
        #endregion
    }
}
