/*
 * Runs each heartbeat service through its protected lifecycle methods by reflection and checks the
 * lines they add to the shared Heartbeat.log. Each test first records the log's current length,
 * acts, then reads only the text written after that offset, so lines from earlier runs in the
 * appended file don't count. StartBeatsAndStopEnds polls the log until the first heartbeat appears
 * before stopping, since the heartbeat is written from another thread. The log path is the one Log
 * builds from the program's base directory.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Xunit;

namespace WindowsService.Tests
{
    public class ServiceTests
    {
        private static readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Heartbeat.log");

        [Theory]
        [InlineData(typeof(ALSAVANHeartbeatService))]
        [InlineData(typeof(AWSHeartbeatService))]
        public void StartBeatsAndStopEnds(Type serviceType)
        {
            var service = (ServiceBase)Activator.CreateInstance(serviceType);
            long from = LogLength();

            Call(service, "OnStart", new object[] { new string[0] });
            var deadline = DateTime.Now.AddSeconds(10);
            // "INFO  Heartbeat" has two spaces because the layout pads the level to five
            // characters, and the trailing newline keeps "Heartbeat Service is now running..."
            // from matching; the loop ends on that line or after ten seconds.
            while (!LogSince(from).Contains("INFO  Heartbeat" + Environment.NewLine) && DateTime.Now < deadline)
            {
                Thread.Sleep(50);
            }
            Call(service, "OnStop", new object[0]);

            string log = LogSince(from);
            Assert.Contains("Initialising Heartbeat Service...", log);
            Assert.Contains("Heartbeat Service is now running...", log);
            Assert.Contains("INFO  Heartbeat" + Environment.NewLine, log);
            Assert.Contains("Commencing shutdown procedure...", log);
            Assert.Contains("Heartbeat service is now stopped", log);
        }

        [Theory]
        [InlineData(typeof(ALSAVANHeartbeatService))]
        [InlineData(typeof(AWSHeartbeatService))]
        public void ShutdownIsAskedForAndLogged(Type serviceType)
        {
            var service = (ServiceBase)Activator.CreateInstance(serviceType);
            long from = LogLength();

            Assert.True(service.CanShutdown);
            Call(service, "OnShutdown", new object[0]);

            Assert.Contains("Shutdown has been called", LogSince(from));
        }

        [Fact]
        public void UnhandledExceptionIsLogged()
        {
            long from = LogLength();
            var handler = typeof(ALSAVANHeartbeatService).Assembly.GetType("WindowsService.Service")
                .GetMethod("CurrentDomain_UnhandledException", BindingFlags.NonPublic | BindingFlags.Static);

            handler.Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(new InvalidOperationException("worker failed"), false) });

            string log = LogSince(from);
            Assert.Contains("Unhandled Exception: IsTerminating=False, System.InvalidOperationException: worker failed", log);
        }

        private static void Call(ServiceBase service, string name, object[] args)
        {
            service.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        /// <summary>
        /// A missing file counts as length 0, so LogSince then reads the whole file once it exists.
        /// </summary>
        private static long LogLength()
        {
            return File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;
        }

        private static string LogSince(long from)
        {
            if (!File.Exists(LogPath))
            {
                return string.Empty;
            }
            // FileShare.ReadWrite lets the file open while the log4net appender still holds it for
            // writing.
            using (var stream = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                stream.Seek(from, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }
    }
}
