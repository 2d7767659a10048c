/*
 * Runs email checking as a Windows service. The constructor builds one ProcessEmail, hooks its
 * notification events to handlers that mostly write to the service event log, and calls its
 * Initialize with the service name. A System.Timers.Timer fires every 15 seconds and drives
 * Timer_Tick, which checks mail for CurrentEmailAccountID against Program.ManagerDataSet and then
 * sends mail saved on disk. OnStart, OnContinue and DebugStart switch that timer on, and OnStop
 * and OnPause switch it off. IsCheckingEmail keeps a tick from starting a check while another
 * check is running.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Windows.Forms;
using com.torratia.appupdaterclient;
using com.torratia.emaillibrary;
using com.torratia.emaillibrary.Logging;

namespace com.torratia.emaillistener
{    
    public class emailService : ServiceBase
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Created in InitializeComponent and owned by components, so Dispose releases it.
        /// </summary>
        System.Windows.Forms.Timer tmrUpdate;

        public delegate void TestEvent(object source, EventArgs args);

        public event EventDelegates.EmailHandlingEvent EmailHandling;
        public event TestEvent Test;

        /// <summary>
        /// Static, so every instance in the process shares the account checked on each tick.
        /// </summary>
        public static Int32 CurrentEmailAccountID;

        ProcessEmail CommonProcessEmail;
        
        
        int CurrentZoneId;
        
        /// <summary>
        /// Interval of 15000 ms. Its Elapsed events run on thread-pool threads and keep recurring
        /// while Enabled, even if a check is still running.
        /// </summary>
        System.Timers.Timer CheckEmailLockTimer;

        /// <summary>
        /// Set when a check starts and cleared after it or in the catch. A tick that finds it set
        /// returns without checking.
        /// </summary>
        bool IsCheckingEmail;
        

        #region Methods

        /// <summary>
        /// Disposes the container created in InitializeComponent, which holds tmrUpdate, before the
        /// base service cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Sets CanPauseAndContinue so that OnPause and OnContinue are called. Also sets
        /// ServiceName, which the constructor later passes to ProcessEmail.Initialize.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmrUpdate = new System.Windows.Forms.Timer(this.components);

            this.CanPauseAndContinue = true;
            this.ServiceName = "Email Service";

            
        }

        public int TestMethod()
        {
            return 2;
        }

        public emailService()
        {
            

            CheckEmailLockTimer = new System.Timers.Timer(15000);
            // Must run before CommonProcessEmail.Initialize below, which reads the ServiceName set
            // here.
            this.InitializeComponent();

            #region emailservice

            CommonProcessEmail = new ProcessEmail();
            #region EventHandlers
            CommonProcessEmail.HandlingEmailNotification += new EventDelegates.EmailHandlingEvent(CommonProcessEmail_HandlingEmailNotification);
            CommonProcessEmail.CheckingEmailStatus += new EventDelegates.CheckingEmailStatusEvent(CommonProcessEmail_CheckingEmailStatus);
            CommonProcessEmail.FilterActionNotification += new EventDelegates.FilterActionNotificationEvent(CommonProcessEmail_FilterActionNotification);
            CommonProcessEmail.EmailMessageException += new EventDelegates.EmailMessageExceptionEvent(CommonProcessEmail_EmailMessageException);
            CommonProcessEmail.ProcessExceptionException += new EventDelegates.ProcessExceptionEvent(CommonProcessEmail_ProcessException);
            CommonProcessEmail.NoActionExtensionSubscribed += new EventDelegates.NoActionExtensionSubscribedEvent(CommonProcessEmail_NoActionExtensionSubscribed);
            CommonProcessEmail.ActionExtensionReply += new ActionExtensionReplyEvent(CommonProcessEmail_ActionExtensionReply);
            CommonProcessEmail.EmailWarning += new EmailWarningHandler(CommonProcessEmail_EmailWarning);
            CommonProcessEmail.EmailIncomingTrace +=new EmailTraceHandler(CommonProcessEmail_EmailIncomingTrace);
            // Builds the extension handlers, which load the plug-ins from
            // ExtensionHandlerBase.PlugInFolderPath.
            CommonProcessEmail.Initialize(this.ServiceName);

            #endregion
            #endregion

            // The timer stays off after construction until OnStart, OnContinue or DebugStart turns
            // it on.
            CheckEmailLockTimer.Enabled = false;

            CheckEmailLockTimer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);          

        }


        /// <summary>
        /// Starts polling without the service control manager calling OnStart, and so skips
        /// OnStart's check for configured accounts.
        /// </summary>
        public void DebugStart()
        {
            CheckEmailLockTimer.Enabled = true;
            

        }


        
        private void Timer_Tick( object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                EventLog.WriteEntry("Timer tick");

                Int32 _total;
                string _errorMessage;

                // Example: a check starts at 15 s and ends at 55 s. The ticks at 30 s and 45 s see
                // the flag and return, and the tick at 60 s runs normally.
                if (IsCheckingEmail)
                {
                    return;
                }
                IsCheckingEmail = true;
                EventLog.WriteEntry("CheckEmail");
                // The count and error text returned through the out parameters are not read
                // afterwards.
                CommonProcessEmail.CheckEmail(ref Program.ManagerDataSet, CurrentEmailAccountID, false, false, out _total, out _errorMessage);
                // ProcessEmail's Windows Forms timer never ticks in the service (no message loop),
                // so the poll retries the saved mail that a send still running left in the queue.
                CommonProcessEmail.SendEmailsFromDiskAsync();
                // If CheckEmail throws, this line is skipped and the catch clears the flag, so the
                // next tick checks again.
                IsCheckingEmail = false;
            }
            catch (Exception Ex)
            {
                IsCheckingEmail = false;
                // The error is written to the event log and not rethrown, so the timer keeps
                // firing.
                EventLog.WriteEntry(Ex.Message + ":" + Ex.StackTrace, System.Diagnostics.EventLogEntryType.Error);
            }
 
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                EventLog.WriteEntry("Starting EmailListener");
                // The account count is read only when OnStart runs. With no rows the timer stays
                // off until OnContinue or DebugStart enables it.
                if (Program.ManagerDataSet.EmailAccounts.Rows.Count > 0)
                {
                    CheckEmailLockTimer.Enabled = true;
                }
            
                base.OnStart(args);
                EventLog.WriteEntry("Email Accounts:" + Program.ManagerDataSet.EmailAccounts.Rows.Count.ToString());
            }
            catch(Exception ex)
            {
                // Exceptions are written to the event log instead of leaving OnStart.
                EventLog.WriteEntry(ex.Message + ":" + ex.StackTrace , System.Diagnostics.EventLogEntryType.Error);
            }
        }
        

        
        protected override void OnStop()
        {
            EventLog.WriteEntry("Stopping emaillistener");
            // Disabling only stops new ticks; it does not interrupt a check already running in
            // Timer_Tick.
            CheckEmailLockTimer.Enabled = false;
        }

        protected override void OnContinue()
        {
            base.OnContinue();
            // Re-enables polling without checking again whether any accounts exist, unlike
            // OnStart.
            CheckEmailLockTimer.Enabled = true;


        }

        protected override void OnPause()
        {
            base.OnPause();
            CheckEmailLockTimer.Enabled = false;

        }

        #region Timer Events

        private void GpsPoller_SavePollerActivity(object sender, EventArgs e)
        {

        }



        private void CommonProcessEmail_HandlingEmailNotification(object sender, EmailHandlingArgs Args)
        {

            // Only reads MatchFound into a local, so the notification has no further effect.
            Boolean _wasfound = Args.MatchFound;

        }

        private void CommonProcessEmail_ProcessException(object sender, ProcessExceptionArgs Args)
        {

            EventLog.WriteEntry(Args.Message, System.Diagnostics.EventLogEntryType.Error);
        }

        private void CommonProcessEmail_EmailMessageException(object sender, EmailMessageExceptionArgs Args)
        {
            EventLog.WriteEntry(Args.Error.ToString(), System.Diagnostics.EventLogEntryType.Error);
        }

        

        private void CommonProcessEmail_FilterActionNotification(object sender, FilterActionNotificationArgs Args)
        {

            // Each listed action type only breaks, so these notifications cause no action here.
            switch (Args.ActionItemType)
            {
                case ActionValues.ActionListEnum.AddtoBlacklist:
                    break;
                case ActionValues.ActionListEnum.AddtoContacts:
                    break;

                case ActionValues.ActionListEnum.DeleteMessageOnServer:
                    break;

                case ActionValues.ActionListEnum.EncryptSecureAndSendAttachment:
                    break;

                case ActionValues.ActionListEnum.ManageUser:
                    break;

                case ActionValues.ActionListEnum.PlugIn:
                    break;


                case ActionValues.ActionListEnum.SaveAllAttachments:
                    break;

                case ActionValues.ActionListEnum.SaveMessage:
                    break;


                case ActionValues.ActionListEnum.SaveText:
                    break;

                case ActionValues.ActionListEnum.SendToExternalApp:
                    break;

                case ActionValues.ActionListEnum.SetRead:
                    break;

            }



        }

        private void CommonProcessEmail_CheckingEmailStatus(object sender, CheckingEmailArgs Args)
        {
            // Status changes are received, but every case only breaks.
            switch (Args.EmailStatus)
            {
                case EmailCheckingStatusType.Started:

                    break;

                case EmailCheckingStatusType.Completed:

                    break;

                case EmailCheckingStatusType.Canceled:

                    break;

                case EmailCheckingStatusType.Stopped:

                    break;

            }



        }


        private void CommonProcessEmail_NoActionExtensionSubscribed(object sender, NoExtensionSubscribedArgs e)
        {

            // Written as an information entry, the default type for WriteEntry with only a
            // message.
            EventLog.WriteEntry(e.Message);



        }

        private void CommonProcessEmail_EmailIncomingTrace(object sender, string e)
        {
            
        }

        private void CommonProcessEmail_EmailWarning(object sender, string EmailUser, string Message)
        {
            // Logged as a warning in the form "user:message".
            EventLog.WriteEntry(EmailUser + ":" + Message, System.Diagnostics.EventLogEntryType.Warning);
        }

        private void CommonProcessEmail_ActionExtensionReply(object sender, ExtensionReplyArgs e)
        {
            // Only failed replies are logged, with the exception's message and no stack trace.
            if (!e.Success)
                EventLog.WriteEntry(e.ExtensionException.Message);


        }

        
        
        /// <summary>
        /// This overload takes plain EventArgs. It only writes log entries and sets and clears
        /// IsCheckingEmail; it does not call CheckEmail. The 15-second timer is wired to the
        /// ElapsedEventArgs overload above.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                EventLog.WriteEntry("Timer tick");

                if (IsCheckingEmail)
                {
                    return;
                }
                IsCheckingEmail = true;
                EventLog.WriteEntry("CheckEmail");

                IsCheckingEmail = false;
            }
            catch (Exception Ex)
            {
                EventLog.WriteEntry(Ex.Message + ":" + Ex.StackTrace, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        
        private void tmrUpdate_Elapsed(object sender, EventArgs e)
        {

        }

        #endregion
    }
    
}
