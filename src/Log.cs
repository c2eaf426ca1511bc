using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Logger
{
    /// <summary>
    /// Writes the services' log to Heartbeat.log in the program's folder through log4net,
    /// each line with its date and thread.
    /// </summary>
    public static class Log
    {
        #region Member Variables
        private static readonly ILog log = CreateLog();
        #endregion

        #region Methods
        public static void LogInfo(string message)
        {
            log.Info(message);
        }

        private static ILog CreateLog()
        {
            // log4net is configured here in code, so the program needs no config file.
            var appender = new FileAppender
            {
                File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Heartbeat.log"),
                AppendToFile = true,
                Layout = new PatternLayout("%date [%thread] %-5level %message%newline")
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Log).Assembly), appender);

            return LogManager.GetLogger(typeof(Log));
        }
        #endregion
    }
}
