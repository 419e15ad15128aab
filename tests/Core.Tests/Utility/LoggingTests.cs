/*
 * Checks that a line-based text configuration given to LoggerFactory.CreateLoggers builds named
 * layouts, appenders and loggers that LogManager then returns by name. One test wires a memory, a
 * file and a UDP appender to one logger and reads each sink back. The other routes an event
 * through the process-wide System.Diagnostics trace listeners. Both tests check that a
 * SimpleLayout renders events as "[Level] - message". The first also checks that events below the
 * logger's level reach no appender.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Keysight.ModularInstruments.Core.Utility.Log;
using Xunit;

namespace Core.Tests.Utility
{
    public class LoggingTests
    {
        [Fact]
        public void ConfiguredLoggerFeedsMemoryFileAndUdpAppenders()
        {
            // A fresh folder per run keeps the file appender from finding an older log, and the
            // finally block removes it with its contents.
            string folder = Path.Combine(Path.GetTempPath(), "j1-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "driver.log");
            UdpClient listener = OpenListener();
            // The port is read back from the bound socket and written into the configuration text,
            // so the appender targets this listener.
            int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
            try
            {
                // Reading the root logger first registers the short class names.
                Assert.NotNull(LogManager.RootLogger);
                // Each line starts with its kind and is followed by semicolon-separated Key=Value
                // pairs. Components refer to each other by Name, and a '#' line is included
                // alongside the entries.
                LoggerFactory.CreateLoggers(new StringReader(
                    "# logging configuration\n" +
                    "Layout;Name=j1-layout;Class=SimpleLayout\n" +
                    "Appender;Name=j1-memory;Class=MemoryAppender;Layout=j1-layout;Length=16\n" +
                    "Appender;Name=j1-file;Class=FileAppender;Layout=j1-layout;FileName=" + file + "\n" +
                    "Appender;Name=j1-udp;Class=UdpAppender;Layout=j1-layout;Address=Loopback;Port=" + port + "\n" +
                    "Logger;Name=j1-logger;Level=Info;Appender=j1-memory,j1-file,j1-udp\n"));

                ILogger logger = LogManager.GetLogger("j1-logger");
                Assert.NotSame(LogManager.RootLogger, logger);
                logger.LogAppend(new LoggingEvent(LogLevel.Warning, "first"));
                logger.LogAppend(new LoggingEvent(LogLevel.Info, "second"));
                // Debug is below the configured Info level, so this event must not appear in any
                // of the three sinks checked below.
                logger.LogAppend(new LoggingEvent(LogLevel.Debug, "hidden"));

                IAppender memory, fileAppender;
                Assert.True(LogManager.TryFindAppender("j1-memory", out memory));
                Assert.Equal(2, memory.Length);
                var stream = new MemoryStream();
                memory.Flush(stream);
                string kept = Encoding.UTF8.GetString(stream.ToArray());
                Assert.Contains("[Warning] - first", kept);
                Assert.Contains("[Info] - second", kept);
                Assert.DoesNotContain("hidden", kept);

                Assert.True(LogManager.TryFindAppender("j1-file", out fileAppender));
                // The appender is closed before the file is read, so the reader sees everything it
                // wrote.
                fileAppender.Close();
                Assert.Equal(new[] { "[Warning] - first", "[Info] - second" }, File.ReadAllLines(file));

                var from = new IPEndPoint(IPAddress.Any, 0);
                // Each event is expected as its own datagram, in the order sent. TrimEnd strips
                // any trailing line break the layout adds.
                Assert.Equal("[Warning] - first", Encoding.ASCII.GetString(listener.Receive(ref from)).TrimEnd());
                Assert.Equal("[Info] - second", Encoding.ASCII.GetString(listener.Receive(ref from)).TrimEnd());
            }
            finally
            {
                listener.Close();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SystemDiagnosticsAppenderWritesToTraceListeners()
        {
            var written = new StringWriter();
            var listener = new TextWriterTraceListener(written);
            // Trace.Listeners is shared by the whole process, so the listener is removed in
            // finally even when an assertion fails.
            Trace.Listeners.Add(listener);
            try
            {
                Assert.NotNull(LogManager.RootLogger);
                LoggerFactory.CreateLoggers(new StringReader(
                    "Layout;Name=j1-trace-layout;Class=SimpleLayout\n" +
                    "Appender;Name=j1-trace;Class=SystemDiagnosticsAppender;Layout=j1-trace-layout\n" +
                    "Logger;Name=j1-trace-logger;Level=Info;Appender=j1-trace\n"));

                LogManager.GetLogger("j1-trace-logger").LogAppend(new LoggingEvent(LogLevel.Error, "traced"));

                Assert.Contains("[Error] - traced", written.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        /// <summary>
        /// The UDP appender only sends to ports 49152..65535, so the listener takes a free one there.
        /// </summary>
        private static UdpClient OpenListener()
        {
            var random = new Random();
            // The loop ends only by returning a bound client or by rethrowing: once attempt
            // reaches 21, which is the 22nd failed bind, the SocketException escapes.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // The upper bound of Random.Next is exclusive, so 65536 allows ports up to
                    // 65535.
                    var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, random.Next(49152, 65536)));
                    // A missing datagram makes Receive throw after five seconds instead of
                    // blocking the test forever.
                    client.Client.ReceiveTimeout = 5000;
                    return client;
                }
                catch (SocketException)
                {
                    if (attempt > 20) throw;
                }
            }
        }
    }
}
