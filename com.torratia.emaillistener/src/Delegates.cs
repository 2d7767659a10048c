/*
 * Declares the delegate signatures and small enums shared between the event-raising host and its
 * plug-ins, plus the empty StatsData result type. Three signatures return a value (int, StatsData
 * and string). The rest are notifications with no result.
 */
using System;
using System.Diagnostics;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Signatures of the ProcessEmail events that are not nested in EventDelegates.
    /// </summary>
    public delegate void ActionExtensionReplyEvent(object source, ExtensionReplyArgs args);

    public delegate void EmailWarningHandler(object source, string warningText, string response);

    public delegate void EmailTraceHandler(object source, string traceText);

    /// <summary>
    /// eventData carries raw bytes beside the text message, and severity is given as a
    /// System.Diagnostics.EventLogEntryType.
    /// </summary>
    public delegate void LoggingHandler(object source, string message, string category, EventLogEntryType eventLogEntryType, byte[] eventData);

    public delegate void EmailExtension_EmailReadHandler(object source, int emailID, int numberOfEmails);

    public delegate void ExtensionLoadedHandler(object source, PlugInAttribute plugInAttribute);

    public delegate void EmailProcessingCancelHandler(object source, EmailCancelReasonType emailCancelReason);

    /// <summary>
    /// This delegate returns a value, so when several handlers are attached to one multicast
    /// instance, invoking it yields only the last handler's result.
    /// </summary>
    public delegate int ResetEmailsReadHandler(object source, EventArgs args);

    public delegate void UpdateProgressBarValueEventHandler(object source, int progressValue, int progressTotal);

    public delegate void UpdateStatusTextEventHandler(object source, string text);

    public delegate StatsData GetServerStatsEventHandler(object source);

    public delegate string HasValidLicenseEventHandler(object source, string plugInID);

    public delegate void LicenseComponentInitiatedEventHandler(object source, Licensing licensing);

    public enum EmailCheckingStatusType
    {
        Started,
        Completed,
        Canceled,
        Stopped
    }

    /// <summary>
    /// EmailExtensionBase.EmailProcessingCancelEvent receives this reason but ignores it, so both
    /// members lead to the same cancel.
    /// </summary>
    public enum EmailCancelReasonType
    {
        UserCanceled,
        ApplicationClosing
    }

    /// <summary>
    /// Where a file-transfer request came from.
    /// </summary>
    public enum RequestSourceType
    {
        Email,
        Web,
        OutlookEmailHandler
    }

    /// <summary>
    /// Returned by ProcessEmail.GetServerStats from the host's GetServerStatsEvent handler.
    /// </summary>
    public class StatsData
    {
    }
}
