/*
 * Checks that the logger sends informational messages to the trace log and errors, prefixed
 * "Message: ", to the exception log, and that its folder under ApplicationData only appears once
 * something is written. The test points XDG_CONFIG_HOME at a new temp folder, which .NET uses as
 * ApplicationData on Linux and macOS. It then empties both log paths so the logger derives them
 * anew, and the finally block puts both back.
 */
using System;
using System.Diagnostics;
using System.IO;
using com.torratia.logginghandler;
using Xunit;

namespace BackEnd.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LoggerMakesItsFolderThenWritesInformationToTraceLogAndErrorsToExceptionLog()
        {
            // A profile of its own, without the TorraTia.com folder, whatever the other tests left in the run's.
            string profile = Path.Combine(Path.GetTempPath(), "LoggingTests", Guid.NewGuid().ToString("N"));
            // The previous value is kept so the finally block can restore it for the rest of the
            // run.
            string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", profile);
            // Empty paths make the getters derive new ones from the current ApplicationData, as
            // the StartsWith checks show.
            Logger.TraceLogPath = Logger.ErrorLogPath = "";
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorraTia.com");
                Assert.StartsWith(folder, Logger.TraceLogPath);
                Assert.StartsWith(folder, Logger.ErrorLogPath);
                // Reading the paths does not create the folder; only the first write does.
                Assert.False(Directory.Exists(folder));
                string info = "info " + Guid.NewGuid(), error = "error " + Guid.NewGuid();

                Logger.Write(info);
                Logger.Write(error, TraceEventType.Error);

                string trace = File.ReadAllText(Logger.TraceLogPath), exceptions = File.ReadAllText(Logger.ErrorLogPath);
                Assert.Contains(info, trace);
                Assert.DoesNotContain(error, trace);
                // Each message lands in exactly one of the two files.
                Assert.Contains("Message: " + error, exceptions);
                Assert.DoesNotContain(info, exceptions);
            }
            finally
            {
                // The paths are emptied again so later tests derive them from the restored
                // profile, not from this temp folder.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
                Logger.TraceLogPath = Logger.ErrorLogPath = "";
            }
        }
    }
}
