/*
 * Writes log messages to text files in the user's ApplicationData folder and raises a static event
 * for logged entries. Logger.WriteEntry builds a LogEntry, writes Information entries as single
 * lines to the trace log and all other severities as bordered blocks to the exception log, then
 * notifies LoggerWriteEvent subscribers. The Write overloads all pass through WriteEntry, but the
 * single-category overload first drops the two email categories. Both log paths are worked out on
 * first read and cached in static fields, and either can be set to override it. LoggingHelper
 * converts EventLogEntryType values to TraceEventType.
 */
namespace com.torratia.logginghandler
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text;

    public enum OutputFormatType
    {
        Inline,
        Paragraph
    }

    public class LoggingHelper
    {
        /// <summary>
        /// Only Error and Warning have their own mappings; every other entry type, such as the
        /// audit types, becomes Information.
        /// </summary>
        public static TraceEventType ConvertToTraceEventType(EventLogEntryType eventLogEntryType)
        {
            switch (eventLogEntryType)
            {
                case EventLogEntryType.Error:
                    return TraceEventType.Error;

                case EventLogEntryType.Warning:
                    return TraceEventType.Warning;

                default:
                    return TraceEventType.Information;
            }
        }
    }



    public class Logger
    {
        public static OutputFormatType OutputFormat = OutputFormatType.Inline;
        /// <summary>
        /// An empty string means the default path has not been worked out yet. Assigning "" through
        /// the setter makes the next read rebuild the default.
        /// </summary>
        static string _tracelogpath = "";
        public static string TraceLogPath
        {
            get
            {
                // The result is cached, so the entry assembly is looked up once. Later changes to
                // ApplicationData do not affect the cached value.
                if (_tracelogpath.Length == 0)
                {
                    string logFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "TorraTia.com");
                    string logName = "torratia";
                    // GetEntryAssembly can return null when no managed entry point exists, which
                    // throws here and leaves the fallback name "torratia" in place.
                    try
                    {
                        logName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;

                    }
                    catch { }
                    // Example: an entry assembly named App gives
                    // ApplicationData\TorraTia.com\App_trace.log.
                    _tracelogpath = Path.Combine(logFolder, logName + "_trace.log");
                }
                return _tracelogpath;
            }
            set { _tracelogpath = value; }
        }
        /// <summary>
        /// Works like the trace path cache but uses the _exception.log suffix, so both files share
        /// a folder and a name prefix.
        /// </summary>
        static string _errorlogpath = "";
        public static string ErrorLogPath
        {
            get
            {
                if (_errorlogpath.Length == 0)
                {
                    string logFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "TorraTia.com");
                    string logName = "torratia";
                    try
                    {
                        logName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;

                    }
                    catch { }
                    _errorlogpath = Path.Combine(logFolder, logName + "_exception.log");
                }
                return _errorlogpath;
            }
            set { _errorlogpath = value; }
        }

        public static void WriteEntry(string message)
        {
            WriteEntry(message, TraceEventType.Information);
        }
        public static void WriteEntry(string message, TraceEventType traceEventType)
        {
            // The timestamp is taken here, before any file I/O, so it reflects when WriteEntry was
            // called.
            LogEntry logEntry = new LogEntry(message, traceEventType);

            // Only exact Information goes to the trace log. Verbose, Critical, Start, Stop and
            // every other severity go to the exception log.
            if (traceEventType == TraceEventType.Information)
            {
                string fileoutput = logEntry.ToString(OutputFormatType.Inline);

                // Any failure to open or append, such as a locked file, is
                // swallowed so logging never throws to the caller; the entry is then lost from the
                // file.
                try
                {
                    // CreateDirectory does nothing if the folder already exists. It is needed so
                    // the first write in a new profile does not fail for lack of the TorraTia.com
                    // folder.
                    Directory.CreateDirectory(Path.GetDirectoryName(TraceLogPath));
                    // The true argument appends instead of overwriting. The using block closes the
                    // file after each entry, so the log is not held open between calls.
                    using (StreamWriter sw = new StreamWriter(TraceLogPath, true))
                    {
                        sw.Write(fileoutput);
                    }
                }
                catch { }
            }
            else
            {
                string fileoutput = logEntry.ToString(OutputFormatType.Paragraph);

                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ErrorLogPath));
                    using (StreamWriter sw = new StreamWriter(ErrorLogPath, true))
                    {
                        sw.Write(fileoutput);
                    }
                }
                catch { }
            }



            // The event fires after the file step whether or not the write succeeded. The null
            // check skips it when there are no subscribers.
            if (LoggerWriteEvent != null)
            {
                LoggerWriteEvent(logEntry);
            }
        }

        public delegate void LoggerWriteEventHandler(LogEntry logEntry);

        public static event LoggerWriteEventHandler LoggerWriteEvent;

        public static void Write(string message)
        {
            Logger.WriteEntry(message, TraceEventType.Information);
        }

        public static void Write(string message, TraceEventType severity)
        {
            Logger.WriteEntry(message, severity);
        }

        public static void Write(string message, string category)
        {
            // Uses priority 0 and event id 0, which the five-argument overload ignores anyway.
            Write(message, category, 0, 0, TraceEventType.Information);
        }

        /// <summary>
        /// Priority and eventId are not used. A message in either email category is dropped
        /// completely: it is not written to a file and no event is raised.
        /// </summary>
        public static void Write(string message, string category, int priority, int eventId, TraceEventType severity)
        {
            if (category != Categories.EMAIL_CATEGORY && category != Categories.EMAIL_DEBUG)
                Logger.WriteEntry(message, severity);
        }

        /// <summary>
        /// The categories array is not inspected, so the email filter in the single-category
        /// overload does not apply here.
        /// </summary>
        public static void Write(string message, string[] categories, int priority, int eventId, TraceEventType severity)
        {
            Logger.WriteEntry(message, severity);
        }
    }

    /// <summary>
    /// These are mutable static fields. The email filter compares against their current values at
    /// the time Write runs.
    /// </summary>
    public static class Categories
    {
        public static string EMAIL_CATEGORY = "Email Category";
        public static string EXCEPTION_CATEGORY = "Exception Category";
        public static string TRACING_CATEGORY = "Tracing Category";
        public static string DEFAULT_CATEGORY = "Default Category";
        public static string EXTENSION_CATEGORY = "Extension Category";
        public static string EMAIL_DEBUG = "Email Debug";
        public static string CACHE_CATEGORY = "Cache Category";
    }

    public class LogEntry
    {
        /// <summary>
        /// Local time, set once in either constructor and never changed afterwards.
        /// </summary>
        private DateTime _Timestamp;

        public string Message = "";

        public TraceEventType Severity = TraceEventType.Information;

        public LogEntry()
        {
            _Timestamp = DateTime.Now;
        }

        public LogEntry(string message, TraceEventType traceEventType)
        {
            Message = message;
            Severity = traceEventType;
            _Timestamp = DateTime.Now;
        }

        /// <summary>
        /// The parameterless override uses the single-line format that the trace log uses.
        /// </summary>
        public override string ToString()
        {
            return this.ToString(OutputFormatType.Inline);
        }
        public string ToString(OutputFormatType outputFormatType)
        {
            switch (outputFormatType)
            {
                case OutputFormatType.Inline:
                    return LogString_Inline();
                case OutputFormatType.Paragraph:
                    return LogString_Paragraph();
                default:
                    // Reached only for a value outside the enum, such as a cast integer. It falls
                    // back to object.ToString, which gives the type name.
                    return base.ToString();
            }
        }
        private string LogString_Inline()
        {
            // Month, day and hour have no leading zeros, and the hour uses a 12-hour clock. The /
            // separator and the AM/PM designator follow the current culture. The trailing newline
            // keeps one entry per line.
            return string.Format("Timestamp: {0} {1}{2}", _Timestamp.ToString("M/d/yyyy h:mm:ss tt"), Message, System.Environment.NewLine);
        }
        private string LogString_Paragraph()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("---------------------------------------------");
            builder.Append(System.Environment.NewLine);
            // The severity name appears twice, in this header and on the Category line. For
            // example, Warning gives "Warning Category: TimeStamp: " followed by the time.
            builder.Append(string.Format("{0} Category: TimeStamp: {1}", Severity.ToString(), _Timestamp.ToString("M/d/yyyy h:mm:ss tt")));
            builder.Append(System.Environment.NewLine);
            builder.Append(string.Format("Message: {0}", Message));
            builder.Append(System.Environment.NewLine);
            builder.Append(string.Format("Category: {0}", Severity.ToString()));
            builder.Append(System.Environment.NewLine);
            builder.Append("---------------------------------------------");
            builder.Append(System.Environment.NewLine);
            return builder.ToString();
        }
    }

}
