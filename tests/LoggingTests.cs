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
        public void LoggerWritesInformationToTraceLogAndErrorsToExceptionLog()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorraTia.com");
            Directory.CreateDirectory(folder);
            Assert.StartsWith(folder, Logger.TraceLogPath);
            Assert.StartsWith(folder, Logger.ErrorLogPath);
            string info = "info " + Guid.NewGuid(), error = "error " + Guid.NewGuid();

            Logger.Write(info);
            Logger.Write(error, TraceEventType.Error);

            string trace = File.ReadAllText(Logger.TraceLogPath), exceptions = File.ReadAllText(Logger.ErrorLogPath);
            Assert.Contains(info, trace);
            Assert.DoesNotContain(error, trace);
            Assert.Contains("Message: " + error, exceptions);
            Assert.DoesNotContain(info, exceptions);
        }
    }
}
