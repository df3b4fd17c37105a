/*
 * Configures log4net on the first logger request, then hands out loggers by type. Each line is
 * appended to Utility.log in the log folder and records the date, thread, level, logger and
 * message. The lock lets only one of several concurrent first calls configure. The flag is set
 * before Configure runs, so a Configure that throws is not retried.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Autodesk.SmartMonkey.Utility.Log
{
    public class LogFactory
    {
        private static readonly object s_lock = new object();
        private static bool s_configured;

        public static ILog GetLogger(Type type)
        {
            lock (s_lock)
            {
                if (!s_configured)
                {
                    s_configured = true;
                    Configure();
                }
            }

            return LogManager.GetLogger(type);
        }

        private static void Configure()
        {
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();

            FileAppender appender = new FileAppender();
            appender.File = Path.Combine(FileUtilities.GetLogFolder(), "Utility.log");
            appender.AppendToFile = true;
            appender.Layout = layout;
            appender.ActivateOptions();

            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LogFactory).Assembly);
            BasicConfigurator.Configure(hierarchy, appender);
            // Info passes Info, Warn, Error and Fatal messages and drops Debug.
            hierarchy.Root.Level = Level.Info;
        }
    }
}
